using System.Linq;
using Xunit;

namespace AnyplaceUSB.Tests
{
    /// G2-G7: the SERVER tab, behind the hub check (Window.PassHubCheck).
    [Collection("window")]
    public class ServerTabTests
    {
        const string Hub = "USB 3 port HUB";
        readonly Window w;

        public ServerTabTests(Window window)
        {
            w = window;
            // Fresh refreshes the CLIENT tab first and then switches to SERVER.
            w.Fresh("SERVER");
        }

        /// <summary>
        /// The port is passed as an int because Fill unboxes NumericUpDown values with (int);
        /// another numeric type would throw.
        /// </summary>
        void Share(string device, int port)
        {
            w.Select("listView_Device", device);
            w.Click("Button_Share", Window.Fill("metroButton_OK", "numericUpDown_Port", port));
        }

        [Fact]
        public void HubIsListedAndSelectingItListsItsPluggedInDevices()
        {
            w.PassHubCheck();
            Assert.Equal(new[] { Hub }, w.Items("metroListView_HUB"));
            w.Select("metroListView_HUB", Hub);
            // The keyboard carries its sample share on port 5000 as a suffix; the other three are
            // unshared.
            Assert.Equal(new[] { "USB Mass Storage", "USB Keyboard / Shared - 5000", "USB-Serial Controller", "USB 3.0 Card Reader" }, w.Items("listView_Device"));
        }

        [Fact]
        public void UsbThreeHubJoinsItsHubOnlyByContainerAndUnpluggedDevicesAreLeftOut()
        {
            // Changing the container ID of the port-path 1:2 entry unjoins the card reader from
            // the hub, and plugged=0 drops the serial controller, leaving two rows.
            Window.Edit("PortPath=1:2;BASEContainerID={6f3a9c21", "PortPath=1:2;BASEContainerID={00000000");
            Window.Edit("name=USB-Serial Controller;VID=067B;PID=2303;class=FF;plugged=1", "name=USB-Serial Controller;VID=067B;PID=2303;class=FF;plugged=0");
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            Assert.Equal(new[] { "USB Mass Storage", "USB Keyboard / Shared - 5000" }, w.Items("listView_Device"));
        }

        [Fact]
        public void ShareGivesTheDialogsSettingsToTheService()
        {
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            w.Select("listView_Device", "USB Mass Storage");
            // Every dialog field is set, and the share line below shows each value reaching the
            // service: location 1:1:2, port, description, password, crypt and compress as 1, and
            // an empty connected=.
            var said = w.Click("Button_Share", Window.Fill("metroButton_OK", "numericUpDown_Port", 5001, "textBox_Description", "backup disk",
                "checkBox_Auth", true, "textBox_Password", "pw", "checkBox_Crypt", true, "checkBox_Compress", true));
            Assert.Equal(new[] { "Share success!" }, said);
            Assert.Contains("share USBLOC=1:1:2;port=5001;desc=backup disk;password=pw;crypt=1;compress=1;connected=", Window.State);
        }

        [Fact]
        public void ShareStopsAtTheHubsLimitCountedOnce()
        {
            // Port count 0x40 makes PassHubCheck name the hub "AnyplaceUSB MINI", and the limit is
            // 2; the sample's keyboard share plus Mass Storage reaches it, and selecting the hub
            // twice checks the existing share is not counted again.
            w.PassHubCheck(0x40, 2);
            w.Select("metroListView_HUB", "AnyplaceUSB MINI");
            w.Select("metroListView_HUB", "AnyplaceUSB MINI");
            w.Select("listView_Device", "USB Mass Storage");
            Assert.Equal(new[] { "Share success!" }, w.Menu("sHAREToolStripMenuItem", Window.Fill("metroButton_OK", "numericUpDown_Port", 5001)));
            w.Select("metroListView_HUB", "AnyplaceUSB MINI");
            w.Select("listView_Device", "USB-Serial Controller");
            // The refusal comes before any dialog, so no answer is given and no share line for
            // 1:1:4 is written.
            Assert.Equal(new[] { "You can not share more device!" }, w.Click("Button_Share"));
            Assert.DoesNotContain("share USBLOC=1:1:4", Window.State);
        }

        [Fact]
        public void UnshareOfTheLastShareTellsTheLanClear()
        {
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            Share("USB Mass Storage", 5001);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            w.Menu("uNSHAREToolStripMenuItem");
            Assert.DoesNotContain("share USBLOC=1:1:2", Window.State);
            Window.Until(() => !w.Items("metroListView_Client").Contains("127.0.0.1"));
        }

        [Fact]
        public void UnshareWhileAnotherStaysSharedTellsTheLanUpdate()
        {
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            Share("USB Mass Storage", 5001);
            Share("USB-Serial Controller", 5002);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            Window.Peer(0xfe);
            Window.Until(() => !w.Items("metroListView_Client").Contains("127.0.0.1"));
            w.Click("Button_Unshare");
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            Assert.Contains("share USBLOC=1:1:2", Window.State);
            Assert.DoesNotContain("share USBLOC=1:1:4", Window.State);
        }

        [Fact]
        public void StatusSaysWaitingThenConnectedWithTheClientsAddress()
        {
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            w.Select("listView_Device", "USB Keyboard / Shared - 5000");
            Assert.Equal(new[] { "waiting for connection / 5000" }, w.Click("Button_Status"));
            Window.Edit("connected=", "connected=127.0.0.1");
            // The context-menu item gives the same status as the button, now with the client
            // address.
            Assert.Equal(new[] { "connected / 5000 / 127.0.0.1" }, w.Menu("sTATUSToolStripMenuItem"));
        }

        [Fact]
        public void DisableCurrentConnectionEndsIt()
        {
            // Edited before enumeration so the device row already carries the connected suffix;
            // that row's text has two spaces before "to", unlike the CLIENT tab.
            Window.Edit("connected=", "connected=127.0.0.1");
            w.PassHubCheck();
            w.Select("metroListView_HUB", Hub);
            w.Select("listView_Device", "USB Keyboard / Shared - 5000 / Connected  to 127.0.0.1");
            w.Menu("disableCurrentConnectionToolStripMenuItem");
            Assert.Contains("port=5000;desc=front desk;password=secret;crypt=1;compress=0;connected=\n", Window.State);
        }

        [Fact]
        public void RefreshEnumeratesAgainWithTheHubCheckInForce()
        {
            w.PassHubCheck();
            // Refresh runs enumeration again with the real hub check, which fails here, so no hub
            // is listed.
            w.Click("Button_Refresh");
            Assert.Empty(w.Items("metroListView_HUB"));
        }

        [Fact]
        public void ChangedDeviceListRefreshesByItself()
        {
            // The edit must land in the file the program started on and watches; a fresh copy
            // would raise no change, and the wait below allows 15 seconds.
            System.Environment.SetEnvironmentVariable("U2EC_STATE", w.Watched);
            w.PassHubCheck();
            Window.Edit("class=FF;plugged=1", "class=FF;plugged=0");
            Window.Until(() => !w.Items("metroListView_HUB").Any(), 15);
        }
    }
}
