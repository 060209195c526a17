using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Utilities
{
    /// <summary>
    /// The HTTP layer under every remote call. Replies are JSON read with Json.NET into the
    /// caller's type; callbacks run on pool threads. When the setting TALDERO_SERVER holds an
    /// origin (e.g. http://127.0.0.1:5080), every request goes there with its path and query
    /// kept; unset, each URL is used as the code names it.
    /// </summary>
    public static class TalderoNetwork
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static void doPostFromUrl<T>(string url, Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<T> onSuccess, int timeoutInSeconds = 30)
        {
            Task.Run(async () => {
                T ret = await send<T>(new HttpRequestMessage(HttpMethod.Post, redirect(url)) {
                    Content = new FormUrlEncodedContent(parms ?? new Dictionary<string, string>())
                }, onFailure, timeoutInSeconds).ConfigureAwait(false);
                if (ret != null)
                    onSuccess?.Invoke(ret);
            });
        }

        /// <summary>
        /// Posts the fields and the files as multipart form data; each file part is named, and
        /// given the file name of, its key, and holds the file's text (base64 for pictures).
        /// </summary>
        public static void doPostFilesFromUrl<T>(string url, Dictionary<string, string> parms, Dictionary<string, string> files, Action<FailureReason> onFailure, Action<T> onSuccess, int timeoutInSeconds = 30)
        {
            var content = new MultipartFormDataContent();
            foreach (var item in parms ?? new Dictionary<string, string>())
                content.Add(new StringContent(item.Value ?? ""), item.Key);
            foreach (var item in files)
                content.Add(new StringContent(item.Value), item.Key, item.Key);
            Task.Run(async () => {
                T ret = await send<T>(new HttpRequestMessage(HttpMethod.Post, redirect(url)) { Content = content }, onFailure, timeoutInSeconds).ConfigureAwait(false);
                if (ret != null)
                    onSuccess?.Invoke(ret);
            });
        }

        /// <summary>
        /// Appends the parameters to the URL, which ends in '?' or already holds a query; the
        /// callers encode the values that need it. Returns the default of T after calling
        /// onFailure.
        /// </summary>
        public static Task<T> doGetFromUrl<T>(string url, Dictionary<string, string> parms, Action<FailureReason> onFailure, int timeoutInSeconds)
        {
            if (parms != null && parms.Count > 0)
                url += (url.Contains("?") ? (url.EndsWith("?") || url.EndsWith("&") ? "" : "&") : "?")
                    + string.Join("&", parms.Select(p => p.Key + "=" + p.Value));
            return send<T>(new HttpRequestMessage(HttpMethod.Get, redirect(url)), onFailure, timeoutInSeconds);
        }

        /// <summary>
        /// Sends the request's URL, which already holds the query, with its headers.
        /// </summary>
        public static Task<T> doGetFromUrl<T>(HttpWebRequest request, Dictionary<string, string> parms, Action<FailureReason> onFailure, int timeoutInSeconds)
        {
            var message = new HttpRequestMessage(HttpMethod.Get, redirect(request.RequestUri.AbsoluteUri));
            foreach (string key in request.Headers.AllKeys)
                message.Headers.TryAddWithoutValidation(key, request.Headers[key]);
            return send<T>(message, onFailure, timeoutInSeconds);
        }

        public static Task<T> doJsonPostFromUrl<T>(string url, string json, Action<FailureReason> onFailure, int timeoutInSeconds = 30)
        {
            return send<T>(new HttpRequestMessage(HttpMethod.Post, redirect(url)) {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            }, onFailure, timeoutInSeconds);
        }

        public static void doGetFileUrl(string url, Action<FailureReason> onFailure, Action<byte[]> onSuccess, int timeoutInSeconds = 30)
        {
            Task.Run(async () => {
                byte[] ret = await fetch(new HttpRequestMessage(HttpMethod.Get, redirect(url)), onFailure, timeoutInSeconds).ConfigureAwait(false);
                if (ret != null)
                    onSuccess?.Invoke(ret);
            });
        }

        static string redirect(string url)
        {
            string server = Environment.GetEnvironmentVariable("TALDERO_SERVER");
            if (string.IsNullOrEmpty(server))
                return url;
            return server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        static async Task<T> send<T>(HttpRequestMessage message, Action<FailureReason> onFailure, int timeoutInSeconds)
        {
            byte[] body = await fetch(message, onFailure, timeoutInSeconds).ConfigureAwait(false);
            if (body == null)
                return default(T);
            T ret = default(T);
            try
            {
                ret = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(body));
            }
            catch (JsonException)
            {
            }
            // An empty reply, or one that is not the JSON asked for, is the server's fault.
            if (ret == null)
                onFailure?.Invoke(FailureReason.InternalError);
            return ret;
        }

        /// <summary>
        /// The reply's bytes, or null after onFailure has been told why.
        /// </summary>
        static async Task<byte[]> fetch(HttpRequestMessage message, Action<FailureReason> onFailure, int timeoutInSeconds)
        {
            FailureReason reason;
            try
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutInSeconds)))
                using (var response = await client.SendAsync(message, cts.Token).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                        return await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.NotFound: reason = FailureReason.NotFound; break;
                        case HttpStatusCode.BadRequest: reason = FailureReason.BadRequest; break;
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.Forbidden: reason = FailureReason.Unauthorized; break;
                        default: reason = (int)response.StatusCode >= 500 ? FailureReason.InternalError : FailureReason.Unknown; break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                reason = FailureReason.Timeout;
            }
            catch (HttpRequestException)
            {
                reason = FailureReason.ConnectionError;
            }
            onFailure?.Invoke(reason);
            return null;
        }
    }
}
