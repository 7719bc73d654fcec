/*
 * Static construction point of the viewer. It reads the remote server address and port from the
 * appSettings of the application config, and builds message views from language label ids. Most
 * Supply methods return new, empty controls or plain implementations; the parameters they are
 * handed are only passed on to the user-info panel, the navigation panels and the toolbar. It also
 * carries the static evaluation event: MainService.Evaluate raises it through
 * RaiseMyEventTestEvent after a rating has been stored.
 */
using System;
using System.Configuration;
using System.Net;
using System.Windows.Forms;
using IntactDataService.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.RemoteAccess;
using TestdocViewer.Resources;
using TestdocViewer.UIElements;
using TestdocViewer.Views;
using TestdocViewer.Views.UIElements;

namespace TestdocViewer
{
    /// <summary>
    /// Creates the views and panels that InstanceProvider joins, and raises MyEventTestEvent for
    /// each evaluated test.
    /// </summary>
    static class ObjectFactory
    {
        /// <summary>
        /// Raised for each evaluation, with "Result" = the Test and "Evaluation" = its rating.
        /// </summary>
        public static event EventHandler<MyDictionaryEventArgs> MyEventTestEvent;

        /// <summary>
        /// The sender is null because the event is static. The test and its rating travel in the
        /// dictionary-style args under the keys "Result" and "Evaluation".
        /// </summary>
        public static void RaiseMyEventTestEvent(Test test, eTestRating rating)
        {
            var args = new MyDictionaryEventArgs();
            args["Result"] = test;
            args["Evaluation"] = rating;
            // ?. reads the delegate once, so nothing is invoked and no exception arises when there
            // are no subscribers.
            MyEventTestEvent?.Invoke(null, args);
        }

        /// <summary>
        /// IPAddress.Parse and int.Parse throw if a setting is missing or malformed. The
        /// RemoteServer constructor starts listening at once, so the port is bound when this
        /// returns.
        /// </summary>
        public static RemoteServer CreateRemoteServerAccess(IEventAggregator eventAggregator)
        {
            return new RemoteServer(eventAggregator, IPAddress.Parse(ConfigurationManager.AppSettings["RemoteServerAddress"]),
                int.Parse(ConfigurationManager.AppSettings["RemoteServerPort"]));
        }

        public static string SupplyViewerTitle(LanguageReader languageReader)
        {
            // Read once, in the language that is current at call time; a later language switch
            // does not update the returned string.
            return languageReader.ReadLabels("IDVIEWERTITLE").Label;
        }

        /// <summary>
        /// isQuestion is true, so the view gets Yes and No buttons and its Ask returns the answer.
        /// messageId picks the label shown as the text.
        /// </summary>
        public static IMessageView SupplyMessageView(ILayoutFeatures layoutFeatures, LanguageReader languageReader, string messageId)
        {
            return new MessageView(languageReader, messageId, true);
        }

        /// <summary>
        /// A notification, not a question: it has a single OK button and shows the IDMSGCLASSIFY
        /// label without blocking.
        /// </summary>
        public static IMessageView SupplyClassifyNotificationView(ILayoutFeatures layoutFeatures, LanguageReader languageReader)
        {
            return new MessageView(languageReader, "IDMSGCLASSIFY", false);
        }

        /// <summary>
        /// Same as the notification above, but with the IDMSGUSERINFO label.
        /// </summary>
        public static IMessageView SupplyUserInfoNotification(ILayoutFeatures layoutFeatures, LanguageReader languageReader)
        {
            return new MessageView(languageReader, "IDMSGUSERINFO", false);
        }

        /// <summary>
        /// Same as the notification above, but with the IDMSGNORESULTS label.
        /// </summary>
        public static IMessageView SupplyNoResultsNotificationView(ILayoutFeatures layoutFeatures, LanguageReader languageReader)
        {
            return new MessageView(languageReader, "IDMSGNORESULTS", false);
        }

        public static IProfileEditor SupplyProfileEditor(LanguageReader languageReader, ILayoutFeatures layoutFeatures)
        {
            return new ProfileEditor();
        }

