using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MaxServer;
using Obritix.MAXState;
using Obritix.MAXState.Services;
using Obritix.MAXState.Services.BussinessObjects;
using Xunit;

namespace MAXState.Tests
{
    /// <summary>Jobs 2, 3, 4 and 5 through StateManager with the real providers, as Program joins them.</summary>
    public class ServiceTests : IDisposable
    {
        private StateManager _manager;

        public ServiceTests()
        {
            Stand.Reset();
            _manager = Stand.NewManager();
        }

        public void Dispose()
        {
            _manager.Disconnect();
            Stand.Reset();
        }

        private void Connect(string accountPassword = "secret1", string accessPassword = "access1", uint period = 600)
        {
            _manager.Connect(1001, Utils.ToSecureString(accountPassword), Utils.ToSecureString(accessPassword), period);
        }

        [Fact]
        public void Connect_ReadsBalanceSubnetsAndTraffic()
        {
            Program.Config = Stand.Config();
            Program.Manager = _manager;
            Program.Connect(null);

            var info = _manager.AccountInfo;
            Assert.Equal(StateManager.ConnectionState.Connected, _manager.Connection);
            Assert.Equal(1001u, info.Account.Id);
            Assert.Equal(150.25, info.Balance.Current);
            Assert.Equal(new[] { "NET-1001", "NET-1001-B" }, info.Direct.Select(s => s.Name));
            var net = info.GetSubnetByName("NET-1001");
            Assert.True(net.Enabled);
            Assert.Equal(new[] { "127.0.0.0/255.0.0.0", "10.20.0.0/255.255.255.0" }, net.AddressList.Select(a => a.IP + "/" + a.Mask));
            Assert.Equal(130.5, net.InternalTraffic, 2);
            Assert.Equal(306.0, net.ExternalTraffic, 2);
            Assert.Equal(55.1, net.OutgoingTraffic, 2);
            // double.MinValue marks a figure the page does not give: NET-1001 has internal,
            // external and outgoing traffic but no total, while NET-1001-B has a total of 42 and
            // no outgoing traffic.
            Assert.Equal(double.MinValue, net.TotalTraffic);
            var blocked = info.GetSubnetByName("NET-1001-B");
            Assert.False(blocked.Enabled);
            Assert.Equal(42.0, blocked.TotalTraffic, 2);
            Assert.Equal(double.MinValue, blocked.OutgoingTraffic);
            Assert.NotEqual("", _manager.Session.Id);
            Assert.True(_manager.Session.Expires > DateTime.Now);
        }

        [Fact]
        public void Connect_WrongPasswords_FailWithThePageReason_AndAnyCharacterPasses()
        {
            var account = Assert.Throws<MAXStateException>(() => Connect(accountPassword: "wrong"));
            Assert.Contains("Неверный номер договора или пароль", account.Message);
            // Disconnect between the attempts lets Connect run again on the same manager.
            _manager.Disconnect();
            var access = Assert.Throws<MAXStateException>(() => Connect(accessPassword: "wrong"));
            Assert.Contains("Неверный пароль", access.Message);
            _manager.Disconnect();

            // The form is URL-encoded, so a password keeps its letters, '&', '+', '=' and spaces.
            Stand.Stub.Data.Element("Account").SetAttributeValue("password", "пароль&+ =1");
            Connect(accountPassword: "пароль&+ =1");
            Assert.Equal(StateManager.ConnectionState.Connected, _manager.Connection);
        }

        [Fact]
        public void Connect_AccountWithoutSubnets_ReadsNegativeBalance()
        {
            // Account 2002 has no subnets, so there is no access to switch, and the balance -12.5
            // keeps its minus sign.
            _manager.Connect(2002, Utils.ToSecureString("secret2"), Utils.ToSecureString("access1"), 600);
            Assert.Equal(-12.5, _manager.AccountInfo.Balance.Current);
            Assert.Empty(_manager.AccountInfo.Direct);
            Assert.False(_manager.CanControlAccess);
        }

        [Fact]
        public void SavedSession_IsReused_AndAnExpiredOneLogsInAgain()
        {
            Connect();
            var saved = _manager.Session;
            _manager.Disconnect();

            // The saved session is handed to the new manager, and reading the balance shows that
            // it still works.
            _manager = Stand.NewManager(saved);
            Connect();
            Assert.Equal(150.25, _manager.AccountInfo.Balance.Current);
            _manager.Disconnect();

            // The server no longer knows this session: the page says so and the service logs in again.
            _manager = Stand.NewManager(new SessionObject("unknown", DateTime.Now.AddHours(1)));
            Connect();
            Assert.Equal(StateManager.ConnectionState.Connected, _manager.Connection);
            Assert.NotEqual("unknown", _manager.Session.Id);

            // An answer without Set-Cookie keeps the session cookie for the next request.
            var page = new HtmlPage(Encoding.GetEncoding("koi8-r"));
            var index = new Uri(Stand.Stub.AccountUrl);
            page.Post(index, new Dictionary<string, string> { { "username", "1001" }, { "password", "secret1" }, { "action", "login" } }, 10000);
            page.Get(new Uri(Stand.Stub.ProbeUrl), 10000);
            Assert.DoesNotContain(ServiceStub.SessionExpiredText, page.Post(index, new Dictionary<string, string> { { "action", "reload" } }, 10000));
        }

