using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using TestdocViewer.Contracts;
using TestdocViewer.Logging;

namespace TestdocViewer
{
    /// <summary>
    /// Reads every setting once, in the constructor, from the appSettings section. Values are fixed
    /// afterwards, since every setter is private.
    /// </summary>
    class Configuration : IConfiguration
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Configuration( bool hasArchiving )
        {
            HasArchiving = hasArchiving;

            // If evaluation is active, the TestdocViewer will export the shown tests to a .zip file, according to the
            // zip file pattern set in ExportFilePattern (standard: %P_%Y-%M-%D_%h_%t_%U_%x.zip)
            CompressOnEval = GetSettingValueBool("CompressOnEval");
            // The "2" settings may be absent from older config files; a missing key gives true
            // here, while a value other than TRUE/FALSE still throws.
            try
            {
                CompressOnEval2 = GetSettingValueBool("CompressOnEval2");
            }
            catch (SettingsPropertyNotFoundException)
            {
                CompressOnEval2 = true;
            }

            // The quality of the .zip images in percentage (recommended 15, low quality)
            // Achtung: Integer! 100 = 100% 0 = 0%
            if (long.TryParse(GetSettingValue("CompressionQuality"), out long compressionQuality))
            {
                CompressionQuality = compressionQuality;
            }
            else
            {
                CompressionQuality = 15;
            }

            // Both a missing key and a non-numeric value give 100 here.
            try
            {
                if (long.TryParse(GetSettingValue("CompressionQuality2"), out long compressionQuality2))
                {
                    CompressionQuality2 = compressionQuality2;
                }
                else
                {
                    CompressionQuality2 = 100;
                }
            }
            catch (SettingsPropertyNotFoundException)
            {
                CompressionQuality2 = 100;
            }

            // The timeout in milliseconds to check for new tests during evaluation (unused in archiving mode)
            if (int.TryParse(GetSettingValue("PollingTimeout"), out int milliseconds))
            {
                PollingTimeout = TimeSpan.FromMilliseconds(milliseconds);
            }
            else
            {
                PollingTimeout = TimeSpan.FromMilliseconds(10000);
            }

            // The display order in the result list panel
            // RECENTFIRST - "Most recent result at top",
            // OLDESTFIRST - "First eval'ed at top",
            // NONEVALOLDFIRST - "Non-eval'ed files first").
            switch (GetEnumSettingValue("ResultListOrder"))
            {
                case "RECENTFIRST":
                    ResultListOrder = eResultListOrder.RecentFirst;
                    break;
                case "OLDESTFIRST":
                    ResultListOrder = eResultListOrder.OldestFirst;
                    break;
                case "NONEVALOLDFIRST":
                    ResultListOrder = eResultListOrder.NonEvalOldFirst;
                    break;
                default:
                    // Unknown or misspelled values log a warning and use the enum's zero value,
                    // whatever member that is.
                    LogEnumWarning("ResultListOrder", default(eResultListOrder).ToString());
                    ResultListOrder = default(eResultListOrder);
                    break;
            }

            // Maximum number of results/tests displayed in the result list when not evaluating
            if (int.TryParse(GetSettingValue("MaxNrOfTests"), out int maxNrOfTests))
            {
                MaxNrOfTests = maxNrOfTests;
            }
            else
            {
                MaxNrOfTests = 1000;
            }

            // Defines where the Viewer connects to the database ("DIRECT" or "REMOTE")
            switch (GetEnumSettingValue("DBConnectType"))
            {
                case "DIRECT":
                    DBConnectType = eDBConnectType.Direct;
                    break;
                case "REMOTE":
                    DBConnectType = eDBConnectType.Remote;
                    break;
                default:
                    LogEnumWarning("DBConnectType", default(eDBConnectType).ToString());
                    DBConnectType = default(eDBConnectType);
                    break;
            }

            // Minimize Viewer when evaluating a Test
            MinimizeOnEval = GetSettingValueBool("MinimizeOnEval");

            // The folders on the harddisk to store "good" tires
            // If there is a second string separate them by ';'
            // In Ex Archive Mode, Good and Bad may have no second option
            // In Ex Archive Mode, Doubt and NoEval must have a second directory for verification on the other server

            FolderGood = GetSettingValue("FolderGood");
            // The required folders throw if missing; the "2" folders are optional and stay null
            // when absent.
            FolderBad = GetSettingValue("FolderBad");
            FolderDoubt = GetSettingValue("FolderDoubt");
            FolderNoEval = GetSettingValue("FolderNoEval");

            FolderGood2 = GetSettingValueOrNull("FolderGood2");
            FolderBad2 = GetSettingValueOrNull("FolderBad2");
            FolderDoubt2 = GetSettingValueOrNull("FolderDoubt2");
            FolderNoEval2 = GetSettingValueOrNull("FolderNoEval2");

            //What to do when a tire gets evaluated
            //NONE:           nothing
            //EXPORT:         export the tire to given location
            //EXPORTANDDELETE:export the tire to given location and delete the source file
            switch (GetEnumSettingValue("OnEvalExportMode"))
            {
                case "NONE":
                    OnEvalExportMode = eExportMode.None;
                    break;
                case "EXPORT":
                    OnEvalExportMode = eExportMode.Export;
                    break;
                case "EXPORTANDDELETE":
                    OnEvalExportMode = eExportMode.ExportAndDelete;
                    break;
                default:
                    // This default is named explicitly, so it does not depend on the enum's member
                    // order.
                    LogEnumWarning("OnEvalExportMode", eExportMode.None.ToString());
                    OnEvalExportMode = eExportMode.None;
                    break;
            }

            // Show only new, never-evaluated results in ResultList
            switch (GetEnumSettingValue("ShowNonEvalOnly"))
            {
                // TRUE/FALSE are matched as enum text here, not through GetSettingValueBool, so
                // any other text falls back to AskUser instead of throwing.
                case "TRUE":
                    ShowNonEvalOnly = eShowNonEvalOnlyType.ShowOnlyNonEval;
                    break;
                case "FALSE":
                    ShowNonEvalOnly = eShowNonEvalOnlyType.ShowAll;
                    break;
                case "SELECT":
                    ShowNonEvalOnly = eShowNonEvalOnlyType.AskUser;
                    break;
                default:
                    LogEnumWarning("ShowNonEvalOnly", eShowNonEvalOnlyType.AskUser.ToString());
                    ShowNonEvalOnly = eShowNonEvalOnlyType.AskUser;
                    break;
            }

            // Filter results by internal info
            FilterByInternalInfo = GetSettingValueBool("FilterByInternalInfo");
            InternalInfoFilterName = GetSettingValue("InternalInfoFilterName");
            InternalInfoFilterValue = GetSettingValue("InternalInfoFilterValue");

            // The naming pattern of the export .zip files
            // %P Profilename, %C Sapcode,
            // %Y,%M,%D StartTest-Date (year (%Y) will normally considered as 19YY, 2YYY can be used when requested)
            // %H -UTC- StartTest-Time hours in 1 or 2 digits (single hour value will NOT consider leading zero!)
            // %h -UTC- StartTest-Time hours in exactly 2 digits (single hour value will consider leading zero!)
            // %W -Local- StartTest-Time hours in 1 or 2 digits (single hour value will NOT consider leading zero!)
            // %w -Local- StartTest-Time hours in exactly 2 digits (single hour value will consider leading zero!)
            // %t StartTest-Time minutes and seconds in exactly 4 digits (leading zero EXPECTED!)
            // %m StartTest-Time minutes, exactly 2 digits (leading zero EXPECTED!)
            // %s StartTest-Time seconds, exactly 2 digits (leading zero EXPECTED!)
            // %I StartTest-Time milliseconds, single value in exactly 3 digits (leading zeros NEEDED!)
            // %U Machine (MachineNr)
            // %z TestID <long integer value>
            // %x Evaluation (Good/Doubt/Bad/NoEval)
            // %B Barcode (tire-ID or tire-serialnumber)
            // %R Reason
            // %Z !Temporary only for TestName for File archive mode (e.g. TestXXX becomes xxx)!
            //
            // -UTC- = From start time in UTC format
            // -Local- = From start time in local time format
            //
            //           %P_%Y-%M-%D_%h_%t_%U_%z_%x.zip
            //           or
            //           %Z_%M-%D-%Y_%W_%t_%U_%z_%x.zip
            switch (GetEnumSettingValue("ExportFileFormat"))
            {
                case "RM":
                    ExportFileFormat = eExportFileFormat.RM;
                    break;
                case "BARCODEDATETIME":
                    ExportFileFormat = eExportFileFormat.BarCodeDateTime;
                    break;
                case "BARCODEONLY":
                    ExportFileFormat = eExportFileFormat.BarCodeOnly;
                    break;
                case "PATTERN":
                    ExportFileFormat = eExportFileFormat.Pattern;
                    break;
                case "DALVALIX":
                    ExportFileFormat = eExportFileFormat.DALVALIX;
                    break;
                case "BELNOVIK":
                    ExportFileFormat = eExportFileFormat.BELNOVIK;
                    break;
                case "EVNOTEC":
                    ExportFileFormat = eExportFileFormat.EVNOTEC;
                    break;
                default:
                    LogEnumWarning("ExportFileFormat", default(eExportFileFormat).ToString());
                    ExportFileFormat = default(eExportFileFormat);
                    break;
            }
            // Required even when ExportFileFormat is not PATTERN; a missing key throws.
            ExportFilePattern = GetSettingValue("ExportFilePattern");

            switch (GetEnumSettingValue("ExportFileDateFormat"))
            {
                case "YMD":
                    ExportFileDateFormat = eExportFileDateFormat.YMD;
                    break;
                case "YDM":
                    ExportFileDateFormat = eExportFileDateFormat.YDM;
                    break;
                case "DMY":
                    ExportFileDateFormat = eExportFileDateFormat.DMY;
                    break;
                case "DYM":
                    ExportFileDateFormat = eExportFileDateFormat.DYM;
                    break;
                case "MDY":
                    ExportFileDateFormat = eExportFileDateFormat.MDY;
                    break;
                case "MYD":
                    ExportFileDateFormat = eExportFileDateFormat.MYD;
                    break;
                default:
                    LogEnumWarning("ExportFileDateFormat", eExportFileDateFormat.YMD.ToString());
                    ExportFileDateFormat = eExportFileDateFormat.YMD;
                    break;
            }


            // The timeout in seconds for the "Withdraw result" command
            if (int.TryParse(GetSettingValue("ResultWithdrawTimeout"), out int seconds))
            {
                ResultWithdrawTimeout = TimeSpan.FromSeconds(seconds);
            }
            else
            {
                ResultWithdrawTimeout = TimeSpan.FromSeconds(600);
            }

            // If "verify own save path" activated, return to own save path...
            VerifyOwnSavePath = GetSettingValueBool("VerifyOwnSavePath");
            VerifySavePath = GetSettingValue("VerifySavePath");
            // Optional, so null when absent, unlike VerifySavePath.
            VerifySavePath2 = GetSettingValueOrNull("VerifySavePath2");

            // Printing settings
            // "PrintUserInfoTable" enables usage of "UserData" table (default=WORKER) for printing purpose (otherwise "ProdData" table)
            // "PrintFaultsInReport" enables / disables inverse video mode (bit mirrored face) for printing of fault information on report
            // "SerialNumber", no meaning...., but nonempty!
            // In Ex Archive Mode:
            //   PrintUserInfoTable: "1" suggested in Ex Archive Mode for all plants, because the worker might be different for
            //   Good/Bad/Doubt evaluation compared to Non-Evaluation. 

            switch (GetEnumSettingValue("PrintUserInfoTable"))
            {
                // Numeric codes are compared as text, so " 1 " works after trimming but "01" falls
                // to the default.
                case "0":
                    PrintUserInfoTable = eUserInfoPrintType.IllegalProdData;
                    break;
                case "1":
                    PrintUserInfoTable = eUserInfoPrintType.UserData;
                    break;
                case "2":
                    PrintUserInfoTable = eUserInfoPrintType.UserOrProdData;
                    break;
                default:
                    LogEnumWarning("PrintUserInfoTable", eUserInfoPrintType.IllegalProdData.ToString());
                    PrintUserInfoTable = eUserInfoPrintType.IllegalProdData;
                    break;
            }

            switch (GetEnumSettingValue("PrintFaultsInReport"))
            {
                case "0":
                    PrintFaultsInReport = eFaultsPrintType.Off;
                    break;
                case "1":
                    PrintFaultsInReport = eFaultsPrintType.On;
                    break;
                case "2":
                    PrintFaultsInReport = eFaultsPrintType.OrientationAware;
                    break;
                default:
                    LogEnumWarning("PrintFaultsInReport", eFaultsPrintType.On.ToString());
                    PrintFaultsInReport = eFaultsPrintType.On;
                    break;
            }

            // Required key; a missing entry throws.
            SerialNumber = GetSettingValue("SerialNumber");

            // Pressure visibility in viewer (default "FALSE")
            ShowPressure = GetSettingValueBool("ShowPressure");

            // "Machine Parameter" visibility in viewer (default "FALSE", globally)
            // this will set the visibility of "Abortion Reason" and also "Test Stand speed" in the viewer
            ShowMachineParams = GetSettingValueBool("ShowMachineParams");

            // Affects the width of the action buttons in viewer. This value will be 
            // measured in pixels.
            if (int.TryParse(GetSettingValue("ToolbarButtonPixelWidth"), out int pixelWidth))
            {
                ToolbarButtonPixelWidth = pixelWidth;
            }
            else
            {
                // Used only when the value is present but not an integer; a missing key throws.
                ToolbarButtonPixelWidth = 100; //should be ok for for most values
            }
            HideGoodButton = GetSettingValueBool("HideGoodButton");
            HideDoubtButton = GetSettingValueBool("HideDoubtButton");
            HideBadButton = GetSettingValueBool("HideBadButton");
            HideImportButton = GetSettingValueBool("HideImportButton");
            HideSafeButton = GetSettingValueBool("HideSafeButton");

            // Parameterisierung ob FaultDiagram und FaultTable exportiert werden
            ExportWithFaultDiagram = GetSettingValueBool("ExportWithFaultDiagram");
            ExportWithFaultTable = GetSettingValueBool("ExportWithFaultTable");

            // Parameterisierung der Filenamensgebung
            FileNameCompleteView = GetSettingValue("FileNameCompleteView");
            FileNameFaultDiagram = GetSettingValue("FileNameFaultDiagram");
            FileNameUserInfoData = GetSettingValue("FileNameUserInfoData");
            FileNameFaultTable = GetSettingValue("FileNameFaultTable");

            // In this parameter will be defined what to do when new entry in theResultListPanel have to be added.
            // PERIODICALLYADDONLY   When periodically polled, the result list will ONLY be refreshed by a NEW entry of the new elements each time
            //                       (new Element on the top of the list, no deletion of older items)
            // PERIODICALLYADDANDDEL When periodically polled, the result list will also periodically be refreshed when a NEW entry exists;
            //                       (new Element on the top of the list with deletion of old element at the tail)
            // REMOTEADDONLY         like PERIODICALLYADDONLY, ONLY that remote commands have priority to local polling

            switch (GetEnumSettingValue("ResultListUpdateType"))
            {
                case "PERIODICALLYADDONLY":
                    ResultListUpdateType = eResultListUpdateType.PeriodicallyAddOnly;
                    break;
                case "PERIODICALLYADDANDDEL":
                    ResultListUpdateType = eResultListUpdateType.PeriodicallyAddAndDel;
                    break;
                case "REMOTEADDONLY":
                    ResultListUpdateType = eResultListUpdateType.RemoteAddOnly;
                    break;
                default:
                    LogEnumWarning("ResultListUpdateType", default(eResultListUpdateType).ToString());
                    ResultListUpdateType = default(eResultListUpdateType);
                    break;
            }

            switch (GetEnumSettingValue("InputValidation"))
            {
                case "NONE":
                    InputValidationType = eInputValidationType.None;
                    break;
                case "BARCODEANDREASON":
                    InputValidationType = eInputValidationType.BarcodeAndReason;
                    break;
                default:
                    LogEnumWarning("InputValidation", eInputValidationType.None.ToString());
                    InputValidationType = eInputValidationType.None;
                    break;
            }

            // Records the process start time, not the time this configuration was read.
            StartTime = Process.GetCurrentProcess().StartTime;

            switch (GetEnumSettingValue("NavigationStyle"))
            {
                case "COMBOBOXES":
                    NavigationStyle = eNavigationStyle.ComboBoxes;
                    break;
                case "TABBED":
                    NavigationStyle = eNavigationStyle.Tabbed;
                    break;
                default:
                    LogEnumWarning("NavigationStyle", eNavigationStyle.Tabbed.ToString());
                    NavigationStyle = eNavigationStyle.Tabbed;
                    break;
            }

            // In this parameter will be defined which measurement Data shall be shown in the chart ("DBNAME" or "FACTDBNAME").
            // When using machines with many measurement points, the fact data may be used instead.
            // The fact data channels then replace the equivalent db data channels when overlap is present.
            DbName = GetSettingValue("DbName");

            // Enables off-/disabling viewer phase images when exporting tests
            try
            {
                ExportPhaseImages = GetSettingValueBool("ExportPhaseImages");
            }
            catch (SettingsPropertyNotFoundException)
            {
                ExportPhaseImages = true;
            }

            // Enables off-/disabling viewer video images when exporting tests
            try
            {
                ExportVideoImages = GetSettingValueBool("ExportVideoImages");
            }
            catch (SettingsPropertyNotFoundException)
            {
                ExportVideoImages = true;
            }

            // Minimum timeout in milliseconds between the actual changes
            if (int.TryParse(GetSettingValue("ThrottleTimeout"), out int timeoutMilliseconds))
            {
                ThrottleTimeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
            }
            else
            {
                ThrottleTimeout = TimeSpan.FromMilliseconds(500);
            }

            // Colour names are kept as raw strings and are not validated here.
            FaultColorNameClass1 = GetSettingValue("FaultColorClass1");
            FaultColorNameClass2 = GetSettingValue("FaultColorClass2");
            FaultColorNameClass3 = GetSettingValue("FaultColorClass3");
            FaultColorNameUser = GetSettingValue("FaultColorUser");
            FaultColorNameLegacy = GetSettingValue("FaultColorLegacy");
            FaultColorNameDefault = GetSettingValue("FaultColorDefault");

            // Defines the default color for selected events in Report. 
            // If default color is not set, "Red" is assumed which might have a similar appearance like the Class1 color in some zoom factors!
            // If background event color for class1-3 has same color, then marker color will be same as setted for yellow (see parameter "MarkColorNameDefault")
            FaultColorNameDefault = GetSettingValue("FaultColorDefault");
            MarkColorNameDefault = GetSettingValue("MarkColorDefault");
            MarkColorNamePrint = GetSettingValue("MarkColorPrint");

            AutoCompletionEnabled = GetSettingValueBool("AutoCompletionEnabled");
            switch (GetEnumSettingValue("FontMode"))
            {
                case "DEFAULT":
                    FontMode = eFontMode.Default;
                    break;
                case "SYSTEM":
                    FontMode = eFontMode.System;
                    break;
                case "CUSTOM":
                    FontMode = eFontMode.Custom;
                    break;
                default:
                    LogEnumWarning("FontMode", eFontMode.Default.ToString());
                    FontMode = eFontMode.Default;
                    break;

            }
            // Required even when FontMode is not CUSTOM; the per-area fonts below are optional and
            // null when absent.
            CustomFont = GetSettingValue("CustomFont");
            ViewerActionButtonFont = GetSettingValueOrNull("ViewerActionButtonFont");
            ViewerLabelButtonFont = GetSettingValueOrNull("ViewerLabelButtonFont");
            ChartValueFont = GetSettingValueOrNull("ChartValueFont");
            StandardFont = GetSettingValueOrNull("StandardFont");
            NavigatorFont = GetSettingValueOrNull("NavigatorFont");
            LabelFont = GetSettingValueOrNull("LabelFont");
            PageHeaderFont = GetSettingValueOrNull("PageHeaderFont");
            PageTitleFont = GetSettingValueOrNull("PageTitleFont");
            BasePanelElementFont = GetSettingValueOrNull("BasePanelElementFont");
            BasePanelTextFont = GetSettingValueOrNull("BasePanelTextFont");
            ResultListFont = GetSettingValueOrNull("ResultListFont");
            ProfileEditorFont = GetSettingValueOrNull("ProfileEditorFont");
            MessageViewFont = GetSettingValueOrNull("MessageViewFont");
            CalibrationEditorFont = GetSettingValueOrNull("CalibrationEditorFont");

            // Percentage turned into a fraction: 40 gives 0.4, 100 gives 1.0. A non-numeric value
            // gives 1.0; 101 or -1 throws and aborts construction.
            if (int.TryParse(GetSettingValue("SidewallExpansion"), out int sidewallExpansionPercent))
            {
                if (sidewallExpansionPercent < 0 || sidewallExpansionPercent > 100)
                {
                    // This overload takes the parameter name, so the text ends up as ParamName and
                    // not as the message.
                    throw new ArgumentOutOfRangeException("SidewallExpansion must be in range [0;100]");
                }

                SidewallExpansion = sidewallExpansionPercent / 100.0;
            }
            else
            {
                SidewallExpansion = 1.0;
            }
        }

