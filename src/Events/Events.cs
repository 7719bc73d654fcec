using System.Collections.Generic;
using Microsoft.Practices.Prism.PubSubEvents;

namespace TestdocViewer.Events
{
    /// <summary>A test was loaded into the application service.</summary>
    public class TestLoadedEvent : PubSubEvent<LoadedTestDto> { }

    /// <summary>The loaded tests were unloaded (after their evaluation).</summary>
    public class TestsUnloadedEvent : PubSubEvent<IEnumerable<LoadedTestDto>> { }

    /// <summary>The result list is empty; the text says why.</summary>
    public class NoTestSelectableEvent : PubSubEvent<string> { }

    /// <summary>Asks to show the test with this id.</summary>
    public class ShowTestEvent : PubSubEvent<long> { }

    /// <summary>Asks to force the evaluation of the test with this id.</summary>
    public class ForceEvaluationEvent : PubSubEvent<long> { }

    public class ForceEvaluationActivatedEvent : PubSubEvent<long> { }

    public class ForceEvaluationDeactivatedEvent : PubSubEvent<long> { }

    public class PendingChangesChangedEvent : PubSubEvent<PendingChangesDto> { }

    public class ToolbarButtonStateChangedEvent : PubSubEvent<ToolbarButtonStateDto> { }

    public class UserInfoChangedEvent : PubSubEvent<UserInfoDto> { }

    /// <summary>The first list of result ids, published once at start-up.</summary>
    public class InitializedTestStockEvent : PubSubEvent<TestStockChangesDto> { }

    /// <summary>Ids added to or removed from the result list.</summary>
    public class TestStockChangedEvent : PubSubEvent<TestStockChangesDto> { }

    public class RatingFilterChangedEvent : PubSubEvent<RatingFilterDto> { }
}
