using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;
using TestdocViewer.Resources;
using TestdocViewer.UIElements;

namespace TestdocViewer.Views
{
    /// <summary>
    /// The main window: toolbar on the side the language file names, result list, user infos and
    /// the other panels. Test requests from any thread reach the presenter on the UI thread.
    /// </summary>
    public class ViewerWindow : Form, IViewerWindow
    {
        #region Construction

        public ViewerWindow(LanguageReader languageReader, IEventAggregator eventAggregator, IConfiguration configuration,
            ILayoutFeatures layoutFeatures, Control toolbarButtons, Control navigationPanels, Control userInfoPanels,
            Control queryPanels, Control searchPanel, Control machineParamPanels, LayerPanelCollection layerCollection,
            Control languageButton, Label markedRegionsLabel, Control chartMatrix, Control chartGraph, bool anchorLeft,
            IMessageView messageViewCloseQ, IMessageView messageViewSaveQ)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (messageViewCloseQ == null) throw new ArgumentNullException("messageViewCloseQ");

            MessageViewCloseQ = messageViewCloseQ;
            UiContext = SynchronizationContext.Current;

            // Docking runs from the last added control inwards, so the filling panel comes first.
            userInfoPanels.Dock = DockStyle.Fill;
            Controls.Add(userInfoPanels);
            foreach (var panel in new Control[] { chartMatrix, chartGraph, layerCollection, queryPanels, searchPanel, machineParamPanels })
            {
                // They have no content of their own yet.
                panel.Dock = DockStyle.Bottom;
                panel.Height = 0;
                Controls.Add(panel);
            }

            navigationPanels.Dock = DockStyle.Left;
            navigationPanels.Width = 220;
            Controls.Add(navigationPanels);
            toolbarButtons.Dock = anchorLeft ? DockStyle.Left : DockStyle.Right;
            toolbarButtons.Width = 160;
            Controls.Add(toolbarButtons);

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
            top.Controls.Add(languageButton);
            top.Controls.Add(markedRegionsLabel);
            Controls.Add(top);
            Size = new Size(1000, 700);

            eventAggregator.GetEvent<ShowTestEvent>().Subscribe(id => UiContext.Post(s => TestRequested?.Invoke(id), null));
            eventAggregator.GetEvent<ForceEvaluationEvent>().Subscribe(id => UiContext.Post(s => ForceEvaluationRequested?.Invoke(id), null));
            eventAggregator.GetEvent<NoTestSelectableEvent>().Subscribe(text => UiContext.Post(s => NoTestSelectable?.Invoke(), null));
        }

        #endregion

        #region Properties

        public event Action<long> TestRequested;
        public event Action<long> ForceEvaluationRequested;
        public event Action NoTestSelectable;

        private IMessageView MessageViewCloseQ { get; set; }
        private SynchronizationContext UiContext { get; set; }

        public string Header
        {
            set { Text = value; }
        }

        #endregion

        /// <summary>
        /// The FormClosing handlers (the presenter's save question) run first, then the close question.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && !MessageViewCloseQ.Ask())
            {
                e.Cancel = true;
            }
        }
    }
}
