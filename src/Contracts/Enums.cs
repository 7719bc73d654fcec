/*
 * Option sets for settings, export, printing, navigation, fonts and toolbar buttons. Each is a
 * plain enum whose members take the values 0, 1, 2 and so on in the order declared. The first
 * member of each is therefore the value of an unset field, for example None for eExportMode and
 * RecentFirst for eResultListOrder.
 */
namespace TestdocViewer.Contracts
{
    // Each enum holds the members that Configuration.cs sets.

    public enum eResultListOrder
    {
        RecentFirst,
        OldestFirst,
        NonEvalOldFirst
    }

    public enum eDBConnectType
    {
        Direct,
        Remote
    }

    public enum eExportMode
    {
        /// <summary>
        /// None is 0, so an export mode that is never assigned means no export.
        /// </summary>
        None,
        Export,
        ExportAndDelete
    }

    public enum eShowNonEvalOnlyType
    {
        ShowOnlyNonEval,
        ShowAll,
        AskUser
    }

    public enum eExportFileFormat
    {
        RM,
        BarCodeDateTime,
        BarCodeOnly,
        Pattern,
        DALVALIX,
        BELNOVIK,
        EVNOTEC
    }

    public enum eExportFileDateFormat
    {
        YMD,
        YDM,
        DMY,
        DYM,
        MDY,
        MYD
    }

    public enum eUserInfoPrintType
    {
        IllegalProdData,
        UserData,
        UserOrProdData
    }

    public enum eFaultsPrintType
    {
        Off,
        On,
        OrientationAware
    }

    public enum eResultListUpdateType
    {
        PeriodicallyAddOnly,
        PeriodicallyAddAndDel,
        RemoteAddOnly
    }

    public enum eInputValidationType
    {
        None,
        BarcodeAndReason
    }

    public enum eNavigationStyle
    {
        ComboBoxes,
        Tabbed
    }

    public enum eFontMode
    {
        Default,
        System,
        Custom
    }

    /// <summary>
    /// Keys of ToolbarButtonStateDto.EnabledButtons, so each button type maps to one enabled flag.
    /// Inserting a member here shifts the number of every member after it.
    /// </summary>
    public enum eToolbarButtonType
    {
        Abort,
        Comment,
        Exit,
        Export,
        Help,
        MachineEval,
        OperatorEval,
        SuspiciousEval,
        Reload,
        Status,
        DiscardTest,
        RequestEvaluation,
        ToggleEvaluationMode,
        EditReason,
        DuplicateOrder,
        Evaluate,
        ConfirmEvaluation,
        ContinuteEvaluation,
        ExtendEvaluation,
        ApprehendTaxi
    }
}
