using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IntactDataService.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;
using TestdocViewer.Resources;

namespace TestdocViewer.Views.UIElements
{
    /// <summary>
    /// One button per entry of the state map that the active toolbar state controller publishes,
    /// enabled as it says. The evaluation buttons ask the validator first.
    /// </summary>
    public class ToolbarButtons : FlowLayoutPanel
    {
        private delegate bool EvaluationCheck(out string text, out string title);

        #region Construction

        public ToolbarButtons(IEventAggregator eventAggregator, IApplicationService appService, IConfiguration configuration,
            LanguageReader languageReader, IMessageView messageViewDelete, IEvaluationValidator evaluationValidator)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (appService == null) throw new ArgumentNullException("appService");
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (languageReader == null) throw new ArgumentNullException("languageReader");
            if (messageViewDelete == null) throw new ArgumentNullException("messageViewDelete");
            if (evaluationValidator == null) throw new ArgumentNullException("evaluationValidator");

            AppService = appService;
            LanguageReader = languageReader;
            MessageViewDelete = messageViewDelete;
            FlowDirection = FlowDirection.TopDown;
            Buttons = new Dictionary<eToolbarButtonType, Button>();

            Action good = () => Evaluate(eTestRating.Good, evaluationValidator.IsValidEvaluationGood);
            Action bad = () => Evaluate(eTestRating.Bad, evaluationValidator.IsValidEvaluationBad);
            Action doubt = () => Evaluate(eTestRating.Doubt, evaluationValidator.IsValidEvaluationDoubt);
            Actions = new Dictionary<eToolbarButtonType, Action>
            {
                { eToolbarButtonType.OperatorEval, good },
                { eToolbarButtonType.Evaluate, good },
                { eToolbarButtonType.MachineEval, bad },
                { eToolbarButtonType.ConfirmEvaluation, bad },
                { eToolbarButtonType.SuspiciousEval, doubt },
                { eToolbarButtonType.ContinuteEvaluation, doubt },
                { eToolbarButtonType.Abort, Abort },
                { eToolbarButtonType.Exit, () => FindForm().Close() }
            };

            Hidden = new HashSet<eToolbarButtonType>();
            if (configuration.HideGoodButton) Hidden.UnionWith(new[] { eToolbarButtonType.OperatorEval, eToolbarButtonType.Evaluate });
            if (configuration.HideBadButton) Hidden.UnionWith(new[] { eToolbarButtonType.MachineEval, eToolbarButtonType.ConfirmEvaluation });
            if (configuration.HideDoubtButton) Hidden.UnionWith(new[] { eToolbarButtonType.SuspiciousEval, eToolbarButtonType.ContinuteEvaluation });

            LanguageReader.LanguageChanged += (sender, e) => ReadCaptions();
            eventAggregator.GetEvent<ToolbarButtonStateChangedEvent>().Subscribe(OnToolbarButtonStateChanged);
        }

        #endregion

        #region Properties

        private IApplicationService AppService { get; set; }
        private LanguageReader LanguageReader { get; set; }
        private IMessageView MessageViewDelete { get; set; }
        private Dictionary<eToolbarButtonType, Button> Buttons { get; set; }
        private Dictionary<eToolbarButtonType, Action> Actions { get; set; }
        private HashSet<eToolbarButtonType> Hidden { get; set; }

        #endregion

        #region Private Methods

        private void OnToolbarButtonStateChanged(ToolbarButtonStateDto tbsd)
        {
            foreach (var state in tbsd.EnabledButtons)
            {
                if (!Buttons.ContainsKey(state.Key))
                {
                    var type = state.Key;
                    var button = new Button { Width = 150, Height = 40, Visible = !Hidden.Contains(type) };
                    button.Click += (sender, e) =>
                    {
                        Action action;
                        if (Actions.TryGetValue(type, out action)) action();
                    };
                    Buttons.Add(type, button);
                    Controls.Add(button);
                }

                Buttons[state.Key].Enabled = state.Value;
            }

            ReadCaptions();
        }

        private void Evaluate(eTestRating rating, EvaluationCheck isValid)
        {
            string text, title;
            if (!isValid(out text, out title))
            {
                MessageBox.Show(text, title);
                return;
            }

            AppService.Evaluate(rating);
        }

        private void Abort()
        {
            if (MessageViewDelete.Ask())
            {
                AppService.DiscardChanges();
            }
        }

        private void ReadCaptions()
        {
            foreach (var button in Buttons)
            {
                button.Value.Text = LanguageReader.ReadLabels("ID" + button.Key.ToString().ToUpperInvariant()).Label;
            }
        }

        #endregion
    }
}