        /// <summary>
        ///   If the viewer uses file access, archiving is available,
        ///   otherwise it doesn't have archiving functions at all.
        /// </summary>
        public bool HasArchiving { get; private set; }
        public bool CompressOnEval { get; private set; }
        public bool CompressOnEval2 { get; private set; }

        public long CompressionQuality { get; private set; }
        public long CompressionQuality2 { get; private set; }

        public TimeSpan PollingTimeout { get; private set; }

        public eResultListOrder ResultListOrder { get; private set; }

        public int MaxNrOfTests { get; private set; }

        public eDBConnectType DBConnectType { get; private set; }

        public bool MinimizeOnEval { get; private set; }

        // ReSharper disable InconsistentNaming
        // The naming has to be this way, because it has to map the setting name in the application config file...
        public string FolderGood2 { get; private set; }

        public string FolderBad2 { get; private set; }

        public string FolderDoubt2 { get; private set; }

        public string FolderNoEval2 { get; private set; }

        public string FolderGood { get; private set; }

        public string FolderBad { get; private set; }

        public string FolderDoubt { get; private set; }

        public string FolderNoEval { get; private set; }
        // ReSharper restore InconsistentNaming

        public eExportMode OnEvalExportMode { get; private set; }

        public eShowNonEvalOnlyType ShowNonEvalOnly { get; private set; }

