/*
 * Keeps the one loaded test, a pending-changes flag and an optional forced-evaluation id, and
 * announces each change through the event aggregator. LoadTest and DiscardChanges read from the
 * database, while StoreData and Evaluate write to it. Every change to the flag goes through
 * SetPendingChanges, so the flag and PendingChangesChangedEvent stay in step. Evaluate unloads the
 * test, so a new LoadTest must come before further user-info calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntactDataService.Common;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;

namespace TestdocViewer.Services
{
    /// <summary>
    /// Holds the loaded test, its pending user-info changes and a forced evaluation, and publishes
    /// each change of them.
    /// </summary>
    public class MainService : IApplicationService
    {
        #region Construction

        public MainService(IEventAggregator eventAggregator, IConfiguration configuration, IIntactDatabase database)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (database == null) throw new ArgumentNullException("database");

            EventAggregator = eventAggregator;
            Database = database;
        }

        #endregion

        #region Properties

        private IEventAggregator EventAggregator { get; set; }
        private IIntactDatabase Database { get; set; }
        private Test LoadedTest { get; set; }
        /// <summary>
        /// null means no forced evaluation is active.
        /// </summary>
        private long? ForcedTestId { get; set; }

        public bool HasPendingChanges { get; private set; }

        #endregion

        #region IApplicationService Members

        public void LoadTest(long testId)
        {
            // The pending flag is cleared before TestLoadedEvent is published, so subscribers see
            // a fresh test with no changes.
            LoadedTest = Database.LoadTest(testId);
            SetPendingChanges(false);
            EventAggregator.GetEvent<TestLoadedEvent>().Publish(new LoadedTestDto(testId));
        }

        public IEnumerable<UserInfoDto> GetUserInfos(long testId)
        {
            // Example: with test 7 loaded, a call for 8 throws, and so does any call before the
            // first load or after Evaluate.
            if (LoadedTest == null || LoadedTest.Id != testId)
            {
                throw new TestNotLoadedException(testId);
            }

            // ToList builds new DTOs now, so later SetUserInfo calls do not alter a list already
            // returned.
            return LoadedTest.UserInfos.Select(u => new UserInfoDto(testId, u.Name, u.Value)).ToList();
        }

        public void SetUserInfo(string name, string value)
        {
            // This needs a loaded test, and First throws InvalidOperationException when no user
            // info has that name. The value is changed on the loaded test itself, to be written by
            // StoreData or Evaluate.
            var userInfo = LoadedTest.UserInfos.First(u => u.Name == name);
            userInfo.Value = value;
            EventAggregator.GetEvent<UserInfoChangedEvent>().Publish(new UserInfoDto(LoadedTest.Id, name, value));
            SetPendingChanges(true);
        }

        public void StoreData()
        {
            Database.StoreTest(LoadedTest);
            SetPendingChanges(false);
        }

        /// <summary>
        /// Reloads the test as it is stored.
        /// </summary>
        public void DiscardChanges()
        {
            // Going through LoadTest clears the pending flag and publishes TestLoadedEvent again
            // for the same id.
            LoadTest(LoadedTest.Id);
        }

        /// <summary>
        /// Stores the rating with the user infos, unloads the test, ends its forced evaluation and
        /// reports the evaluation.
        /// </summary>
        public void Evaluate(eTestRating rating)
        {
            // The local copy is needed because LoadedTest is set to null below while the id is
            // still published and reported afterwards.
            var test = LoadedTest;
            test.Rating = rating;
            Database.StoreTest(test);
            LoadedTest = null;
            SetPendingChanges(false);
            EventAggregator.GetEvent<TestsUnloadedEvent>().Publish(new[] { new LoadedTestDto(test.Id) });

            // A lifted comparison that is false while ForcedTestId is null. Example: with forced
            // id 5, evaluating 5 clears it, while evaluating 6 leaves it active.
            if (ForcedTestId == test.Id)
            {
                ForcedTestId = null;
                EventAggregator.GetEvent<ForceEvaluationDeactivatedEvent>().Publish(test.Id);
            }

            // The static evaluation event is raised last, after the database write and the unload
            // events.
            ObjectFactory.RaiseMyEventTestEvent(test, rating);
        }

        public void ActivateForceEvaluation(long testId)
        {
            // This replaces any earlier forced id without publishing a deactivation for it.
            ForcedTestId = testId;
            EventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Publish(testId);
        }

        #endregion

        private void SetPendingChanges(bool hasChanges)
        {
            HasPendingChanges = hasChanges;
            // Published even when the value does not change; for example, StoreData with no edits
            // still publishes false.
            EventAggregator.GetEvent<PendingChangesChangedEvent>().Publish(new PendingChangesDto(hasChanges));
        }
    }
}
