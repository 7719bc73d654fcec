/*
 * Polls the database at a fixed interval and publishes newly completed tests as additions to the
 * result list. The constructor subscribes to filter changes and to the initial stock, so it can
 * receive the first list before Initialize; Initialize then starts a background loop that calls
 * Poll every PollingTimeout. Poll either reloads the full list, when the unrated filter changed or
 * no high mark is set, or fetches only IDs above LatestTestId, and both paths publish a
 * TestStockChangedEvent. Poll and OnInitializedTestStock share a lock on the instance, and Dispose
 * cancels the loop and waits for it to end.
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
    public class PeriodicTestCompletionDetector : IInitializable, IDisposable
    {
        private bool unratedOnly;


        #region Construction

        public PeriodicTestCompletionDetector(IEventAggregator eventAggregator, IIntactDatabase dataService, IConfiguration configuration)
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

            // Assigning through the UnratedOnly setter means a mapped true differs from the
            // field's initial false, so the setter flags a change and queues a Poll on a
            // background task; the flag is cleared again further down.
            switch (Configuration.ShowNonEvalOnly)
            {
                case eShowNonEvalOnlyType.AskUser: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowOnlyNonEval: UnratedOnly = true; break;
                case eShowNonEvalOnlyType.ShowAll: UnratedOnly = false; break;
                default: UnratedOnly = true; break;
            }

            // Only RecentFirst passes; a failure here throws before the event subscriptions below
            // are made.
            if (Configuration.ResultListOrder != eResultListOrder.RecentFirst)
            {
                throw new ArgumentException("ResultListOrder must be RecentFirst");
            }

            UnratedOnlyChanged = false;
            
            IsInitialized = false;

            // Subscribing in the constructor rather than in Initialize lets the detector receive
            // an initial stock that is published before the poll loop starts.
            EventAggregator.GetEvent<RatingFilterChangedEvent>().Subscribe(OnRatingFilterChanged);
            EventAggregator.GetEvent<InitializedTestStockEvent>().Subscribe(OnInitializedTestStock);
        }

        #endregion


        #region Properties

        private bool IsInitialized { get; set; }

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

                // This Poll runs on a thread-pool task, so it waits for the lock while a scheduled
                // poll is in progress.
                if (UnratedOnlyChanged) System.Threading.Tasks.TaskEx.Run(() => Poll());
            }
        }

        /// <summary>
        /// Sets the high mark from the initial stock under the poll's lock; the largest element of
        /// the sorted set is the newest ID.
        /// </summary>
        void OnInitializedTestStock(TestStockChangesDto tscd)
        {
            lock (this)
            {
                LatestTestId = -1;
                SortedSet<long> tids = new SortedSet<long>(tscd.AddedResults);
                if (tids.Count > 0) LatestTestId = tids.Max;

                EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tids, new SortedSet<long>(), true));

                IsInitialized = true;
            }
        }

        private IIntactDatabase DataService { get; set; }

        /// <summary>
        /// 0 until a stock is loaded and -1 after a load that found nothing; Poll reloads the whole
        /// list in both cases.
        /// </summary>
        private long LatestTestId { get; set; }

        private Task PollTask { get; set; }

        private CancellationToken CancelToken { get; set; }

        private CancellationTokenSource CancelTokenSource { get; set; }

        private TimeSpan IntervalTime { get; set; }

        private IEventAggregator EventAggregator { get; set; }

        private IConfiguration Configuration { get; set; }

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
        /// The token passed to Run also keeps the loop from starting if cancellation comes before
        /// the task is scheduled.
        /// </summary>
        public IDisposable Initialize()
        {
            // Each pass polls and then waits PollingTimeout. Cancelling makes Delay(...).Wait()
            // throw, which ends the loop.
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


        private void Poll()
        {
            lock (this)
            {
                // Under the RecentFirst order the constructor requires, IsOldestFirst is false and
                // the update path runs; otherwise the ArgumentException below is caught and logged
                // by the poll loop.
                if (!IsOldestFirst)
                {
                    if (UnratedOnlyChanged || (LatestTestId <= 0))  // if UnratedOnly changed or not initialized, get all testIds and publish them
                    {
                        UnratedOnlyChanged = false;

                        List<long> tids = GetTestIDs().ToList();
                        // An empty reload sets -1, so the next poll tries a full reload again.
                        LatestTestId = tids.Count > 0 ? tids.Max() : -1;

                        EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tids, new List<long>(), true));
                    }
                    else   // otherwise get only latest ones and publish them
                    {
                        // With LatestTestId 120 and the database now holding 121 and 125 above it,
                        // both are published with clear false and the mark moves to 125; when
                        // nothing is newer the mark stays, and an empty change is still published.
                        List<long> tids = GetTestIDsGreaterThan().ToList();
                        if (tids.Count > 0) LatestTestId = tids.Max();

                        EventAggregator.GetEvent<TestStockChangedEvent>().Publish(new TestStockChangesDto(tids, new List<long>(), false));
                    }
                }
                else
                {
                    throw new ArgumentException("PeriodicTestCompletionDetector (ResultListUpdateType=PeriodicallyAddOnly) supports ResultListOrder=RecentFirst only");
                }
            }
        }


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

        /// <summary>
        /// Requests only IDs above the high mark, filtered by the current unrated setting and, when
        /// configured, the internal-info name and value.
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


        #region IDisposable Members

        private bool disposedValue = false;        // To detect redundant calls

        /// <summary>
        /// Cancelling wakes the loop from its Delay, and Wait blocks until the task has ended, so
        /// the loop's Poll no longer runs after Dispose returns; the empty catch absorbs what Wait
        /// rethrows from the ended loop.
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
