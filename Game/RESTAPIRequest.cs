using System;
using System.Collections.Generic;

/// <summary>
/// Bundle of information containing all of the data relative to a RESTAPI call
/// </summary>
public class RESTAPIRequest
{
    /// <summary>
    /// Constructor that takes an object to post in the body of the request as part of the constructor
    /// </summary>
    public RESTAPIRequest(System.String url, System.String payload, IDictionary<System.String, System.String> headers, Action<IDictionary<System.String, System.Object>> successCallback, Action<int, System.String> failureCallback , int maxRetries = 10)
    {
        this.Init(url, headers, maxRetries);
        this.Payload = payload;
        this.SuccessCallback = successCallback;
        this.FailureCallback = failureCallback;
    }

    /// <summary>
    /// Constructor that processes the response directly as raw data
    /// </summary>
    public RESTAPIRequest(System.String url, IDictionary<System.String, System.String> headers, Action<System.Byte[]> successCallback, Action<Int32, System.String> failureCallback, int maxRetries)
    {
        this.Init(url, headers, maxRetries);
        this.RawDataSuccessCallback = successCallback;
        this.FailureCallback = failureCallback;
    }

    /// <summary>
    /// Constructor that takes an array of bytes as part of the constructor (http multipart request)
    /// </summary>
    public RESTAPIRequest(System.String url, System.Byte[] rawbytes, IDictionary<System.String, System.String> headers, Action<IDictionary<System.String, System.Object>> successCallback, Action<int, System.String> failureCallback, int maxRetries)
    {
        this.Init(url, headers, maxRetries);
        this.RawData = rawbytes;
        this.SuccessCallback = successCallback;
        this.FailureCallback = failureCallback;
    }

    /// <summary>
    /// Constructor that takes a dictionary to post in the body of the request as part of the constructor
    /// </summary>
    public RESTAPIRequest(System.String url, IDictionary<System.String, System.Object> metadata, System.Byte[] rawbytes, IDictionary<System.String, System.String> headers, Action<IDictionary<System.String, System.Object>> successCallback, Action<int, System.String> failureCallback, int maxRetries)
    {
        this.Init(url, headers, maxRetries);
        this.Metadata = metadata;
        this.RawData = rawbytes;
        this.SuccessCallback = successCallback;
        this.FailureCallback = failureCallback;
    }
    
    // The url for wherever we're hitting
    public System.String Url { get; private set; }

    // The payload to send to the server for creates and updates
    public System.String Payload { get; private set; }

    // The metadata to send to the server alongside the raw bytes
    public IDictionary<System.String, System.Object> Metadata { get; private set; }

    // The payload to send to the server (raw bytes for http put)
    public System.Byte[] RawData { get; private set; }

    // The headers for the request
    public IDictionary<System.String, System.String> Headers { get; private set; }

    // The function to call when we successfully get a server response
    public Action<IDictionary<System.String, System.Object>> SuccessCallback { get; private set; }

    // The function to call when we successfully get a server response
    public Action<byte[]> RawDataSuccessCallback { get; private set; }

    // The function to call when the request fails
    public Action<int, System.String> FailureCallback { get; private set; }

    /// <summary>
    /// Starts at 1 in Init, so the first send counts as attempt one rather than zero.
    /// </summary>
    public int AttemptNumber { get; set; }

    public int MaxRetries { get; private set; }

    public IOfflineRequestCache OfflineRequestCache { get; set; }

    /// <summary>
    /// Shared by every constructor; the body fields a constructor does not set stay null, so
    /// exactly one success callback is set per request.
    /// </summary>
    private void Init(System.String url, IDictionary<System.String, System.String> headers, int maxRetries)
    {
        this.Url = url;
        this.Headers = headers;
        AttemptNumber = 1;
        MaxRetries = maxRetries;
    }
}
