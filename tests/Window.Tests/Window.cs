using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AnyplaceUSB.Tests
{
    /// The window program, started once as Program.Main starts it, on a UI thread of its own: it binds UDP port 3018
    /// for as long as the process lives. Each test points the u2ec stand-in at a fresh copy of the sample state;
    /// the copy the program started on is the one it watches.
    public class Window
    {
        public static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
        public Form1 Form;
        public readonly string Watched;

        public Window()
        {
            // Broadcasts must go to loopback so that the window and the test peers hear each other
            // on one machine. The test fails early otherwise.
            Assert.Equal("127.0.0.1", ConfigurationManager.AppSettings["BroadcastAddress"]);
            // This first copy is the watched one. Later NewState calls move U2EC_STATE but not the
            // watch.
            Watched = NewState();
            // Running the entry point starts the program exactly as Program.Main does. Making the
            // thread a background thread keeps it from holding the test process open.
            Thread ui = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
            // Windows Forms needs an STA thread, and the apartment must be set before Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Until(() => (Form = Application.OpenForms.OfType<Form1>().FirstOrDefault()) != null && Form.Visible);
            // Start is complete only once the client list has been filled from the sample.
            Until(() => Items("metroListView_Client").Length > 0);
        }

        /// A fresh start for a test: a new copy of the sample state, no share made or clicked in this session, a new
        /// discovery (SERVER_UPDATE from a peer) that finds no server, the window shown (Mono leaves Visible false
        /// after a restore from the tray, though the window is back on screen) and the CLIENT tab refreshed.
        public void Fresh(string tab = "CLIENT")
        {
            NewState();
            On(() =>
            {
                // Clearing these fields keeps shares and clicks from earlier tests from carrying
                // into this one.
                typeof(Form1).GetField("ShareDEVCNT", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, 0);
                typeof(Form1).GetField("sharedbuttonclick", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, 0);
            });
            Peer(0xde);
            // Both lists must be empty before the test goes on, or servers from an earlier test
            // would linger.
            Until(() => Get<ListView>("SearchHANDELS").Items.Count == 0 && Get<List<string>>("AddrList").Count == 0);
            // Show is needed because Mono may have left Visible false.
            On(() => Form.Show());
            On(() => Get<TabControl>("metroTabControl1").SelectedTab = Get<TabPage>("CLIENT"));
            // The refresh has to run with the CLIENT tab selected, so the requested tab is chosen
            // only afterwards.
            Click("metroButton_CliRefresh");
            On(() => Get<TabControl>("metroTabControl1").SelectedTab = Get<TabPage>(tab));
        }

        public static string NewState()
        {
            // A GUID name keeps copies from ever colliding, and the sample itself is never
            // written.
            string path = Path.Combine(Path.GetTempPath(), "u2ec-" + Guid.NewGuid() + ".txt");
            File.Copy(Path.Combine(Home, "u2ec-sample.txt"), path);
            Environment.SetEnvironmentVariable("U2EC_STATE", path);
            return path;
        }

        public static string State
        {
            get { return File.ReadAllText(Environment.GetEnvironmentVariable("U2EC_STATE")); }
        }

        public static void Edit(string from, string to)
        {
            // A pattern that is not found fails here instead of leaving the test running on
            // unchanged state. Replace changes every occurrence.
            Assert.Contains(from, State);
            File.WriteAllText(Environment.GetEnvironmentVariable("U2EC_STATE"), State.Replace(from, to));
        }

        public static void Until(Func<bool> done, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is tested before the deadline, so a condition that holds at the
            // deadline still passes. It is polled every 100 ms.
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public T On<T>(Func<T> work)
        {
            // Invoke runs the work on the UI thread and blocks until it is done.
            return (T)Form.Invoke(work);
        }

        public void On(Action work)
        {
            Form.Invoke(work);
        }

        public T Get<T>(string field)
        {
            return On(() => (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));
        }

        public string[] Items(string list)
        {
            return On(() => Get<ListView>(list).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        public void Select(string list, string text)
        {
            On(() =>
            {
                ListView view = Get<ListView>(list);
                // Clearing first leaves only the named item selected. First throws when no item
                // has exactly that text.
                view.SelectedItems.Clear();
                view.Items.Cast<ListViewItem>().First(i => i.Text == text).Selected = true;
            });
        }

        /// Runs a click on the window's thread. A timer started before it answers each form that opens as a person
        /// would: a message box is read and its button pressed; any other dialog gets the next answer.
        public List<string> Click(Action click, params Action<Form>[] answers)
        {
            List<string> said = new List<string>();
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            On(() =>
            {
                HashSet<Form> seen = new HashSet<Form>();
                // A Forms timer ticks on the UI thread, and a modal dialog opened inside click()
                // keeps pumping its messages. That is why dialogs can be answered while click()
                // blocks.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // The seen set keeps a form that is still closing from being answered
                        // twice.
                        if (open is Form1 || !open.Visible || !seen.Add(open))
                        {
                            continue;
                        }
                        // A msgbox_text field marks the program's message box. Its text is
                        // recorded and its first button pressed.
                        FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            said.Add((string)text.GetValue(open));
                            open.Controls.OfType<Button>().First().PerformClick();
                        }
                        else
                        {
                            // Dequeue throws when more dialogs open than answers were given.
                            queue.Dequeue()(open);
                        }
                    }
                };
                timer.Start();
                try
                {
                    click();
                }
                finally
                {
                    // Disposing in finally means the timer never outlives the click, even when the
                    // click throws.
                    timer.Dispose();
                }
            });
            // Every answer given must have been used by a dialog.
            Assert.Empty(queue);
            return said;
        }

        public List<string> Click(string button, params Action<Form>[] answers)
        {
            return Click(() => Get<Button>(button).PerformClick(), answers);
        }

        public List<string> Menu(string item, params Action<Form>[] answers)
        {
            return Click(() => Get<ToolStripMenuItem>(item).PerformClick(), answers);
        }

        /// An answer: fills the dialog's fields by name, then presses its button.
        public static Action<Form> Fill(string button, params object[] nameValue)
        {
            return dialog =>
            {
                // The values come in name, value pairs: a bool for a CheckBox, an int for a
                // NumericUpDown and a string otherwise. Find searches nested controls, and Single
                // requires exactly one match.
                for (int i = 0; i < nameValue.Length; i += 2)
                {
                    Control control = dialog.Controls.Find((string)nameValue[i], true).Single();
                    if (control is CheckBox box)
                    {
                        box.Checked = (bool)nameValue[i + 1];
                    }
                    else if (control is NumericUpDown number)
                    {
                        number.Value = (int)nameValue[i + 1];
                    }
                    else
                    {
                        control.Text = (string)nameValue[i + 1];
                    }
                }
                ((Button)dialog.Controls.Find(button, true).Single()).PerformClick();
            };
        }

        /// What a passing HIDCheck and FindMatch put into DetectDevice for the sample's hub (its controller's
        /// port count and share limit given), then the rest of CreateServer's work on it. The check itself stays
        /// as it is, and fails on this machine.
        public void PassHubCheck(byte portCount = 0x52, int validDevices = 4)
        {
            On(() =>
            {
                typeof(Form1).GetMethod("CreateServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, null);
                IntPtr server = Get<IntPtr>("HandleServer");
                TreeNode root = new TreeView().Nodes.Add("USB list device");
                // The enumeration fills a throwaway tree and does not touch the window's own tree.
                typeof(Form1).GetMethod("EnumHubToList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { server, server, root });
                // The parent of the first checked node is taken as the hub.
                TreeNode hub = Nodes(root).First(n => n.Checked).Parent;
                USB2Ethernet_1._1u.U2ECSrv.ServerGetUsbDevValueByName(server, (IntPtr)hub.Tag, "USBLOC", out object location);
                // 0x40 gives the name the limit test selects, and any other count gives the name
                // the other tests use.
                hub.Text = portCount == 0x40 ? "AnyplaceUSB MINI" : "USB 3 port HUB";
                List<Form1.HUBDeivce> detected = Get<List<Form1.HUBDeivce>>("DetectDevice");
                detected.Add(new Form1.HUBDeivce()
                {
                    SUBDEVIC = hub,
                    HID = new Form1.USB_INFO() { Serial = Encoding.UTF8.GetBytes("APU0612000000000000001A7"), PortCNT = portCount },
                    ValidDEVNUM = validDevices,
                    HUBLOC20 = location.ToString(),
                    HUBlevel = hub.Level,
                    HUBLOC30 = "",
                    HUB30Location = ""
                });
                // These run in the order CreateServer runs them after its check.
                Form.SearchHIDLOC();
                Form.ADD30HUB();
                Form.AddToTree(root);
                foreach (Form1.HUBDeivce q in detected)
                {
                    if (q.HUB30 != null)
                    {
                        foreach (TreeNode x in q.HUB30.Nodes)
                        {
                            // A TreeNode can belong to only one tree, so adding the original would
                            // throw. Clones are added instead.
                            q.SUBDEVIC.Nodes.Add((TreeNode)x.Clone());
                        }
                    }
                    Get<ListView>("metroListView_HUB").Items.Add(q.SUBDEVIC.Text, 0);
                    q.SUBDEVIC.Checked = true;
                }
            });
        }

        static IEnumerable<TreeNode> Nodes(TreeNode parent)
        {
            // This flattens the tree depth-first, with each parent before its children.
            return parent.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n)));
        }

        /// A peer on the LAN: one discovery packet (its first length bytes) from its own socket to the window's port 3018.
        public static void Peer(byte command, int length = 4)
        {
            // Port 0 lets the system pick a free port, so every peer gets a socket of its own.
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // length must be at most 4, or Send throws.
                peer.Send(new byte[] { 0xfa, 0x04, command, 0x20 }, length, new IPEndPoint(IPAddress.Loopback, 3018));
            }
        }
    }

    /// <summary>
    /// One Window serves every test in the collection, and xUnit runs those tests one after
    /// another.
    /// </summary>
    [CollectionDefinition("window")]
    public class WindowCollection : ICollectionFixture<Window>
    {
    }
}
