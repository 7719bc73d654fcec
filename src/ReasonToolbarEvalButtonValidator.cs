/*
 * Tracks whether the loaded test has a reason recorded and uses that to vet evaluations. A bad
 * evaluation passes only when a reason is present; otherwise it returns a localized message text
 * and caption. Good and doubtful evaluations always pass. The reason flag is refreshed from the
 * application service when a test loads and from user-info change events.
 */
using System;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;

namespace TestdocViewer
{
    public class ReasonToolbarEvalButtonValidator : IEvaluationValidator
    {
        #region c'tors

        public ReasonToolbarEvalButtonValidator(IEventAggregator eventAggregator, IApplicationService appService, ILanguageReader languageReader)
        {

            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (appService == null) throw new ArgumentNullException("appService");
            if (languageReader == null) throw new ArgumentNullException("languageReader");

            EventAggregator = eventAggregator;
            AppService = appService;
            LanguageReader = languageReader;
            HasReason = false;
            
            EventAggregator.GetEvent<UserInfoChangedEvent>().Subscribe(OnUserInfoChanged);
            EventAggregator.GetEvent<TestLoadedEvent>().Subscribe(OnTestLoaded);
        }

        #endregion

        #region Members

        private IEventAggregator EventAggregator { get; set; }
        private IApplicationService AppService { get; set; }
        private ILanguageReader LanguageReader { get; set; }
        private bool HasReason { get; set; }

        #endregion

        #region IEvaluationValidator interface implementation

        public bool IsValidEvaluationGood(out string text, out string title)
        {
            text = "";
            title = "";
            return true;
        }

        /// <summary>
        /// With a reason, both out strings are empty and the result is true. Without one, it
        /// returns false with the IDMSGBOXREASONTEXT and IDMSGBOXREASONCAPTION labels.
        /// </summary>
        public bool IsValidEvaluationBad(out string text, out string title)
        {
            if (HasReason)
            {
                text = "";
                title = "";
                return true;
            }

            text = LanguageReader.ReadLabels("IDMSGBOXREASONTEXT").Label;
            title = LanguageReader.ReadLabels("IDMSGBOXREASONCAPTION").Label;
            return false;
        }

        public bool IsValidEvaluationDoubt(out string text, out string title)
        {
            text = "";
            title = "";
            return true;
        }

        #endregion

        #region Local methods

        /// <summary>
        /// HasReason is cleared first, so a test with no REASON entry, or one that throws
        /// TestNotLoadedException, leaves it false, and IsValidEvaluationBad then fails.
        /// </summary>
        private void OnTestLoaded(LoadedTestDto ltd)
        {
            HasReason = false;
            try
            {
                var userInfo = AppService.GetUserInfos(ltd.TestId);
                foreach (UserInfoDto uid in userInfo)
                {
                    CheckUserInfo(uid);
                }
            }
            catch (TestNotLoadedException)
            {
            }
        }

        private void CheckUserInfo(UserInfoDto uid)
        {
            // The name is matched case-sensitively here, so only an exact 'REASON' updates the
            // flag. The value is upper-cased, so 'none' and 'None' also count as no reason.
            if (uid.Name == "REASON")
            {
                HasReason = (uid.Value.ToUpper() != "UNKNOWN") && (uid.Value.ToUpper() != "NONE") && (uid.Value.ToUpper() != string.Empty);
            }
        }

        private void OnUserInfoChanged(UserInfoDto uid)
        {
            CheckUserInfo(uid);
        }
        #endregion

    }
}
