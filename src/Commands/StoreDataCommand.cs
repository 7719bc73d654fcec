/*
 * Saves the loaded test only after two checks pass in order: the application service must report
 * pending changes, and then the user must answer yes to the save question. Because && stops at the
 * first false, the question is never shown when nothing has changed.
 */
using System;
using TestdocViewer.Contracts;

namespace TestdocViewer.Commands
{
    /// <summary>
    /// Offers the pending changes of the loaded test for saving.
    /// </summary>
    public class StoreDataCommand
    {
        public StoreDataCommand(IApplicationService appService, IMessageView messageViewSaveQ, ILayerPanelCollection layerCollection)
        {
            if (appService == null) throw new ArgumentNullException("appService");
            if (messageViewSaveQ == null) throw new ArgumentNullException("messageViewSaveQ");

            AppService = appService;
            MessageViewSaveQ = messageViewSaveQ;
        }

        private IApplicationService AppService { get; set; }
        private IMessageView MessageViewSaveQ { get; set; }

        public void Execute()
        {
            if (AppService.HasPendingChanges && MessageViewSaveQ.Ask())
            {
                AppService.StoreData();
            }
        }
    }
}
