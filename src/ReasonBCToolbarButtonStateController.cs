/*
 * Computes an enabled or disabled flag for each toolbar button from the current test state, and
 * publishes the whole map as a ToolbarButtonStateChangedEvent. The constructor fills a table of
 * disable rules for each button and subscribes to test, force-evaluation, user-info and
 * pending-change events. Each handler updates one or more private flags and then calls Publish,
 * which checks every button against those flags. Initialize publishes once so listeners get a
 * starting state. Dispose removes the same seven subscriptions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;

namespace TestdocViewer
{
    internal class ReasonBCToolbarButtonStateController : IInitializable, IDisposable
    {
        #region ToolbarButtonStateDescriptor

        /// <summary>
        /// Set of independent disable conditions for one button. Publish marks a button enabled
        /// only when none of its set conditions holds.
        /// </summary>
        internal class ToolbarButtonStateDescriptor
        {
            /// <summary>
            /// The argument order differs from the assignment order below: barcode-invalid is the
            /// sixth argument, after operator-not-set. The positional calls in the constructor
            /// table follow this parameter list.
            /// </summary>
            public ToolbarButtonStateDescriptor(bool disableIfNoTestLoaded, bool disableIfForceEvalActivated,
                                                bool disableIfReasonSet, bool disableIfReasonNotSet,
                                                bool disableIfOperatorNotSet,
                                                bool disableIfBarcodeInvalid, bool disableIfPendingChanges,
                                                bool disableIfTestsUnloaded)
            {
                DisableIfNoTestLoaded = disableIfNoTestLoaded;
                DisableIfForceEvalActivated = disableIfForceEvalActivated;
                DisableIfBarcodeInvalid = disableIfBarcodeInvalid;
                DisableIfReasonSet = disableIfReasonSet;
                DisableIfReasonNotSet = disableIfReasonNotSet;
                DisableIfOperatorNotSet = disableIfOperatorNotSet;
                DisableIfPendingChanges = disableIfPendingChanges;
                DisableIfTestsUnloaded = disableIfTestsUnloaded;
            }

            #region Members

            public bool DisableIfNoTestLoaded { get; set; }
            public bool DisableIfForceEvalActivated { get; set; }
            /// <summary>
            /// If both reason flags are set, the button is disabled whatever the reason state,
            /// because one of the two conditions always holds.
            /// </summary>
            public bool DisableIfReasonSet { get; set; }
            public bool DisableIfReasonNotSet { get; set; }
            public bool DisableIfOperatorNotSet { get; set; }
            public bool DisableIfBarcodeInvalid { get; set; }
            public bool DisableIfPendingChanges { get; set; }
            public bool DisableIfTestsUnloaded { get; set; }
           
            #endregion
        }
        #endregion

        #region c'tors

        public ReasonBCToolbarButtonStateController(IEventAggregator eventAggregator,IApplicationService appService, IConfiguration configuration)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (appService == null) throw new ArgumentNullException("appService");

            EventAggregator = eventAggregator;
            Configuration = configuration;
            AppService = appService;

            // Each entry below is built by position in the parameter order of
            // ToolbarButtonStateDescriptor. For example, Evaluate
            // (true,false,true,false,true,true,false,true) is disabled when no test is loaded, a
            // reason is set, no operator is set, the barcode is invalid or tests were unloaded. It
            // is enabled only for a loaded test with a valid barcode, an operator and no reason
            // yet. Entries that are all false, such as DuplicateOrder, are always enabled.
            State = new Dictionary<eToolbarButtonType, ToolbarButtonStateDescriptor>();
            // All flags start false, and IsTestUnloaded defaults to false. Before any event,
            // Publish therefore treats the test as not loaded and barcode, reason and operator as
            // missing.
            IsTestLoaded = false;
            IsForceEvaluationActive = false;
            IsBarcodeValid = false;
            IsReasonSet = false;
            IsOperatorSet = false;
            HasPendingChanges = false;

            //-----(Discard Test)
            State.Add(eToolbarButtonType.DiscardTest, new ToolbarButtonStateDescriptor(true, false, false, false, false, false,true,true));

            //----(Request Evaluation)
            State.Add(eToolbarButtonType.RequestEvaluation, new ToolbarButtonStateDescriptor(false, true, false, false, false, false, false, false));

            //----(Toggle eval mode)
            State.Add(eToolbarButtonType.ToggleEvaluationMode, new ToolbarButtonStateDescriptor(true, true, false, false, false, false, false, true));

            //-----(Edit Reason)
            State.Add(eToolbarButtonType.EditReason, new ToolbarButtonStateDescriptor(true, false, false, false, false, false, false, true));

            //-----(Duplicate Order)
            State.Add(eToolbarButtonType.DuplicateOrder, new ToolbarButtonStateDescriptor(false, false, false, false, false, false, false, false));

            //-----(Evaluate Test)
            State.Add(eToolbarButtonType.Evaluate,new ToolbarButtonStateDescriptor(true, false, true, false, true, true,false,true));

            //-----(Confirm Evaluation)
            State.Add(eToolbarButtonType.ConfirmEvaluation, new ToolbarButtonStateDescriptor(true, false, false, true, true, true, false, true));

            //-----(Continue Evaluation)
            State.Add(eToolbarButtonType.ContinuteEvaluation, new ToolbarButtonStateDescriptor(true, false, false, false, false, true,false,true));

            //-----(Extend Evaluation)
            State.Add(eToolbarButtonType.ExtendEvaluation,new ToolbarButtonStateDescriptor(false, false, false, false, false, false, false, false));

            //-----(Apprehend Taxi)
            State.Add(eToolbarButtonType.ApprehendTaxi, new ToolbarButtonStateDescriptor(false, false, false, false, false, false, false, false));

            //subscriptions

            EventAggregator.GetEvent<TestLoadedEvent>().Subscribe(OnTestLoaded);
            // Dispose removes each of these subscriptions again, so any event added here needs a
            // matching Unsubscribe there.
            EventAggregator.GetEvent<TestsUnloadedEvent>().Subscribe(OnTestsUnloaded);
            EventAggregator.GetEvent<NoTestSelectableEvent>().Subscribe(OnNoTestSelectable);
            EventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Subscribe(OnForceEvaluationActivated);
            EventAggregator.GetEvent<ForceEvaluationDeactivatedEvent>().Subscribe(OnForceEvaluationDeactivated);
            EventAggregator.GetEvent<UserInfoChangedEvent>().Subscribe(OnUserInfoChanged);
            EventAggregator.GetEvent<PendingChangesChangedEvent>().Subscribe(OnPendingChangesChanged);
        }

        #endregion

        #region Members

        private IEventAggregator EventAggregator { get; set; }
        private IConfiguration Configuration { get; set; }
        private IApplicationService AppService { get; set; }
        /// <summary>
        /// Rule table keyed by button type. Publish emits exactly one flag per key, so a button
        /// that has no entry here is never published.
        /// </summary>
        private Dictionary<eToolbarButtonType, ToolbarButtonStateDescriptor> State { get; set; }
        private bool IsTestLoaded { get; set; }
        /// <summary>
        /// OnTestsUnloaded sets this and only a successful OnTestLoaded clears it.
        /// OnNoTestSelectable leaves it unchanged.
        /// </summary>
        private bool IsTestUnloaded { get; set; }
        private bool IsForceEvaluationActive { get; set; }
        private bool IsBarcodeValid { get; set; }
        private bool IsReasonSet { get; set; }
        private bool IsOperatorSet { get; set; }
        private bool HasPendingChanges { get; set; }
        #endregion

        #region IInitializable interface

        /// <summary>
        /// Publishes the state derived from the current flags, then returns this controller as the
        /// handle whose Dispose ends the subscriptions. If no event has arrived yet,
        /// RequestEvaluation, DuplicateOrder, ExtendEvaluation and ApprehendTaxi come out enabled
        /// and the rest disabled.
        /// </summary>
        public IDisposable Initialize()
        {
            Publish();
            return this;
        }

        #endregion

        #region local methods
        private void OnTestLoaded(LoadedTestDto ltd)
        {
            // Clearing these first means a test whose user infos lack a BARCODE, REASON or
            // EMPLOYEE entry leaves that flag false instead of keeping the previous test's value.
            IsReasonSet = false;
            IsOperatorSet = false;
            IsBarcodeValid = false;
            try
            {
                var userInfo=AppService.GetUserInfos(ltd.TestId);
                foreach(UserInfoDto uid in userInfo)
                {
                    CheckUserInfo(uid);
                }
                IsTestUnloaded = false;
                IsTestLoaded = true;
                // Pending changes are cleared for the newly loaded test before the state is
                // published.
                HasPendingChanges = false;
                Publish();
            }catch(TestNotLoadedException)
            {
                // A test that cannot be read is handled like an empty selection: IsTestLoaded
                // becomes false and that handler publishes, while the three user-info flags stay
                // cleared.
                OnNoTestSelectable("");
            }
        }

        /// <summary>
        /// The list of unloaded tests is not inspected. Any unload sets the flag, which disables
        /// every button with DisableIfTestsUnloaded until a test loads again.
        /// </summary>
        private void OnTestsUnloaded(IEnumerable<LoadedTestDto> ltds)
        {
            IsTestUnloaded = true;
            IsTestLoaded = false;
            Publish();
        }

        /// <summary>
        /// The string argument is not used. Pending changes are cleared together with the loaded
        /// flag.
        /// </summary>
        private void OnNoTestSelectable(string s)
        {
            IsTestLoaded = false;
            HasPendingChanges = false;
            Publish();
        }

        /// <summary>
        /// The id argument is not used. Force evaluation is one flag, whatever test it concerns.
        /// </summary>
        private void OnForceEvaluationActivated(long id)
        {
            IsForceEvaluationActive = true;
            Publish();
        }

        private void OnForceEvaluationDeactivated(long id)
        {
            IsForceEvaluationActive = false;
            Publish();
        }

        /// <summary>
        /// Name and value are compared in upper case, so 'barcode' and 'Barcode' match alike. A
        /// null Name or Value throws a NullReferenceException. Any name other than the three below
        /// changes nothing.
        /// </summary>
        private void CheckUserInfo(UserInfoDto uid)
        {
            var name = uid.Name.ToUpper();
            var value = uid.Value.ToUpper();
            if (name == "BARCODE")
            {
                // Valid means not UNKNOWN and 8 or 9 characters long. '12345678' gives true, while
                // '1234567' or 'UNKNOWN' gives false.
                IsBarcodeValid = ((value != "UNKNOWN") && (value != string.Empty) &&
                                  ((value.Length == 8)||(value.Length==9)));
            }

            if (name == "REASON")
            {
                // NONE, UNKNOWN and empty count as no reason. Any other text, for example
                // 'DAMAGE', counts as set.
                IsReasonSet = (value != "UNKNOWN") && (value != "NONE") && (value != string.Empty);
            }

            if (name == "EMPLOYEE")
            {
                IsOperatorSet = (value != "UNKNOWN") && (value != "NONE") &&
                                (value != string.Empty);
            }
        }

        /// <summary>
        /// Only the changed entry is checked again. Flags for other names keep their values.
        /// </summary>
        private void OnUserInfoChanged(UserInfoDto uid)
        {
            CheckUserInfo(uid);
            Publish();
        }

        /// <summary>
        /// Publish runs on every notification, even when HasChanges equals the current value.
        /// </summary>
        private void OnPendingChangesChanged(PendingChangesDto pcd)
        {
            HasPendingChanges = pcd.HasChanges;
            Publish();
        }

        /// <summary>
        /// Builds a fresh map on each call and publishes it whole, so subscribers get the state of
        /// every button, not only of those that changed.
        /// </summary>
        private void Publish()
        {
            var stateToPublish = new Dictionary<eToolbarButtonType, bool>();
            foreach (var buttonType in State.Keys)
            {
                var s = State[buttonType];
                bool active = true;

                // The first two checks form an if/else chain, but the final else only sets true
                // again. The result is the same as independent checks: any matching condition
                // disables the button, and no later step enables it again.
                if (s.DisableIfNoTestLoaded && !this.IsTestLoaded) active = false;

                else if (s.DisableIfForceEvalActivated && IsForceEvaluationActive) active = false;

                else
                {
                    active = true;
                }

                if (s.DisableIfBarcodeInvalid && !IsBarcodeValid)
                {
                    active = false;
                }

                // ConfirmEvaluation has DisableIfReasonNotSet and Evaluate has DisableIfReasonSet.
                // For a loaded test with a valid barcode and an operator, exactly one of the two
                // is enabled, depending on IsReasonSet.
                if (s.DisableIfReasonSet && IsReasonSet)
                {
                    active = false;
                }
                if (s.DisableIfReasonNotSet && !IsReasonSet)
                {
                    active = false;
                }

                if (s.DisableIfOperatorNotSet && !IsOperatorSet)
                {
                    active = false;
                }

                if (s.DisableIfPendingChanges && HasPendingChanges)
                {
                    active = false;
                }

                if (s.DisableIfTestsUnloaded && IsTestUnloaded)
                {
                    active = false;
                }

                stateToPublish.Add(buttonType, active);
            }

            EventAggregator.GetEvent<ToolbarButtonStateChangedEvent>().Publish(new ToolbarButtonStateDto(stateToPublish));
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Unsubscribes with the same method groups given to Subscribe in the constructor. The rule
        /// table and the flags are left as they are.
        /// </summary>
        public void Dispose()
        {
            EventAggregator.GetEvent<TestLoadedEvent>().Unsubscribe(OnTestLoaded);
            EventAggregator.GetEvent<TestsUnloadedEvent>().Unsubscribe(OnTestsUnloaded);
            EventAggregator.GetEvent<NoTestSelectableEvent>().Unsubscribe(OnNoTestSelectable);
            EventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Unsubscribe(OnForceEvaluationActivated);
            EventAggregator.GetEvent<ForceEvaluationDeactivatedEvent>().Unsubscribe(OnForceEvaluationDeactivated);
            EventAggregator.GetEvent<UserInfoChangedEvent>().Unsubscribe(OnUserInfoChanged);
            EventAggregator.GetEvent<PendingChangesChangedEvent>().Unsubscribe(OnPendingChangesChanged);
        }

        #endregion
    }
}
