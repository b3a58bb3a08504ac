/*
 * Supplies the customer symmetric key, fetched from the external webservice and cached in this
 * instance. Reading Key triggers the fetch while nothing is cached. A failed fetch is logged and
 * leaves the cache empty, so the next read of Key tries again.
 */
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Security;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.DataExtern
{
    /// <summary>
    /// Class containing the customer symmetric key for current mandant, which will be loaded from server via webservice
    /// </summary>
    public class ExternCustomerSymmetricKeyService : ICustomerSymmetricKeyService
    {
        private string _key;
        private readonly IExternWebservice _webService;
        private readonly IExceptionUtility _exceptionUtility;

        public ExternCustomerSymmetricKeyService(IExternWebservice webService, IExceptionUtility exceptionUtility)
        {
            // Only the webservice is required; the exception utility may be null, which is why
            // logging below uses the null-conditional call.
            _webService = webService ?? throw new ArgumentNullException();
            _exceptionUtility = exceptionUtility;
        }

        public string Key
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_key))
                {
                    LoadKey();
                }
                return _key;
            }
        }

        public void LoadKey()
        {
            try
            {
                if (string.IsNullOrEmpty(_key))
                {
                    // Runs the webservice call on the thread pool and blocks the caller until it
                    // finishes; a failure arrives wrapped in an AggregateException and is handled
                    // by the catch below.
                    _key = Task.Run(() => { return _webService.GetCustomerSkey(); }).Result;
                }
            }
            catch (Exception ex)
            {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": ExternCustomerSymmetricKeyService.LoadKeyAsync()");
            }
        }
    }
}