        [Fact]
        public void ControlAccess_PassesThroughTheChangeToTheNewState()
        {
            Connect();
            Assert.Equal(IPAddress.Loopback, _manager.AccessIP);
            Assert.Equal("NET-1001", _manager.AccessSubnet.Name);
            Assert.Equal(StateManager.AccessState.Enabled, _manager.State);

            var states = new List<StateManager.AccessState>();
            // The handler may run on another thread, so the list is locked.
            _manager.PropertyChanged += (s, e) => { if (e.PropertyName == "State") lock (states) states.Add(_manager.State); };
            _manager.ControlAccess(false);
            Assert.Equal(StateManager.AccessState.Disabled, _manager.State);
            Assert.Equal("false", (string)Stand.Subnet("NET-1001").Attribute("access"));
            _manager.ControlAccess(true);
            Assert.Equal(StateManager.AccessState.Enabled, _manager.State);
            // Distinct folds repeated notices of one state, so only the order of the transitions
            // is compared.
            lock (states)
                Assert.Equal(new[] { StateManager.AccessState.Disabling, StateManager.AccessState.Disabled, StateManager.AccessState.Enabling, StateManager.AccessState.Enabled },
                    states.Distinct().ToArray());
        }

        [Fact]
        public void ControlAccess_ThatFailsToWriteTheLog_ReleasesTheLock()
        {
            var dir = Path.Combine(Path.GetTempPath(), "MAXState-" + Guid.NewGuid().ToString("N"));
            _manager.ControlSaveState(true, dir);
            Connect();
            // Deleting the log directory after connecting makes the state log write inside
            // ControlAccess fail with an IOException.
            Directory.Delete(dir, true);
            Assert.ThrowsAny<IOException>(() => _manager.ControlAccess(false));
            // If ControlAccess still held its lock after throwing, Disconnect on this thread would
            // block; Join allows it 10 seconds, and being a background thread it cannot keep the
            // process alive.
            var other = new Thread(_manager.Disconnect) { IsBackground = true };
            other.Start();
            Assert.True(other.Join(10000));
        }

        [Fact]
        public void RefreshThread_RereadsEachPeriod()
        {
            var refreshed = 0;
            _manager.PropertyChanged += (s, e) => { if (e.PropertyName == "Refresh") Interlocked.Increment(ref refreshed); };
            // With a one-second period and the balance changed after the first read, at least two
            // refreshes within 10 seconds must pick up 99.00.
            Connect(period: 1);
            Stand.Stub.Data.Element("Account").SetAttributeValue("balance", "99.00");
            Assert.True(Stand.Until(() => refreshed >= 2, 10000));
            Assert.Equal(99.0, _manager.AccountInfo.Balance.Current);
        }

        [Fact]
        public void FailedRefresh_DisconnectsAndReconnects()
        {
            // The first login gets a 1-second session and later ones get 1800 seconds, so after
            // the 1.5-second sleep the held session has expired and only a new login can succeed.
            Stand.Stub.Data.SetAttributeValue("sessionSeconds", 1);
            Connect();
            var first = _manager.Session.Id;
            Stand.Stub.Data.SetAttributeValue("sessionSeconds", 1800);
            Thread.Sleep(1500);
            var states = new List<StateManager.ConnectionState>();
            _manager.PropertyChanged += (s, e) => { if (e.PropertyName == "Connection") lock (states) states.Add(_manager.Connection); };
            // The failing refresh must pass through Disconnected before the manager connects again
            // with a new session and rereads the balance.
            _manager.Refresh();
            Assert.True(Stand.Until(() => _manager.Connection == StateManager.ConnectionState.Connected && _manager.Session.Id != first));
            lock (states)
                Assert.Contains(StateManager.ConnectionState.Disconnected, states);
            Assert.Equal(150.25, _manager.AccountInfo.Balance.Current);
        }

        [Fact]
        public void StateLog_AppendsALinePerSubnet_WithTheHeaderOnlyInANewFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "MAXState-" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(dir, string.Format("#1001-MAXState-{0:yyyy-MM}.stat", DateTime.Now));
            _manager.ControlSaveState(false, dir);
            Connect();
            Assert.False(File.Exists(file));

            _manager.ControlSaveState(true, dir);
            // Two refreshes over two subnets write 1 header plus 2 × 2 lines, which gives the 5
            // checked below.
            _manager.Refresh();
            _manager.Refresh();
            var lines = File.ReadAllLines(file);
            Assert.Equal(5, lines.Length);
            Assert.Equal("Дата\tПодсеть\tВнутренний, МБ\tВнешний, МБ\tИсходящий, МБ", lines[0]);
            // A total replaces internal traffic, and missing outgoing traffic is written as 0.
            Assert.EndsWith(string.Format("\tNET-1001\t{0:F2}\t{1:F2}\t{2:F2}", 130.5, 306.0, 55.1), lines[1]);
            Assert.EndsWith(string.Format("\tNET-1001-B\t{0:F2}\t{1:F2}\t{2:F2}", 42.0, 30.0, 0.0), lines[2]);

            // A format item in the directory is filled with the current time, and that directory is created.
            _manager.ControlSaveState(true, Path.Combine(dir, "{0:yyyy}"));
            _manager.Refresh();
            Assert.True(File.Exists(Path.Combine(dir, DateTime.Now.Year.ToString(), Path.GetFileName(file))));
            Directory.Delete(dir, true);
        }
    }
}
