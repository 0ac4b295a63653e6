using System.Linq;
using Xunit;

namespace AnyplaceUSB.Tests
{
    /// G8-G14: the CLIENT tab, against the sample's share of the USB Keyboard on port 5000 (password "secret").
    [Collection("window")]
    public class ClientTabTests
    {
        /// <summary>
        /// Row text of the keyboard in listView_ClientDEV, made of name, description and address
        /// joined by " / "; a connected row gets " / Connected to " and the client address
        /// appended.
        /// </summary>
        const string Keyboard = "USB Keyboard / front desk / 127.0.0.1:5000";
        readonly Window w;

        /// <summary>
        /// xUnit hands every class in the "window" collection the same Window and builds this class
        /// once per test, so the reset below runs before each Fact.
        /// </summary>
        public ClientTabTests(Window window)
        {
            w = window;
            w.Fresh();
        }

        /// <summary>
        /// The device list fills only for the selected server, so the server must be selected
        /// first; both Selects fail inside First if the text is missing, which makes this helper a
        /// check that the keyboard is listed.
        /// </summary>
        void SelectKeyboard()
        {
            w.Select("metroListView_Client", "Remote Device");
            w.Select("listView_ClientDEV", Keyboard);
        }

        [Fact]
        public void RefreshListsRemoteDeviceOnlyWhenOneIsAdded()
        {
            Assert.Contains("Remote Device", w.Items("metroListView_Client"));
            // Removing the remote line changes nothing on screen until the refresh below reads the
            // state again.
            Window.Edit("remote at=127.0.0.1:5000", "");
            w.Click("metroButton_CliRefresh");
            Assert.DoesNotContain("Remote Device", w.Items("metroListView_Client"));
        }

        [Fact]
        public void AddedServerListsItsSharedDevicesWhenSelected()
        {
            // The typed name, not a resolved address, appears in the device row, giving
            // "localhost:5000".
            w.Click("metroButton_add", Window.Fill("metroButton_OK", "textBox_Server", "localhost"));
            w.Select("metroListView_Client", "localhost");
            Assert.Equal(new[] { "USB Keyboard / front desk / localhost:5000" }, w.Items("listView_ClientDEV"));
        }

        [Fact]
        public void AddDeviceAddsItAndAnEmptyFieldAddsNothing()
        {
            Window.Edit("remote at=127.0.0.1:5000", "");
            // Only the IP is filled and the port left empty, so no remote line may be written; the
            // second add, with port 5000, brings the keyboard back, and finding its row is the
            // check.
            w.Click("metroButton_AddDEV", Window.Fill("metroButton_OK", "textBox_IP", "127.0.0.1"));
            Assert.DoesNotContain("remote", Window.State);
            w.Click("metroButton_AddDEV", Window.Fill("metroButton_OK", "textBox_IP", "127.0.0.1", "textBox_Port", "5000"));
            SelectKeyboard();
        }

        [Fact]
        public void ConnectAsksThePasswordTwiceAndConnects()
        {
            SelectKeyboard();
            // One answer fills both fields of the connect dialog; "secret" is the sample share's
            // password.
            var said = w.Click("metroButton_connect", Window.Fill("metroButton_OK", "textBox_Password", "secret", "textBox_Confirm", "secret"));
            Assert.Equal(new[] { "Connect success!" }, said);
            Assert.Equal(new[] { Keyboard + " / Connected to 127.0.0.1" }, w.Items("listView_ClientDEV"));
        }

        [Fact]
        public void ConnectThroughADiscoveredServerAddsItsDeviceAfterAnotherEcho()
        {
            // With the sample's remote entry removed and the list refreshed, the only way back to
            // the keyboard is through a discovered server.
            Window.Edit("remote at=127.0.0.1:5000", "");
            w.Click("metroButton_CliRefresh");
            Window.Peer(0xe5);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            w.Select("metroListView_Client", "127.0.0.1");
            w.Select("listView_ClientDEV", "USB Keyboard / front desk / 127.0.0.1:5000");
            // A second peer packet is sent before connecting, and the one-second sleep gives the
            // window time to handle it before the click.
            Window.Peer(0xe5);
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(new[] { "Connect success!" }, w.Click("metroButton_connect", Window.Fill("metroButton_OK", "textBox_Password", "secret", "textBox_Confirm", "secret")));
            // The connect writes a remote entry for the discovered address back into the state.
            Assert.Contains("remote at=127.0.0.1:5000", Window.State);
        }

