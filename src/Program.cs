/*
 * Starts a single-instance Windows Forms viewer. Main takes a machine-wide mutex, installs
 * exception and exit handlers, subscribes a listener to result events, allocates a license,
 * optionally merges an appSettings section, then has InstanceProvider build the object graph and
 * runs the viewer window. InstanceProvider keeps every service in static properties. Bootstrap
 * needs a thread with a synchronization context and wires configuration, data access, presenter,
 * window and dialogs in a fixed order, then starts the initializables and keeps their disposables
 * for DeInitializeObjects at exit. Result events are turned into parameters by
 * MyDictionaryEventArgs.GetData and sent to a stored procedure through UnitOfWork and
 * StoredProcedureRepository.
 */
#define CODE_ANALYSIS
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Logging = TestdocViewer.Logging;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using WupiEngine;
using TestdocViewer.Resources;
using TestdocViewer.Services;
using TestdocViewer.Properties;
using TestdocViewer.Contracts;
using System.Threading;
using TestdocViewer.UIElements;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Views;
using TestdocViewer.RemoteAccess;
using TestdocViewer.Commands;
using IntactDataService.Parameters.Contracts;
using IntactDataService.RegistryParameters;
using Microsoft.Threading.Tasks;
using TestdocViewer.Views.UIElements;
using IntactDataService.Common;
using System.Collections.Generic;
using IntactDataService.Parameters.Contracts.Initialization;
using System.Data.SqlClient;
using System.Data;


namespace TestdocViewer
{
    /// <summary>
    /// Hand-written composition root: the services are held in static properties, the cached ones
    /// are created lazily at most once, and everything resolved through it shares those instances.
    /// </summary>
    static class InstanceProvider
    {
        /// <summary>
        /// Read when Bootstrap constructs Configuration, so it must be set before Bootstrap;
        /// changing it afterwards does not affect that Configuration.
        /// </summary>
        internal static bool HasArchiving { get; set; }
        /// <summary>
        /// Stays null until Bootstrap resolves the presenter, which builds the window; it is
        /// assigned only inside GetAnInstanceOf.
        /// </summary>
        internal static IViewerWindow ViewerWindow { get; private set; }

        /// <summary>
        /// Lets DeInitializeObjects do its work once, because both the ApplicationExit and the
        /// ProcessExit handlers call it.
        /// </summary>
        static bool Deinitialized { get; set; }
        private static IEventAggregator EventAggregator { get; set; }
        static ILayoutFeatures LayoutFeatures { get; set; }
        static IViewerPresenter ViewerPresenter { get; set; }
        static IApplicationService AppService { get; set; }
        static IMessageView MessageViewSaveQ { get; set; }
        static IMessageView NotificationView { get; set; }
        static IMessageView MessageViewCloseQ { get; set; }
        static IMessageView MessageViewNoResults { get; set; }
        static IMessageView MessageViewDelete { get; set; }
        static IMessageView MessageViewUserInfoNotification { get; set; }
        static IProfileEditor ProfileEditor { get; set; }
        static ICalibrationDialog CalibrationDialog { get; set; }
        static RemoteServer RemoteServerAccess { get; set; }
        static LanguageReader LanguageReader { get; set; }
        static IPrintModel PrintModel { get; set; }
        static IDrawPrintElement DrawElement { get; set; }
        static ILayerPanelCollection LayerCollection { get; set; }
        /// <summary>
        /// Holds the services built by CreateInitializables only until InitializeObjects has
        /// started them, after which it is set back to null.
        /// </summary>
        static IEnumerable<IInitializable> InitializableObjects { get; set; }
        /// <summary>
        /// Holds what each Initialize call returned, so DeInitializeObjects can dispose them at
        /// exit.
        /// </summary>
        static IEnumerable<IDisposable> DeinitializableObjects { get; set; }
        static IIntactDatabase DatabaseService { get; set; }
        static IIntactDataServiceAdapterFactory DataServiceAdapterFactory { get; set; }
        static IConfiguration Configuration { get; set; }
        static IEvaluationValidator EvaluationValidator { get; set; }
        static IImageStoreParameters ImageStoreParameters { get; set; }

        static InstanceProvider()
        {
            Deinitialized = false;
            EventAggregator = null;
            NotificationView = null;
            MessageViewSaveQ = null;
            HasArchiving = false;
        }
        

