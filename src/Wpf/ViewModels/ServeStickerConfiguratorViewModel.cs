/*
 * Backs a settings screen where an operator picks the scanner's COM port, tests the scanner, the
 * sticker printer and push sending, ticks product groups in a searchable tree and saves the result
 * into PluginConfiguration. The group tree is read once into _originalGroups, whose Selected flags
 * hold the ticks. ProductGroupList shows either those master nodes or filtered copies of them, and
 * it feeds ProductGroupListBindable through a sort by Name. Before the visible list is rebuilt,
 * ticks made on copies must be written back with SyncSelectedToOriginal, or they are lost. Most
 * command bodies are scheduled onto the UI thread, their failures go to ErrorLog, and all
 * subscriptions are released through one CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DynamicData;
using DynamicData.Binding;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;
using Serilog;
using Document = Resto.Front.Api.Data.Print.Document;

namespace Plugin.App.Wpf.ViewModels;

public partial class ServeStickerConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IDisposable
{
    private readonly IOperationService _operationService;
    private readonly ILogger _logger;
    private readonly ConfigurationService<PluginConfiguration> _configurationService;
    private readonly IProductGroupService _productGroupService;
    private readonly IDialogService _dialogService;
    private readonly IStickPrinterService _stickPrinterService;
    private readonly IPushWooshService _pushWooshService;
    private readonly IDeviceService _deviceService;
    /// <summary>
    /// Current configuration object. LoadConfig replaces it with a freshly loaded one, and
    /// SaveConfig edits this same instance before saving it.
    /// </summary>
    private PluginConfiguration _config;
    /// <summary>
    /// Master product group tree, read once in the constructor. Its Selected flags are the source
    /// of truth, while the visible list may hold copies made by FilterWithSelection.
    /// </summary>
    private readonly List<ProductGroupCheckboxModel> _originalGroups;

    /// <summary>
    /// Подписка
    /// </summary>
    private readonly CompositeDisposable _disposables = new();

    /// <inheritdoc />
    public string UrlPathSegment => "ServeStickerConfiguratorView";

    /// <inheritdoc />
    public IScreen HostScreen { get; }

    public IViewManager ViewManager { get; }

    /// <summary>
    /// Выбранный сканер
    /// </summary>
    [Reactive]
    public partial string SelectedScanner { get; set; }
    
    /// <summary>
    /// Сканеры
    /// </summary>
    [Reactive]
    public partial IReadOnlyList<string> Scanners { get; set; }

    #region StatusNotify

    /// <summary>
    /// Сообщение статуса сканера
    /// </summary>
    [Reactive]
    public partial string ScannerStatusMessage { get; set; }
    
    /// <summary>
    /// Состояние статуса сканера
    /// </summary>
    [Reactive]
    public partial StatusPanelState ScannerStatusState { get; set; }

    /// <summary>
    /// Сообщение статуса принтера
    /// </summary>
    [Reactive]
    public partial string PrinterStatusMessage { get; set; }
    
    /// <summary>
    /// Состояние статуса принтера
    /// </summary>
    [Reactive]
    public partial StatusPanelState PrinterStatusState { get; set; }
    
    /// <summary>
    /// Сообщение статуса отправки
    /// </summary>
    [Reactive]
    public partial string SendStatusMessage { get; set; }
    
    /// <summary>
    /// Состояние статуса отправки
    /// </summary>
    [Reactive]
    public partial StatusPanelState SendStatusState { get; set; }

    #endregion

    /// <summary>
    /// Команда вывода информации о сканере
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowScannerInfoCommand { get; }

    /// <summary>
    /// Команда вывода информации о принтере
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowPrinterInfoCommand { get; }
    
    /// <summary>
    /// Команда вывода информации об отправке
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowSendInfoCommand { get; }
    
    /// <summary>
    /// Команда проверки сканера
    /// </summary>
    public ReactiveCommand<Unit, Unit> CheckScannerCommand { get; }
    
    /// <summary>
    /// Команда проверки принтера
    /// </summary>
    public ReactiveCommand<Unit, Unit> CheckPrinterCommand { get; }
    
    /// <summary>
    /// Команда проверки отправки тестового сообщения
    /// </summary>
    public ReactiveCommand<Unit, Unit> SendTestMessageCommand { get; }

    #region ProductGroup

    /// <summary>
    /// Строка запроса в дереве групп
    /// </summary>
    [Reactive]
    public partial string GroupSearchStr { get; set; }
    
    /// <summary>
    /// Источник с группами товаров
    /// </summary>
    [Reactive]
    public partial SourceList<ProductGroupCheckboxModel> ProductGroupList { get; set; }

    /// <summary>
    /// Привязываемые объекты для категорий товара
    /// </summary>
    [Reactive]
    public partial IObservableCollection<ProductGroupCheckboxModel> ProductGroupListBindable { get; set; }

    #endregion

    /// <summary>
    /// Состояние активности окна
    /// </summary>
    [Reactive]
    public partial bool WindowActive { get; set; }
    
    /// <summary>
    /// Тестовый телефон
    /// </summary>
    [Reactive]
    public partial string TestPhoneNumber { get; set; }

    /// <summary>
    /// Команда загрузки конфига
    /// </summary>
    public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }
    
    /// <summary>
    /// Команда сохранения конфига
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

    /// <summary>
    /// Команда закрытия
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.Create(() =>
    {
        // Ends every subscription and command registered with DisposeWith before the view closes.
        // A later Dispose call on the same composite has no further effect.
        _disposables.Dispose();
        (HostScreen as AppRouterScreen)?.View.Close();
    });

    /// <summary>
    /// Можно ли сохранить конфиг
    /// </summary>
    private IObservable<bool> CanSaveConfigObservable { get; }

    /// <summary>
    /// Конструктор вьюмодели
    /// </summary>
    public ServeStickerConfiguratorViewModel(ILogger logger, IOperationService operationService,
        ConfigurationService<PluginConfiguration> configurationService, IProductGroupService productGroupService,
        IStickPrinterService stickPrinterService, IPushWooshService pushWooshService, IDeviceService deviceService,
        IScreen screen, IDialogService dialogService, IViewManager viewManager)
    {
        HostScreen = screen;
        _configurationService = configurationService;
        _productGroupService = productGroupService;
        ViewManager = viewManager;
        _logger = logger;
        _operationService = operationService;
        _dialogService = dialogService;
        _stickPrinterService = stickPrinterService;
        _pushWooshService = pushWooshService;
        _deviceService = deviceService;
        // The tree is fetched only here. Nothing in this class fetches it again, so LoadConfig
        // only re-marks these same nodes.
        _originalGroups = _productGroupService.GetProductGroups();
        // Starts from the service's current configuration so that SelectedScanner can be set
        // below. LoadConfig later swaps in the result of Load.
        _config = _configurationService.Get();
        WindowActive = true;
        
        // WhenAnyValue emits this initial empty string, so once the 100 ms throttle passes,
        // Refresh first fills the list with the whole tree.
        GroupSearchStr = string.Empty;
        ProductGroupList = new SourceList<ProductGroupCheckboxModel>();
        ProductGroupListBindable = new ObservableCollectionExtended<ProductGroupCheckboxModel>();

        // Keeps the bound collection sorted by Name. When a batch has more than 50 changes,
        // DynamicData sends a reset instead of single moves. Only top-level items are sorted,
        // since children sit inside each item's own collection.
        ProductGroupList.Connect()
            .Sort(SortExpressionComparer<ProductGroupCheckboxModel>.Ascending(prodGroup => prodGroup.Name), 
                resetThreshold: 50)
            .Bind(ProductGroupListBindable)
            .Subscribe()
            .DisposeWith(_disposables);


        // Подписка на строку поиска категорий товаров
        this.WhenAnyValue(x => x.GroupSearchStr)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(search =>
            {
                // перед очисткой и перестройкой — сохранить текущий выбор в исходной модели
                SyncSelectedToOriginal(ProductGroupList.Items);
                
                // Throttle emits on a timer thread, which is why the result is moved to the UI
                // thread first. Refresh then replaces the visible list with filtered copies.
                Refresh(search);
            })
            .DisposeWith(_disposables);

        // CanSaveConfig returns true for every combination of states, so SaveConfigCommand stays
        // enabled whatever the checks show.
        CanSaveConfigObservable = this.WhenAnyValue(
            x => x.PrinterStatusState,
            x => x.ScannerStatusState,
            x => x.SendStatusState,
            (printerState, scannerState, sendState) => CanSaveConfig(printerState, scannerState, sendState));
        
        // Running this command marks the master tree from the stored configuration and shows the
        // whole tree as master nodes rather than copies.
        LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig)
            .DisposeWith(_disposables);

        SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, 
                canExecute: CanSaveConfigObservable)
            .DisposeWith(_disposables);

        ShowScannerInfoCommand = ReactiveCommand.CreateFromObservable(ShowScannerInfo)
            .DisposeWith(_disposables);
        
        ShowPrinterInfoCommand = ReactiveCommand.CreateFromObservable(ShowPrinterInfo)
            .DisposeWith(_disposables);
        
        ShowSendInfoCommand = ReactiveCommand.CreateFromObservable(ShowSendInfo)
            .DisposeWith(_disposables);
        
        CheckScannerCommand = ReactiveCommand.CreateFromObservable(CheckScanner)
            .DisposeWith(_disposables);
        
        CheckPrinterCommand = ReactiveCommand.CreateFromObservable(CheckPrinter)
            .DisposeWith(_disposables);
        
        SendTestMessageCommand = ReactiveCommand.CreateFromObservable(SendTestMessage)
            .DisposeWith(_disposables);

        // ReactiveCommand catches exceptions from its execution and publishes them on
        // ThrownExceptions. Each subscription below sends them to ErrorLog; without one,
        // ReactiveUI passes them to its default exception handler.
        CloseCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);

        LoadConfigCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);

        SaveConfigCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        ShowScannerInfoCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        ShowPrinterInfoCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        ShowSendInfoCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        CheckScannerCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        CheckPrinterCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        SendTestMessageCommand.ThrownExceptions
            .Subscribe(ErrorLog)
            .DisposeWith(_disposables);
        
        // The stored port name is selected even when it is not among the listed ports, since no
        // check is made here.
        Scanners = _deviceService.GetAccessComPorts();
        SelectedScanner = _config.SerialPortName;
        // Every check starts as not performed, and each status message is filled as well.
        SetStatus(StatusTarget.Scanner, StatusPanelState.NotPerformed);
        SetStatus(StatusTarget.Printer, StatusPanelState.NotPerformed);
        SetStatus(StatusTarget.Sender, StatusPanelState.NotPerformed);
    }

    /// <summary>
    /// Receives the exceptions published by every command's ThrownExceptions and logs each of them
    /// with one fixed message.
    /// </summary>
    private void ErrorLog(Exception ex)
    {
        _logger.WithoutSentry().Error(ex, "Executing command is failed.");
    }

    private bool CanSaveConfig(StatusPanelState printerState, StatusPanelState scannerState, StatusPanelState sendState)
    {
        return true;
    }
    
    /// <summary>
    /// Диспетчер для потока
    /// </summary>
    private System.Windows.Threading.Dispatcher Dispatcher =>
        (HostScreen as AppRouterScreen)?.View?.Dispatcher;

    /// <summary>
    /// Sends one fixed test push to the given number and returns whether it went out. A blank
    /// number or any failure is logged and yields false, and the exception text is written to
    /// SendStatusMessage.
    /// </summary>
    private bool SendMessage(string phoneNumber)
    {
        try
        {
            // Whitespace-only numbers count as missing. The exception thrown here is caught just
            // below, so the caller only sees false.
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                throw new NullReferenceException("Не указан номер телефона для теста");
            }

            // Ответ сервиса ждём вне потока окна, чтобы статус показывал, ушло ли сообщение
            return Task.Run(() => _pushWooshService.SendPush(phoneNumber, "Plugin servesticker", "It is testing message")).Result;
        }
        catch (Exception ex)
        {
            // Because the push result is read through Task.Result, a failure inside SendPush
            // arrives wrapped in an AggregateException, and that is what gets logged here.
            _logger.WithoutSentry().Error(ex, "Sending command is failed.");
            SendStatusMessage = ex.Message;
            return false;
        }
    }
    
    /// <summary>
    /// Passes the selected port name and the fixed value 115200 to the device service. A null name,
    /// possible when nothing is selected, is passed on as is. A true result marks the scanner check
    /// as Success.
    /// </summary>
    private bool TestScanner(string scannerName)
    {
        return _deviceService.IsPortAvailable(scannerName, 115200);
    }
    
    private bool TestPrinter()
    {
        try
        {
            var document = new Document
            {
                Markup = new XElement("doc",
                    new XAttribute("font", "f1"),
                    new XAttribute("align", "left"))
            };

            document.Markup.Add(new XElement("np"));

            document.Markup.Add(
                new XElement("split",
                    "Plugin servesticker,\r\n" +
                    "плагин для работы с этикетками")
            );
            
            _stickPrinterService.Print(null, document);
            // Success only means Print returned without throwing. Any exception while building or
            // printing is logged and returns false, which CheckPrinter turns into a Failed status.
            return true;
        }
        catch (Exception ex)
        {
            _logger.WithoutSentry().Error(ex, "Executing command is failed.");
            return false;
        }        
    }

    private IObservable<Unit> LoadConfig()
    {
        return Observable.Start(() =>
        {
            // Reads the configuration again, replacing the instance from the constructor, so a
            // later save starts from the stored values.
            _config = _configurationService.Load();
            // Logs the group names reported by the operation service, a different source from the
            // _productGroupService tree shown on screen.
            _logger.Information("Все продуктовые группы: {@ProdGroups}", _operationService.GetProductGroups().Select(x => x.Name).ToList()); 
            
            // Пометка из конфига
            var allowedIds = new HashSet<Guid>(_config.ProductGroups);
            // Overwrites Selected on every node of the master tree, children included. A group is
            // ticked exactly when its Id is in the stored list, so earlier unsaved ticks are
            // dropped. A null stored list makes the HashSet constructor throw, and the exception
            // ends up in ErrorLog.
            ApplyAllowedSelections(_originalGroups, allowedIds);

            // The list now holds the master nodes themselves, unfiltered whatever GroupSearchStr
            // holds. Ticks therefore write straight into _originalGroups until the next Refresh
            // swaps in copies.
            ProductGroupList.Clear();
            ProductGroupList.AddRange(_originalGroups);
        }, RxApp.MainThreadScheduler);
    }
    
    private IObservable<Unit> SaveConfig()
    {
        // A worker task blocks on Dispatcher.Invoke, so the whole save runs on the window thread
        // while the command waits. Saving needs HostScreen to be an AppRouterScreen with a View,
        // since Dispatcher is taken from it.
        return Observable.StartAsync(() =>
        {
            return Task.Factory.StartNew(() =>
            {
                // синхронный вызов в потоке окна
                Dispatcher.Invoke(() =>
                {
                    // First keeps the ticks made in the filtered view, then rebuilds with an empty
                    // filter. Groups hidden by the search return to the list and get collected
                    // too.
                    SyncSelectedToOriginal(ProductGroupList.Items);
                    Refresh(string.Empty);
                    
                    // An alias, not a copy: the edits below change _config as well.
                    var config = _config;
                    
                    // Сохранение выбранного сканера
                    config.SerialPortName = SelectedScanner;

                    // Сбор групп для сохранения
                    var allowedProductGroups = ProductGroupList.Items.Where(x => x.Selected).Select(x => x.Id).ToList();
                    // The line above takes the ticked top-level groups, and this loop adds ticked
                    // descendants. Example: A (ticked) holds B (not ticked), which holds C
                    // (ticked). The first step gives [A]; the loop visits B, skips it, descends
                    // and adds C, giving [A, C]. Children are collected whatever their parent's
                    // state.
                    foreach (var productGroup in ProductGroupList.Items)    
                    {
                        GetSelectedAllowedProductGroups(productGroup.Children, ref allowedProductGroups);
                    }
                    
                    config.ProductGroups = allowedProductGroups;
                    
                    // The confirmation and closing follow only a successful save. If Save throws,
                    // Dispatcher.Invoke rethrows the exception, both later steps are skipped, and
                    // the error reaches ErrorLog.
                    _configurationService.Save(config);
                    _dialogService.ShowNotification("НАСТРОЙКА ЗАВЕРШЕНА УСПЕШНО", 
                        "Теперь вы можете использовать возможности печати этикеток", "ЗАКРЫТЬ");
                    ((HostScreen as AppRouterScreen)?.View)?.Close();
                });
            });
        }, RxApp.MainThreadScheduler);
    }
    
    private IObservable<Unit> CheckScanner()
    {
        // Runs the port check on the UI thread and maps its result to Success or Failed.
        return Observable.Start(() =>
        {
            SetStatus(StatusTarget.Scanner, TestScanner(SelectedScanner) ? StatusPanelState.Success : StatusPanelState.Failed);
        }, RxApp.MainThreadScheduler);
    }
    
    private IObservable<Unit> CheckPrinter()
    {
        // Prints the test sticker on the UI thread, so the window waits for Print to return.
        return Observable.Start(() =>
        {
            SetStatus(StatusTarget.Printer, TestPrinter() ? StatusPanelState.Success : StatusPanelState.Failed);
        }, RxApp.MainThreadScheduler);
    }
    
    private IObservable<Unit> SendTestMessage()
    {
        // Uses TestPhoneNumber as typed. A blank number yields Failed without calling the push
        // service.
        return Observable.Start(() =>
        {
            SetStatus(StatusTarget.Sender, SendMessage(TestPhoneNumber) ? StatusPanelState.Success : StatusPanelState.Failed);
        }, RxApp.MainThreadScheduler);
    }

    /// Обертка для прерывания кнопки "ПОРТ СКАНЕРА"
    private IObservable<Unit> ShowScannerInfo()
    {
        // Only shows a help dialog on the UI thread and changes no state; the next two wrappers do
        // the same with other texts.
        return Observable.Start(() =>
        {
            // Вызов диалога
            _dialogService.ShowNotification("ПОРТ СКАНЕРА", "Выберите порт подключения сканера из списка доступных портов и нажмите кнопку “Проверка”, чтобы убедиться в успешности подключения устройства.", "ПОНЯТНО");
        }, RxApp.MainThreadScheduler);
    }
    
    /// Обертка для прерывания кнопки "НАСТРОЙКА ПРИНТЕРА"
    private IObservable<Unit> ShowPrinterInfo()
    {
        return Observable.Start(() =>
        {
            // Вызов диалога
            _dialogService.ShowNotification("НАСТРОЙКА ПРИНТЕРА", "Для проверки корректности работы принтера нажмите кнопку “Тестовая печать принтера”. Если печать не выполнилась, убедитесь, что принтер настроен в iikoOffice - при необходимости проверьте или обновите его параметры.", "ПОНЯТНО");
        }, RxApp.MainThreadScheduler);
    }
    
    /// Обертка для прерывания кнопки "НАСТРОЙКА ОТПРАВКИ ПУШ-СООБЩЕНИЙ"
    private IObservable<Unit> ShowSendInfo()
    {
        return Observable.Start(() =>
        {
            // Вызов диалога
            _dialogService.ShowNotification("НАСТРОЙКА ОТПРАВКИ ПУШ-СООБЩЕНИЙ", "Для проверки корректности отправки PUSH-сообщений введите номер телефона для тестовой отправки и нажмите кнопку “Отправить”. Если уведомление не было доставлено - обратитесь в техническую поддержку.", "ПОНЯТНО");
        }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// Selects which of the three state-and-message pairs SetStatus writes.
    /// </summary>
    private enum StatusTarget { Scanner, Printer, Sender }

    /// <summary>
    /// Writes state and matching text together so the panel's state and label stay in step.
    /// Example: (Printer, Failed) sets PrinterStatusState to Failed and PrinterStatusMessage to
    /// ОШИБКА. A state outside the three named ones gets an empty message.
    /// </summary>
    private void SetStatus(StatusTarget target, StatusPanelState state)
    {
        // Общий текст статуса
        var message = state switch
        {
            StatusPanelState.NotPerformed => "ПРОВЕРКА НЕ ВЫПОЛНЕНА",
            StatusPanelState.Success => "УСПЕШНО",
            StatusPanelState.Failed => "ОШИБКА",
            _ => ""
        };

        switch (target)
        {
            case StatusTarget.Scanner:
                ScannerStatusState = state;
                ScannerStatusMessage = message;
                break;
            case StatusTarget.Printer:
                PrinterStatusState = state;
                PrinterStatusMessage = message;
                break;
            case StatusTarget.Sender:
                SendStatusState = state;
                SendStatusMessage = message;
                break;
        }
    }
    
    private void Refresh(string searchStr)
    {
        // Clearing and refilling inside one Edit gives subscribers a single change set instead of
        // a clear followed by an add.
        ProductGroupList.Edit(list =>
        {
            list.Clear();

            // Top-level groups with no match anywhere in their subtree come back as null and are
            // dropped.
            var filtered = _originalGroups
                .Select(g => FilterWithSelection(g, searchStr))
                .Where(x => x != null)
                .ToList();

            list.AddRange(filtered);
        });
    }
    
    /// <summary>
    /// Фильтрация дерева категорий в зависимости от начальных данных
    /// </summary>
    private ProductGroupCheckboxModel FilterWithSelection(ProductGroupCheckboxModel original, string searchStr)
    {
        // Проверяем — подходит ли сам узел
        bool matches = original.Name?.IndexOf(searchStr, StringComparison.OrdinalIgnoreCase) >= 0;

        // Фильтруем детей и создаём новый список
        List<ProductGroupCheckboxModel> filteredChildren = original.Children?
            .Select(child => FilterWithSelection(child, searchStr))
            .Where(child => child != null)
            .ToList() ?? [];

        // Если текущий узел подходит или в нём есть подходящие дети — возвращаем отфильтрованную версию
        if (matches || filteredChildren.Any())
        {
            // Example with the search "cof": Drinks holding Coffee and Tea gives a copy of Drinks
            // whose only child is a copy of Coffee; matching is ordinal and ignores case. An empty
            // search matches every node with a non-null Name, while a node with a null Name stays
            // only when a descendant does. Later ticks on a copy stay on it until
            // SyncSelectedToOriginal runs.
            return new ProductGroupCheckboxModel
            {
                Id = original.Id,
                Name = original.Name,
                ParentId = original.ParentId,
                Selected = original.Selected,
                Children = new System.Collections.ObjectModel.ObservableCollection<ProductGroupCheckboxModel>(filteredChildren)
            };
        }

        // Иначе скрываем
        return null;
    }
    
    /// <summary>
    /// Сохранение пользовательских выборов
    /// </summary>
    private void SyncSelectedToOriginal(IEnumerable<ProductGroupCheckboxModel> list)
    {
        // Copies each shown node's tick onto the master node with the same Id, depth-first. A node
        // whose Id is not found is skipped. When the list holds master nodes, each node is copied
        // onto itself.
        foreach (var it in list)
        {
            // Each lookup walks the master tree in pre-order from the start, so if an Id occurs
            // twice only its first occurrence is updated.
            var orig = FindInOriginal(it.Id);
            if (orig != null)
                orig.Selected = it.Selected;

            if (it.Children != null)
                SyncSelectedToOriginal(it.Children);
        }
    }
    
    // Находим соответствующий узел в исходном дереве по Id
    private ProductGroupCheckboxModel FindInOriginal(Guid id)
    {
        return Flatten(_originalGroups).FirstOrDefault(x => x.Id == id);
    }
    
    // Вспомогательный метод для поиска
    private IEnumerable<ProductGroupCheckboxModel> Flatten(IEnumerable<ProductGroupCheckboxModel> items)
    {
        // Lazy pre-order walk: a parent is yielded before its children, and FirstOrDefault in
        // FindInOriginal stops the walk at the first hit.
        foreach (var item in items)
        {
            yield return item;
            if (item.Children != null)
            {
                foreach (var child in Flatten(item.Children))
                    yield return child;
            }
        }
    }
    
    private void ApplyAllowedSelections(IEnumerable<ProductGroupCheckboxModel> groups, HashSet<Guid> allowedIds)
    {
        // Sets rather than merges: every visited node is either ticked or cleared. A null or empty
        // child collection ends that branch.
        foreach (var g in groups)
        {
            // выбранные — в списке, иначе выключены
            g.Selected = allowedIds.Contains(g.Id);

            // рекурсивно для дочерних
            if (g.Children != null && g.Children.Count > 0)
                ApplyAllowedSelections(g.Children, allowedIds);
        }
    }
    
    /// <summary>
    /// Сбор пользовательских выборов из дерева категорий
    /// </summary>
    private void GetSelectedAllowedProductGroups(
        System.Collections.ObjectModel.ObservableCollection<ProductGroupCheckboxModel> group,
        ref List<Guid> allowedCategories)
    {
        // A node with null Children ends its branch. The same list is passed down, so every call
        // appends to it in pre-order.
        if (group is null)
            return;

        foreach (var g in group)
        {
            if (g.Selected)
            {
                allowedCategories.Add(g.Id);
            }

            GetSelectedAllowedProductGroups(g.Children, ref allowedCategories);
        }
    }

    /// <summary>
    /// Метод уничтожения
    /// </summary>
    public void Dispose()
    {
        // Releases the same subscriptions and commands as CloseCommand, but without closing the
        // view.
        _disposables?.Dispose();
    }
}
