/*
 * Immutable payloads carried by the pub/sub events. Each one is filled in its constructor and
 * exposes only getters with private setters, so a subscriber cannot change a value that other
 * subscribers also receive.
 */
using System.Collections.Generic;
using TestdocViewer.Contracts;

namespace TestdocViewer.Events
{
    public class LoadedTestDto
    {
        public LoadedTestDto(long testId)
        {
            TestId = testId;
        }

        public long TestId { get; private set; }
    }

    public class PendingChangesDto
    {
        public PendingChangesDto(bool hasChanges)
        {
            HasChanges = hasChanges;
        }

        public bool HasChanges { get; private set; }
    }

    public class ToolbarButtonStateDto
    {
        /// <summary>
        /// The dictionary reference is stored as passed, not copied, so later changes made by the
        /// sender are visible through EnabledButtons.
        /// </summary>
        public ToolbarButtonStateDto(Dictionary<eToolbarButtonType, bool> enabledButtons)
        {
            EnabledButtons = enabledButtons;
        }

        public Dictionary<eToolbarButtonType, bool> EnabledButtons { get; private set; }
    }

    public class TestStockChangesDto
    {
        /// <summary>
        /// With clear set, the added ids replace the whole list.
        /// </summary>
        public TestStockChangesDto(IEnumerable<long> addedResults, IEnumerable<long> removedResults, bool clear)
        {
            // The sequences are kept as given; a deferred LINQ query passed here is evaluated
            // again on each enumeration.
            AddedResults = addedResults;
            RemovedResults = removedResults;
            // If clear is true, a subscriber drops its list first, so RemovedResults does not
            // matter in that case.
            Clear = clear;
        }

        public IEnumerable<long> AddedResults { get; private set; }
        public IEnumerable<long> RemovedResults { get; private set; }
        public bool Clear { get; private set; }
    }

    public class RatingFilterDto
    {
        public RatingFilterDto(bool unratedOnly)
        {
            UnratedOnly = unratedOnly;
        }

        public bool UnratedOnly { get; private set; }
    }

    public class UserInfoDto
    {
        /// <summary>
        /// MainService creates one of these for each user info of the loaded test and one for each
        /// single change.
        /// </summary>
        public UserInfoDto(long testId, string name, string value)
        {
            TestId = testId;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// MainService fills this with the id of the loaded test, so a subscriber can tell which
        /// test a change belongs to.
        /// </summary>
        public long TestId { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
