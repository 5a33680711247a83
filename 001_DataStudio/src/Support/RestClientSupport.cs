/*
 * Turns a RestSharp response into a DataAccessResults. Status codes from 200 through 398 count as
 * success. Any other code becomes an error whose message comes from the server's JSON error body
 * when that parses, or from the transport error otherwise.
 */
using System.Linq;
using System.Net;
using DataStudio.DataAccess.Cloud;
using Newtonsoft.Json;
using RestSharp;

namespace DataStudio.Support
{
    public static class RestClientSupport
    {
        public static bool CheckResponseCode(HttpStatusCode statusCode)
        {
            var code = (int)statusCode;
            // Enumerable.Range(200, 199) yields 200 to 398 inclusive, so 204 and 302 pass while
            // 399 and 404 do not.
            var successCodes = Enumerable.Range(200, 199).ToList();
            return successCodes.Contains(code);
        }

        public static DataAccessResults VerifyResponse(IRestResponse response)
        {
            var returnValue = new DataAccessResults();

            if (CheckResponseCode(response.StatusCode))
            {
                returnValue.SuccessResponse(response);
            }
            else
            {
                try
                {
                    // A body that isn't valid JSON, or that deserializes to null, throws here or
                    // on the next line and falls to the catch.
                    var errorResponse = JsonConvert.DeserializeObject<ServerErrorResponseDao>(response.Content);
                    var responseContent = errorResponse.Detail;
                    // Extra data is appended after a colon: Detail "Invalid" with a list of a and
                    // b gives "Invalid: a, b"; any other non-null value is appended through its
                    // string form.
                    if (errorResponse.Data != null)
                    {
                        if (errorResponse.Data is System.Collections.Generic.List<object> dataList && dataList.Count > 0)
                        {
                            responseContent += ": " + string.Join(", ", dataList);
                        }
                        else
                        {
                            responseContent += $": {errorResponse.Data}";
                        }
                    }

                    // A 403 always gets this fixed sign-in message, discarding the server's
                    // detail.
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        returnValue.ErrorResponse("Sign in denied. Please refresh your credentials to continue", response.StatusCode);
                    }
                    else
                    {
                        returnValue.ErrorResponse(responseContent, response.StatusCode);
                    }
                }
                catch (System.Exception)
                {
                    // With no parsable body, RestSharp's transport error message is used if
                    // present; otherwise a generic no-response message is given without a status
                    // code.
                    if ((response != null) && (!string.IsNullOrEmpty(response.ErrorMessage)))
                    {
                        returnValue.ErrorResponse(response.ErrorMessage, response.StatusCode);
                    }
                    else
                    {
                        returnValue.ErrorResponse("No response from server");
                    }
                }
            }

            return returnValue;
        }
    }
}
