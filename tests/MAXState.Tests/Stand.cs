/*
 * Starts one local ServiceStub on a free loopback port, fed from sample.xml beside the test
 * binaries, and points the program's four service URI settings at it, so the service providers
 * built in tests talk to it. Tests change the served XML through Stub.Data and Subnet, then call
 * Reset to restore the values they touch. Tests run one at a time and in the order set by the
 * assembly attributes, which the shared stub, settings and Answer timer rely on. Until, Answer,
 * Click and Text drive forms on the test thread by pumping its message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MaxServer;
using Obritix.MAXState;
using Obritix.MAXState.Properties;
using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MAXState.Tests.ProgramTestsLast", "MAXState.Tests")]

namespace MAXState.Tests
{
    /// <summary>
    /// The stand-in server, started once in this process, with the program's service addresses
    /// pointed at it before any service reads them.
    /// </summary>
    internal static class Stand
    {
        /// <summary>
        /// Set once, on the first access to any member of Stand; the settings point at the stub
        /// only from then on.
        /// </summary>
        public static readonly ServiceStub Stub = Start();

        private static ServiceStub Start()
        {
            // Port 0 lets the OS pick a free port, and the listener is stopped at once so
            // ServiceStub can bind that same port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var stub = new ServiceStub(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml"), port);
            stub.Start();
            // Written by name through the settings indexer on the shared Settings.Default object.
            Settings.Default["AccountServiceUri"] = stub.AccountUrl;
            Settings.Default["AccessServiceUri"] = stub.AccessUrl;
            Settings.Default["CheckAccessUri"] = stub.ProbeUrl;
            Settings.Default["UpdateServiceUri"] = stub.PublishUrl;
            return stub;
        }

        /// <summary>Puts back the sample data that tests change.</summary>
        public static void Reset()
        {
            // Only these five attributes are restored, so a test that changes any other part of
            // Stub.Data must put it back itself.
            Stub.Data.SetAttributeValue("sessionSeconds", 1800);
            Subnet("NET-1001").SetAttributeValue("access", "true");
            Stub.Data.Element("Account").SetAttributeValue("balance", "150.25");
            Stub.Data.Element("Account").SetAttributeValue("password", "secret1");
            Stub.Data.Element("Publish").SetAttributeValue("version", "1.1.0.0");
        }

        public static XElement Subnet(string name)
        {
            // First throws InvalidOperationException when no Subnet element has that name, so a
            // misspelt name fails the test at once.
            return Stub.Data.Descendants("Subnet").First(s => (string)s.Attribute("name") == name);
        }

        public static StateManager NewManager(SessionObject session = null)
        {
            return new StateManager(new AccountServiceProvider(), new AccessServiceProvider(), session ?? new SessionObject("", DateTime.MinValue));
        }

        /// <summary>The settings of account 1001, as the settings dialog leaves them (Mono's Reset only reloads).</summary>
        public static Settings Config(uint refreshPeriod = 600)
        {
            // A fresh Settings object rather than Settings.Default, so a test's account values
            // stay out of the shared object that holds the service URIs.
            var config = new Settings();
            config.AccountId = 1001;
            config.AccountPassword = "secret1";
            config.AccessPassword = "access1";
            config.SecondsRefreshPeriod = refreshPeriod;
            config.CallUpgrade = false;
            config.AutoUpdate = false;
            config.ShowRefreshBalloon = false;
            config.SaveStateLog = false;
            config.StateFormTopMost = false;
            config.SubnetName = "";
            return config;
        }

        /// <summary>Pumps this thread's messages until the condition holds.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 15000)
        {
            // With the default 15000 ms and 20 ms sleeps, the condition is checked at most about
            // 750 times; a timeout returns false rather than throwing, so callers wrap it in
            // Assert.True.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // Runs this thread's queued messages, including WinForms timer ticks and control
                // updates, which would not run while the test thread only waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        private static System.Windows.Forms.Timer _answer;

        /// <summary>Answers the next form of this type that opens on this thread, as a user would.</summary>
        public static void Answer<TForm>(Action<TForm> answer) where TForm : Form
        {
            // An answer left waiting by an earlier test must not answer this test's form.
            if (_answer != null)
                _answer.Stop();
            // A WinForms timer ticks only through this thread's message loop, so the answer runs
            // while the test pumps messages, for example inside Until or a modal dialog.
            var timer = _answer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Checks every 100 ms for the first visible open form of type TForm; hidden forms
                // are skipped and the timer keeps waiting.
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopped before answering, so one call answers exactly one form.
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Find searches nested containers too; it throws when no control has that name or the
        /// control is not a Button.
        /// </summary>
        public static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        /// <summary>
        /// Indexing [0] throws IndexOutOfRangeException when no control has that name.
        /// </summary>
        public static string Text(Form form, string control)
        {
            return form.Controls.Find(control, true)[0].Text;
        }
    }
}
