using System;
using System.IO;
using TestdocViewer.Commands;
using TestdocViewer.Contracts;
using TestdocViewer.Resources;

namespace TestdocViewer.Views
{
    /// <summary>
    /// Shows the requested tests (after offering pending changes for saving), starts forced
    /// evaluations and shows the notifications that the window's events call for.
    /// </summary>
    public class ViewerPresenter : IViewerPresenter
    {
        #region Construction

        public ViewerPresenter(IViewerWindow viewerWindow, IApplicationService appService, IMessageView notificationView,
            IMessageView messageViewSaveQ, IMessageView messageViewCloseQ, IMessageView messageViewUserInfoNotification,
            IMessageView messageViewNoResults, IMessageView messageViewDelete, IProfileEditor profileEditor,
            StoreDataCommand storeDataCommand, LanguageReader languageReader)
        {
            if (viewerWindow == null) throw new ArgumentNullException("viewerWindow");
            if (appService == null) throw new ArgumentNullException("appService");
            if (notificationView == null) throw new ArgumentNullException("notificationView");
            if (messageViewNoResults == null) throw new ArgumentNullException("messageViewNoResults");
            if (storeDataCommand == null) throw new ArgumentNullException("storeDataCommand");

            AppService = appService;
            NotificationView = notificationView;
            MessageViewNoResults = messageViewNoResults;
            StoreDataCommand = storeDataCommand;

            viewerWindow.TestRequested += id => ShowTest(id);
            viewerWindow.ForceEvaluationRequested += ForceEvaluation;
            viewerWindow.NoTestSelectable += MessageViewNoResults.Notify;
            viewerWindow.FormClosing += (sender, e) => StoreDataCommand.Execute();
        }

        #endregion

        #region Properties

        private IApplicationService AppService { get; set; }
        private IMessageView NotificationView { get; set; }
        private IMessageView MessageViewNoResults { get; set; }
        private StoreDataCommand StoreDataCommand { get; set; }

        #endregion

        /// <summary>
        /// False when no test of that id exists; the shown test then stays.
        /// </summary>
        private bool ShowTest(long testId)
        {
            StoreDataCommand.Execute();
            try
            {
                AppService.LoadTest(testId);
                return true;
            }
            catch (FileNotFoundException e)
            {
                Logger.Log.AddWarning(e.Message);
                return false;
            }
        }

        private void ForceEvaluation(long testId)
        {
            if (ShowTest(testId))
            {
                NotificationView.Notify();
                AppService.ActivateForceEvaluation(testId);
            }
        }
    }
}
