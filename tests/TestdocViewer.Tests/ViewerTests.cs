/*
 * Drives the real viewer window through ViewerSession and Ui. Tests are written as data files and
 * the window is booted on the shared UI thread. Each test then reads the result list and the user
 * info grid, clicks buttons, answers modal questions or sends remote commands over TCP. Afterwards
 * it checks what the window shows, what was written back to the data folder and which stored
 * procedure calls the SQL server process recorded. Results that the viewer produces on its own are
 * awaited with Ui.WaitFor, and fixed sleeps appear only where a test shows that something did not
 * change. Each session is disposed, so every test starts from reset statics.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IntactDataService.Common;
using Xunit;

namespace TestdocViewer.Tests
{
    /// <summary>
    /// What the viewer does, started as Main starts it after the licence check.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// The barcode is 1234567 followed by the id, so test 1 gets 12345671 and test 2 gets
        /// 12345672.
        /// </summary>
        private static Test Tyre(long id, eTestRating rating = eTestRating.NotRated)
        {
            return ViewerSession.NewTest(id, rating, "BARCODE", "1234567" + id, "EMPLOYEE", "Rossi");
        }

        [Fact]
        public void Bootstrap_ShowsTheWindowWithTitleToolbarAndResultList()
        {
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2)))
            {
                Assert.Equal("Testdoc Viewer", Ui.Invoke(() => viewer.Window.Text));
                Ui.WaitFor(() => viewer.ListedIds().Length == 2, "the result list");
                // The newest id is listed first. Good is disabled with no test chosen, while Help
                // is enabled from the start.
                Assert.Equal(new long[] { 2, 1 }, viewer.ListedIds());
                Assert.False(Ui.Invoke(() => viewer.Button("Good").Enabled));
                Assert.True(Ui.Invoke(() => viewer.Button("Help").Enabled));
            }
        }

        [Fact]
        public void PeriodicallyAddAndDel_ListsNewTestsAndDropsRatedOnes()
        {
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2)))
            {
                Ui.WaitFor(() => viewer.ListedIds().Length == 2, "the result list");
                ViewerSession.Store(Tyre(3));
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 3, 2, 1 }), "the new test");
                // Under the default settings, a test rated Good leaves the list at a later poll.
                ViewerSession.Store(Tyre(1, eTestRating.Good));
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 3, 2 }), "the rated test to leave");

                // A half-written 4.xml makes a poll fail; once test 4 is stored properly it must
                // still be listed, so a failed read does not end polling.
                File.WriteAllText(Path.Combine(ViewerSession.DataFolder, "4.xml"), "half written");
                Thread.Sleep(1000);
                ViewerSession.Store(Tyre(4));
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 4, 3, 2 }), "the test after a failed poll");
            }
        }

        [Fact]
        public void PeriodicallyAddOnly_ListsNewTestsAndKeepsRatedOnes()
        {
            using (var viewer = new ViewerSession("addonly", Tyre(1)))
            {
                Ui.WaitFor(() => viewer.ListedIds().Length == 1, "the result list");
                ViewerSession.Store(Tyre(2));
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 2, 1 }), "the new test");
                // Under addonly the rated test 1 must stay. The one-second sleep gives a poll the
                // chance to drop it, so the unchanged list shows that it was kept.
                ViewerSession.Store(Tyre(1, eTestRating.Good));
                Thread.Sleep(1000);
                Assert.Equal(new long[] { 2, 1 }, viewer.ListedIds());

                // As in the default mode, a failed poll on a half-written file must not stop later
                // ones.
                File.WriteAllText(Path.Combine(ViewerSession.DataFolder, "3.xml"), "half written");
                Thread.Sleep(1000);
                ViewerSession.Store(Tyre(3));
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 3, 2, 1 }), "the test after a failed poll");
            }
        }

        [Fact]
        public void RemoteAddOnly_RefreshesTheListOnRemoteCommands_AndShowTestShowsIt()
        {
            using (var viewer = new ViewerSession("remote", Tyre(1)))
            {
                Ui.WaitFor(() => viewer.ListedIds().Length == 1, "the result list");
                // Under remote the list does not change on its own, so tests 2 and 3 are still
                // absent after a second.
                ViewerSession.Store(Tyre(2));
                ViewerSession.Store(Tyre(3, eTestRating.Good));
                Thread.Sleep(1000);
                Assert.Equal(new long[] { 1 }, viewer.ListedIds());
                // After HELLO and SHOWTEST of an id with no data, the list gains the unrated test
                // 2 but not the rated 3, and the grid stays empty.
                ViewerSession.SendRemoteCommand("HELLO");
                ViewerSession.SendRemoteCommand("SHOWTEST 99");
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 2, 1 }), "the refreshed list");
                Assert.Empty(viewer.ShownUserInfos());

                // SHOWTEST 2 then shows test 2's user infos, barcode 12345672.
                ViewerSession.SendRemoteCommand("SHOWTEST 2");
                Ui.WaitFor(() => viewer.ShownUserInfos().Contains("BARCODE=12345672"), "test 2 to show");
            }
        }

        [Fact]
        public void EmptyList_ShowsTheNoResultsNotification()
        {
            // With no tests, a non-modal notification with the no-results text opens.
            using (var viewer = new ViewerSession(null))
            {
                var notification = Ui.WaitForDialog(false);
                Assert.Equal("There are no results to show.", Ui.Invoke(() => Ui.All<Label>(notification).Single().Text));
            }
        }

        [Fact]
        public void RatingFilterCheckBox_ListsRatedTestsToo()
        {
            // Only unrated tests are listed while the single check box is checked; unchecking it
            // adds the rated test 2.
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2, eTestRating.Good)))
            {
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 1 }), "the unrated test");
                Ui.Invoke(() => Ui.All<CheckBox>(viewer.Window).Single().Checked = false);
                Ui.WaitFor(() => viewer.ListedIds().SequenceEqual(new long[] { 2, 1 }), "all tests");
            }
        }

        [Fact]
        public void ChoosingATest_ShowsItsUserInfos_AnEditEnablesAbort_WhichDiscardsItAfterTheQuestion()
        {
            using (var viewer = new ViewerSession(null, Tyre(1)))
            {
                viewer.Choose(1);
                Ui.WaitFor(() => viewer.ShownUserInfos().SequenceEqual(new[] { "BARCODE=12345671", "EMPLOYEE=Rossi" }), "the user infos");
                // Abort stays disabled until a grid edit creates a pending change.
                Assert.False(Ui.Invoke(() => viewer.Button("Abort").Enabled));

                viewer.EditUserInfo(1, "Bianchi");
                Assert.True(Ui.Invoke(() => viewer.Button("Abort").Enabled));
                // Answering Yes to the discard question brings back the stored value and disables
                // Abort again.
                viewer.Click("Abort");
                Assert.Equal("Discard the changes of the current test?", Ui.Answer(true));
                Ui.WaitFor(() => viewer.ShownUserInfos().Contains("EMPLOYEE=Rossi"), "the stored value");
                Assert.False(Ui.Invoke(() => viewer.Button("Abort").Enabled));
            }
        }

        [Fact]
        public void ChoosingAnotherTest_WithPendingChanges_OffersToSaveThem()
        {
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2)))
            {
                viewer.Choose(1);
                Ui.WaitFor(() => viewer.ShownUserInfos().Length == 2, "the user infos");
                // Choosing test 2 with this unsaved edit asks the save question; Yes writes the
                // edit to test 1's data, and test 2 is then shown.
                viewer.EditUserInfo(1, "Bianchi");
                viewer.Choose(2);
                Assert.Equal("Save the changes of the current test?", Ui.Answer(true));
                Ui.WaitFor(() => viewer.ShownUserInfos().Contains("BARCODE=12345672"), "test 2 to show");
                Assert.Equal("Bianchi", ViewerSession.Load(1).UserInfos[1].Value);
            }
        }

        [Fact]
        public void Closing_AsksTheCloseQuestionAfterTheSaveQuestion_AndExitStopsPollingAndTheListener()
        {
            using (var viewer = new ViewerSession(null, Tyre(1)))
            {
                viewer.Choose(1);
                Ui.WaitFor(() => viewer.ShownUserInfos().Length == 2, "the user infos");
                viewer.EditUserInfo(1, "Bianchi");

                // Close is posted because it opens modal questions: the save question first, then
                // the close question.
                Ui.Post(() => viewer.Window.Close());
                Assert.Equal("Save the changes of the current test?", Ui.Answer(false));
                Assert.Equal("Close the viewer?", Ui.Answer(false));
                // An empty Invoke returns only after the UI thread has handled the refused close,
                // so the visibility check sees its result.
                Ui.Invoke(() => { });
                Assert.True(Ui.Invoke(() => viewer.Window.Visible));

                // Exit asks the same two questions; Yes to both saves the edit and closes the
                // window.
                viewer.Click("Exit");
                Ui.Answer(true);
                Ui.Answer(true);
                Ui.WaitFor(() => !viewer.Window.Visible, "the window to close");
                Assert.Equal("Bianchi", ViewerSession.Load(1).UserInfos[1].Value);

                // After DeInitializeObjects nothing listens on the remote port, so sending a
                // command fails to connect.
                Ui.Invoke(() => InstanceProvider.DeInitializeObjects());
                Assert.Throws<SocketException>(() => ViewerSession.SendRemoteCommand("SHOWTEST 1"));
            }
        }

        [Fact]
        public void Evaluate_StoresTheRating_AndReportsItToTheStoredProcedure()
        {
            // The call file holds one line per call, with tab-separated fields: the procedure
            // name, then name=value parameters.
            using (var sqlServer = new SqlServerStandIn())
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2)))
            {
                viewer.Choose(1);
                Ui.WaitFor(() => viewer.ShownUserInfos().Length == 2, "the user infos");
                viewer.Click("Good");
                Ui.WaitFor(() => sqlServer.Calls().Length == 1, "the stored procedure call");

                var call = sqlServer.Calls()[0].Split('\t');
                Assert.Equal(new[] { "sp_InsertResult", "@Barcode=12345671" }, call.Take(2));
                Assert.Equal(new[] { "@pp_code=PP01", "@mch_code=MCH01", "@Result=Good", "@ResultDetails=Good. Non ci sono info aggiuntive al momento" }, call.Skip(3));
                // The third field, @TimeStamp, must lie within a minute of the current UTC time;
                // after rating, the grid is empty.
                Assert.True(Math.Abs((DateTime.Parse(call[2].Substring("@TimeStamp=".Length)) - DateTime.UtcNow).TotalMinutes) < 1);
                Assert.Equal(eTestRating.Good, ViewerSession.Load(1).Rating);
                Assert.Empty(viewer.ShownUserInfos());
            }
        }

        [Fact]
        public void BarcodeAndReason_RefusesBadWithoutAReason_AndHidesGood()
        {
            // Under reasonbc, Evaluate is hidden and Confirm evaluation serves as the bad button.
            // This test's user info is named Reason, not REASON as in RulesTests, and with it the
            // bad rating is refused.
            var test = ViewerSession.NewTest(1, eTestRating.NotRated, "BARCODE", "12345671", "EMPLOYEE", "Rossi", "Reason", "Scratch");
            using (var viewer = new ViewerSession("reasonbc", test))
            {
                viewer.Choose(1);
                Ui.WaitFor(() => viewer.Button("Confirm evaluation").Enabled, "the Bad button");
                Assert.False(Ui.Invoke(() => viewer.Button("Evaluate").Visible));

                viewer.Click("Confirm evaluation");
                Form box = null;
                // The refusal is a form found by its title, Reason missing, and the rating stays
                // NotRated.
                Ui.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Reason missing")) != null, "the refusal");
                Ui.Invoke(() => box.Close());
                Assert.Equal(eTestRating.NotRated, ViewerSession.Load(1).Rating);
            }
        }

        [Fact]
        public void ForceEvaluation_ShowsTheTestAndTheNotification_AndDisablesUntilEvaluated()
        {
            using (var sqlServer = new SqlServerStandIn())
            using (var viewer = new ViewerSession(null, Tyre(1), Tyre(2)))
            {
                // Comment must be enabled first, so that its later disabling is shown to come from
                // the command.
                Ui.WaitFor(() => viewer.Button("Comment").Enabled, "the toolbar");
                // FORCEEVALUATION 2 shows test 2, opens the non-modal classify notification and
                // disables Comment.
                ViewerSession.SendRemoteCommand("FORCEEVALUATION 2");
                var notification = Ui.WaitForDialog(false);
                Assert.Equal("Please classify the shown test.", Ui.Invoke(() => Ui.All<Label>(notification).Single().Text));
                Ui.WaitFor(() => !viewer.Button("Comment").Enabled, "force evaluation");
                Assert.Contains("BARCODE=12345672", viewer.ShownUserInfos());

                // Rating it Doubt makes one stored procedure call, re-enables Comment and stores
                // the rating.
                viewer.Click("Doubt");
                Ui.WaitFor(() => sqlServer.Calls().Length == 1, "the stored procedure call");
                Assert.True(Ui.Invoke(() => viewer.Button("Comment").Enabled));
                Assert.Equal(eTestRating.Doubt, ViewerSession.Load(2).Rating);
            }
        }

        [Fact]
        public void LanguageButton_SwitchesTitleAndCaptions_AndBack()
        {
            using (var viewer = new ViewerSession(null, Tyre(1)))
            {
                Ui.WaitFor(() => viewer.Button("Good") != null, "the toolbar");
                // Italiano switches the title, the button captions and the tab caption, and
                // English switches them back. Buttons are looked up by the caption shown at each
                // moment, so Good becomes Buono.
                viewer.Click("Italiano");
                Ui.WaitFor(() => viewer.Window.Text == "Visualizzatore Testdoc", "the Italian title");
                Assert.NotNull(viewer.Button("Buono"));
                Assert.Equal("Risultati", Ui.Invoke(() => Ui.All<TabPage>(viewer.Window).Single().Text));

                viewer.Click("English");
                Ui.WaitFor(() => viewer.Window.Text == "Testdoc Viewer", "the English title");
                Assert.NotNull(viewer.Button("Good"));
            }
        }
    }
}