        [Fact]
        public void ConnectWithDifferingOrWrongPasswordsConnectsNothing()
        {
            SelectKeyboard();
            // Differing fields ("secreT") give the mismatch message, while matching but wrong
            // passwords give no message at all; in both cases connected= stays empty, followed
            // directly by the newline.
            Assert.Equal(new[] { "Passwords do not match!" }, w.Click("metroButton_connect", Window.Fill("metroButton_OK", "textBox_Password", "secret", "textBox_Confirm", "secreT")));
            Assert.Empty(w.Click("metroButton_connect", Window.Fill("metroButton_OK", "textBox_Password", "wrong", "textBox_Confirm", "wrong")));
            Assert.Contains("connected=\n", Window.State);
        }

        [Fact]
        public void ConnectToAShareWithoutPasswordAsksNone()
        {
            // With the share's password cleared no dialog opens, so Click gets no answers; a
            // dialog would find the answer queue empty.
            Window.Edit("password=secret", "password=");
            w.Select("metroListView_Client", "Remote Device");
            w.Select("listView_ClientDEV", Keyboard);
            Assert.Equal(new[] { "Connect success!" }, w.Click("metroButton_connect"));
        }

        [Fact]
        public void DisconnectEndsTheConnectionAndDropsTheDevice()
        {
            // Putting the client address into connected= makes the row show the connected suffix
            // that is selected below.
            Window.Edit("connected=", "connected=127.0.0.1");
            w.Select("metroListView_Client", "Remote Device");
            w.Select("listView_ClientDEV", Keyboard + " / Connected to 127.0.0.1");
            Assert.Equal(new[] { "Disconnect success!" }, w.Click("metroButton_disconnect"));
            Assert.Contains("connected=\n", Window.State);
            Assert.DoesNotContain("remote", Window.State);
        }

        [Fact]
        public void DisconnectAllEndsEveryConnectionOfTheServer()
        {
            Window.Edit("connected=", "connected=127.0.0.1");
            w.Select("metroListView_Client", "Remote Device");
            // Disconnect all needs only the server selected, not a device row, and clears the
            // connection and the remote entry alike.
            Assert.Equal(new[] { "Disconnect all success!" }, w.Click("metroButton_disconnectall"));
            Assert.Contains("connected=\n", Window.State);
            Assert.DoesNotContain("remote", Window.State);
        }

        [Fact]
        public void RemoveTakesAServerOffTheList()
        {
            // A name unique to this test, so removal can be checked by its absence alone.
            w.Click("metroButton_add", Window.Fill("metroButton_OK", "textBox_Server", "vm-remove"));
            w.Select("metroListView_Client", "vm-remove");
            w.Click("metroButton_Remove");
            Assert.DoesNotContain("vm-remove", w.Items("metroListView_Client"));
        }

        [Fact]
        public void RemoveTakesADiscoveredServerOffTheList()
        {
            // A server learned from a peer packet is removed the same way as one added by hand,
            // and no remote line is left.
            Window.Peer(0xe5);
            Window.Until(() => w.Items("metroListView_Client").Contains("127.0.0.1"));
            w.Select("metroListView_Client", "127.0.0.1");
            w.Click("metroButton_Remove");
            Assert.DoesNotContain("127.0.0.1", w.Items("metroListView_Client"));
            Assert.DoesNotContain("remote", Window.State);
        }

        [Fact]
        public void RemoveTakesTheLastRemoteDeviceOffTheList()
        {
            // Removing the only device under "Remote Device" also removes that group from the
            // server list.
            SelectKeyboard();
            w.Click("metroButton_Remove");
            Assert.DoesNotContain("remote", Window.State);
            Assert.DoesNotContain("Remote Device", w.Items("metroListView_Client"));
        }

        [Fact]
        public void StatusSaysAddedThenConnected()
        {
            SelectKeyboard();
            // Status reads the state at click time: "added/" and the address before, then
            // "connected/", the address and the client once connected= is set, with no refresh in
            // between.
            Assert.Equal(new[] { "added/127.0.0.1:5000" }, w.Click("metroButton_CliStatus"));
            Window.Edit("connected=", "connected=127.0.0.1");
            Assert.Equal(new[] { "connected/127.0.0.1:5000/127.0.0.1" }, w.Click("metroButton_CliStatus"));
        }
    }
}
