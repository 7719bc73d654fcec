/*
 * Runs a small TCP command server. The constructor binds and starts the listener, then starts a
 * background accept thread that gives each client its own background thread. Each received line is
 * parsed and turned into a published event on that client's thread. Dispose stops the listener;
 * the blocked accept then throws, which ends the accept loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Practices.Prism.PubSubEvents;
using TestdocViewer.Events;

namespace TestdocViewer.RemoteAccess
{
    /// <summary>
    /// Listens for remote commands, one per line: "SHOWTEST &lt;id&gt;" publishes ShowTestEvent and
    /// "FORCEEVALUATION &lt;id&gt;" ForceEvaluationEvent. Other lines are ignored.
    /// </summary>
    public class RemoteServer : IDisposable
    {
        #region Construction

        public RemoteServer(IEventAggregator eventAggregator, IPAddress address, int port)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (address == null) throw new ArgumentNullException("address");

            EventAggregator = eventAggregator;
            // The listener binds here, so an error such as a port already in use reaches the
            // caller of the constructor.
            Listener = new TcpListener(address, port);
            Listener.Start();
            // Background threads do not keep the process running after the main thread ends.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        #endregion

        #region Properties

        private IEventAggregator EventAggregator { get; set; }
        private TcpListener Listener { get; set; }

        #endregion

        #region Private Methods

        private void Accept()
        {
            try
            {
                while (true)
                {
                    // AcceptTcpClient blocks until a client connects. The client variable is
                    // declared inside the loop, so each lambda captures its own client.
                    var client = Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    // ReadLine returns null once the client closes its side, which ends the loop
                    // and disposes the client.
                    while ((line = reader.ReadLine()) != null)
                    {
                        Execute(line);
                    }
                }
            }
            catch (IOException e)
            {
                // A broken connection is logged as a warning and ends only this client's thread.
                Logger.Log.AddWarning(e.Message);
            }
        }

        private void Execute(string line)
        {
            // Runs of spaces or tabs count as one separator: "  showtest\t 42 " gives ["showtest",
            // "42"].
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            long testId;
            // Exactly two parts with a numeric second part are required: "SHOWTEST abc" and
            // "SHOWTEST 1 2" are both logged and skipped.
            if (parts.Length != 2 || !long.TryParse(parts[1], out testId))
            {
                Logger.Log.AddWarning("Remote command ignored: " + line);
                return;
            }

            // Upper-casing makes the command word case-insensitive, so "showTest 7" is treated as
            // SHOWTEST.
            switch (parts[0].ToUpperInvariant())
            {
                case "SHOWTEST":
                    // Publish is called on this client's thread, not on the UI thread.
                    EventAggregator.GetEvent<ShowTestEvent>().Publish(testId);
                    break;
                case "FORCEEVALUATION":
                    EventAggregator.GetEvent<ForceEvaluationEvent>().Publish(testId);
                    break;
                default:
                    Logger.Log.AddWarning("Remote command ignored: " + line);
                    break;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Listener.Stop();
        }

        #endregion
    }
}