        /// <summary>
        /// Specifies whether the result list panel shall be filtered by a property of
        /// the test's custom data dictionary.
        /// </summary>
        public bool FilterByInternalInfo { get; private set; }

        /// <summary>
        /// If <see cref="FilterByInternalInfo"/> is set, this is the name of the
        /// key in the CustomInfo dictionary.
        /// </summary>
        public string InternalInfoFilterName { get; private set; }

        /// <summary>
        /// If <see cref="FilterByInternalInfo"/> is set, this is the value of the
        /// key in the CustomInfo dictionary. Only tests with a matching value are
        /// displayed.
        /// </summary>
        public string InternalInfoFilterValue { get; private set; }

        public eExportFileFormat ExportFileFormat { get; private set; }

        public string ExportFilePattern { get; private set; }

        public eExportFileDateFormat ExportFileDateFormat { get; private set; }

        public TimeSpan ResultWithdrawTimeout { get; private set; }

        public bool VerifyOwnSavePath { get; private set; }

        public string VerifySavePath { get; private set; }

        public string VerifySavePath2 { get; private set; }

        public eUserInfoPrintType PrintUserInfoTable { get; private set; }

        public eFaultsPrintType PrintFaultsInReport { get; private set; }

        public string SerialNumber { get; private set; }

        public bool ShowPressure { get; private set; }