        /// <summary>
        /// Order matters: Configuration, EventAggregator and LayoutFeatures come first because
        /// everything below takes them, and the data services must exist before the presenter,
        /// whose window and application service use them.
        /// </summary>
        public static void Bootstrap()
        {
            // Main creates a Form just before calling this, which gives the UI thread the context
            // checked here.
            if (SynchronizationContext.Current == null)
                throw new ArgumentNullException("SynchronizationContext.Current");

            Configuration = new Configuration(HasArchiving);
            EventAggregator = new EventAggregator();
            LayoutFeatures = new LayoutFeatures(Configuration);

            try
            {
                // If reading the image store parameters or building the factory with them throws,
                // the catch below falls back to FileStream access with an empty image folder.
                ImageStoreParameters = new ImageStoreParameters(Configuration.DbName);
                BootstrapServiceAdapterFactory(ImageStoreParameters.UseFilestream, ImageStoreParameters.ImageFolder);
            }
            catch (Exception)
            {
                // This second attempt can still throw, for an unsupported connect type, and that
                // exception leaves Bootstrap.
                BootstrapServiceAdapterFactory(true, "");
            }

            DatabaseService = new DatabaseService(DataServiceAdapterFactory);
            LanguageReader = new LanguageReader();
            RemoteServerAccess = ObjectFactory.CreateRemoteServerAccess(EventAggregator);

            // Resolving the presenter builds the window, and that creates AppService.
            // CreateInitializables must come after this, because the barcode-and-reason controller
            // is handed AppService and would otherwise receive null.
            ViewerPresenter = GetAnInstanceOf<IViewerPresenter>();

            CreateInitializables();

            InitializeObjects();
        }

