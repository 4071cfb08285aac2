/*
 * Sends JSON POST requests to a push-notification service: a credentials check, a user event
 * carrying a product name, and a single push message to one user identified by phone. The
 * application and authorization keys come from the configuration object read once in the
 * constructor. Each method catches and logs every exception, so errors never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Extensions;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.PushWoosh;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.App.Services
{
  public class PushWooshService : IPushWooshService
  {
    private readonly ILogger _logger;
    private readonly PluginConfiguration _config;
    private readonly IGenericHttpClient _client;

    public PushWooshService(ILogger logger, ConfigurationService<PluginConfiguration> config, IGenericHttpClient client)
    {
      _logger = logger;
      // Get is called only here, so every request uses the keys of this one configuration object.
      _config = config.Get();
      _client = client;
    }

    /// <inheritdoc />
    public async Task<bool> CheckConnection()
    {
      try
      {
        var request = new Request<SendDataBase>()
        {
          Data = new SendDataBase
          {
            ApplicationKey = _config.PushWoosh.ApplicationKey,
            AuthToken = _config.PushWoosh.AuthorizationKey
          }
        };

        // Uses CancellationToken.None, so the caller cannot cancel this check.
        var response = await _client.ExecuteAsync<Response>(r =>
        {
          r.Body = request;
          r.ContentType = ContentType.Json;
          r.Method = HttpMethod.Post;
          r.Path = "/listTestDevices";
        }, CancellationToken.None);

        // Success needs both a successful HTTP response and a body status code of 200; a missing
        // body counts as failure.
        return response.IsSuccess && response.Body?.StatusCode == 200;
      }
      catch (Exception exception)
      {
        _logger.WithoutSentry().Error(exception, exception.Message);
        return false;
      }
    }

    public async Task SendEvent(string clientPhone, string productName, CancellationToken token = default)
    {
      try
      {
        // The client phone serves as the user id, and the product name travels as a single event
        // attribute.
        var request = new Request<EventRequest>()
        {
          Data = new EventRequest
          {
            ApplicationKey = _config.PushWoosh.ApplicationKey,
            AuthToken = _config.PushWoosh.AuthorizationKey,
            UserId = clientPhone,
            Attributes = new List<EventAttribute>
            {
              new EventAttribute()
              {
                Drink = productName
              }
            }
          }
        };

        // The response is not inspected, so to the caller a rejected event looks the same as a
        // delivered one.
        await _client.ExecuteAsync<Response>(request: r =>
        {
          r.Method = HttpMethod.Post;
          r.Body = request;
          r.Path = "/postEvent";
          r.ContentType = ContentType.Json;
        }, token);
      }
      catch (Exception exception)
      {
        _logger.WithoutSentry().Error(exception, exception.Message);
      }
    }

    public async Task<bool> SendPush(string clientPhone, string title, string message, CancellationToken token = default)
    {
      try
      {
        var request = new Request<NotificationRequest>
        {
          Data = new NotificationRequest
          {
            ApplicationKey = _config.PushWoosh.ApplicationKey,
            AuthToken = _config.PushWoosh.AuthorizationKey,
            Notifications = new List<Notification>(1)
            {
              new Notification(title, message, clientPhone)
            }
          }
        };

        var response = await _client.ExecuteAsync<Response>(request: r =>
        {
          r.Method = HttpMethod.Post;
          r.Body = request;
          r.Path = "/createMessage";
          r.ContentType = ContentType.Json;
        }, token);

        return response.IsSuccess && response.Body?.StatusCode == 200;
      }
      catch (Exception exception)
      {
        // Any exception is logged and reported as false, the same result as a rejected request.
        _logger.WithoutSentry().Error(exception, exception.Message);
        return false;
      }
    }
  }
}
