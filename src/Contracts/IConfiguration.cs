/*
 * Read-only settings that services such as MainService and the navigation panels receive at
 * construction. Only getters are declared, so no consumer can change a setting through this
 * interface.
 */
using System;

namespace TestdocViewer.Contracts
{
    public interface IConfiguration
    {
        TimeSpan PollingTimeout { get; }
        eResultListOrder ResultListOrder { get; }
        int MaxNrOfTests { get; }
        eDBConnectType DBConnectType { get; }
        eShowNonEvalOnlyType ShowNonEvalOnly { get; }
        /// <summary>
        /// Goes with InternalInfoFilterName and InternalInfoFilterValue, which match the name and
        /// value parameters of the internal-info queries in IIntactDatabase.
        /// </summary>
        bool FilterByInternalInfo { get; }
        string InternalInfoFilterName { get; }
        string InternalInfoFilterValue { get; }
        bool HideGoodButton { get; }
        bool HideDoubtButton { get; }
        bool HideBadButton { get; }
        eResultListUpdateType ResultListUpdateType { get; }
        eInputValidationType InputValidationType { get; }
        eNavigationStyle NavigationStyle { get; }
        string DbName { get; }
    }
}