        public bool ShowMachineParams { get; private set; }

        public int ToolbarButtonPixelWidth { get; private set; }

        public bool HideGoodButton { get; private set; }

        public bool HideDoubtButton { get; private set; }

        public bool HideBadButton { get; private set; }

        public bool HideImportButton { get; private set; }

        public bool HideSafeButton { get; private set; }

        // Parameterisierung ob FaultDiagram und FaultTable exportiert werden
        public bool ExportWithFaultDiagram { get; private set; }

        public bool ExportWithFaultTable { get; private set; }

        // Parameterisierung der Filenamensgebung
        public string FileNameCompleteView { get; private set; }

        public string FileNameFaultDiagram { get; private set; }

        public string FileNameUserInfoData { get; private set; }

        public string FileNameFaultTable { get; private set; }

        public eResultListUpdateType ResultListUpdateType { get; private set; }

        public eInputValidationType InputValidationType { get; private set; }

        public DateTime StartTime { get; private set; }

        public eNavigationStyle NavigationStyle { get; private set; }

        public string DbName { get; private set; }

        public bool ExportPhaseImages { get; private set; }

        public bool ExportVideoImages { get; private set; }

        /// <summary>
        /// Specifies the duration that shall be wait until changes in the measurement
        /// data might be applied (for report overview, diagram and fault diagram).
        /// </summary>
        public TimeSpan ThrottleTimeout { get; private set; }

