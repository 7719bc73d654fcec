/*
 * Provides the shared plumbing the viewer tests run on. A single STA thread runs a message loop,
 * and every call that touches the viewer is marshalled onto it through Ui. ViewerSession rewrites
 * the data folder, loads the configuration sections and boots the viewer window, and its Dispose
 * resets every static property of InstanceProvider so the next session starts from nothing.
 * SqlServerStandIn runs an external process that writes each stored procedure call it receives to
 * a file. Tests run one at a time because the UI thread, the data folder, the configuration and
 * InstanceProvider's statics are shared by all of them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IntactDataService.Common;
using TestdocViewer.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestdocViewer.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests; the viewer lives on it.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Form created on the UI thread only so that Invoke and BeginInvoke have a handle bound to
        /// that thread; it is never shown here.
        /// </summary>
        private static readonly Form Marshal;

        /// <summary>
        /// Starts the background STA thread and blocks until the marshalling form has a handle, so
        /// the first Invoke cannot race its creation.
        /// </summary>
        static Ui()
        {
            var ready = new ManualResetEventSlim();
            Form marshal = null;
            var thread = new Thread(() =>
            {
                marshal = new Form();
                // Reading Handle forces the window handle to be created; marshalling through a
                // control needs a handle on the target thread.
                marshal.Handle.ToString();
                ready.Set();
                // Application.Run with no form keeps the loop alive for the whole process; being a
                // background thread, it does not hold the test process open.
                Application.Run();
            }) { IsBackground = true };
            // WinForms controls and modal dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            // The captured local is read only after ready is set, so it is no longer null here.
            Marshal = marshal;
        }

        /// <summary>
        /// Blocks the test thread until the UI thread has run the function, then casts the boxed
        /// result back to T.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            return (T)Marshal.Invoke(function);
        }

        public static void Invoke(Action action)
        {
            Marshal.Invoke(action);
        }

        /// <summary>
        /// Runs the action on the UI thread without waiting, for actions that open a modal dialog.
        /// </summary>
        public static void Post(Action action)
        {
            // A blocking Invoke would not return until the modal loop ends, so the test thread
            // could never reach the dialog to answer it.
            Marshal.BeginInvoke(action);
        }

        /// <summary>
        /// Polls the condition on the UI thread every 50 ms and fails with the given text after 20
        /// seconds; a condition that is already true returns at once without sleeping.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!Invoke(condition))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            // Walks depth first below root, with root itself excluded, yielding each match before
            // its descendants. It must be enumerated on the UI thread.
            return root.Controls.Cast<Control>().SelectMany(c => (c is T ? new[] { (T)c } : new T[0]).Concat(All<T>(c)));
        }

        /// <summary>
        /// Modal true finds question dialogs and false finds notifications; the first visible match
        /// is returned.
        /// </summary>
        public static MessageView WaitForDialog(bool modal)
        {
            MessageView dialog = null;
            WaitFor(() => (dialog = Application.OpenForms.OfType<MessageView>().FirstOrDefault(f => f.Visible && f.Modal == modal)) != null, "a dialog");
            return dialog;
        }

        /// <summary>
        /// Setting DialogResult on a modal form ends its ShowDialog loop. The dialog must hold
        /// exactly one label, because Single throws otherwise.
        /// </summary>
        public static string Answer(bool yes)
        {
            var dialog = WaitForDialog(true);
            return Invoke(() =>
            {
                var text = All<Label>(dialog).Single().Text;
                dialog.DialogResult = yes ? DialogResult.Yes : DialogResult.No;
                return text;
            });
        }
    }

    /// <summary>
    /// Starts the viewer as Main does after the licence check, on a data folder of its own tests.
    /// </summary>
    internal sealed class ViewerSession : IDisposable
    {
        public static readonly string DataFolder = Path.GetFullPath("testdata");

        private readonly EventListener listener = new EventListener();

        /// <summary>
        /// Writes the given tests as the only data files, then on the UI thread hooks the listener,
        /// loads the standard settings and overlays the named section, if any, before Bootstrap
        /// builds the viewer.
        /// </summary>
        public ViewerSession(string section, params Test[] tests)
        {
            ResetData(tests);
            Ui.Invoke(() =>
            {
                ObjectFactory.MyEventTestEvent += listener.OnResultChange;
                InstanceProvider.HasArchiving = true;
                SwitchAppSettings("standard");
                if (section != null)
                {
                    SwitchAppSettings(section);
                }

                var nascondi = new Form();
                InstanceProvider.Bootstrap();
                Window = (Form)InstanceProvider.ViewerWindow;
                Window.Show();
            });
        }

        public Form Window { get; private set; }

        public static void SwitchAppSettings(string section)
        {
            // Calls Program's private static SwitchAppSettings by reflection, then drops the
            // cached configuration so that the next read sees the switch.
            typeof(Program).GetMethod("SwitchAppSettings", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { section });

            ReloadConfiguration();
        }

        /// <summary>
        /// Mono's RefreshSection does nothing: this drops its cached configuration, as .NET's does.
        /// </summary>
        public static void ReloadConfiguration()
        {
            // configSystem and cfg are private runtime fields; when cfg is not found, nothing is
            // cleared.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var cache = system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic);
            if (cache != null)
            {
                cache.SetValue(system, null);
            }
        }

        /// <summary>
        /// Deletes only the top-level files, so the folder then holds exactly the tests passed in.
        /// </summary>
        public static void ResetData(params Test[] tests)
        {
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(DataFolder))
            {
                File.Delete(file);
            }

            foreach (var test in tests)
            {
                Store(test);
            }
        }

        /// <summary>
        /// userInfos are read as name and value pairs, so ("BARCODE","1","EMPLOYEE","X") gives two
        /// entries in that order. An odd count throws IndexOutOfRangeException on the last name.
        /// </summary>
        public static Test NewTest(long id, eTestRating rating, params string[] userInfos)
        {
            var test = new Test { Id = id, Rating = rating };
            for (var i = 0; i < userInfos.Length; i += 2)
            {
                test.UserInfos.Add(new UserInfo { TestId = id, Name = userInfos[i], Value = userInfos[i + 1] });
            }

            return test;
        }

        public static void Store(Test test)
        {
            new FileDataServiceAdapter(DataFolder).StoreTest(test);
        }

        public static Test Load(long id)
        {
            return new FileDataServiceAdapter(DataFolder).LoadTest(id);
        }

        public ListControl ResultList
        {
            // The window must hold exactly one ListControl. Read this on the UI thread.
            get { return Ui.All<ListControl>(Window).Single(); }
        }

        private IList Items
        {
            // Items exists on ComboBox and ListBox but not on ListControl, so the concrete type
            // decides; any other ListControl fails the cast.
            get { return ResultList is ComboBox ? (IList)((ComboBox)ResultList).Items : ((ListBox)ResultList).Items; }
        }

        public long[] ListedIds()
        {
            // The entries are boxed long ids; the cast throws if the list holds anything else.
            return Ui.Invoke(() => Items.Cast<long>().ToArray());
        }

        public Button Button(string caption)
        {
            return Ui.Invoke(() => Ui.All<Button>(Window).Single(b => b.Text == caption));
        }

        public DataGridView UserInfos
        {
            get { return Ui.Invoke(() => Ui.All<DataGridView>(Window).Single()); }
        }

        public string[] ShownUserInfos()
        {
            // Each row becomes "name=value" from its first two cells, for example
            // BARCODE=12345671.
            return Ui.Invoke(() => UserInfos.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToArray());
        }

        /// <summary>
        /// Chooses a list entry as the user does.
        /// </summary>
        public void Choose(long id)
        {
            // IndexOf compares boxed values, so the long id matches the list's long entries.
            // Setting SelectedIndex raises the list's selection change as a user's click would.
            Ui.WaitFor(() => Items.Contains(id), "test " + id + " in the list");
            Ui.Invoke(() => ResultList.SelectedIndex = Items.IndexOf(id));
        }

        /// <summary>
        /// Clicks a toolbar or window button without waiting, since the click may open a dialog.
        /// </summary>
        public void Click(string caption)
        {
            // The caption must match exactly one button in the window.
            Ui.Post(() => Ui.All<Button>(Window).Single(b => b.Text == caption).PerformClick());
        }

        public void EditUserInfo(int row, string value)
        {
            // Column 1 holds the value and column 0 the name.
            Ui.Invoke(() => UserInfos.Rows[row].Cells[1].Value = value);
        }

        public static void SendRemoteCommand(string line)
        {
            // Connects to the viewer's remote command listener on the local port and sends one
            // line; it throws SocketException when nothing listens. Disposing the writer flushes
            // the line before the socket closes.
            using (var client = new TcpClient("127.0.0.1", 52001))
            using (var writer = new StreamWriter(client.GetStream()))
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// Leftover dialogs go first, and InstanceProvider tears down its objects before the window
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            Ui.Invoke(() =>
            {
                foreach (var form in Application.OpenForms.OfType<MessageView>().ToList())
                {
                    form.Dispose();
                }

                InstanceProvider.DeInitializeObjects();
                Window.Dispose();
                ObjectFactory.MyEventTestEvent -= listener.OnResultChange;
                foreach (var property in typeof(InstanceProvider).GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    var type = property.PropertyType;
                    // Each static property is reset to its default, null or a zeroed value type.
                    // GetSetMethod(true) also finds private setters.
                    property.GetSetMethod(true).Invoke(null, new[] { type.IsValueType ? Activator.CreateInstance(type) : null });
                }
            });
        }
    }

    /// <summary>
    /// The SQL Server stand-in, started as a user starts it beside the viewer.
    /// </summary>
    internal sealed class SqlServerStandIn : IDisposable
    {
        public static readonly string CallsFile = Path.GetFullPath("calls.txt");

        private readonly Process process;

        public SqlServerStandIn()
        {
            File.Delete(CallsFile);
            // The process is given the calls file path; its first output line must be "listening"
            // before any test talks to it.
            process = Process.Start(new ProcessStartInfo("mono", "SqlServerStandIn.exe \"" + CallsFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("listening", process.StandardOutput.ReadLine());
        }

        public string[] Calls()
        {
            // A missing file means no call has arrived yet, so it reads as empty.
            return File.Exists(CallsFile) ? File.ReadAllLines(CallsFile) : new string[0];
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the port and the calls file are released before the next
            // test.
            process.Kill();
            process.WaitForExit();

            // The viewer's pooled connection went with this server.
            SqlConnection.ClearAllPools();
        }
    }
}