        /// <summary>
        /// Maps the flag to FileStream (true) or DataLink (false). Only the Direct connection uses
        /// the mode and the folder; Remote ignores both.
        /// </summary>
        private static void BootstrapServiceAdapterFactory(bool useFilestream, string imageFolder)
        {
            var imageDataAccessMode = useFilestream ? eImageDataAccessMode.FileStream : eImageDataAccessMode.DataLink;

            switch (Configuration.DBConnectType)
            {
                case eDBConnectType.Direct:
                    DataServiceAdapterFactory = new IntactLocalDataServiceAdapterFactory(imageDataAccessMode, imageFolder);
                    break;

                case eDBConnectType.Remote:
                    DataServiceAdapterFactory = new IntactRemoteDataServiceAdapterFactory();
                    break;

                default:
                    // Any connect type other than Direct or Remote stops bootstrapping with
                    // NotImplementedException.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds the set of background services. At most one change detector is added, chosen by
        /// ResultListUpdateType, plus the initial list provider and one toolbar controller. For
        /// example, PeriodicallyAddOnly with BarcodeAndReason gives three objects, and an update
        /// type outside the three listed gives only two.
        /// </summary>
        private static void CreateInitializables()
        {
            var initialized = new HashSet<IInitializable>();
            if (Configuration.ResultListUpdateType == eResultListUpdateType.PeriodicallyAddOnly)
                initialized.Add(new PeriodicTestCompletionDetector(EventAggregator, DatabaseService, Configuration));
            else if (Configuration.ResultListUpdateType == eResultListUpdateType.PeriodicallyAddAndDel)
                initialized.Add(new PeriodicTestStockChangeDetector(EventAggregator, DatabaseService, Configuration));
            else if (Configuration.ResultListUpdateType == eResultListUpdateType.RemoteAddOnly)
                initialized.Add(new PassiveTestCompletionDetector(EventAggregator, DatabaseService, Configuration));

            initialized.Add(new InitialTestListProvider(EventAggregator, Configuration, DatabaseService));

            // This choice matches the evaluation validator picked in GetAnInstanceOf, so toolbar
            // state and evaluation checks use the same input rule.
            if (Configuration.InputValidationType == eInputValidationType.BarcodeAndReason)
                initialized.Add(new ReasonBCToolbarButtonStateController(EventAggregator, AppService, Configuration));
            else
                initialized.Add(new DefaultToolbarButtonStateController(EventAggregator, Configuration));

            InitializableObjects = initialized;
        }

        /// <summary>
        /// Starts each service and keeps the handle it returns. If one Initialize throws, the
        /// exception leaves Bootstrap and the remaining services are not started.
        /// </summary>
        private static void InitializeObjects()
        {
            var deinit = new HashSet<IDisposable>();
            // Because the handles go into a HashSet, a handle returned twice is kept once and so
            // disposed once.
            foreach (var obj in InitializableObjects)
                deinit.Add(obj.Initialize());

            InitializableObjects = null; // we dont need it anymore
            DeinitializableObjects = deinit;
        }

        /// <summary>
        /// Each resource is released in its own try block, so one failure is logged as a warning
        /// without stopping the others.
        /// </summary>
        public static void DeInitializeObjects()
        {
            if (!Deinitialized)
            {
                try
                {
                    // DeinitializableObjects is null when Bootstrap never reached
                    // InitializeObjects or when the handles were already disposed.
                    if (DeinitializableObjects != null)
                        foreach (var accessor in DeinitializableObjects)
                            accessor.Dispose();

                    // Reached only if every handle disposed without error. A throwing Dispose
                    // skips the rest of the set, and because Deinitialized is still set below,
                    // they are never retried.
                    DeinitializableObjects = null;
                }
                catch (Exception e)
                {
                    Logger.Log.AddWarning(e.ToString());
                }

                try
                {
                    // RemoteServerAccess is null if Bootstrap failed before creating it; the
                    // resulting exception is caught and logged like any other.
                    RemoteServerAccess.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Log.AddWarning(e.ToString());
                }

                // Dispose PrintElements
                try
                {
                    if (PrintModel is IDisposable)
                        (PrintModel as IDisposable).Dispose();
                }
                catch (Exception e)
                {
                    Logger.Log.AddWarning(e.ToString());
                }

                // Languagereader
                try
                {
                    if (LanguageReader != null)
                        LanguageReader.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Log.AddWarning(e.ToString());
                }

                // Set even when some steps above failed, so a second exit event does nothing.
                Deinitialized = true;
            }
        }

        /// <summary>
        /// Creates each dialog only on its first call, so the calls from both the presenter and the
        /// window branch of GetAnInstanceOf are harmless. Headers are set once here from the
        /// current title; unlike the window header, they are not refreshed when the language
        /// changes.
        /// </summary>
        static void CreateInteractions()
        {
            if (NotificationView == null)
            {
                NotificationView = ObjectFactory.SupplyClassifyNotificationView(LayoutFeatures, LanguageReader);
                NotificationView.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }

            if (MessageViewSaveQ == null)
            {
                MessageViewSaveQ = ObjectFactory.SupplyMessageView(LayoutFeatures, LanguageReader, "IDMSGSAVEQ");
                MessageViewSaveQ.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }

            if (MessageViewCloseQ == null)
            {
                MessageViewCloseQ = ObjectFactory.SupplyMessageView(LayoutFeatures, LanguageReader, "IDMSGCLOSEQ");
                MessageViewCloseQ.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }


            if (MessageViewUserInfoNotification == null)
            {
                MessageViewUserInfoNotification = ObjectFactory.SupplyUserInfoNotification(LayoutFeatures, LanguageReader);
                MessageViewUserInfoNotification.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }

            if (MessageViewNoResults == null)
            {
                MessageViewNoResults = ObjectFactory.SupplyNoResultsNotificationView(LayoutFeatures, LanguageReader);
                MessageViewNoResults.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }

            // The profile editor and the calibration dialog get no header here, only a parent
            // later.
            if (ProfileEditor == null)
            {
                ProfileEditor = ObjectFactory.SupplyProfileEditor(LanguageReader, LayoutFeatures);
            }
            if (CalibrationDialog == null)
            {
                CalibrationDialog = ObjectFactory.SupplyCalibrationDialog(LanguageReader, LayoutFeatures);
            }
            if (MessageViewDelete == null)
            {
                MessageViewDelete = ObjectFactory.SupplyMessageView(LayoutFeatures, LanguageReader, "IDMSGDELETEQ");
                MessageViewDelete.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
            }
        }

        /// <summary>
        /// Needs CreateInteractions to have run first, or the null dialogs throw here. The "as
        /// Form" cast gives each dialog a null parent if the window is not a Form.
        /// </summary>
        private static void SetInteractionsParent()
        {
            MessageViewUserInfoNotification.ViewParentHandle = ViewerWindow as Form;
            MessageViewSaveQ.ViewParentHandle = ViewerWindow as Form;
            MessageViewCloseQ.ViewParentHandle = ViewerWindow as Form;
            MessageViewNoResults.ViewParentHandle = ViewerWindow as Form;
            MessageViewDelete.ViewParentHandle = ViewerWindow as Form;
            NotificationView.ViewParentHandle = ViewerWindow as Form;
            ProfileEditor.ViewParentHandle = ViewerWindow as Form;
            CalibrationDialog.ViewParentHandle = ViewerWindow as Form;
        }

        /// <summary>
        /// Dispatches on the exact requested type. IViewerWindow, IApplicationService and
        /// IViewerPresenter are built on first request and cached; any other type returns
        /// default(T), which is null for interfaces. The presenter branch recurses into the window
        /// branch, which recurses into the application service branch.
        /// </summary>
        static T GetAnInstanceOf<T>()
        {
            var type = typeof(T);

            if (type == typeof(IViewerWindow))
            {
                if (ViewerWindow == null)
                {
                    DrawElement = new DrawPrintElement();

                    // Exact, case-sensitive match: only "LEFT" sets anchorLeft; any other value
                    // leaves it false.
                    var anchorLeft = LanguageReader.SelectAnchor() == "LEFT";

                    // The dialogs must exist before the panels and the window below, which take
                    // several of them.
                    CreateInteractions();
                    // Creates the shared MainService here, so the presenter branch later gets this
                    // same instance.
                    AppService = GetAnInstanceOf<IApplicationService>();

                    if (Configuration.InputValidationType == eInputValidationType.BarcodeAndReason)
                        EvaluationValidator = new ReasonToolbarEvalButtonValidator(EventAggregator, AppService, LanguageReader);
                    else
                        EvaluationValidator = new DefaultToolbarEvalButtonValidator();

                    // This chart pair goes only to PrintModel. The window receives a second pair,
                    // created inside its constructor call.
                    var chartMatrix = ObjectFactory.SupplyChartMatrix(EventAggregator, LayoutFeatures, AppService, LanguageReader);
                    var chartGraph = ObjectFactory.SupplyChartGraph(EventAggregator, LayoutFeatures, AppService, LanguageReader);
                    // Kept in a static property because the presenter branch hands it to
                    // StoreDataCommand, and because the window constructor needs it cast to
                    // LayerPanelCollection.
                    LayerCollection = ObjectFactory.SupplySpecialWheelPanelCollection(EventAggregator, LayoutFeatures, AppService, LanguageReader, Configuration, CalibrationDialog);
                    var userInfoPanels = ObjectFactory.SupplyUserInfoPanels(EventAggregator, LayoutFeatures, LanguageReader, AppService, MessageViewSaveQ, LayerCollection, Configuration);
                    var queryPanels = ObjectFactory.SupplyQueryPanels(EventAggregator, LayoutFeatures, LanguageReader, AppService, MessageViewSaveQ, MessageViewNoResults, LayerCollection);
                    var machParPanels = ObjectFactory.SupplyMachineParamPanels(EventAggregator, LayoutFeatures, Configuration, LanguageReader, AppService, LayerCollection);

                    PrintModel = new PrintModel(AppService, Configuration, LanguageReader, DrawElement, LayerCollection, userInfoPanels, chartMatrix, chartGraph);

                    // ComboBoxes gives the combo-box navigation panel; every other style gives the
                    // tabbed one.
                    var navigationPanels = (Configuration.NavigationStyle == eNavigationStyle.ComboBoxes) ?
                        ObjectFactory.SupplyNavigationPanel(EventAggregator, LayoutFeatures, Configuration, LanguageReader, AppService)
                        : ObjectFactory.SupplyTabbedNavigationPanel(EventAggregator, LayoutFeatures, Configuration, LanguageReader, AppService);

                    // The casts assume the factory returned a LayerPanelCollection and a Label;
                    // anything else throws InvalidCastException during bootstrap.
                    ViewerWindow = new ViewerWindow(LanguageReader, EventAggregator, Configuration, LayoutFeatures,
                        ObjectFactory.SupplyToolbarButtons(EventAggregator, LayoutFeatures, AppService, Configuration, LanguageReader, MessageViewSaveQ,
                        MessageViewDelete, ProfileEditor, PrintModel, LayerCollection, EvaluationValidator),
                        navigationPanels,
                        userInfoPanels, queryPanels,
                        ObjectFactory.SupplySearchPanel(EventAggregator, Configuration, LanguageReader), machParPanels,
                        (LayerPanelCollection)LayerCollection, ObjectFactory.SupplyLanguageButton(LanguageReader),
                        (Label)ObjectFactory.SupplyLabelForMarkedRegions(EventAggregator, LanguageReader, AppService),
                        ObjectFactory.SupplyChartMatrix(EventAggregator, LayoutFeatures, AppService, LanguageReader),
                        ObjectFactory.SupplyChartGraph(EventAggregator, LayoutFeatures, AppService, LanguageReader),
                        anchorLeft,
                        MessageViewCloseQ,
                        MessageViewSaveQ
                    );
                }

                // Runs on every request for the window, not only when it is first built. Each
                // request resets the header, subscribes one more LanguageChanged handler and
                // reassigns the dialog parents.
                ViewerWindow.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);
                // Rebuilds the title on each language change, so the caption follows the selected
                // language.
                LanguageReader.LanguageChanged += (obj, evtargs) => ViewerWindow.Header = ObjectFactory.SupplyViewerTitle(LanguageReader);

                SetInteractionsParent();

                return (T)ViewerWindow;
            }
            else if (type == typeof(IApplicationService))
            {
                // Lazily created. The window branch normally creates it first, since it is called
                // from there before any direct request.
                if (AppService == null)
                    AppService = new MainService(EventAggregator, Configuration, DatabaseService);

                return (T)AppService;
            }
            else if (type == typeof(IViewerPresenter))
            {
                // CreateInteractions runs first so the message views exist. Requesting the window
                // then builds the whole view graph, including LayerCollection, which
                // StoreDataCommand below needs.
                if (ViewerPresenter == null)
                {
                    CreateInteractions();

                    var viewerWindow = GetAnInstanceOf<IViewerWindow>();
                    // Returns the instance already created while the window was built, so the
                    // presenter and the window share one application service.
                    var appService = GetAnInstanceOf<IApplicationService>();

                    ViewerPresenter = new ViewerPresenter(viewerWindow, appService, NotificationView, MessageViewSaveQ, MessageViewCloseQ,
                        MessageViewUserInfoNotification, MessageViewNoResults, MessageViewDelete, ProfileEditor,
                        new StoreDataCommand(appService, MessageViewSaveQ, LayerCollection), LanguageReader);
                }

                return (T)ViewerPresenter;
            }
            return default(T);
        }
    }
    static class Program
    {
        private const int universalId = 1;
        private const int licenseId = 2;
        private const int archivingId = 3;
        /// <summary>
        /// Used only to name the single-instance mutex. The Global\ prefix puts the name in the
        /// machine-wide namespace, so a second session on the same machine is blocked too.
        /// </summary>
        private const string appGuid = "148502BE-5ACF-4298-AEFB-C898B999C7B1";


        
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The using block disposes the mutex after the window closes or startup fails, freeing
            // the name for the next start.
            using (var mutex = new System.Threading.Mutex(false, @"Global\" + appGuid))
            {
                // A zero timeout makes this a non-blocking check: it returns false at once if
                // another process holds the mutex.
                if (!mutex.WaitOne(0, false))
                {
                    MessageBox.Show("This application can't be started multiple times");
                    return;
                }
                try
                {
                    // This is placed before any form is created because Windows Forms only accepts
                    // this setting until then. With CatchException, UI-thread exceptions go to the
                    // ThreadException handler instead of the default error dialog.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                    Application.ThreadException += Application_UnhandledException;
                    // Covers exceptions from non-UI threads, which ThreadException does not see.
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    // Both this and the ProcessExit handler below call DeInitializeObjects; its
                    // flag turns the second call into a no-op.
                    Application.ApplicationExit += Application_ApplicationExit;

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

                    Logger.Log.AddInformation("New Session");
                    
                    /***************inizializzo l'oggetto per ricevere gli eventi********* */
                    var eventListener = new EventListener();

                    /*****effettuo la sottoscrizione all'evento */
                    ObjectFactory.MyEventTestEvent += eventListener.OnResultChange;

                    // Short-circuit order: licenseId is tried first and universalId only if that
                    // fails. Startup stops only when neither can be allocated.
                    if (!Wupi.AllocateLicense(licenseId) && !Wupi.AllocateLicense(universalId))
                    {
                        MessageBox.Show("Codemeter dongle unplugged!");
                        return;
                    }

                    // Set before Bootstrap, so the Configuration it builds always sees true.
                    InstanceProvider.HasArchiving = true;

                    // An optional first argument names the appSettings section to switch to.
                    if (args.Length > 0)
                        SwitchAppSettings(args[0]);

                    // Constructing a Windows Forms control installs the Forms synchronization
                    // context on this thread, which satisfies the check at the start of Bootstrap.
                    var nascondi = new Form();
                    InstanceProvider.Bootstrap();

                    // Blocks until the viewer window closes; the window must be a Form for this
                    // cast.
                    Application.Run((Form)InstanceProvider.ViewerWindow);

                    // Both ids are freed even when only one was allocated. This is reached only
                    // when Run returns normally, not after an exception.
                    Wupi.FreeLicense(licenseId);
                    Wupi.FreeLicense(universalId);
                }
                catch (Exception e)
                {
                    // Startup and run failures are shown to the user and logged, after which Main
                    // returns and the mutex is released.
                    MessageBox.Show(e.ToString());
                    Logger.Log.AddCritical("main: catch");
                    Logger.Log.AddCritical(e.ToString());
                }
            }
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            InstanceProvider.DeInitializeObjects();
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            InstanceProvider.DeInitializeObjects();
        }

        /// <summary>
        /// Logs the exception and its direct inner exception, then ends the process with exit code
        /// -1, so neither handler that calls this ever returns.
        /// </summary>
        static void UnhandledException(Exception exception)
        {
            var error = exception.ToString();
            Logger.Log.AddCritical(exception.ToString());
            if (exception.InnerException != null)
            {
                Logger.Log.AddCritical(exception.InnerException.ToString());
                error = error + "\n" + exception.InnerException.ToString();
            }

            Environment.Exit(-1);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log.AddCritical("CurrentDomain_UnhandledException");
            // Casts ExceptionObject to Exception before logging it.
            UnhandledException((Exception)e.ExceptionObject);
        }


        static void Application_UnhandledException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Logger.Log.AddCritical("Application_UnhandledException");
            UnhandledException(e.Exception);
        }

