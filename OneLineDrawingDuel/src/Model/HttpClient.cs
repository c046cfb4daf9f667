/*
 * Shares one HttpClient across GET requests, tracking a count of active connections under a single
 * lock. GetAsync increments the count and creates the client on demand. HttpClientDispose(false)
 * decrements it and disposes the client once it reaches zero, while force resets the count to zero
 * and disposes at once.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace OneLineDrawingDuel.Model
{
    /// <summary>
    /// Shares one <see cref="System.Net.Http.HttpClient"/> instance between requests and disposes it
    /// once no connection is active anymore (or when disposal is forced).
    /// </summary>
    public static class HttpClient
    {
        static System.Net.Http.HttpClient _httpClient = null;
        static int _activeConnection = 0;
        static object _lock = new object();

        static System.Net.Http.HttpClient HttpClientInstance
        {
            get
            {
                lock (_lock)
                {
                    if (_httpClient == null)
                    {
                        _httpClient = new System.Net.Http.HttpClient();
                    }
                    return _httpClient;
                }
            }
        }

        public static void HttpClientDispose(bool force)
        {
            lock (_lock)
            {
                // Force zeroes the count even with requests outstanding; extra non-forced calls
                // never push it below zero.
                if (force)
                    _activeConnection = 0;
                else if (_activeConnection > 0)
                    _activeConnection--;

                if (_activeConnection == 0 && _httpClient != null)
                {
                    _httpClient.Dispose();
                    _httpClient = null;
                }
            }
        }

        public static Task<HttpResponseMessage> GetAsync(string url)
        {
            lock (_lock)
            {
                // Counting before the instance is fetched keeps a concurrent non-forced dispose
                // from reaching zero while this request starts.
                _activeConnection++;
            }

            return HttpClientInstance.GetAsync(url);
        }
    }
}
