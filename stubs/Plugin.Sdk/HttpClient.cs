// Stand-in for the maker's HTTP client library (Clients.General.HttpClient*): a JSON client over
// System.Net.Http, registered by an Autofac module.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;
using Newtonsoft.Json;

namespace Clients.General.HttpClient.Models.Configurations
{
    public class HttpClientOptions
    {
        public string BaseUrl { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class JsonConvertOptions
    {
        public NullValueHandling NullValueHandling { get; set; }
        public Formatting Formatting { get; set; }
    }
}

namespace Clients.General.HttpClient.Models
{
    public enum ContentType { Json }

    public class HttpRequest
    {
        public HttpMethod Method { get; set; } = HttpMethod.Get;
        public string Path { get; set; }
        public object Body { get; set; }
        public ContentType ContentType { get; set; }
    }

    public class HttpResponse<T>
    {
        public bool IsSuccess { get; set; }
        public T Body { get; set; }
    }
}

namespace Clients.General.HttpClient.Interfaces
{
    public interface IGenericHttpClient
    {
        Task<HttpResponse<T>> SendAsync<T>(HttpRequest request, CancellationToken token);
    }
}

namespace Clients.General.HttpClient.Extensions
{
    public static class GenericHttpClientExtensions
    {
        public static Task<HttpResponse<T>> ExecuteAsync<T>(this IGenericHttpClient client, Action<HttpRequest> request, CancellationToken token = default)
        {
            var httpRequest = new HttpRequest();
            request(httpRequest);
            return client.SendAsync<T>(httpRequest, token);
        }
    }
}

namespace Clients.General.HttpClient
{
    public class GenericHttpClient(System.Net.Http.HttpClient client, JsonSerializerSettings settings) : IGenericHttpClient
    {
        /// <summary>Sends the body as JSON to BaseUrl joined with Path and reads the JSON answer.</summary>
        public async Task<HttpResponse<T>> SendAsync<T>(HttpRequest request, CancellationToken token)
        {
            using var message = new HttpRequestMessage(request.Method, client.BaseAddress.AbsoluteUri.TrimEnd('/') + "/" + request.Path.TrimStart('/'));
            if (request.Body != null)
            {
                // ContentType.Json is the only content type.
                message.Content = new StringContent(JsonConvert.SerializeObject(request.Body, settings), Encoding.UTF8, "application/json");
            }

            using var response = await client.SendAsync(message, token);
            var text = await response.Content.ReadAsStringAsync();
            return new HttpResponse<T> { IsSuccess = response.IsSuccessStatusCode, Body = JsonConvert.DeserializeObject<T>(text, settings) };
        }
    }
}

namespace Clients.General.HttpClient.DI
{
    public class AutofacHttpClientModule : Module
    {
        /// <summary>Environment variable that, when set, replaces HttpClientOptions.BaseUrl.</summary>
        public const string BaseUrlVariable = "HTTP_CLIENT_BASE_URL";

        public HttpClientOptions HttpClientOptions { get; set; }
        public JsonConvertOptions JsonConvertOptions { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            var baseUrl = Environment.GetEnvironmentVariable(BaseUrlVariable) ?? HttpClientOptions.BaseUrl;
            var settings = new JsonSerializerSettings { NullValueHandling = JsonConvertOptions.NullValueHandling, Formatting = JsonConvertOptions.Formatting };
            builder.Register(_ => new GenericHttpClient(new System.Net.Http.HttpClient { BaseAddress = new Uri(baseUrl), Timeout = HttpClientOptions.Timeout }, settings))
                   .As<IGenericHttpClient>()
                   .SingleInstance();
        }
    }
}
