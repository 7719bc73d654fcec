/*
 * Works out from a few event-driven flags which toolbar buttons are enabled, and publishes the
 * full map again whenever any of those flags changes. The constructor sets, per button, which
 * conditions disable it and subscribes handlers to the test, forced-evaluation and pending-change
 * events. Each handler updates its flags and then calls Publish. Initialize publishes once so
 * listeners get a state before any event arrives. Each published ToolbarButtonStateDto holds one
 * entry for every button in State, never a partial update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;

namespace TestdocViewer
{
    class DefaultToolbarButtonStateController : IInitializable, IDisposable
    {
        public DefaultToolbarButtonStateController(IEventAggregator eventAggregator, IConfiguration configuration)
        {

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            EventAggregator = eventAggregator;
            this.Configuration = configuration;

            State = new Dictionary<eToolbarButtonType, ToolbarButtonStateDescriptor>();
            HasPendingChanges = false;
            //                           DisableIfNoTestLoaded, DisableIfForceEvalActivated, DisableIfNoPendingChanges, DisableIfTestsUnloaded
            State.Add(eToolbarButtonType.Abort,            new ToolbarButtonStateDescriptor(true, false, true, true));
            // Comment is disabled only while a forced evaluation is active. Help, Reload and
            // Status have no conditions, so they are always published as enabled.
            State.Add(eToolbarButtonType.Comment,          new ToolbarButtonStateDescriptor(false, true, false, false));
            State.Add(eToolbarButtonType.Exit,             new ToolbarButtonStateDescriptor(true, true, false, true));
            State.Add(eToolbarButtonType.Export,           new ToolbarButtonStateDescriptor(true, false, false, true));
            State.Add(eToolbarButtonType.Help,             new ToolbarButtonStateDescriptor(false, false, false, false));
            State.Add(eToolbarButtonType.MachineEval,      new ToolbarButtonStateDescriptor(true, false, false, true));
            State.Add(eToolbarButtonType.OperatorEval,     new ToolbarButtonStateDescriptor(true, false, false, true));
            State.Add(eToolbarButtonType.SuspiciousEval,   new ToolbarButtonStateDescriptor(true, false, false, true));
            State.Add(eToolbarButtonType.Reload,           new ToolbarButtonStateDescriptor(false, false, false, false));
            State.Add(eToolbarButtonType.Status,           new ToolbarButtonStateDescriptor(false, false, false, false));

            // setup the old behaviour
            EventAggregator.GetEvent<TestLoadedEvent>().Subscribe(OnTestLoaded);
            // The handlers differ in which flags they reset. Loading a test clears pending
            // changes, unloading keeps HasPendingChanges, and NoTestSelectable keeps
            // TestsUnloaded, so the order of these events decides which flags stay set.
            EventAggregator.GetEvent<TestsUnloadedEvent>().Subscribe(OnTestsUnloaded);
            EventAggregator.GetEvent<NoTestSelectableEvent>().Subscribe(OnNoTestSelectable);
            EventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Subscribe(OnForceEvaluationActivated);
            EventAggregator.GetEvent<ForceEvaluationDeactivatedEvent>().Subscribe(OnForceEvaluationDeactivated);

            // setup the new improved behaviour
            EventAggregator.GetEvent<PendingChangesChangedEvent>().Subscribe(OnPendingChangesChanged);
        }



        private IEventAggregator EventAggregator { get; set; }
        private IConfiguration Configuration { get; set; }
        private Dictionary<eToolbarButtonType, ToolbarButtonStateDescriptor> State { get; set; }

        private bool TestLoaded { get; set; }
        private bool TestsUnloaded { get; set; }
        private bool ForceEvaluationActive { get; set; }
        private bool HasPendingChanges { get; set; }

        /// <summary>
        /// Publishes the initial state, where every flag is false, so all buttons with
        /// DisableIfNoTestLoaded (and Abort) start disabled; returns itself as the handle for later
        /// disposal.
        /// </summary>
        public IDisposable Initialize()
        {
            Publish();

            return this;
        }

        /// <summary>
        /// A newly loaded test starts with no pending changes, so Abort stays disabled until a
        /// PendingChangesChangedEvent reports changes.
        /// </summary>
        private void OnTestLoaded(LoadedTestDto ltd)
        {
            TestsUnloaded = false;
            TestLoaded = true;
            HasPendingChanges = false;
            Publish();
        }

        /// <summary>
        /// TestsUnloaded disables Abort, Exit, Export and the three evaluation buttons until the
        /// next TestLoadedEvent clears it.
        /// </summary>
        private void OnTestsUnloaded(IEnumerable<LoadedTestDto> ltds)
        {
            TestsUnloaded = true;
            TestLoaded = false;
            Publish();
        }

        /// <summary>
        /// Clears TestLoaded without touching TestsUnloaded, so a TestsUnloaded flag set earlier
        /// stays as it was.
        /// </summary>
        private void OnNoTestSelectable(string s)
        {
            TestLoaded = false;
            HasPendingChanges = false;
            Publish();
        }

        private void OnForceEvaluationActivated(long id)
        {
            ForceEvaluationActive = true;
            Publish();
        }

        private void OnForceEvaluationDeactivated(long id)
        {
            ForceEvaluationActive = false;
            Publish();
        }

        /// <summary>
        /// This is the only event that can set HasPendingChanges to true, so it is the only way
        /// Abort becomes enabled.
        /// </summary>
        private void OnPendingChangesChanged(PendingChangesDto pcd)
        {
            HasPendingChanges = pcd.HasChanges;
            Publish();
        }

        /// <summary>
        /// A button is enabled unless at least one of its conditions holds: the else-if chain and
        /// the two checks after it can only switch it to false. Example: Abort (true, false, true,
        /// true) with a test loaded, pending changes and no unload is enabled; once pending changes
        /// drop to false it is disabled.
        /// </summary>
        private void Publish()
        {
            var stateToPublish = new Dictionary<eToolbarButtonType, bool>();
            foreach (var buttonType in State.Keys)
            {
                var d = State[buttonType];

                bool enabled = true;
                if (d.DisableIfNoTestLoaded && !TestLoaded)
                {
                    enabled = false;
                }
                else if (d.DisableIfForceEvalActivated && ForceEvaluationActive)
                {
                    enabled = false;
                }
                else
                {
                    enabled = true;
                }

                if (d.DisableIfNoPendingChanges && !HasPendingChanges)
                {
                    enabled = false;
                }

                if(d.DisableIfTestsUnloaded && TestsUnloaded)
                {
                    enabled = false;
                }
                stateToPublish.Add(buttonType, enabled);
            }

            // A new dictionary is built on each call, so this class never changes a map it has
            // already published.
            EventAggregator.GetEvent<ToolbarButtonStateChangedEvent>().Publish(new ToolbarButtonStateDto(stateToPublish));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Holds the four disable conditions for one button, in constructor order: no test loaded,
        /// forced evaluation active, no pending changes, tests unloaded.
        /// </summary>
        internal class ToolbarButtonStateDescriptor
        {
            public ToolbarButtonStateDescriptor(bool disableIfNoTestLoaded, bool disableIfForceEvalActivated, bool disableIfNoPendingChanges, bool disableIfTestsUnloaded)
            {
                this.DisableIfNoTestLoaded = disableIfNoTestLoaded;
                this.DisableIfForceEvalActivated = disableIfForceEvalActivated;
                this.DisableIfNoPendingChanges = disableIfNoPendingChanges;
                this.DisableIfTestsUnloaded = disableIfTestsUnloaded;
            }

            public bool DisableIfNoTestLoaded { get; set; }
            public bool DisableIfForceEvalActivated { get; set; }
            public bool DisableIfNoPendingChanges { get; set; }
            public bool DisableIfTestsUnloaded { get; set; }
        }
    }
}
