/*
 * Posts JSON to the supply-market endpoints synchronously on one shared HttpClient, and reads
 * single keys out of parsed replies.
 */
using Kingdee.BOS.JSON;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper
{
    /// <summary>
    /// 供需集市接口的 HTTP 请求
    /// </summary>
    public static class HttpsHelper
    {
        /// <summary>
        /// The client's own timeout is switched off so that each call's cancellation token alone
        /// sets the limit.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// 以 UTF-8 的 JSON 发送 POST 请求，返回应答文本；请求失败或超时则抛出异常
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="body">JSON 请求体</param>
        /// <param name="timeout">超时，毫秒</param>
        public static string Post(string url, string body, int timeout)
        {
            // The token source starts counting when created, so the timeout covers sending,
            // waiting and reading the body; 15000 gives 15 seconds for the whole exchange.
            using (CancellationTokenSource cancel = new CancellationTokenSource(timeout))
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") })
            using (HttpResponseMessage response = client.Send(request, cancel.Token))
            using (StreamReader reader = new StreamReader(response.EnsureSuccessStatusCode().Content.ReadAsStream(cancel.Token), Encoding.UTF8))
            {
                // EnsureSuccessStatusCode throws on a non-success status before any of the body is
                // read.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 接口应答中 key 的值，没有时为 null
        /// </summary>
        public static object GetWebApiResultValue(JSONObject result, string key)
        {
            // A null reply gives null, and with JSONObject's indexer a missing key does too, so
            // callers can fall back with ??.
            return result == null ? null : result[key];
        }
    }
}
