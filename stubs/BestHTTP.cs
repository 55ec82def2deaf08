// Stand-in for BestHTTP, a paid Unity asset: a request that sends GET fields in the query and
// POST fields as a form through System.Net.Http, and hands its callback the response (null when
// the request failed) on the game's frame loop, in the frame after it was sent, in the order sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only Get and Post exist in this stub, while BestHTTP's HTTPMethods also has Head, Put,
    /// Delete and others.
    /// </summary>
    public enum HTTPMethods { Get, Post }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode;
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public byte[] Data;
        public string DataAsText => System.Text.Encoding.UTF8.GetString(Data);
    }

    public class HTTPRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public Uri Uri;
        public HTTPMethods MethodType;
        public OnRequestFinishedDelegate Callback;
        internal Task<HTTPResponse> task;
        internal int sentFrame;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public HTTPRequest Send()
        {
            var form = new FormUrlEncodedContent(fields);
            HttpRequestMessage message;
            if (MethodType == HTTPMethods.Post)
                message = new HttpRequestMessage(HttpMethod.Post, Uri) { Content = form };
            else
            {
                var query = form.ReadAsStringAsync().Result;
                var uri = new UriBuilder(Uri);
                uri.Query = string.Join("&", new[] { uri.Query.TrimStart('?'), query }.Where(q => q != ""));
                message = new HttpRequestMessage(HttpMethod.Get, uri.Uri);
            }
            task = Task.Run(async () =>
            {
                try
                {
                    using var answer = await client.SendAsync(message).ConfigureAwait(false);
                    return new HTTPResponse { StatusCode = (int)answer.StatusCode, Data = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false) };
                }
                catch (Exception)
                {
                    return null;
                }
            });
            sentFrame = Time.frameCount;
            HTTPUpdateDelegator.Instance.queue.Enqueue(this);
            return this;
        }
    }

    /// <summary>The hidden object that hands finished requests back to their callbacks each frame.</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator instance;
        internal readonly Queue<HTTPRequest> queue = new Queue<HTTPRequest>();

        internal static HTTPUpdateDelegator Instance
        {
            get
            {
                if (!instance) instance = new GameObject("[BestHTTP]") { hidden = true }.AddComponent<HTTPUpdateDelegator>();
                return instance;
            }
        }

        void Update()
        {
            while (queue.Count > 0 && queue.Peek().sentFrame < Time.frameCount)
            {
                var request = queue.Dequeue();
                // Result blocks this frame until the queued request finishes, unlike BestHTTP,
                // which calls back only once a request is done. This is how callbacks keep the
                // order in which requests were sent.
                var response = request.task.Result;
                Engine.Call(() => request.Callback?.Invoke(request, response));
            }
        }
    }
}