        public static ICalibrationDialog SupplyCalibrationDialog(LanguageReader languageReader, ILayoutFeatures layoutFeatures)
        {
            return new CalibrationDialog();
        }

        public static Control SupplyChartMatrix(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IApplicationService appService, LanguageReader languageReader)
        {
            return new ChartMatrix();
        }

        public static Control SupplyChartGraph(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IApplicationService appService, LanguageReader languageReader)
        {
            return new ChartGraph();
        }

        public static ILayerPanelCollection SupplySpecialWheelPanelCollection(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures,
            IApplicationService appService, LanguageReader languageReader, IConfiguration configuration, ICalibrationDialog calibrationDialog)
        {
            return new LayerPanelCollection();
        }

        /// <summary>
        /// The panel is built from the event aggregator, the language reader and the application
        /// service.
        /// </summary>
        public static Control SupplyUserInfoPanels(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, LanguageReader languageReader,
            IApplicationService appService, IMessageView messageViewSaveQ, ILayerPanelCollection layerCollection, IConfiguration configuration)
        {
            return new UserInfoPanel(eventAggregator, languageReader, appService);
        }

        public static Control SupplyQueryPanels(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, LanguageReader languageReader,
            IApplicationService appService, IMessageView messageViewSaveQ, IMessageView messageViewNoResults, ILayerPanelCollection layerCollection)
        {
            return new QueryPanel();
        }

        public static Control SupplyMachineParamPanels(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IConfiguration configuration,
            LanguageReader languageReader, IApplicationService appService, ILayerPanelCollection layerCollection)
        {
            return new MachineParamPanel();
        }

        public static Control SupplyNavigationPanel(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IConfiguration configuration,
            LanguageReader languageReader, IApplicationService appService)
        {
            // Differs from SupplyTabbedNavigationPanel only in its final flag, which is false here
            // and true there.
            return new NavigationPanel(eventAggregator, configuration, languageReader, false);
        }

        public static Control SupplyTabbedNavigationPanel(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IConfiguration configuration,
            LanguageReader languageReader, IApplicationService appService)
        {
            return new NavigationPanel(eventAggregator, configuration, languageReader, true);
        }

        public static Control SupplyToolbarButtons(IEventAggregator eventAggregator, ILayoutFeatures layoutFeatures, IApplicationService appService,
            IConfiguration configuration, LanguageReader languageReader, IMessageView messageViewSaveQ, IMessageView messageViewDelete,
            IProfileEditor profileEditor, IPrintModel printModel, ILayerPanelCollection layerCollection, IEvaluationValidator evaluationValidator)
        {
            // The toolbar is built from the event aggregator, the application service, the
            // configuration, the language reader, messageViewDelete and the evaluation validator.
            return new ToolbarButtons(eventAggregator, appService, configuration, languageReader, messageViewDelete, evaluationValidator);
        }

        public static Control SupplySearchPanel(IEventAggregator eventAggregator, IConfiguration configuration, LanguageReader languageReader)
        {
            return new SearchPanel();
        }

        /// <summary>
        /// The button that switches to the other language.
        /// </summary>
        public static Control SupplyLanguageButton(LanguageReader languageReader)
        {
            // The button starts with the IDLANGUAGE label of the current language.
            var button = new Button { Width = 120, Text = languageReader.ReadLabels("IDLANGUAGE").Label };
            // SwitchLanguage loads the next file in a cycle; with two language files, repeated
            // clicks go from index 0 to 1 and back to 0, and it then raises LanguageChanged.
            button.Click += (sender, e) => languageReader.SwitchLanguage();
            // This handler captures the button, so the reader keeps the button alive until
            // LanguageReader.Dispose clears LanguageChanged.
            languageReader.LanguageChanged += (sender, e) => button.Text = languageReader.ReadLabels("IDLANGUAGE").Label;
            return button;
        }

        public static Control SupplyLabelForMarkedRegions(IEventAggregator eventAggregator, LanguageReader languageReader, IApplicationService appService)
        {
            return new MarkedRegionsLabel();
        }
    }
}
