/*
 * Sends JSON requests to the webcam service through one shared static RestClient and lets the
 * request in flight be cancelled. Get and Post build a request with PrepareRequest and run it
 * through Execute. Execute stores a fresh CancellationTokenSource in a static field for the call
 * and checks the response with RestClientSupport.VerifyResponse. CancelRestTask cancels whichever
 * request currently owns that field, which then returns a cancelled result instead of throwing.
 * UpdateRestClient swaps the client, so later requests go to the new base address.
 */
using System.Threading;
using System.Threading.Tasks;
using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;
using RestSharp;

namespace DataStudio.Support
{
    public static class RestClientWebcamSupport
    {
        /// <summary>
        /// Holds only the most recent request's source; null when no request is running.
        /// </summary>
        private static CancellationTokenSource cancellationToken;
        /// <summary>
        /// Built from WebcamSupport.Model.BaseUrl when this class is first used; UpdateRestClient
        /// replaces it later.
        /// </summary>
        public static RestClient RestClient { get; set; } = new RestClient(WebcamSupport.Model.BaseUrl)
        {
            Timeout = DEFAULT_SERVER_TIMEOUT,
            ReadWriteTimeout = DEFAULT_SERVER_TIMEOUT
        };

        /// <summary>
        /// Milliseconds; used for both the overall timeout and the read/write timeout.
        /// </summary>
        public const int DEFAULT_SERVER_TIMEOUT = 30000;

        public static void UpdateRestClient(string baseUrl)
        {
            RestClient = new RestClient(baseUrl)
            {
                Timeout = DEFAULT_SERVER_TIMEOUT,
                ReadWriteTimeout = DEFAULT_SERVER_TIMEOUT
            };
        }

        private static RestRequest PrepareRequest(string endpoint, Method requestMethod, object jsonObject = null)
        {
            var request = new RestRequest(endpoint, requestMethod);
            if (jsonObject != null)
            {
                string requestBody = JsonConvert.SerializeObject(jsonObject, Formatting.None);
                // Serialized compactly and sent as the raw body with application/json as its
                // content type.
                request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
            }

            request.AddHeader("Accept", "application/json, text/plain, */*");

            return request;
        }

        private static async Task<DataAccessResults> Execute(IRestRequest request)
        {
            var returnValue = new DataAccessResults();
            try
            {
                // Each call makes a new source that overwrites the field, so if a second request
                // starts, CancelRestTask reaches only the newer one.
                using (cancellationToken = new CancellationTokenSource())
                {
                    IRestResponse response = await RestClient.ExecuteTaskAsync(request, cancellationToken.Token);
                    returnValue = RestClientSupport.VerifyResponse(response);
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation becomes a cancelled result; other exceptions are not caught and
                // reach the caller.
                returnValue.CancelResponse();
            }
            // Cleared after the call so that CancelRestTask does nothing once no request is
            // pending.
            cancellationToken = null;

            return returnValue;
        }

        public static Task<DataAccessResults> Get(string endpoint)
        {
            var request = PrepareRequest(endpoint, Method.GET);
            return Execute(request);
        }

        public static Task<DataAccessResults> Post(string endpoint, object jsonObject)
        {
            var request = PrepareRequest(endpoint, Method.POST, jsonObject);
            return Execute(request);
        }

        public static void CancelRestTask()
        {
            // Nulling the field also stops a second cancel from reaching the same source.
            if (cancellationToken != null)
            {
                cancellationToken.Cancel();
                cancellationToken = null;
            }
        }
    }
}
