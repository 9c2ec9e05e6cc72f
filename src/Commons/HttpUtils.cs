using System.Threading.Tasks;
using RestSharp;

namespace Messenger.Commons
{
    /// <summary>
    /// Sends a RestSharp request to baseUrl. Transport failures do not throw: they come back in
    /// the response (ResponseStatus, ErrorException), which IsHttpError checks.
    /// </summary>
    public static class HttpUtils
    {
        public static IRestResponse HttpReqest(string baseUrl, IRestRequest request)
        {
            RestClient client = new RestClient(baseUrl);
            return client.Execute(request);
        }

        public static Task<IRestResponse> HttpRequestAsync(string baseUrl, IRestRequest request)
        {
            RestClient client = new RestClient(baseUrl);
            return client.ExecuteAsync(request);
        }

        /// <summary>
        /// True unless the request completed without an exception and with a 2xx status. An error
        /// is logged with its status.
        /// </summary>
        public static bool IsHttpError(IRestResponse response)
        {
            int statusCode = (int)response.StatusCode;
            if (response.ResponseStatus == ResponseStatus.Completed &&
                response.ErrorException == null &&
                statusCode >= 200 && statusCode < 300)
            {
                return false;
            }

            Logger.Error("[RestStatus] {0} {1} ResponseStatus : {2}, StatusCode : {3} {4}",
                response.Request?.Method, response.ResponseUri, response.ResponseStatus, statusCode,
                response.ErrorException?.Message);
            return true;
        }
    }
}
