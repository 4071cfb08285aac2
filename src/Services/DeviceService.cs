/*
 * Wraps serial port access: it lists port names, checks whether a port can be opened, and exposes
 * a port's incoming text lines as an observable. Connect keeps the port it creates in the shared
 * _serialPort field. Reading runs on a background task until the port closes or a read fails, and
 * disposing the subscription closes and disposes that port. IsPortAvailable checks the same field
 * first, so a port already opened by Connect is reported available without opening a second
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Serilog;

namespace Plugin.App.Services;

/// <summary>
/// Сервис работы с устройствами в СОМ порту устройства
/// </summary>
public class DeviceService : IDeviceService, IDisposable
{
    /// <summary>
    /// Логгер
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Экземпляр класса <see cref="SerialPort"/>
    /// </summary>
    private SerialPort _serialPort;

    public DeviceService(ILogger logger)
    {
        _logger = logger;
    }
    
    /// <inheritdoc />  
    public IReadOnlyList<string> GetAccessComPorts()
    {
        // GetPortNames can throw; any failure is logged and turned into an empty list, so callers
        // never receive null or an exception here.
        try
        {
            return SerialPort.GetPortNames();
        }
        catch (Exception e)
        {
            _logger.WithoutSentry().Error(e, "Ошибка при получении списка COM портов");
        }

        return Array.Empty<string>();
    }

    /// <inheritdoc />
    public IObservable<string> Connect(
        string portName,
        int bps = 9600,
        Parity parity = Parity.None,
        int dataBits = 8,
        StopBits stopBits = StopBits.One)
    {
        // Observable.Create runs this delegate on each subscription, so the port is created and
        // opened only when something subscribes, not when Connect is called.
        return Observable.Create<string>(observer =>
        {
            _serialPort = new SerialPort(portName, bps, parity, dataBits, stopBits);

            try
            {
                _serialPort.Open();
                _logger.Information("[{service}] Connect to [{port}] port is success", nameof(DeviceService), portName);
            }
            catch(Exception e)
            {
                _logger.Error(e, "[{service}] Connect to [{port}] port is error", nameof(DeviceService), portName);
                observer.OnError(e);
            }

            // Observable.Start begins the loop at once on a scheduler thread, so subscribing does
            // not block; ReadLine blocks until a full line arrives or the read fails.
            Observable.Start(() =>
            {
                try
                {
                    while (_serialPort.IsOpen)
                    {
                        var data = _serialPort.ReadLine();
                        // ReadLine removes only the port's NewLine, which defaults to "\n", so a
                        // device ending lines with "\r\n" would leave a trailing "\r"; for example
                        // "12345\r\n" is emitted as "12345".
                        observer.OnNext(data.TrimEnd('\r'));
                        _logger.Information("[{service}] Read line: {data}", nameof(DeviceService), data);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "[{service}] Read line: {error}", nameof(DeviceService), e.Message);
                    observer.OnError(e);
                }
            });

            // Close is called only on a port that is still open, but Dispose runs in every case.
            return Disposable.Create(() =>
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                    _logger.Information("[{service}] Close [{port}] port", nameof(DeviceService), portName);
                }

                _serialPort.Dispose();
            });
        });
    }

    /// <inheritdoc />
    public bool IsPortAvailable(string portName, int bps = 115200)
    {
        try
        {
            // The name comparison ignores case, so "com4" matches an open port named "COM4".
            if (_serialPort != null && _serialPort.PortName.Equals(portName, StringComparison.InvariantCultureIgnoreCase) && _serialPort.IsOpen)
            {
                return true;
            }

            // Открываем и сразу закрываем порт, что бы убедится в возможности подключения
            using var serialPort = new SerialPort(portName, bps);
            serialPort.Open();
            serialPort.Close();
            return true;
        }
        catch(Exception e)
        {
            // Any failure, such as a missing port or one already held by another process, is
            // logged as a warning and reported as false.
            _logger.WithoutSentry().Warning(e, "Не удалось открыть подключение к порту - [{0}]", portName);
            return false;
        }
    }

    /// <summary>
    /// Освобождает ресурсы
    /// </summary>
    public void Dispose()
    {
        // Only the port most recently created by Connect is held in the field, so only that port
        // is disposed here.
        _serialPort?.Dispose();
    }
}
