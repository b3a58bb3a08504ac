/*
 * Keeps one process-wide HttpClient, created on first use for the address passed in and returned
 * to every later caller whatever address they pass. Get builds it under double-checked locking.
 * GetClient also sets a five-minute connection lease and idle time on the service point for that
 * address. Dispose cancels pending requests and disposes the shared client.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Welbevik.Archivar.DataExtern.Webservice.Auxiliary
{
    public static class HttpClientHelper
    {
        /// <summary>
        /// Marked volatile so the unlocked null check in Get sees a fully constructed client
        /// published by another thread.
        /// </summary>
        private static volatile HttpClient _client;
        private static object _locker = new object();

        public static void Dispose()
        {
            if (_client != null)
            {
                _client.CancelPendingRequests();
                _client.Dispose();
            }
        }

        public static HttpClient Get(string address)
        {
            if (_client == null)
            {
                lock (_locker)
                {
                    // A second check inside the lock stops two threads that both passed the first
                    // check from each creating a client.
                    if (_client == null)
                    {
                        _client = GetClient(address);
                    }
                }
            }
            return _client;
        }

        private static HttpClient GetClient(string address)
        {
            var client = new HttpClient(new HttpClientHandler())
            {
                MaxResponseContentBufferSize = Int32.MaxValue,
                BaseAddress = new Uri(address)
            };
            var servicePoint = ServicePointManager.FindServicePoint(new Uri(address));
            // 5 minutes gives 300000 ms, so pooled connections to this host are closed and
            // reopened after that time instead of living indefinitely.
            servicePoint.ConnectionLeaseTimeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            servicePoint.MaxIdleTime = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            return client;
        }
    }
}
