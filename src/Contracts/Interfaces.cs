/*
 * Contracts through which the services, views and factory meet: logging, a start-up hook, database
 * access by test id, evaluation checks, language labels, the application service, and the window
 * and dialog surfaces. Several interfaces declare no members at all and only give a type to
 * objects passed between the factory methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IntactDataService.Common;
using TestdocViewer.Events;

namespace TestdocViewer.Contracts
{
    public interface ILogger
    {
        void AddInformation(string message);
        void AddWarning(string message);
        void AddCritical(string message);
    }

    /// <summary>
    /// Started once by Bootstrap; the returned object undoes it on shutdown.
    /// </summary>
    public interface IInitializable
    {
        IDisposable Initialize();
    }

    public interface IIntactDatabase
    {
        /// <summary>
        /// maxNrOfTests caps the count, oldestFirst sets the order and unratedOnly limits the
        /// result to tests without a rating; the internal-info variant adds a name/value pair to
        /// match.
        /// </summary>
        IEnumerable<long> GetTestIDs(int maxNrOfTests, bool oldestFirst, bool unratedOnly);
        IEnumerable<long> GetTestIDsByInternalInfo(int maxNrOfTests, bool oldestFirst, bool unratedOnly, string name, string value);
        IEnumerable<long> GetTestIDsGreaterThan(long testId, bool unratedOnly);
        IEnumerable<long> GetTestIDsGreaterThanForInternalInfo(long testId, string name, string value, bool unratedOnly);
        Test LoadTest(long testId);
        void StoreTest(Test test);
    }

    public interface IEvaluationValidator
    {
        /// <summary>
        /// Each check returns false to reject the rating and passes back a text and a title through
        /// the out parameters.
        /// </summary>
        bool IsValidEvaluationGood(out string text, out string title);
        bool IsValidEvaluationBad(out string text, out string title);
        bool IsValidEvaluationDoubt(out string text, out string title);
    }

    /// <summary>
    /// Immutable once built, because Label has only a private setter and is set only in the
    /// constructor.
    /// </summary>
    public class LanguageLabel
    {
        public LanguageLabel(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    public interface ILanguageReader
    {
        LanguageLabel ReadLabels(string id);
    }

    public interface IApplicationService
    {
        /// <summary>
        /// StoreDataCommand reads this before it asks the save question, so the flag must be true
        /// whenever unsaved edits exist.
        /// </summary>
        bool HasPendingChanges { get; }
        void LoadTest(long testId);
        IEnumerable<UserInfoDto> GetUserInfos(long testId);
        void SetUserInfo(string name, string value);
        void StoreData();
        void DiscardChanges();
        void Evaluate(eTestRating rating);
        void ActivateForceEvaluation(long testId);
    }

    /// <summary>
    /// The main window; it hands the events that need the presenter on as its own, on the UI thread.
    /// </summary>
    public interface IViewerWindow
    {
        string Header { set; }
        event Action<long> TestRequested;
        event Action<long> ForceEvaluationRequested;
        event Action NoTestSelectable;
        /// <summary>
        /// Has the signature of Form.FormClosing, so a Form that implements this interface meets it
        /// with its inherited event.
        /// </summary>
        event FormClosingEventHandler FormClosing;
    }

    /// <summary>
    /// Marker interfaces like this one declare nothing, so any class satisfies them; they only give
    /// a type to constructor arguments.
    /// </summary>
    public interface IViewerPresenter
    {
    }

    public interface IMessageView
    {
        string Header { set; }
        /// <summary>
        /// Set-only: the form given here becomes the owner that the message is shown over.
        /// </summary>
        Form ViewParentHandle { set; }

        /// <summary>
        /// Asks the question modally; true when the user answers yes.
        /// </summary>
        bool Ask();

        /// <summary>
        /// Shows the notification without blocking.
        /// </summary>
        void Notify();
    }

    public interface IProfileEditor
    {
        Form ViewParentHandle { set; }
    }

    public interface ICalibrationDialog
    {
        Form ViewParentHandle { set; }
    }

    public interface ILayoutFeatures
    {
    }

    public interface IPrintModel
    {
    }

    public interface IDrawPrintElement
    {
    }

    public interface ILayerPanelCollection
    {
    }

    /// <summary>
    /// The message carries the id, for example "Test 42 is not loaded". MainService.GetUserInfos
    /// throws it when no test, or a different test, is loaded.
    /// </summary>
    public class TestNotLoadedException : Exception
    {
        public TestNotLoadedException(long testId)
            : base("Test " + testId + " is not loaded")
        {
        }
    }
}
