/*
 * Sends multipart form posts to the address a subclass supplies and parses the reply text into a
 * CommandResponse<T>. Each request goes through the shared HttpClientHelper client with the
 * license Id as Api-Key. PostAsyncWithRetry calls the content factory once per attempt, so every
 * attempt posts a new content object. A non-success status, an empty body or a parser exception
 * counts as a failed attempt, and so does a RequestFailed or SaveFailed code. An AccessKeyExpired
 * code sets IsAccessKeyExpired and throws at once. Caught exceptions are logged when an exception
 * utility was given.
 */
using Welbevik.Archivar.DataExtern.Webservice.Response;
using Welbevik.Archivar.License;
using Welbevik.Archivar.UIServices;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Welbevik.Archivar.DataExtern.Webservice.Auxiliary
{
    public class HttpRetryBase
    {
        /// <summary>
        /// Counts total attempts including the first, so three attempts give at most two waits
        /// between them.
        /// </summary>
        private const int MaxRetry = 3;

        protected readonly IExceptionUtility _exceptionUtility;
        protected readonly IDialogService _dialogService;
        protected readonly ILicenseService _licenseService;
        private readonly IResponseParser _responseParser;

        /// <summary>
        /// Subclasses override this with an absolute base address; new Uri is built from it, and
        /// only the value used on the first call ever creates the shared client.
        /// </summary>
        protected virtual string WebserviceAddress => "";

        public HttpRetryBase(ILicenseService licenseService, IResponseParser responseParser, IDialogService dialogService, IExceptionUtility exceptionUtility)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException();
            _responseParser = responseParser ?? throw new ArgumentNullException();
            // These two may be null; _exceptionUtility is only used through a null-conditional
            // call.
            _dialogService = dialogService;
            _exceptionUtility = exceptionUtility;
        }

        public bool IsAccessKeyExpired { get; set; }

        public bool HasApiKey { get { return !string.IsNullOrWhiteSpace(_licenseService.Id); } }

        /// <summary>
        /// Variant that uses object as payload type and discards the content of a good response;
        /// a failed last attempt throws with the server's text.
        /// </summary>
        protected async Task PostAsyncWithRetry(Func<System.Net.Http.MultipartFormDataContent> content)
        {
            var response = await PostAsyncWithRetry<object>(content);
            if (response.Code == ResponseCodes.RequestFailed || response.Code == ResponseCodes.SaveFailed)
                throw new WebserviceException(response.Content?.ToString());
        }

        /// <summary>
        /// Tries up to 3 times, 2 seconds apart, or once without retry. An expired key is never
        /// retried. When the last attempt returns RequestFailed or SaveFailed without throwing,
        /// that response is returned rather than an exception.
        /// </summary>
        protected async Task<CommandResponse<T>> PostAsyncWithRetry<T>(Func<System.Net.Http.MultipartFormDataContent> newContent, bool withRetry = true)
        {
            CommandResponse<T> response = null;
            // Lets the catch block tell the expired-key exception thrown in this same try apart
            // from transport or parse errors, which may be retried.
            bool rethrowException = false;
            for (int i = 0; i < MaxRetry; i++)
            {
                try
                {
                    response = await PostAsync<T>(newContent.Invoke());
                    if (response.Code == ResponseCodes.AccessKeyExpired)
                    {
                        rethrowException = true;
                        IsAccessKeyExpired = true;
                        throw new WebserviceException("Der Schlüssel für die Datenbank ist abgelaufen");
                    }
                    // Any response other than an expired key clears the flag, including failure
                    // codes.
                    IsAccessKeyExpired = false;
                    // Without retry every code is returned at once; with retry only RequestFailed
                    // and SaveFailed go round the loop again.
                    if (!withRetry || (response.Code != ResponseCodes.RequestFailed && response.Code != ResponseCodes.SaveFailed))
                    {
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    _exceptionUtility?.LogException(ex, Environment.UserName);
                    if (rethrowException)
                    {
                        throw ex;
                    }
                    // Example with retry: exceptions at i = 0 and i = 1 are logged and followed by
                    // a two-second wait; one at i = 2 becomes a WebserviceException carrying the
                    // innermost message.
                    if (!withRetry || i == MaxRetry - 1)
                    {
                        throw new WebserviceException(GetMainErrorMessage(ex));
                    }
                }
                await Task.Delay(2000);
            }
            return response;
        }

        /// <summary>
        /// Recurses down InnerException and returns the message of the deepest exception in the
        /// chain.
        /// </summary>
        private string GetMainErrorMessage(Exception ex)
        {
            if (ex.InnerException != null)
            {
                return GetMainErrorMessage(ex.InnerException);
            }
            return ex.Message;
        }

        private async Task<CommandResponse<T>> PostAsync<T>(System.Net.Http.MultipartFormDataContent content)
        {
            using (var responseMessage = await PostAsync(content))
            {
                var result = await responseMessage.Content.ReadAsStringAsync();
                // An empty body is turned into an exception so the retry loop treats it like a
                // transport failure.
                if (string.IsNullOrEmpty(result))
                {
                    throw new WebserviceException("Server gibt keine Antwort! Datenbank ist nicht erreichbar oder es gibt ein Problem mit der Lizenz.");
                }
                return _responseParser.Parse<T>(result);
            }
        }

        private async Task<System.Net.Http.HttpResponseMessage> PostAsync(System.Net.Http.MultipartFormDataContent content)
        {
            var client = HttpClientHelper.Get(WebserviceAddress);
            // The headers belong to the shared client, so each call clears them and sets them
            // again from this instance's license Id.
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Api-Key", _licenseService.Id);
            // An empty relative URI posts to the client's BaseAddress itself.
            var responseMessage = await client.PostAsync("", content);
            if (!responseMessage.IsSuccessStatusCode)
            {
                // The message is disposed here because the caller never receives it; the exception
                // text is the status code name.
                responseMessage.Dispose();
                throw new System.Net.Http.HttpRequestException(responseMessage.StatusCode.ToString());
            }
            return responseMessage;
        }
    }
}
