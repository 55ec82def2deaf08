using System;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// One request to the game's server. The callback runs on the frame loop with whether the request
/// succeeded and the answer's text.
/// </summary>
public class APIRequest
{
    /// <summary>The game's server; GAME_SERVER_URL sets it, and the start points it at the
    /// stand-in server when that is empty.</summary>
    public static string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

    private string url;

    /// <summary>What the caller handed to Send, for its callback.</summary>
    public object State;

    public static APIRequest Create(string url = "")
    {
        return new APIRequest { url = string.IsNullOrEmpty(url) ? ServerUrl : url };
    }

    public void Send(HTTPMethods method, string route, Dictionary<string, string> fields,
        Action<APIRequest, bool, string> callback, object state = null)
    {
        State = state;
        var request = new HTTPRequest(new Uri(url.TrimEnd('/') + "/" + route), method, (HTTPRequest originalRequest, HTTPResponse response) =>
        {
            bool isSuccess = response != null && response.IsSuccess;
            callback(this, isSuccess, response != null ? response.DataAsText : null);
        });
        foreach (var field in fields)
        {
            request.AddField(field.Key, field.Value);
        }
        request.Send();
    }
}
