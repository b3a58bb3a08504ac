/*
 * Parses response text into a CommandResponse by handing it to JsonHelper together with the
 * exception utility given at construction, which is stored unchecked and may be null.
 */
using Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.DataExtern.Webservice.Response;

namespace Welbevik.Archivar.DataExtern
{
    public class JsonResponseParser : IResponseParser
    {
        private readonly IExceptionUtility _exceptionUtility;
        public JsonResponseParser(IExceptionUtility exceptionUtility)
        {
            _exceptionUtility = exceptionUtility;
        }

        public CommandResponse<T> Parse<T>(string data)
        {
            return JsonHelper.ParseResponse<T>(data, _exceptionUtility);
        }
    }
}