        public string FaultColorNameClass1 { get; private set; }
        public string FaultColorNameClass2 { get; private set; }
        public string FaultColorNameClass3 { get; private set; }
        public string FaultColorNameUser { get; private set; }
        public string FaultColorNameLegacy { get; private set; }
        public string FaultColorNameDefault { get; private set; }
        public string MarkColorNameDefault { get; private set; }
        public string MarkColorNamePrint { get; private set; }
        public bool AutoCompletionEnabled { get; private set; }
        public eFontMode FontMode { get; private set; }
        public string CustomFont { get; private set; }
        public string ViewerActionButtonFont { get; private set; }
        public string ViewerLabelButtonFont { get; private set; }
        public string ChartValueFont { get; private set; }
        public string StandardFont { get; private set; }
        public string NavigatorFont { get; private set; }
        public string LabelFont { get; private set; }
        public string PageHeaderFont { get; private set; }
        public string PageTitleFont { get; private set; }
        public string BasePanelElementFont { get; private set; }
        public string BasePanelTextFont { get; private set; }
        public string ResultListFont { get; private set; }
        public string ProfileEditorFont { get; private set; }
        public string MessageViewFont { get; private set; }
        public string CalibrationEditorFont { get; private set; }
        /// <summary>
        /// Get-only and never assigned, so always null.
        /// </summary>
        public string CalibrationDialogFont { get; }

