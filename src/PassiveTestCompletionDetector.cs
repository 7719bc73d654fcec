/*
 * Keeps the result list up to date on demand: instead of polling, it refreshes whenever a
 * ShowTestEvent or ForceEvaluationEvent arrives, or when the rating filter changes. Initialize
 * subscribes the handlers; the initial stock from InitializedTestStockEvent sets LatestTestId, the
 * highest ID seen, and is passed on as a TestStockChangedEvent. Each later request either reloads
 * the whole list, when the filter changed or no high mark exists, or fetches only IDs above
 * LatestTestId and publishes them as additions. LatestTestId and the change flag are shared by the
 * handlers, and OnRemoteTestRequest updates them under a lock on the instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TestdocViewer.Contracts;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Events;


namespace TestdocViewer
{
    public class PassiveTestCompletionDetector : IInitializable, IDisposable
    {
        private bool unratedOnly;


        #region Construction

        /// <summary>
        /// Only the RecentFirst order is accepted; any other throws ArgumentException after the
        /// dependencies have been stored.
        /// </summary>
        public PassiveTestCompletionDetector(IEventAggregator eventAggregator, IIntactDatabase dataService, IConfiguration configuration)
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

            if (Configuration.ResultListOrder != eResultListOrder.RecentFirst)
            {
                throw new ArgumentException("ResultListOrder must be RecentFirst");
            }

            // Starts with the filter of the initial list, set without starting a refresh.
            unratedOnly = Configuration.ShowNonEvalOnly != eShowNonEvalOnlyType.ShowAll;
            UnratedOnlyChanged = false;
        }

        #endregion


        #region Properties

        private IIntactDatabase DataService { get; set; }

        private long LatestTestId { get; set; }

        private IEventAggregator EventAggregator { get; set; }

        private IConfiguration Configuration { get; set; }

        /// <summary>
        /// Under the RecentFirst order the constructor requires, this is false, which keeps
        /// OnRemoteTestRequest on its update path; OldestFirst, or NonEvalOldFirst with unrated
        /// only, would make it true.
        /// </summary>
        private bool IsOldestFirst
        {
            get
            {
                if (Configuration.ResultListOrder == eResultListOrder.OldestFirst)
                {
                    return true;
                }
                if ((Configuration.ResultListOrder == eResultListOrder.NonEvalOldFirst) && (UnratedOnly))
                {
                    return true;
                }
                return false;
            }
        }

        #endregion


        #region IInitializable Member

        /// <summary>
        /// ShowTestEvent and ForceEvaluationEvent both go to the same handler, which does not read
        /// its ID argument, so either event just triggers a refresh. The handlers stay subscribed
        /// until Dispose.
        /// </summary>
        public IDisposable Initialize()
        {
            EventAggregator.GetEvent<ShowTestEvent>().Subscribe(OnRemoteTestRequest);
            EventAggregator.GetEvent<ForceEvaluationEvent>().Subscribe(OnRemoteTestRequest);

            EventAggregator.GetEvent<InitializedTestStockEvent>().Subscribe(OnInitializedTestStock);
            EventAggregator.GetEvent<RatingFilterChangedEvent>().Subscribe(OnRatingFilterChanged);

            return this;
        }

        #endregion


        /// <summary>
        /// Set when UnratedOnly receives a new value and cleared by the next full reload in
        /// OnRemoteTestRequest.
        /// </summary>
        private bool UnratedOnlyChanged { get; set; }

        public bool UnratedOnly
        {
            get { return unratedOnly; }
            // A differing value flags the change and starts OnRemoteTestRequest on a background
            // task; while the flag is still set, even assigning the same value starts another
            // refresh.
            set
            {
                if (value != unratedOnly) UnratedOnlyChanged = true;
                unratedOnly = value;

                if (UnratedOnlyChanged) System.Threading.Tasks.TaskEx.Run(() => OnRemoteTestRequest(0));  // call OnRemoteTestRequest with a dummy parameter when UnratedOnly changed
            }
        }

        void OnRatingFilterChanged(RatingFilterDto rfd)
        {
            UnratedOnly = rfd.UnratedOnly;
        }

        /// <summary>
        /// An empty initial stock gives -1, which OnRemoteTestRequest treats as not initialized;
        /// otherwise the largest ID becomes the high mark, so a stock of 4, 9 and 7 gives 9.
        /// </summary>
        void OnInitializedTestStock(TestStockChangesDto tscd)
        {
            if (tscd.AddedResults.Count() == 0) LatestTestId = -1;
            else LatestTestId = tscd.AddedResults.Max();

            EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tscd.AddedResults, new List<long>(), true));
        }

        /// <summary>
        /// Works out the order the same way IsOldestFirst does and asks for at most MaxNrOfTests
        /// IDs, using the internal-info filter when it is configured.
        /// </summary>
        private IEnumerable<long> GetTestIDs()
        {
            bool isOldestFirst = false;
            if (Configuration.ResultListOrder == eResultListOrder.OldestFirst)
            {
                isOldestFirst = true;
            }
            else if (Configuration.ResultListOrder == eResultListOrder.NonEvalOldFirst)
            {
                if (UnratedOnly)
                {
                    isOldestFirst = true;
                }
            }

            if (Configuration.FilterByInternalInfo)
            {
                return DataService.GetTestIDsByInternalInfo(Configuration.MaxNrOfTests, isOldestFirst, UnratedOnly,
                    Configuration.InternalInfoFilterName, Configuration.InternalInfoFilterValue);
            }
            else
            {
                return DataService.GetTestIDs(Configuration.MaxNrOfTests, isOldestFirst, UnratedOnly);
            }
        }

        /// <summary>
        /// Asks only for IDs above LatestTestId that pass the current unrated filter and, if it is
        /// enabled, the internal-info filter.
        /// </summary>
        private IEnumerable<long> GetTestIDsGreaterThan()
        {
            if (Configuration.FilterByInternalInfo)
            {
                return DataService.GetTestIDsGreaterThanForInternalInfo(
                    LatestTestId,
                    Configuration.InternalInfoFilterName, 
                    Configuration.InternalInfoFilterValue, 
                    UnratedOnly);
            }
            return DataService.GetTestIDsGreaterThan(LatestTestId, UnratedOnly);
        }

        /// <summary>
        /// The lock serialises calls coming from events with those from the background task that
        /// the UnratedOnly setter starts.
        /// </summary>
        private void OnRemoteTestRequest(long testId)
        {
            lock (this)
            {
                if (!IsOldestFirst)
                {
                    if (UnratedOnlyChanged || (LatestTestId <= 0))  // if UnratedOnly changed or not initialized, get all testIds and publish them
                    {
                        UnratedOnlyChanged = false;

                        List<long> tids = GetTestIDs().ToList();
                        // -1 after an empty reload forces another full reload on the next request.
                        LatestTestId = tids.Count > 0 ? tids.Max() : -1;

                        EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tids, new List<long>(), true));
                    }
                    else   // otherwise get only latest ones and publish them
                    {
                        // For example, with LatestTestId 120 and new IDs 121 and 125, both are
                        // published with clear false and the mark moves to 125; an empty result
                        // keeps 120 and still publishes an empty change.
                        List<long> tids = GetTestIDsGreaterThan().ToList();
                        if (tids.Count > 0) LatestTestId = tids.Max();

                        EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tids, new List<long>(), false));
                    }
                }
                else
                {
                    throw new ArgumentException("PassiveTestCompletionDetector (ResultListUpdateType=RemoteAddOnly) supports ResultListOrder=RecentFirst only");
                }
            }
        }

        #region IDisposable Members

        private bool disposedValue = false;        // To detect redundant calls

        /// <summary>
        /// Unsubscribes all four handlers only on the first call with disposing true; the flag is
        /// set on every path, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    EventAggregator.GetEvent<ShowTestEvent>().Unsubscribe(OnRemoteTestRequest);
                    EventAggregator.GetEvent<ForceEvaluationEvent>().Unsubscribe(OnRemoteTestRequest);
                    EventAggregator.GetEvent<InitializedTestStockEvent>().Unsubscribe(OnInitializedTestStock);
                    EventAggregator.GetEvent<RatingFilterChangedEvent>().Unsubscribe(OnRatingFilterChanged);
                }
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
