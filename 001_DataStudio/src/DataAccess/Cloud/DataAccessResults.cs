using System.Net;
using DataStudio.Support;
using RestSharp;

namespace DataStudio.DataAccess.Cloud;

/// <summary>
/// Outcome of a cloud call or a local database save. A new instance is a failure until one of
/// the response methods sets it.
/// </summary>
public class DataAccessResults
{
    public bool Success { get; private set; }

    public string ResponseContent { get; private set; }

    public byte[] RawBytes { get; private set; }

    public string ContentType { get; private set; }

    public HttpStatusCode HttpStatusCode { get; private set; }

    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Set when the request was cancelled before an answer came back.
    /// </summary>
    public bool IsCanceled { get; private set; }

    /// <summary>
    /// Takes the body, bytes, content type and status code of a successful reply.
    /// </summary>
    public void SuccessResponse(IRestResponse response)
    {
        Success = true;
        ResponseContent = response.Content;
        RawBytes = response.RawBytes;
        ContentType = response.ContentType;
        HttpStatusCode = response.StatusCode;
        ErrorMessage = null;
    }

    /// <summary>
    /// Success without a server reply, e.g. nothing was left to send; the message is the content.
    /// </summary>
    public void SuccessResponse(string message)
    {
        Success = true;
        ResponseContent = message;
        ErrorMessage = null;
    }

    public void ErrorResponse(string errorMessage)
    {
        Success = false;
        ErrorMessage = errorMessage;
    }

    public void ErrorResponse(string errorMessage, HttpStatusCode httpStatusCode)
    {
        ErrorResponse(errorMessage);
        HttpStatusCode = httpStatusCode;
    }

    public void CancelResponse()
    {
        ErrorResponse("Request was canceled");
        IsCanceled = true;
    }

    /// <summary>
    /// Writes the message and the error to the event log.
    /// </summary>
    public void PrintError(string message)
    {
        LogManager.Error(FormatError(message));
    }

    /// <summary>
    /// Shows the message and the error as a toast, which also goes to the event log.
    /// </summary>
    public void PrintErrorToast(string message)
    {
        LogManager.ErrorToast(FormatError(message));
    }

    private string FormatError(string message)
    {
        if (string.IsNullOrEmpty(ErrorMessage))
        {
            return message;
        }

        return string.IsNullOrEmpty(message) ? ErrorMessage : $"{message}. {ErrorMessage}";
    }
}
