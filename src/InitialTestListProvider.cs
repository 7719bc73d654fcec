/*
 * Loads the starting list of test IDs once and hands it to the rest of the application. The
 * constructor turns the configuration into an unrated-only flag and a test count limit. Initialize
 * queries the database service, either through the internal-info filter or plainly, and publishes
 * the IDs as an InitializedTestStockEvent with an empty removal list and the clear flag set. A
 * Prism event reaches only handlers subscribed when it is published, so a listener must register
 * before Initialize runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;


namespace TestdocViewer
{
    public class InitialTestListProvider : IInitializable, IDisposable
    {
        #region Construction

        /// <summary>
        /// Each dependency is checked for null before anything is stored, and the
        /// ArgumentNullException names the failing parameter.
        /// </summary>
        public InitialTestListProvider(IEventAggregator eventAggregator, IConfiguration configuration, IIntactDatabase dataService)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            DataService = dataService;
            EventAggregator = eventAggregator;
            Configuration = configuration;

            // AskUser, ShowOnlyNonEval and any unknown value all mean unrated only; only ShowAll
            // turns the filter off.
            switch (configuration.ShowNonEvalOnly)
            {
                case eShowNonEvalOnlyType.AskUser: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowOnlyNonEval: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowAll: UnratedOnly = false; break;
                default: UnratedOnly = true; break;
            }

            MaxNrOfTests = configuration.MaxNrOfTests;
        }

        #endregion


        #region Properties

        private bool UnratedOnly { get; set; }

        private IIntactDatabase DataService { get; set; }

        private IEventAggregator EventAggregator { get; set; }

        private int MaxNrOfTests { get; set; }

        private IConfiguration Configuration { get; set; }

        #endregion

        

        #region IInitializable Member

        /// <summary>
        /// Returns the provider itself as the IDisposable, so the caller owns its disposal; the
        /// clear flag tells receivers to replace any list they hold.
        /// </summary>
        public IDisposable Initialize()
        {
            IEnumerable<long> tests = GetTestIDs();

            EventAggregator.GetEvent<InitializedTestStockEvent>().Publish(new TestStockChangesDto(tests, new List<long>(), true));

            return this;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Passes false as the order argument, so the initial query never asks for oldest first
        /// whatever ResultListOrder says; MaxNrOfTests caps the count, and the internal-info name
        /// and value are used only when FilterByInternalInfo is on.
        /// </summary>
        private IEnumerable<long> GetTestIDs()
        {
            IEnumerable<long> tids;
            if (Configuration.FilterByInternalInfo)
            {
                tids = DataService.GetTestIDsByInternalInfo(MaxNrOfTests, false, UnratedOnly, Configuration.InternalInfoFilterName, Configuration.InternalInfoFilterValue);
            }
            else
            {
                tids = DataService.GetTestIDs(MaxNrOfTests, false, UnratedOnly);
            }
            
            return tids;
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InitialTestListProvider()
        {
            Dispose(false);
        }

        /// <summary>
        /// Nothing is released here; the finalizer passes false and Dispose passes true, and
        /// SuppressFinalize in Dispose stops the finalizer from running afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        #endregion
    }
}
