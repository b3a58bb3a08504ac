/*
 * Declares turning a reply string into a CommandResponse with content of type T.
 */
using Welbevik.Archivar.DataExtern.Webservice.Response;

namespace Welbevik.Archivar.DataExtern.Webservice
{
    public interface IResponseParser
    {
        CommandResponse<T> Parse<T>(string data);
    }
}
