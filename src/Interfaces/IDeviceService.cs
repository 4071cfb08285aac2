using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис работы с устройствами в СОМ порту устройства
/// </summary>
public interface IDeviceService
{
    /// <summary>
    /// Список доступных COM портов
    /// </summary>
    IReadOnlyList<string> GetAccessComPorts();

    /// <summary>
    /// Подключение к порту: поток прочитанных строк
    /// </summary>
    IObservable<string> Connect(string portName, int bps = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One);

    /// <summary>
    /// Проверка возможности подключения к порту
    /// </summary>
    bool IsPortAvailable(string portName, int bps = 115200);
}
