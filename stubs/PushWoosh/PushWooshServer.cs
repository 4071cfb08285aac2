// Stand-in for the PushWoosh HTTP API (…/json/1.3/{method}) on 127.0.0.1: it checks the application
// code and auth token of each request, keeps what it was sent, and answers in the API's JSON shape.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PushWoosh
{
    public class PushWooshServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _applicationCode;
        private readonly string _authToken;

        public PushWooshServer(int port, string applicationCode, string authToken)
        {
            _applicationCode = applicationCode;
            _authToken = authToken;
            BaseUrl = $"http://127.0.0.1:{port}/json/1.3/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Listen);
        }

        public string BaseUrl { get; }

        /// <summary>Each accepted call: the API method and the "request" object it carried.</summary>
        public ConcurrentQueue<(string Method, JObject Request)> Received { get; } = new();

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var method = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            var request = (JObject.Parse(reader.ReadToEnd())["request"] as JObject) ?? new JObject();

            object answer = new { status_code = 210, status_message = "Access denied or application not found" };
            if ((string)request["application"] == _applicationCode && (string)request["auth"] == _authToken)
            {
                Received.Enqueue((method, request));
                answer = new { status_code = 200, status_message = "OK" };
            }

            // Every answer carries only status_code and status_message. The PushWoosh API is
            // different: methods such as createMessage also return a response object that holds
            // their results.
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
