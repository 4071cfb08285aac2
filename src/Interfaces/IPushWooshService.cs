using System.Threading;
using System.Threading.Tasks;

namespace Plugin.App.Interfaces
{
  public interface IPushWooshService
  {
    /// <summary>
    /// Проверка доступа к PushWoosh по ключам из конфигурации
    /// </summary>
    Task<bool> CheckConnection();

    Task SendEvent(string clientPhone, string productName, CancellationToken token = default);

    Task<bool> SendPush(string clientPhone, string title, string message, CancellationToken token = default);
  }
}
