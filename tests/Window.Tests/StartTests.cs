/*
 * Covers program start, LAN discovery on UDP port 3018 and the tray. Tests that need a start or
 * exit of their own call Child.Run with a state path and, optionally, an action performed while it
 * runs, then search its output for messages and the word "ended". The other tests use the shared
 * Window, send peer packets with Window.Peer and poll with Until until the server list or
 * SearchHANDELS changes. Tray tests change the form on its UI thread through On.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AnyplaceUSB.Tests
{
    /// G1 start, G15 LAN discovery on UDP 3018, G16 the tray.
    [Collection("window")]
    public class StartTests
    {
        readonly Window w;

        public StartTests(Window window)
        {
            w = window;
        }

        [Fact]
        public void StartFillsTheClientListOnTheSample()
        {
            // Started on a fresh copy of the sample, the output lists "Remote Device" among the
            // clients and reaches "ended".
            string output = Child.Run(Window.NewState());
            Assert.Contains("clients: Remote Device", output);
            Assert.Contains("ended", output);
        }

        [Fact]
        public void DatagramTooShortForACommandIsIgnored()
        {
            string output = Child.Run(Window.NewState(), () =>
            {
                // Only the first two bytes of the four-byte packet are sent; the child must still
                // end normally.
                Window.Peer(0xe2, 2);
                System.Threading.Thread.Sleep(1000);
            });
            Assert.Contains("ended", output);
        }

        [Fact]
        public void StoppedServiceIsSaidAndTheProgramExits()
        {
            // A path no test creates, so the program reports the start failure first and never
            // prints "ended".
            string output = Child.Run(Path.Combine(Path.GetTempPath(), "no-u2ec-state.txt"));
            Assert.StartsWith("Service start failed, please try later.", output);
            Assert.DoesNotContain("ended", output);
        }

        [Fact]
        public void EchoAddsTheServerWithItsDevicesAndClearRemovesIt()
        {
            w.Fresh();
            Window.Peer(0xe5);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            w.Select("metroListView_Client", "127.0.0.1");
            Assert.Equal(new[] { "USB Keyboard / front desk / 127.0.0.1:5000" }, w.Items("listView_ClientDEV"));
            Window.Peer(0xfe);
            Window.Until(() => !w.Items("metroListView_Client").Contains("127.0.0.1"));
        }

        [Fact]
        public void DiscoverIsAnsweredOnlyWhileSharing()
        {
            w.Fresh("SERVER");
            Window.Peer(0xe2);
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(0, w.Get<ListView>("SearchHANDELS").Items.Count);
            w.PassHubCheck();
            w.Select("metroListView_HUB", "USB 3 port HUB");
            w.Select("listView_Device", "USB Mass Storage");
            w.Click("Button_Share", Window.Fill("metroButton_OK", "numericUpDown_Port", 5001));
            Window.Peer(0xe2);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
        }

        [Fact]
        public void ServerUpdateStartsANewDiscovery()
        {
            w.Fresh();
            Window.Peer(0xe5);
            // One peer packet adds a SearchHANDELS row; the 0xde packet empties it, as Fresh also
            // relies on.
            Window.Until(() => w.Get<ListView>("SearchHANDELS").Items.Count == 1);
            Window.Peer(0xde);
            Window.Until(() => w.Get<ListView>("SearchHANDELS").Items.Count == 0);
        }

        [Fact]
        public void ExitFromTheTrayEndsTheProgramAndTheLanHearsClear()
        {
            UdpClient lan = null;
            // The listener binds port 3018 only inside the action, once the child holds nothing on
            // that port, and the 5000 ms timeout makes Receive throw instead of waiting forever
            // for the exit packet.
            string output = Child.Run(Window.NewState(), () => lan = new UdpClient(new IPEndPoint(IPAddress.Loopback, 3018)));
            using (lan)
            {
                IPEndPoint from = null;
                lan.Client.ReceiveTimeout = 5000;
                Assert.Equal(new byte[] { 0xfa, 0x04, 0xfe, 0x20 }, lan.Receive(ref from));
            }
            Assert.Contains("ended", output);
        }

        [Fact]
        public void MinimizeHidesToTheTrayAndOpenShowsItAgain()
        {
            w.Fresh();
            w.Click("Button_minimize");
            Window.Until(() => !w.On(() => w.Form.Visible));
            Assert.True(w.Get<NotifyIcon>("notifyIcon1").Visible);
            // The first tray-menu item restores the window and hides the icon.
            w.Click(() => w.Get<ContextMenuStrip>("contextMenuStrip1").Items[0].PerformClick());
            Window.Until(() => w.On(() => w.Form.WindowState == FormWindowState.Normal && !w.Get<NotifyIcon>("notifyIcon1").Visible));
        }

        [Fact]
        public void DoubleClickOnTheTrayIconRestoresTheWindow()
        {
            w.Fresh();
            w.On(() => w.Form.WindowState = FormWindowState.Minimized);
            Window.Until(() => !w.On(() => w.Form.Visible));
            NotifyIcon tray = w.Get<NotifyIcon>("notifyIcon1");
            // NotifyIcon has no public way to raise DoubleClick, so its protected OnDoubleClick is
            // invoked by reflection on the UI thread.
            w.On(() => typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { System.EventArgs.Empty }));
            Window.Until(() => w.On(() => w.Form.WindowState == FormWindowState.Normal && !w.Get<NotifyIcon>("notifyIcon1").Visible));
        }
    }
}
