/*
 * Keeps the result list in step with the database by polling it at a fixed interval and publishing
 * the differences. The constructor subscribes to filter changes and to the initial stock; the
 * initial stock fills TestIds, the set last published, and Initialize starts a background loop
 * that calls Poll every PollingTimeout. Each poll reruns the full query and compares the result
 * with TestIds, then publishes additions and removals, or a complete replacement after the unrated
 * filter changed. Poll and OnInitializedTestStock share TestIds under a lock on the instance, and
 * Dispose cancels the loop and waits for it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using TestdocViewer.Contracts;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Events;


namespace TestdocViewer
{
    [DebuggerNonUserCode]
    public class PeriodicTestStockChangeDetector : IInitializable, IDisposable
    {
        private bool unratedOnly;


        #region Construction

        public PeriodicTestStockChangeDetector(IEventAggregator eventAggregator, IIntactDatabase dataService, IConfiguration configuration)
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

            CancelTokenSource = new CancellationTokenSource();
            CancelToken = CancelTokenSource.Token;

            IntervalTime = configuration.PollingTimeout;
            Configuration = configuration;

            // As the setter shows, a mapped true differs from the field's initial false, which
            // flags a change and queues a Poll; that Poll does nothing while TestIds is still
            // null, and the flag is cleared further down.
            switch (configuration.ShowNonEvalOnly)
            {
                case eShowNonEvalOnlyType.AskUser: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowOnlyNonEval: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowAll: UnratedOnly = false; break;
                default: UnratedOnly = true; break;
            }

            // Unlike the add-only detectors, all three list orders are accepted; each poll
            // requeries the whole list in the order IsOldestFirst picks.
            if ((Configuration.ResultListOrder != eResultListOrder.RecentFirst) &&
                (Configuration.ResultListOrder != eResultListOrder.OldestFirst) &&
                (Configuration.ResultListOrder != eResultListOrder.NonEvalOldFirst))
            {
                throw new ArgumentException("ResultListOrder must be either RecentFirst, OldestFirst or NonEvalOldFirst");
            }

            UnratedOnlyChanged = false;
            
            IsInitialized = false;

            EventAggregator.GetEvent<RatingFilterChangedEvent>().Subscribe(OnRatingFilterChanged);
            EventAggregator.GetEvent<InitializedTestStockEvent>().Subscribe(OnInitializedTestStock);
        }

        #endregion


        #region Properties
        void OnRatingFilterChanged(RatingFilterDto rfd)
        {
            UnratedOnly = rfd.UnratedOnly;
        }


        private bool UnratedOnlyChanged { get; set; }

        public bool UnratedOnly
        {
            get { return unratedOnly; }
            set
            {
                if (value != unratedOnly) UnratedOnlyChanged = true;
                unratedOnly = value;

                if (UnratedOnlyChanged) System.Threading.Tasks.TaskEx.Run(() => Poll());
            }
        }

        private IIntactDatabase DataService { get; set; }

        private Task PollTask { get; set; }

        private CancellationToken CancelToken { get; set; }

        private CancellationTokenSource CancelTokenSource { get; set; }

        private TimeSpan IntervalTime { get; set; }

        private IEventAggregator EventAggregator { get; set; }

        private SortedSet<long> TestIds { get; set; }  // all ids, to which filter criteria WAS applied, hence it may contain ids that do not fulfil the criteria

        private bool IsInitialized { get; set; }

        private IConfiguration Configuration { get; set; }

        /// <summary>
        /// OldestFirst always sorts oldest first, and NonEvalOldFirst does so only while unrated
        /// only is on, so toggling the filter also changes the query order.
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


        private void NotifyChanges(IEnumerable<long> addedTestIds, IEnumerable<long> removedTestIds, bool clear)
        {
            EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(addedTestIds, removedTestIds, clear));
        }

        #region IInitializable Member

        /// <summary>
        /// Each pass runs Poll, logs any failure as a warning, then waits PollingTimeout;
        /// cancelling the token makes the Delay's Wait throw, which leaves the loop.
        /// </summary>
        public IDisposable Initialize()
        {
            PollTask = System.Threading.Tasks.TaskEx.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        Poll();
                    }
                    catch (Exception e)  // a failed poll is logged, and the next one runs as usual
                    {
                        Logger.Log.AddWarning(e.ToString());
                    }
                    System.Threading.Tasks.TaskEx.Delay(IntervalTime, CancelToken).Wait();
                }
            }, CancelToken);
            
            return this;
        }

        #endregion

        /// <summary>
        /// A copy of TestIds is published, so subscribers never hold the set that Poll later clears
        /// and refills; the lock keeps this from overlapping a Poll that is comparing against
        /// TestIds.
        /// </summary>
        void OnInitializedTestStock(TestStockChangesDto tscd)
        {
            lock (this)
            {
                TestIds = new SortedSet<long>(tscd.AddedResults);

                NotifyChanges(new SortedSet<long>(TestIds), new SortedSet<long>(), true);
                IsInitialized = true;
            }
        }


        private void Poll()
        {
            lock (this)
            {
                // Until the initial stock arrives there is nothing to compare with, so a poll does
                // nothing.
                if (TestIds == null) return;

                // After a filter change the old set does not reflect the new filter, so the list
                // is replaced outright and published with clear set.
                if (UnratedOnlyChanged)
                {
                    UnratedOnlyChanged = false;

                    SortedSet<long> tids = new SortedSet<long>(GetTestIDs());

                    TestIds.Clear();
                    foreach (long value in tids)
                    {
                        TestIds.Add(value);
                    }

                    NotifyChanges(tids, new SortedSet<long>(), true);
                }
                else
                {
                    // For example, TestIds 1, 2, 3 and a new result 2, 3, 4 give removed 1 and
                    // added 4; TestIds becomes 2, 3, 4 and one change is published with clear
                    // false. Identical results publish nothing.
                    SortedSet<long> testIdsNew = new SortedSet<long>(GetTestIDs());
                    SortedSet<long> removed = new SortedSet<long>(TestIds.Except(testIdsNew));
                    SortedSet<long> added = new SortedSet<long>(testIdsNew.Except(TestIds));

                    // take over "new list"
                    if (removed.Count > 0 || added.Count > 0)
                    {
                        TestIds.Clear();
                        foreach (long value in testIdsNew)
                        {
                            TestIds.Add(value);
                        }

                        NotifyChanges(added, removed, false);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for at most MaxNrOfTests IDs, so a test that drops out of that window shows up as
        /// removed on the next poll even if it still exists.
        /// </summary>
        private IEnumerable<long> GetTestIDs()
        {
            bool isOldestFirst = IsOldestFirst;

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


        #region IDisposable Members

        private bool disposedValue = false;        // To detect redundant calls

        /// <summary>
        /// Unsubscribes before cancelling, so no new initial stock or filter change arrives while
        /// the loop is being stopped; Wait then blocks until the loop has ended.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    EventAggregator.GetEvent<RatingFilterChangedEvent>().Unsubscribe(OnRatingFilterChanged);
                    EventAggregator.GetEvent<InitializedTestStockEvent>().Unsubscribe(OnInitializedTestStock);
                    if (PollTask != null)
                    {
                        try
                        {
                            CancelTokenSource.Cancel();
                            PollTask.Wait();
                        }
                        catch (Exception)  // ignore cancellation exception
                        {
                        }
                    }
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
