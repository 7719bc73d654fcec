/*
 * Serves the result-list queries and the loading and storing of tests through one adapter made at
 * construction. Every id query goes through Query: it takes the adapter's ids, keeps those above a
 * mark, loads each such test to check its rating and filter, then orders the ids that pass. The
 * capped queries keep the first N after ordering, while the "greater than" queries return every
 * match newest first. Each result is built once with ToList, so a call loads each candidate test a
 * single time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntactDataService.Common;
using TestdocViewer.Contracts;

namespace TestdocViewer.Services
{
    /// <summary>
    /// The query rules of the result list over the data service's tests: unrated only, ordered by
    /// id (oldest or newest first), at most N, filtered by an internal info, or newer than a mark.
    /// </summary>
    public class DatabaseService : IIntactDatabase
    {
        #region Construction

        public DatabaseService(IIntactDataServiceAdapterFactory adapterFactory)
        {
            if (adapterFactory == null) throw new ArgumentNullException("adapterFactory");

            // Created once, this adapter serves every query as well as LoadTest and StoreTest.
            Adapter = adapterFactory.CreateAdapter();
        }

        #endregion

        #region Properties

        private IIntactDataServiceAdapter Adapter { get; set; }

        #endregion

        #region IIntactDatabase Members

        public IEnumerable<long> GetTestIDs(int maxNrOfTests, bool oldestFirst, bool unratedOnly)
        {
            // Take runs after ordering: ids 3, 7, 5 with maxNrOfTests 2 and newest first give 7,
            // 5; a count of zero or less gives an empty list.
            return Query(0, unratedOnly, t => true, oldestFirst).Take(maxNrOfTests).ToList();
        }

        public IEnumerable<long> GetTestIDsByInternalInfo(int maxNrOfTests, bool oldestFirst, bool unratedOnly, string name, string value)
        {
            return Query(0, unratedOnly, t => HasInternalInfo(t, name, value), oldestFirst).Take(maxNrOfTests).ToList();
        }

        public IEnumerable<long> GetTestIDsGreaterThan(long testId, bool unratedOnly)
        {
            // False here means newest first, and no cap applies.
            return Query(testId, unratedOnly, t => true, false).ToList();
        }

        public IEnumerable<long> GetTestIDsGreaterThanForInternalInfo(long testId, string name, string value, bool unratedOnly)
        {
            return Query(testId, unratedOnly, t => HasInternalInfo(t, name, value), false).ToList();
        }

        public Test LoadTest(long testId)
        {
            return Adapter.LoadTest(testId);
        }

        public void StoreTest(Test test)
        {
            Adapter.StoreTest(test);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Ids above the mark of the tests that pass the filters, newest first unless oldestFirst.
        /// </summary>
        private IEnumerable<long> Query(long greaterThan, bool unratedOnly, Func<Test, bool> filter, bool oldestFirst)
        {
            // A mark of 0 keeps every positive id, and only ids above the mark are loaded.
            var ids = Adapter.GetTestIds()
                .Where(id => id > greaterThan)
                .Select(Adapter.LoadTest)
                .Where(t => !unratedOnly || t.Rating == eTestRating.NotRated)
                .Where(filter)
                .Select(t => t.Id);

            return oldestFirst ? ids.OrderBy(id => id) : ids.OrderByDescending(id => id);
        }

        private static bool HasInternalInfo(Test test, string name, string value)
        {
            // Name and value must match on the same info entry.
            return test.InternalInfos.Any(i => i.Name == name && i.Value == value);
        }

        #endregion
    }
}
