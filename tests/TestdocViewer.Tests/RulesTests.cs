/*
 * Checks the viewer's rules without opening its window. These cover the refusal at start without a
 * licence, configuration fallbacks and required keys, how DatabaseService filters, orders and
 * limits test ids, and MainService's checks on which test is loaded. They also cover how the
 * toolbar state controllers react to published events, the reason validator's texts, and how
 * evaluation event data is built from user infos. Services are built directly on a fresh
 * EventAggregator and the shared testdata folder. A subscriber to ToolbarButtonStateChangedEvent
 * keeps the latest enabled-button map so that each step can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using IntactDataService.Common;
using IntactDataService.Parameters.Contracts.Initialization;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Contracts;
using TestdocViewer.Events;
using TestdocViewer.Resources;
using TestdocViewer.Services;
using Xunit;

namespace TestdocViewer.Tests
{
    /// <summary>
    /// The rules that the viewer's work rests on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// FileShare.ReadWrite lets the log be read while its writer still holds it open.
        /// </summary>
        private static string ReadLog()
        {
            using (var stream = new FileStream("testdocviewer.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Resets the data folder to one unrated test with id 1 and the given user info pairs; the
        /// test is not loaded until LoadTest is called.
        /// </summary>
        private static MainService LoadedService(IEventAggregator eventAggregator, params string[] userInfos)
        {
            ViewerSession.ResetData(ViewerSession.NewTest(1, eTestRating.NotRated, userInfos));
            var database = new DatabaseService(new IntactLocalDataServiceAdapterFactory(eImageDataAccessMode.FileStream, ""));
            return new MainService(eventAggregator, new Configuration(false), database);
        }

        [Fact]
        public void Start_WithoutLicence_RefusesAndStartsNoViewer()
        {
            // The real executable runs with every licence allocation refused.
            var process = Process.Start(new ProcessStartInfo("mono", "TestdocViewer.exe") { UseShellExecute = false });
            try
            {
                // After four seconds the process must still be running, nothing may listen for
                // remote commands, and the log must show that a session began; finally kills the
                // process in every case.
                Thread.Sleep(4000);
                Assert.False(process.HasExited);
                Assert.Throws<SocketException>(() => ViewerSession.SendRemoteCommand("SHOWTEST 1"));
                Assert.Contains("New Session", ReadLog());
            }
            finally
            {
                process.Kill();
            }
        }

        [Fact]
        public void Configuration_BadEnumValue_FallsBackWithAWarningInTheLog()
        {
            try
            {
                // The bad section is layered on the standard one. Its ResultListOrder must read
                // back as RecentFirst and log the warning, and finally restores the standard
                // settings because configuration is process-wide.
                ViewerSession.SwitchAppSettings("standard");
                ViewerSession.SwitchAppSettings("badvalue");
                Assert.Equal(eResultListOrder.RecentFirst, new Configuration(false).ResultListOrder);
                Assert.Contains("Setting value ResultListOrder not set correctly, default to RecentFirst", ReadLog());
            }
            finally
            {
                ViewerSession.SwitchAppSettings("standard");
            }
        }

        [Fact]
        public void Configuration_MissingRequiredKey_Throws()
        {
            // Removes SerialNumber from the executable's config file on disk and reloads, so that
            // Configuration throws with the key name as its message. finally writes the saved
            // value back and reloads, so the shared file is restored even if the assertion fails.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var serialNumber = config.AppSettings.Settings["SerialNumber"].Value;
            config.AppSettings.Settings.Remove("SerialNumber");
            config.Save(ConfigurationSaveMode.Modified);
            ViewerSession.ReloadConfiguration();
            try
            {
                var e = Assert.Throws<SettingsPropertyNotFoundException>(() => new Configuration(false));
                Assert.Equal("SerialNumber", e.Message);
            }
            finally
            {
                config.AppSettings.Settings.Add("SerialNumber", serialNumber);
                config.Save(ConfigurationSaveMode.Modified);
                ViewerSession.ReloadConfiguration();
            }
        }

        [Fact]
        public void DatabaseService_FiltersOrdersAndLimitsAsAsked()
        {
            // Test 2 is the only rated test; Line is A for tests 1 and 4 and B for tests 2 and 3.
            var tests = new[]
            {
                ViewerSession.NewTest(1, eTestRating.NotRated), ViewerSession.NewTest(2, eTestRating.Good),
                ViewerSession.NewTest(3, eTestRating.NotRated), ViewerSession.NewTest(4, eTestRating.NotRated)
            };
            var lines = new[] { "A", "B", "B", "A" };
            for (var i = 0; i < tests.Length; i++)
            {
                tests[i].InternalInfos.Add(new InternalInfo { Name = "Line", Value = lines[i] });
            }

            ViewerSession.ResetData(tests);
            var database = new DatabaseService(new IntactRemoteDataServiceAdapterFactory());

            // (10, false, true) drops the rated test 2 and lists the rest highest id first, giving
            // 4,3,1. (2, true, false) keeps all four, lowest first, and cuts them to two, giving
            // 1,2.
            Assert.Equal(new long[] { 4, 3, 1 }, database.GetTestIDs(10, false, true));
            Assert.Equal(new long[] { 1, 2 }, database.GetTestIDs(2, true, false));
            // Line B matches tests 2 and 3, and the unrated filter leaves only 3. GreaterThan(2,
            // true) gives ids above 2, highest first: 4,3.
            Assert.Equal(new long[] { 3 }, database.GetTestIDsByInternalInfo(10, false, true, "Line", "B"));
            Assert.Equal(new long[] { 4, 3 }, database.GetTestIDsGreaterThan(2, true));
            // Line A matches 1 and 4, but the id must exceed 1, so only 4 is left.
            Assert.Equal(new long[] { 4 }, database.GetTestIDsGreaterThanForInternalInfo(1, "Line", "A", false));
        }

        [Fact]
        public void MainService_UserInfosOfATestNotLoaded_Throw()
        {
            // GetUserInfos throws both before any test is loaded and for an id other than the
            // loaded one.
            var appService = LoadedService(new EventAggregator(), "BARCODE", "12345678");
            Assert.Throws<TestNotLoadedException>(() => appService.GetUserInfos(1));
            appService.LoadTest(1);
            Assert.Throws<TestNotLoadedException>(() => appService.GetUserInfos(2));
        }

        [Fact]
        public void DefaultToolbarState_FollowsLoadPendingChangesForceEvaluationAndUnload()
        {
            // Initialize already publishes a state, and each later event republishes the whole
            // map. state always holds the latest map.
            var eventAggregator = new EventAggregator();
            Dictionary<eToolbarButtonType, bool> state = null;
            eventAggregator.GetEvent<ToolbarButtonStateChangedEvent>().Subscribe(s => state = s.EnabledButtons);
            new DefaultToolbarButtonStateController(eventAggregator, new Configuration(false)).Initialize();
            Assert.False(state[eToolbarButtonType.MachineEval]);
            Assert.True(state[eToolbarButtonType.Help]);

            // Loading enables MachineEval, but Abort waits for pending changes. Force evaluation
            // turns Comment off while MachineEval stays on, and deactivating it turns Comment back
            // on.
            eventAggregator.GetEvent<TestLoadedEvent>().Publish(new LoadedTestDto(1));
            Assert.True(state[eToolbarButtonType.MachineEval]);
            Assert.False(state[eToolbarButtonType.Abort]);

            eventAggregator.GetEvent<PendingChangesChangedEvent>().Publish(new PendingChangesDto(true));
            Assert.True(state[eToolbarButtonType.Abort]);

            eventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Publish(1);
            Assert.False(state[eToolbarButtonType.Comment]);
            Assert.True(state[eToolbarButtonType.MachineEval]);
            eventAggregator.GetEvent<ForceEvaluationDeactivatedEvent>().Publish(1);
            Assert.True(state[eToolbarButtonType.Comment]);

            // Unloading turns off MachineEval and also Exit.
            eventAggregator.GetEvent<TestsUnloadedEvent>().Publish(new[] { new LoadedTestDto(1) });
            Assert.False(state[eToolbarButtonType.MachineEval]);
            Assert.False(state[eToolbarButtonType.Exit]);
        }

        [Fact]
        public void ReasonBCToolbarState_FollowsBarcodeOperatorAndReason()
        {
            var eventAggregator = new EventAggregator();
            Dictionary<eToolbarButtonType, bool> state = null;
            eventAggregator.GetEvent<ToolbarButtonStateChangedEvent>().Subscribe(s => state = s.EnabledButtons);
            // The test starts with an eight-digit barcode and REASON set to NONE.
            var appService = LoadedService(eventAggregator, "BARCODE", "12345678", "EMPLOYEE", "Rossi", "REASON", "NONE");
            new ReasonBCToolbarButtonStateController(eventAggregator, appService, new Configuration(false)).Initialize();

            // Before a reason is entered, Evaluate and DiscardTest are on and ConfirmEvaluation is
            // off; a real reason flips all three.
            appService.LoadTest(1);
            Assert.True(state[eToolbarButtonType.Evaluate]);
            Assert.False(state[eToolbarButtonType.ConfirmEvaluation]);
            Assert.True(state[eToolbarButtonType.DiscardTest]);

            appService.SetUserInfo("REASON", "Scratch");
            Assert.False(state[eToolbarButtonType.Evaluate]);
            Assert.True(state[eToolbarButtonType.ConfirmEvaluation]);
            Assert.False(state[eToolbarButtonType.DiscardTest]);

            // A four-digit barcode turns off ConfirmEvaluation and ContinuteEvaluation and turns
            // on ToggleEvaluationMode, which force evaluation then turns off.
            appService.SetUserInfo("BARCODE", "1234");
            Assert.False(state[eToolbarButtonType.ConfirmEvaluation]);
            Assert.False(state[eToolbarButtonType.ContinuteEvaluation]);
            Assert.True(state[eToolbarButtonType.ToggleEvaluationMode]);

            eventAggregator.GetEvent<ForceEvaluationActivatedEvent>().Publish(1);
            Assert.False(state[eToolbarButtonType.ToggleEvaluationMode]);
        }

        [Fact]
        public void ReasonValidator_RefusesBadWithoutAReason_WithTheLanguageFileTexts()
        {
            var eventAggregator = new EventAggregator();
            var appService = LoadedService(eventAggregator, "BARCODE", "12345678", "REASON", "unknown");
            // LanguageReader supplies the refusal text and title, so the asserted strings come
            // from the language file.
            var validator = new ReasonToolbarEvalButtonValidator(eventAggregator, appService, new LanguageReader());
            appService.LoadTest(1);
            string text, title;

            // With the reason "unknown", Bad is refused and Good allowed; "Scratch" is accepted,
            // and an empty reason is refused again.
            Assert.False(validator.IsValidEvaluationBad(out text, out title));
            Assert.Equal("Please enter a reason before rating the test bad.", text);
            Assert.Equal("Reason missing", title);
            Assert.True(validator.IsValidEvaluationGood(out text, out title));

            appService.SetUserInfo("REASON", "Scratch");
            Assert.True(validator.IsValidEvaluationBad(out text, out title));
            appService.SetUserInfo("REASON", "");
            Assert.False(validator.IsValidEvaluationBad(out text, out title));

            // Test 2 has no REASON, so Bad is refused even though a reason was set on test 1: the
            // validator follows the loaded test.
            appService.SetUserInfo("REASON", "Scratch");
            ViewerSession.Store(ViewerSession.NewTest(2, eTestRating.NotRated, "BARCODE", "12345678"));
            appService.LoadTest(2);
            Assert.False(validator.IsValidEvaluationBad(out text, out title));
        }

        [Fact]
        public void EvaluationEventData_TakesBarcodeFromTheFirstUserInfo_AndTheTestFromTheSecond()
        {
            // Barcode comes from the first user info's value. While a second user info exists,
            // TestID is the test's id and SceltaAt is that info's value, giving 7 and A1 here.
            var args = new MyDictionaryEventArgs();
            args["Result"] = ViewerSession.NewTest(7, eTestRating.Bad, "BARCODE", "12345678", "ORDER", "A1");
            args["Evaluation"] = eTestRating.Bad;
            var data = args.GetData();
            Assert.Equal("12345678", data["Barcode"]);
            Assert.Equal("7", data["TestID"]);
            Assert.Equal("A1", data["SceltaAt"]);
            Assert.Equal("Bad", data["Evaluation"]);

            // With only one user info, both TestID and SceltaAt fall back to "ND"; with none,
            // Barcode does too.
            args["Result"] = ViewerSession.NewTest(7, eTestRating.Bad, "BARCODE", "12345678");
            data = args.GetData();
            Assert.Equal("ND", data["TestID"]);
            Assert.Equal("ND", data["SceltaAt"]);

            args["Result"] = ViewerSession.NewTest(7, eTestRating.Bad);
            Assert.Equal("ND", args.GetData()["Barcode"]);
        }
    }
}
