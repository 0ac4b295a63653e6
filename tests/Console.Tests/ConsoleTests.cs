/*
 * Runs each console command in-process through reflection, against a fresh copy of the sample
 * state file, and checks what it prints and what it leaves in that file. The constructor copies
 * u2ec-sample.txt to a new temporary path, points U2EC_STATE at it and empties the console's
 * DetectDevice list, so no test sees another's changes. Run swaps Console.Out to capture what
 * ConsoleMain prints. PassHubCheck fakes the hub record that listing and sharing depend on. The
 * help test starts the built executable under mono instead.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AnyplaceUSB.Tests
{
    /// C1-C12: each command as console.ConsoleMain runs it, against a fresh copy of the u2ec stand-in's sample state.
    public class ConsoleTests
    {
        static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
        static readonly Type Program = Type.GetType("AnyplaceUSB.console, AnyplaceUSB");
        /// <summary>
        /// Static in the console, so it is shared by every test in the process; held as IList so it
        /// can be cleared and filled without naming its element type.
        /// </summary>
        static readonly IList DetectDevice = (IList)Program.GetField("DetectDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        /// <summary>
        /// A new GUID per test instance, so each test writes its own file.
        /// </summary>
        readonly string state = Path.Combine(Path.GetTempPath(), "u2ec-" + Guid.NewGuid() + ".txt");

        public ConsoleTests()
        {
            File.Copy(Path.Combine(Home, "u2ec-sample.txt"), state);
            // The variable is process-wide, and U2ECSrv reads it on every StatePath access, so the
            // change takes effect at once.
            Environment.SetEnvironmentVariable("U2EC_STATE", state);
            DetectDevice.Clear();
        }

        string State
        {
            get { return File.ReadAllText(state); }
        }

        /// <summary>
        /// Asserting first makes a sample without the text fail here instead of leaving the file
        /// unchanged.
        /// </summary>
        void Edit(string from, string to)
        {
            Assert.Contains(from, State);
            File.WriteAllText(state, State.Replace(from, to));
        }

        static string Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter before = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.GetMethod("ConsoleMain").Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(before);
            }
            return output.ToString();
        }

        /// What a passing HIDCheck and FindMatch put into DetectDevice for the sample's hub, from the tree that
        /// EnumHubToList builds; the console keeps it across its own enumeration. The check itself stays as it is.
        static void PassHubCheck(int validDevices = 4)
        {
            USB2Ethernet_1._1u.U2ECSrv.ServerCreateEnumUsbDev(out IntPtr server);
            TreeNode root = new TreeNode().Nodes.Add("USB list device");
            Program.GetMethod("EnumHubToList", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { server, server, root });
            // Single throws unless exactly one node has this text.
            TreeNode hub = root.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Generic USB Hub");
            hub.Text = "USB 3 port HUB";
            object found = Activator.CreateInstance(Program.GetNestedType("HUBDeivce"));
            // validDevices is the share limit. With 1, the sample's existing share of 1:1:3
            // already reaches it, so sharing 1:1:2 reports "Share limited".
            foreach (var field in new (string, object)[] { ("SUBDEVIC", hub), ("ValidDEVNUM", validDevices), ("HUBLOC20", "1:1"), ("HUBlevel", hub.Level), ("HUBLOC30", ""), ("HUB30Location", "") })
            {
                found.GetType().GetField(field.Item1).SetValue(found, field.Item2);
            }
            DetectDevice.Add(found);
        }

        [Fact]
        public void ShowUsbListListsTheHubsPluggedInPorts()
        {
            // Without the hub record, no port under the hub is listed.
            Assert.DoesNotContain("1:1:2", Run("-S"));
            PassHubCheck();
            Assert.EndsWith("Devices List:\n1:1:2 USB Mass Storage\n1:1:3 USB Keyboard / Shared - 5000\n1:1:4 USB-Serial Controller\n", Run("-S"));
        }

        [Fact]
        public void ShowUsbListWithTheServiceStoppedListsNothing()
        {
            Environment.SetEnvironmentVariable("U2EC_STATE", state + ".stopped");
            Assert.EndsWith("Devices List:\n", Run("-S"));
        }

        [Fact]
        public void ShowSharedListsOnlyTheSharedPorts()
        {
            PassHubCheck();
            Assert.EndsWith("Shared Devices List:\n1:1:3 USB Keyboard / Shared - 5000\n", Run("-e"));
        }

        [Fact]
        public void ShareGivesItsOptionsToTheService()
        {
            PassHubCheck();
            Assert.EndsWith("Share Devices fail\n", Run("-s", "1:1:2", "--tcp=5000"));
            Assert.EndsWith("Share Devices:\nUSB Mass Storage.............OK!\n", Run("-s", "1:1:2", "--tcp=5001", "--desc=disk", "--auth=pw", "--crypt"));
            // --auth becomes the password and --crypt gives crypt=1; compress stays 0 and
            // connected stays empty.
            Assert.Contains("share USBLOC=1:1:2;port=5001;desc=disk;password=pw;crypt=1;compress=0;connected=", State);
        }

        [Fact]
        public void ShareIsLimitedWithoutTheHubAndAtItsLimit()
        {
            Assert.Contains("Share limited", Run("-s", "1:1:2", "--tcp=5001"));
            PassHubCheck(1);
            Assert.Contains("Share limited", Run("-s", "1:1:2", "--tcp=5001"));
            Assert.DoesNotContain("share USBLOC=1:1:2", State);
        }

        [Fact]
        public void UnshareFreesThePort()
        {
            PassHubCheck();
            Assert.EndsWith("Unshare Devices:\nUSB Keyboard / Shared - 5000.............OK!\n", Run("-u", "1:1:3"));
            Assert.DoesNotContain("share USBLOC", State);
        }

        [Fact]
        public void UnshareAllFreesEveryPortWithoutTheHub()
        {
            // Runs without PassHubCheck, which shows -U does not need the hub record.
            Run("-U");
            Assert.DoesNotContain("share USBLOC", State);
        }

        [Fact]
        public void InterruptEndsTheConnection()
        {
            // Marks the sample's share as having a connected client.
            Edit("connected=", "connected=127.0.0.1");
            PassHubCheck();
            Run("-i", "1:1:3");
            // The trailing newline checks that connected, the last field, is now empty.
            Assert.Contains("compress=0;connected=\n", State);
        }

        [Fact]
        public void AddAndRemoveARemoteDevice()
        {
            Assert.Contains("Add: 127.0.0.1:5001", Run("-a", "127.0.0.1:5001"));
            Assert.Contains("remote at=127.0.0.1:5001", State);
            Assert.Contains("Remove: 127.0.0.1:5000", Run("-m", "127.0.0.1:5000"));
            Assert.DoesNotContain("remote at=127.0.0.1:5000", State);
        }

        [Fact]
        public void ConnectHandsItsPasswordAndDisconnectEndsIt()
        {
            // The share has a password, so connecting without --auth fails and connected stays
            // empty.
            Run("-c", "127.0.0.1:5000");
            Assert.Contains("compress=0;connected=\n", State);
            Run("-c", "127.0.0.1:5000", "--auth=secret");
            Assert.Contains("connected=127.0.0.1", State);
            Run("-d", "127.0.0.1:5000");
            Assert.Contains("compress=0;connected=\n", State);
        }

        [Fact]
        public void RemoteDevicesAreFoundByAnyPartOfTheirName()
        {
            // No connectable share matches "Mouse", so both connect and disconnect fail, while
            // "Keyboard" matches USB Keyboard.
            Assert.EndsWith("Connect fail: Mouse\n", Run("-c", "Mouse", "--auth=secret"));
            Run("-c", "Keyboard", "--auth=secret");
            Assert.EndsWith("Disconnect fail: Mouse\n", Run("-d", "Mouse"));
            Assert.EndsWith("No. : Device\n0 : USB Keyboard / 127.0.0.1:5000 / Connected to 127.0.0.1\n", Run("-r"));
        }

        [Fact]
        public void FindListsTheServersSharedDevices()
        {
            // The server name is echoed as given before each share's port.
            Assert.EndsWith("Remote Server Device:\n0 : USB Keyboard / localhost:5000\n", Run("-f", "localhost"));
        }

        [Fact]
        public void HelpPrintsTheUsageWithItsExamples()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Home, "AnyplaceUSB.exe") + "\" --help")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process console = Process.Start(start))
            {
                // Standard error is read to its end before waiting, so a full pipe cannot block
                // the child.
                string help = console.StandardError.ReadToEnd();
                console.WaitForExit();
                Assert.Contains("USAGE:\nDisplay the USB ports list.:\n  AnyplaceUSB.exe --show-usb-list\nMake a port available to the local system.:\n  AnyplaceUSB.exe --unshare-usb-port=1:1", help);
                Assert.Contains("--find-remote-devices=server", help);
            }
        }
    }
}