        /// <summary>
        /// Specifies the amount of space reserved for the sidewall indication in the result panel
        /// </summary>
        public int ResultPanelDefaultWidth { get; private set; }

        public double SidewallExpansion { get; private set; }

        /// <summary>
        /// A missing key throws SettingsPropertyNotFoundException; the constructor catches it only
        /// for the keys that have built-in defaults. An empty value is returned as it is.
        /// </summary>
        private string GetSettingValue(string settingName)
        {
            string settingValue = ConfigurationManager.AppSettings[settingName];
            if (settingValue == null)
            {
                throw new SettingsPropertyNotFoundException(settingName);
            }

            return settingValue;
        }

        private string GetSettingValueOrNull(string settingName)
        {
            string settingValue = ConfigurationManager.AppSettings[settingName];
            return settingValue;
        }

        /// <summary>
        /// Accepts only TRUE or FALSE, case-insensitive and trimmed; anything else, even an empty
        /// value, throws instead of falling back to a default.
        /// </summary>
        private bool GetSettingValueBool(string settingName)
        {
            string stringSettingValue = GetSettingValue(settingName).Trim().ToUpper();
            if (stringSettingValue == "TRUE")
            {
                return true;
            }
            if (stringSettingValue == "FALSE")
            {
                return false;
            }

            throw new SettingsPropertyWrongTypeException(settingName);
        }

        /// <summary>
        /// Upper-cases with a fixed culture so that comparisons with the ASCII case labels do not
        /// depend on the machine's current culture.
        /// </summary>
        private string GetEnumSettingValue(string settingName)
        {
            // CultureInfo.InvariantCulture DOES NOT WORK! Use en-US or something that will never change...
            return GetSettingValue(settingName).Trim().ToUpper(new CultureInfo("en-US", false));
        }

        private void LogEnumWarning(string settingName, string defaultValue)
        {
            Logger.Log.AddWarning("Setting value " + settingName + " not set correctly, default to " + defaultValue);
        }
    }
}