        /// <summary>
        /// Copies every key of the named section into the executable's appSettings, overwriting
        /// differing values and adding missing keys. Keys found only in appSettings are left
        /// unchanged. For example, a section with A=1 and B=2 over appSettings A=1 adds only B and
        /// saves once.
        /// </summary>
        private static void SwitchAppSettings(string settingsName)
        {
            // GetSection returns null if no section of that name exists, and the loop then throws
            // inside Main's try, which reports it.
            NameValueCollection appSettings = (NameValueCollection)ConfigurationManager.GetSection(settingsName);
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var keys = config.AppSettings.Settings.AllKeys;
            var valuesChanged = false;
            foreach (var key in appSettings.AllKeys)
            {
                if (keys.Contains(key))
                {
                    if (appSettings[key] != config.AppSettings.Settings[key].Value)
                    {
                        config.AppSettings.Settings[key].Value = appSettings[key];
                        valuesChanged = true;
                    }
                }
                else
                {
                    config.AppSettings.Settings.Add(key, appSettings[key]);
                    valuesChanged = true;
                }
            }

            if (valuesChanged)
            {
                // The file is written only when something actually changed; Modified mode saves
                // only the changed settings.
                config.Save(ConfigurationSaveMode.Modified);
            }

            // Forces later reads of ConfigurationManager.AppSettings, including the ones in
            // EventListener, to reload from the file instead of the cached copy.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
    /*******definisco la classe per la gestione degli eventi * gli eventi ricevuti vengono gestiti qui*/
    class EventListener
    {
        /// <summary>
        /// Raised through ObjectFactory.MyEventTestEvent, which Main subscribes it to. It turns the
        /// event data into six procedure parameters and sends them in one call. The event must
        /// carry both "Result" and "Evaluation"; otherwise GetData leaves a key out and the
        /// dictionary lookups below throw KeyNotFoundException.
        /// </summary>
        public void OnResultChange(object sender, MyDictionaryEventArgs eVent)
        {

            // The value 3000 is passed as the box's auto-close timeout.
            AutoClosingMessageBox.Show("Invio Risusltato a Store Procedure. Attendi responso", "Messaggio Automatico", 3000);

            /****Gli eventi vengono formattati per essere passati ad una store procedure */
            /*****costruisco la connectionString con i parametri di DB****/
            Logger.Log.AddInformation("DEBUG: OnResultChange. Creo La Connection String");

            /*****formatto i dati dell'evento */
            var returned = eVent.GetData();

            /*********definisco la stringa di connessione */
            var ip_address = System.Configuration.ConfigurationManager.AppSettings["ipAddres"];
            // Settings are read on every event, so values merged by SwitchAppSettings or changed
            // on disk apply to the next result.
            var dbName = System.Configuration.ConfigurationManager.AppSettings["dbNameStored"];
            var userDB = System.Configuration.ConfigurationManager.AppSettings["dbUserName"];
            var passwordDB = System.Configuration.ConfigurationManager.AppSettings["dbUserPassword"];

            // The logged copy on the next line repeats this string without the password part.
            var connectionString = "Server=" + ip_address + ";Database=" + dbName + ";User Id=" + userDB + ";Password=" + passwordDB + ";";

            /******rappresenta ciò che sarà inviato alla store procedure come paramentro****/
            Logger.Log.AddInformation("DEBUG: Connetion string=> " + "Server=" + ip_address + ";Database=" + dbName + ";User Id=" + userDB + ";");
            var ppCode = System.Configuration.ConfigurationManager.AppSettings["ppCode"];
            var mchCode = System.Configuration.ConfigurationManager.AppSettings["mchCode"];

            // Set by GetData from the first user info, or "ND" when the test has none.
            var barcode = returned["Barcode"];
            //******rappresenta ciò che sarà inviato alla store procedure come paramentro****/
            var timestamp = DateTime.UtcNow;
            //******rappresenta ciò che sarà inviato alla store procedure come paramentro****/
            var result = returned["Evaluation"];
            //******rappresenta ciò che sarà inviato alla store procedure come paramentro****/
            var resultDetails = returned["Evaluation"] + ". Non ci sono info aggiuntive al momento";
            /**********************LOG DI DEBUG*************************/
            Logger.Log.AddInformation("DEBUG: Parametri passati =>  Barcode: " + barcode + " TimeStamp: " + timestamp.ToString() + " pp_code: " + ppCode + " mch_code: " + mchCode + " Result: " + result + " ResultDetails: " + resultDetails);

            /*********invio il messaggio alla store procedure */
            using (var unitOfWork = new UnitOfWork(connectionString))
            {
                // "dbStoredName" holds the procedure name and is a different key from
                // "dbNameStored", the database name used above.
                var spName = System.Configuration.ConfigurationManager.AppSettings["dbStoredName"];
                // These names must match the procedure's parameter names, because the command is
                // sent as a stored procedure call with these parameters.
                var parameters = new SqlParameter[]
                {
                    new SqlParameter("@Barcode", barcode),
                    new SqlParameter("@TimeStamp", timestamp),
                    new SqlParameter("@pp_code",ppCode),
                    new SqlParameter("@mch_code", mchCode),
                    new SqlParameter("@Result", result),
                    new SqlParameter("@ResultDetails", resultDetails)
                };
                // Database failures are caught inside the repository. Exceptions from GetData or
                // the lookups above instead reach the code that raised the event.
                unitOfWork.ExecuteProcedure(spName, parameters);
            }
        }
    }
    /// <summary>
    /// Event payload kept as a string-keyed bag; GetData knows the "Result" and "Evaluation" keys.
    /// </summary>
    public class MyDictionaryEventArgs : EventArgs
    {
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public object this[string key]
        {
            // A missing key reads as null instead of throwing; the setter adds a key or overwrites
            // it.
            get { return _data.ContainsKey(key) ? _data[key] : null; }
            set { _data[key] = value; }
        }

        /// <summary>
        /// Flattens the payload into strings. With two or more user infos, Barcode comes from the
        /// first, and TestID and SceltaAt come from the second; any further ones are ignored. With
        /// one, Barcode comes from it and the other two become "ND". With none, all three become
        /// "ND". Keys whose source entry is absent are left out.
        /// </summary>
        public Dictionary<string, string> GetData()
        {
            var returned = new Dictionary<string, string>();
            object result;
            object eval;

            if (_data.TryGetValue("Result", out result))
            {
                // The "Result" entry must be an IntactDataService.Common.Test, or this cast throws
                // InvalidCastException.
                var test = (IntactDataService.Common.Test)result;
                if (test.UserInfos.Count()>1)
                {
                    returned["Barcode"] = test.UserInfos[0].Value;
                    returned["TestID"] = test.UserInfos[1].TestId.ToString();
                    returned["SceltaAt"] = test.UserInfos[1].Value.ToString();
                }
                else
                {
                    // With no user infos at all, the barcode becomes "ND" too.
                    returned["Barcode"] = test.UserInfos.Count() > 0 ? test.UserInfos[0].Value : "ND";
                    returned["TestID"] = "ND";
                    returned["SceltaAt"] = "ND";
                }

                // The two checks below only log the one-entry and empty cases; the values are
                // already filled in above.
                if (test.UserInfos.Count() == 1)
                {
                    Logger.Log.AddInformation("DEBUG: MyDictionaryEventArgs.GetData() UserInfos[1] is null");
                }
                
                if (test.UserInfos.Count() < 1)
                {
                    Logger.Log.AddInformation("DEBUG: MyDictionaryEventArgs.GetData() UserInfos and  is null");
                }
            }
               

            if (_data.TryGetValue("Evaluation", out eval))
            {
                // A null Evaluation value throws here, because ToString is called on it.
                returned["Evaluation"] = eval.ToString();
                Logger.Log.AddInformation("DEBUG: returned[Evaluation] " + returned["Evaluation"]);
            }
                

            return returned;
        }
    }
    /// <summary>
    /// Wraps one SqlConnection for stored procedure calls. The connection is opened on the first
    /// call, reused for later calls and closed on Dispose.
    /// </summary>
    internal class StoredProcedureRepository:IDisposable
    {
        private readonly string _connectionString;
        private SqlConnection _connection;

        public StoredProcedureRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates and opens the connection only on the first call; later calls reuse the same
        /// object.
        /// </summary>
        private void OpenConnection()
        {
            if (_connection == null)
            {
                _connection = new SqlConnection(_connectionString);
                _connection.Open();
            }
        }

        private void CloseConnection()
        {
            // The Open check makes Close a no-op when no call was made or the connection is no
            // longer open.
            if (_connection != null && _connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Any failure, including opening the connection, is logged, shown in two message boxes and
        /// swallowed; the caller never learns the call failed.
        /// </summary>
        public void ExecuteProcedure(string procedureName, SqlParameter[] parameters)
        {
            try
            {
                OpenConnection();
                using (var command = new SqlCommand(procedureName, _connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddRange(parameters);

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Logger.Log.AddCritical(e.ToString());
                MessageBox.Show("Errore durante l'esecuzione della stored procedure");
                MessageBox.Show("Dettagli: " + e.Message);
            }
        }
        public void Dispose()
        {
            CloseConnection();
        }
    }
    /// <summary>
    /// Gives each unit its own repository, so each unit uses its own connection. Nothing connects
    /// until ExecuteProcedure is called, and disposing the unit closes that connection.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        private readonly StoredProcedureRepository _repository;

        public UnitOfWork(string connectionString)
        {
            _repository = new StoredProcedureRepository(connectionString);
        }
             

        public void ExecuteProcedure(string procedureName, SqlParameter[] parameters)
        {
            _repository.ExecuteProcedure(procedureName, parameters);
        }
        public void Dispose()
        {
            _repository.Dispose();
        }
    }
    /// <summary>
    /// One trace logger named "testdocviewer", shared by every class here through Log.
    /// </summary>
    public static class Logger
    {
        private static TestdocViewer.Contracts.ILogger _logger;

        static Logger()
        {
            // Runs once, on the first access to Logger.Log, so logging works before Bootstrap and
            // during exit.
            _logger = Logging.LoggerFactory.CreateTraceLogger("testdocviewer");
        }

        public static TestdocViewer.Contracts.ILogger Log
        {
            get
            {
                return _logger;
            }
        }
    }
}
