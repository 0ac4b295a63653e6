/*
 * Main window of a USB sharing tool with a server side and a client side, both driven through the
 * u2ec calls. On the server side, CreateServer walks the local USB tree into an off-screen
 * TreeView and picks out hub controllers by vendor/product ID plus a HID handshake (HIDCheck). It
 * pairs each with a second tree node located through device properties and stores one HUBDeivce
 * per hub in DetectDevice, whose order matches metroListView_HUB; sharing then acts on device
 * handles kept in list-item tags. On the client side, servers come from UDP discovery on port 3018
 * (SearchHANDELS), manual entry (ClientSERVER) and the local enumeration (Remote), and
 * metroButton_CliRefresh_Click shows them in that order. Device-list changes reported by u2ec are
 * debounced by the 5-second DelayCheck timer, and UDP and timer callbacks reach the controls
 * through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using HidSharp;
using System.Threading;
using MetroFramework ;
using MetroFramework.Forms;
using MetroFramework.Controls;
using USBClassLibrary;
using System.Net.Sockets;
using System.Net;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using u2ec = USB2Ethernet_1._1u.U2ECSrv;

namespace AnyplaceUSB
{

    public partial class Form1 : MetroForm
    {

        /// <summary>
        /// Command frame sent to the hub controller over HID. GetBytes turns it into a 65-byte
        /// output report and CheckSumBytes into the 18-byte block that the checksum is computed
        /// over.
        /// </summary>
        public struct CMD_T
        {
            /// <summary>
            /// Command code, written to report byte 1.
            /// </summary>
            public byte cmd;
            /// <summary>
            /// Number of leading bytes of the CheckSumBytes block that CalCheckSum adds up; every
            /// caller sets 14.
            /// </summary>
            public byte len;
            public uint arg1;
            public uint arg2;
            /// <summary>
            /// Always set to the same constant before sending; it is part of the 14 checksummed
            /// bytes.
            /// </summary>
            public uint signature;
            /// <summary>
            /// Sum produced by CalCheckSum; because len is 14, this field never feeds into its own
            /// value.
            /// </summary>
            public uint checksum;
        };

        /// <summary>
        /// Byte values for the 4-byte UDP packets {TAG_CMD, 0x04, command, 0x20}. OnReceive looks
        /// only at byte 2, so only the CMD_ values select an action; TAG_STATUS is not read or
        /// written by this form.
        /// </summary>
        public enum CMD
        {
            TAG_CMD = 0xfa,
            TAG_STATUS = 0xbe,

            CMD_DISCOVER_TARGET = 0xe2,
            CMD_DISCOVER_ECHO = 0xe5,
            CMD_SERVER_UPDATE = 0xde,
            CMD_CLIENT_CLEAR = 0xfe,
        }

        /// <summary>
        /// Signature used by ClientRefresh to re-invoke itself on the UI thread.
        /// </summary>
        private delegate void CliRefresh_Click(object sender, EventArgs e);
        /// <summary>
        /// Signature used by UpdataTreeView to re-invoke itself on the UI thread.
        /// </summary>
        private delegate void DUpdateTreeView(MetroListView tree);


        /// <summary>
        /// Client-list entry for devices from the local ClientEnumAvailRemoteDev enumeration; null
        /// when that enumeration has no device at index 0. Its Tag holds the enumeration handle,
        /// and several client handlers branch on whether it is null.
        /// </summary>
        private ListViewItem Remote = null;


        /// <summary>
        /// Callback handed to u2ec.SetCallBackOnChangeDevList in Form1_Load; keeping it in a field
        /// keeps the delegate object referenced for as long as the form exists.
        /// </summary>
        public event u2ec.OnChangeDevList MyCall;

        List<USBClass.DeviceProperties> ListOfUSBDeviceProperties20 ;
        List<USBClass.DeviceProperties> ListOfUSBDeviceProperties30 ;
        /// <summary>
        /// Counts successful shares from Button_Share_Click. While it is 1 or 2, ChangeDevList only
        /// increments it and ignores the notification; at 0 or 3 and above each notification
        /// restarts DelayCheck.
        /// </summary>
        int sharedbuttonclick = 0;
        /// <summary>
        /// Number of devices this host currently shares. OnReceive answers discovery only while it
        /// is above zero, and Button_Unshare_Click broadcasts CLEAR when it falls back to zero.
        /// </summary>
        int ShareDEVCNT;
        /// <summary>
        /// Server-side enumeration handle from ServerCreateEnumUsbDev; every TreeNode Tag below the
        /// root is a device or hub handle valid only for this enumeration, so it must be released
        /// before CreateServer replaces it.
        /// </summary>
        IntPtr HandleServer;
        /// <summary>
        /// Handle to the device enumeration of the currently selected client-side server; the code
        /// sets it to zero before each new enumeration.
        /// </summary>
        IntPtr HandleClient;
        /// <summary>
        /// Handle of the local remote-device enumeration; metroButton_CliRefresh_Click and
        /// RemoveDeviceWithoutConnect release the previous one before asking for a new one.
        /// </summary>
        IntPtr HandleRemote;

        /// <summary>
        /// Socket used for every outgoing UDP packet. SendDiscover replaces it for each local IPv4
        /// address, so later sends go out through whichever one it created last.
        /// </summary>
        private UdpClient clientSocket;
        static readonly IPAddress Broadcast = IPAddress.Parse(ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255");
        public IPEndPoint ipEndPoint;

        /// <summary>
        /// Rebuilds the server tree on the UI thread; run calls it from a timer thread, so the
        /// first branch marshals the same call through Invoke.
        /// </summary>
        private void UpdataTreeView(MetroListView tree)
        {
            if (tree.InvokeRequired)
            {
                DUpdateTreeView q = new DUpdateTreeView(UpdataTreeView);
                this.Invoke(q, new object[] { tree });
            }
            else
            {
                // Releases the old enumeration before CreateServer zeroes HandleServer and makes a
                // new one.
                u2ec.ServerRemoveEnumUsbDev(HandleServer);
                CreateServer();
                // Called with null event args only to refresh the share/unshare/status enablement
                // for the now-empty device selection.
                this.listView_Device_ItemSelectionChanged(this, null);
            }
        }
        TreeNode AllDevice = new TreeNode();
        List<IntPtr> DEVHANDELS = new List<IntPtr>();
        /// <summary>
        /// Never shown on screen; its Items act as the list of servers found by UDP discovery, in
        /// the order they answered.
        /// </summary>
        ListView SearchHANDELS = new ListView();

        /// <summary>
        /// One entry per hub controller found by FindMatch. The index of an entry equals the index
        /// of its row in metroListView_HUB, which MetroListView_HUB_SelectedIndexChanged and
        /// Button_Share_Click rely on.
        /// </summary>
        List<HUBDeivce> DetectDevice = new List<HUBDeivce>();



        List<TreeNode> HUBlist = new List<TreeNode>();

        /// <summary>
        /// Per-hub record. Because it is a struct held in a List, code changes a field by copying
        /// DetectDevice[i] into a local, editing it and writing it back; editing
        /// DetectDevice[i].field directly would not compile.
        /// </summary>
        public struct HUBDeivce
        {
            /// <summary>
            /// Tree node of the hub that contains the HID controller; its text is replaced with a
            /// model name and it becomes the row shown in metroListView_HUB.
            /// </summary>
            public TreeNode SUBDEVIC;
            /// <summary>
            /// Tree node whose USBLOC equals HUBLOC30, found by Search30HUB; its children are
            /// cloned under SUBDEVIC by CreateServer. Stays null when nothing matched.
            /// </summary>
            public TreeNode HUB30;
            /// <summary>
            /// Information decrypted from the controller's reply in HIDCheck; PortCNT picks the
            /// display name and ValidDEVNUM.
            /// </summary>
            public USB_INFO HID;
            /// <summary>
            /// Maximum number of shared devices allowed on this hub, set from PortCNT in HIDCheck;
            /// 0 for unknown codes, which makes Button_Share_Click refuse every share on that hub.
            /// </summary>
            public int ValidDEVNUM;
            /// <summary>
            /// Shared-device count recomputed by Addtolist each time the hub is selected;
            /// Button_Share_Click compares it with ValidDEVNUM.
            /// </summary>
            public int SharedDEV;
            /// <summary>
            /// Container ID copied by SearchHIDLOC from the USB device that shares a path, location
            /// or PDO name with the controller; ADD30HUB uses it to pair entries.
            /// </summary>
            public string BaseContainerID;
            /// <summary>
            /// USBLOC value of SUBDEVIC, a colon-separated location string; AddToTree derives
            /// HUBLOC30 from it.
            /// </summary>
            public string HUBLOC20;
            /// <summary>
            /// First holds the device path from ADD30HUB, then AddToTree replaces it with a
            /// location string in USBLOC form for Search30HUB to match.
            /// </summary>
            public string HUBLOC30;
            public string HUB30Location;
            public string DeviceManufacturer;
            public string DEVICELOC;
            /// <summary>
            /// Depth of SUBDEVIC in the off-screen tree.
            /// </summary>
            public int HUBlevel;
        };

        /// <summary>
        /// Layout of the decrypted controller reply. With sequential layout Marshal.SizeOf gives 36
        /// bytes (24-byte Serial, two UInt32, one UInt16, one byte, padded to 4-byte alignment), so
        /// only the first 36 of the 48 decrypted bytes are used.
        /// </summary>
        public struct USB_INFO
        {
            /// <summary>
            /// Fixed 24-byte array so the marshaller copies it inline; SearchHIDLOC decodes it as
            /// UTF-8 to match HID instance IDs.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] Serial;
            public UInt32 CID;
            public UInt32 PID;
            public UInt16 ProID;
            public byte PortCNT;
        };

        /// <summary>
        /// PortCNT codes that FindMatch maps to hub names. SERIAL is 35, the same value as the 0x23
        /// case in HIDCheck's ValidDEVNUM switch.
        /// </summary>
        enum INFO
        {
            ProductID = 0x5020,
            HUB = 0x42,
            PORTCNT_1 = 0x40,
            PORTCNT_3 = 0x52,
            PORTCNT_6 = 0x61,
            PORTCNT_9 = 0x82,
            PORTCNT_12 = 0xA3,
            SERIAL = 35
        }


        /// <summary>
        /// Only builds the controls and the two property lists; all device and network setup waits
        /// for Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            ListOfUSBDeviceProperties20 = new List<USBClass.DeviceProperties>();
            ListOfUSBDeviceProperties30 = new List<USBClass.DeviceProperties>();
        }

        /// <summary>
        /// Registered with u2ec as the device-list-change callback. It debounces: each accepted
        /// call stops and restarts the 5000 ms DelayCheck timer, so run fires 5 seconds after the
        /// last notification in a burst.
        /// </summary>
        public void ChangeDevList()
        {
            // Worked example: the first successful share sets the counter to 1; the next two
            // notifications raise it to 2 and then 3 and are dropped; from then on notifications
            // restart the timer.
            if (sharedbuttonclick > 0 && sharedbuttonclick < 3)
            {
                sharedbuttonclick++;
                return;
            }

            // Stopping first makes Start begin a fresh 5-second interval instead of keeping the
            // old due time.
            if (DelayCheck.Enabled)
            {
                DelayCheck.Stop();
            }

            DelayCheck.Start();
        }

        /// <summary>
        /// Rebuilds all server-side state. The order matters: SearchNode fills DetectDevice,
        /// SearchHIDLOC adds container IDs, ADD30HUB uses those IDs to add paths, and AddToTree
        /// turns the paths into USBLOC strings and finds HUB30.
        /// </summary>
        private void CreateServer()
        {
            // Zeroed before the new enumeration; callers are expected to have released the
            // previous handle already.
            HandleServer = IntPtr.Zero;
            DetectDevice.Clear();
            HUBlist.Clear();
            metroListView_HUB.Items.Clear();
            listView_Device.Clear();

            // The TreeView is never added to the form; it only hosts TreeNodes so they have
            // parents and levels.
            TreeView tsNode = new TreeView();
            // The root node is added only when the enumeration is created, so the Count == 1 check
            // below means "enumeration succeeded".
            if (u2ec.ServerCreateEnumUsbDev(out HandleServer))
            {
                EnumHubToList(HandleServer, HandleServer, tsNode.Nodes.Add("USB list device"));
            }
            if (tsNode.Nodes.Count == 1)
            {
                SearchNode(tsNode.Nodes[0]);
                SearchHIDLOC();
                ADD30HUB();
                AddToTree(tsNode.Nodes[0]);
            }


            // Builds the visible hub list in DetectDevice order, so row i stays tied to
            // DetectDevice[i].
            foreach (HUBDeivce q in DetectDevice)
            {
                if (q.HUB30 != null)
                {
                    // Copies the matched node's children under SUBDEVIC so selecting the hub lists
                    // the devices from both nodes; the copies keep their handle Tags.
                    foreach (TreeNode x in q.HUB30.Nodes)
                    {
                        q.SUBDEVIC.Nodes.Add((TreeNode)x.Clone());
                    }
                }
                metroListView_HUB.Items.Add(q.SUBDEVIC.Text, 0);
                // Checked is used as a marker flag here; Addtolist skips checked nodes together
                // with their subtrees.
                q.SUBDEVIC.Checked = true;

            }

            // Column sizing is skipped when no hub was found.
            if (metroListView_HUB.Items.Count > 0)
            {
                metroListView_HUB.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                metroListView_HUB.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
        }

        /// <summary>
        /// Fills BaseContainerID of DetectDevice entries. Each controller HID interface is matched
        /// to an entry by its serial inside the instance ID, and then to a USB device with a given
        /// vendor/product ID that shares a device path, location or physical object name.
        /// </summary>
        public void SearchHIDLOC()
        {

            List<USBClass.DeviceProperties> HIDDeviceProperties = new List<USBClass.DeviceProperties>();
            USBClass.GetHIDDevice(0x70c, 0x5020, ref HIDDeviceProperties, false, null);

            foreach (USBClass.DeviceProperties P in HIDDeviceProperties)
            {
                // An empty instance ID ends the whole method, so entries not yet matched keep a
                // null BaseContainerID.
                if (P.InstanceID == String.Empty)
                {
                    return;
                }
                for (int i = 0; i < DetectDevice.Count; i++)
                {
                    // Serial is 24 bytes decoded as UTF-8; instance IDs are compared upper-case,
                    // so the serial is upper-cased too.
                    string serial = System.Text.Encoding.UTF8.GetString(DetectDevice[i].HID.Serial).ToUpper();
                    if (P.InstanceID.Contains(serial))
                    {
                        List<USBClass.DeviceProperties> properties = new List<USBClass.DeviceProperties>();
                        USBClass.GetUSBDevice(0x05E3, 0x0610, ref properties, false, null);

                        foreach (USBClass.DeviceProperties p in properties)
                        {
                            // An entry with all three identifying fields empty ends the scan for
                            // this controller.
                            if (p.DevicePath == String.Empty && p.DeviceLocation == String.Empty && p.DevicePhysicalObjectName == String.Empty)
                            {
                                break;
                            }
                            // Any one of the three properties matching, ignoring case and not
                            // empty, counts as the same physical device.
                            if ((P.DevicePath.Equals(p.DevicePath, StringComparison.OrdinalIgnoreCase) && P.DevicePath != String.Empty) ||
                                (P.DeviceLocation.Equals(p.DeviceLocation, StringComparison.OrdinalIgnoreCase) && P.DeviceLocation != String.Empty) ||
                                (P.DevicePhysicalObjectName.Equals(p.DevicePhysicalObjectName, StringComparison.OrdinalIgnoreCase) && P.DevicePhysicalObjectName != String.Empty))
                            {
                                HUBDeivce H = DetectDevice[i];
                                H.BaseContainerID = p.BASEContainerID;
                                DetectDevice[i] = H;
                                // Only the first matching device is used.
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects USB devices with two product IDs into one list, and for each DetectDevice entry
        /// whose BaseContainerID equals a device's container ID copies that device's path,
        /// location, manufacturer and port path into the entry.
        /// </summary>
        public void ADD30HUB()
        {
            List<USBClass.DeviceProperties> HUB30 = new List<USBClass.DeviceProperties>();
            USBClass.GetUSBDevice(0x05E3, 0x0617, ref HUB30, false, null);

            List<USBClass.DeviceProperties> HUB30Att = new List<USBClass.DeviceProperties>();
            USBClass.GetUSBDevice(0x05E3, 0x0620, ref HUB30Att, false, null);

            HUB30.AddRange(HUB30Att);
            foreach (USBClass.DeviceProperties P in HUB30)
            {
                for (int i = 0; i < DetectDevice.Count; i++)
                {
                    HUBDeivce H = DetectDevice[i];
                    // An entry without a BaseContainerID throws on Equals; the empty catch skips
                    // that entry and the loop goes on.
                    try
                    {
                        if (H.BaseContainerID.Equals(P.BASEContainerID, StringComparison.OrdinalIgnoreCase))
                        {
                            H.HUBLOC30 = P.DevicePath;
                            H.HUB30Location = P.DeviceLocation;
                            H.DeviceManufacturer = P.DeviceManufacturer;
                            // DEVICELOC holds the port path, which AddToTree checks before any
                            // other source.
                            H.DEVICELOC = P.PortPath;
                            DetectDevice[i] = H;
                        }
                    }
                    catch { }

                }
            }

        }


        /// <summary>
        /// Turns each entry's second-hub data into a USBLOC-style string in HUBLOC30 and then calls
        /// Search30HUB to find the node with that location. Sources are tried in order: port path,
        /// device path, location text with "port", location text without it.
        /// </summary>
        public void AddToTree(TreeNode parentNode)
        {

            for (int i = 0; i < DetectDevice.Count; i++)
            {
                HUBDeivce dev = DetectDevice[i];
                string loc30 = String.Empty;
                // Port-path case: keep the first character of HUBLOC20 and append the port path
                // without its first character, e.g. HUBLOC20 "2:1" and DEVICELOC "7:4:1" give
                // "2:4:1". A null port path throws and the catch leaves HUBLOC30 unchanged.
                if (DetectDevice[i].DEVICELOC != String.Empty && DetectDevice[i].HUBLOC20 != String.Empty)
                {
                    try
                    {
                        dev.HUBLOC30 = DetectDevice[i].HUBLOC20[0] + DetectDevice[i].DEVICELOC.Substring(1);
                    }
                    catch { }
                }
                if (dev.HUBLOC30 == String.Empty)
                {
                    if (DetectDevice[i].HUBLOC30 != String.Empty || DetectDevice[i].HUB30Location != String.Empty)
                    {
                        if (DetectDevice[i].HUBLOC30 != String.Empty)
                        {
                            string TEMP = String.Empty;
                            // Device-path case: only the part from "USBROOT" on is parsed; when it
                            // is absent or at index 0 the whole path is used.
                            int x = (DetectDevice[i].HUBLOC30).ToUpper().IndexOf("USBROOT");
                            if (x > 0)
                            {
                                TEMP = DetectDevice[i].HUBLOC30.Substring(x);
                            }
                            else
                            {
                                TEMP = DetectDevice[i].HUBLOC30;
                            }
                            string[] TEMPp = TEMP.Split('#');
                            string retVal = string.Empty;
                            string[] temps = DetectDevice[i].HUBLOC20.Split(':');
                            // Segment 0 is replaced by the first field of HUBLOC20; each later
                            // segment contributes the text inside its first parentheses. Example:
                            // segments USBROOT(0), USB(2), USB(4) with HUBLOC20 "1:2:3" give
                            // "1:2:4".
                            for (int k = 0; k < TEMPp.Length; k++)
                            {
                                if (k == 0)
                                {
                                    retVal += temps[0] + ":";
                                    continue;
                                }
                                string[] TEMPT = TEMPp[k].Replace("(", "\\").Replace(")", "\\").Split('\\');
                                retVal += TEMPT[1];
                                if (k != TEMPp.Length - 1)
                                {
                                    retVal += ":";
                                }
                            }
                            loc30 = retVal;
                            // When the result equals HUBLOC20, continue skips both the write-back
                            // and Search30HUB, so this entry keeps an empty HUB30.
                            if (loc30.Equals(DetectDevice[i].HUBLOC20))
                            {
                                continue;
                            }

                            dev.HUBLOC30 = loc30;
                        }
                        else if (DetectDevice[i].HUB30Location != String.Empty && DetectDevice[i].HUB30Location.IndexOf("port", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Manufacturer names containing "VIA" get a different rule for
                            // deriving the location.
                            if (DetectDevice[i].DeviceManufacturer.ToUpper().Contains("VIA"))
                            {
                                // Long location: field 1 becomes field 2 plus one, field 2 is
                                // consumed and the last field is dropped. Example: "1:2:10" splits
                                // to [1,2,10], giving "1" then ":" then 11, i.e. "1:11".
                                if (DetectDevice[i].HUBLOC20.Length > 5)
                                {
                                    string[] temps = DetectDevice[i].HUBLOC20.Split(':');
                                    for (int k = 0; k < temps.Length - 1; k++)
                                    {
                                        if (k == 1)
                                        {
                                            loc30 += (int.Parse(temps[k + 1]) + 1).ToString();
                                            k++;
                                        }
                                        else
                                        {
                                            loc30 += temps[k];
                                        }
                                        if (k < temps.Length - 1)
                                        {
                                            loc30 += ":";
                                        }
                                    }
                                }
                                else
                                {
                                    // Reads the four characters after the six-character prefix,
                                    // e.g. "Port_#0003.Hub_#0002" gives "0003" and l = 3; the
                                    // trailing '\0' slot is part of the parsed string.
                                    Char[] num = new Char[5];
                                    DetectDevice[i].HUB30Location.CopyTo(6, num, 0, 4);
                                    num[4] = '\0';
                                    int l = int.Parse(new string(num));
                                    string[] temps = DetectDevice[i].HUBLOC20.Split(':');
                                    // Drops the last field and replaces the second-to-last with l:
                                    // "1:2:3" with l = 3 gives "1:3".
                                    for (int k = 0; k < temps.Length - 1; k++)
                                    {
                                        if (k < temps.Length - 2)
                                        {
                                            loc30 += temps[k] + ":";
                                        }
                                        else
                                        {
                                            loc30 += l.ToString();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same four-digit port number as above, but only the last field of
                                // HUBLOC20 is replaced.
                                Char[] num = new Char[5];
                                DetectDevice[i].HUB30Location.CopyTo(6, num, 0, 4);
                                num[4] = '\0';
                                int l = int.Parse(new string(num));
                                string[] temps = DetectDevice[i].HUBLOC20.Split(':');
                                // Example: HUBLOC20 "1:2:3" with HUB30Location
                                // "Port_#0005.Hub_#0002" gives "1:2:5".
                                for (int k = 0; k < temps.Length; k++)
                                {
                                    if (k < temps.Length - 1)
                                    {
                                        loc30 += temps[k] + ":";
                                    }
                                    else
                                    {
                                        loc30 += l.ToString();
                                    }
                                }
                            }

                            dev.HUBLOC30 = loc30;
                        }
                        else if (DetectDevice[i].HUB30Location != String.Empty && DetectDevice[i].HUB30Location.IndexOf("port", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (DetectDevice[i].DeviceManufacturer.ToUpper().Contains("VIA"))
                            {
                                string[] temps = DetectDevice[i].HUBLOC20.Split(':');
                                for (int k = 0; k < temps.Length - 1; k++)
                                {
                                    if (k == 1)
                                    {
                                        loc30 += (int.Parse(temps[k + 1]) + 1).ToString();
                                        k++;
                                    }
                                    else
                                    {
                                        loc30 += temps[k];
                                    }
                                    if (k < temps.Length - 1)
                                    {
                                        loc30 += ":";
                                    }
                                }
                            }

                            dev.HUBLOC30 = loc30;
                        }
                    }
                    
                }

              

              
                // Writes the edited copy back; without this the computed HUBLOC30 would be lost
                // because HUBDeivce is a struct.
                DetectDevice[i] = dev;

                Search30HUB(parentNode, i);
            }
        }
        /// <summary>
        /// Depth-first search for a node whose USBLOC equals DetectDevice[index].HUBLOC30. The root
        /// (level 0) is skipped because its Tag is not a handle.
        /// </summary>
        public void Search30HUB(TreeNode parentNode, int index)
        {
            if (parentNode.Level > 0)
            {
                Object nextnode;
                u2ec.ServerGetUsbDevValueByName(HandleServer, (IntPtr)parentNode.Tag, "USBLOC", out nextnode);
                // The string is compared with the boxed value through Equals(object), so it
                // matches only when u2ec returns a string with the same text.
                if ((DetectDevice[index].HUBLOC30).Equals(nextnode))
                {
                    HUBDeivce H = DetectDevice[index];
                    H.HUB30 = parentNode;
                    H.HUB30.Checked = true;
                    DetectDevice[index] = H;
                    // The return ends only this call, so callers higher up keep visiting the
                    // remaining siblings, and a later match replaces HUB30.
                    return;
                }
            }

            foreach (TreeNode node in parentNode.Nodes)
            {

                Search30HUB(node, index);

            }
        }

        /// <summary>
        /// Depth-first walk that calls FindMatch on every node and stops descending below a node
        /// that matched.
        /// </summary>
        public void SearchNode(TreeNode parentNode)
        {

            if (FindMatch(parentNode))
            {
                return;
            }
            foreach (TreeNode node in parentNode.Nodes)
            {
                SearchNode(node);
            }
        }
        /// <summary>
        /// A node counts as a controller only if EnumHubToList marked it Checked (vendor/product ID
        /// match) and HIDCheck's handshake succeeds. The node's parent then becomes the hub record
        /// added to DetectDevice.
        /// </summary>
        private bool FindMatch(TreeNode currentNode)
        {
            bool retVal = false;

            if (currentNode.Checked)
            {
                //use this node
                HUBDeivce devInfo = new HUBDeivce();
                if (HIDCheck(currentNode, ref devInfo)==false)
                {
                    return retVal;
                }
                var nodeParameter = new Object();
                // HUBLOC20 is the parent hub's USBLOC, so it describes the hub, not the controller
                // device itself.
                u2ec.ServerGetUsbDevValueByName(HandleServer, (IntPtr)currentNode.Parent.Tag, "USBLOC", out nodeParameter);
                devInfo.HUBLOC20 = nodeParameter.ToString();
                devInfo.HUBlevel = currentNode.Parent.Level;
                // Empty strings here are what AddToTree tests to decide which derivation path
                // applies.
                devInfo.HUBLOC30 = String.Empty;
                devInfo.HUB30Location = String.Empty;
                devInfo.SUBDEVIC = currentNode.Parent;
                // Renames the parent hub node by the decrypted port-count code; unknown codes keep
                // the name from u2ec.
                if (devInfo.HID.PortCNT == (byte)INFO.PORTCNT_3)
                {
                    devInfo.SUBDEVIC.Text = "USB 3 port HUB";
                }
                else if (devInfo.HID.PortCNT == (byte)INFO.PORTCNT_6)
                {
                    devInfo.SUBDEVIC.Text = "USB 6 port HUB";
                }
                else if (devInfo.HID.PortCNT == (byte)INFO.PORTCNT_9)
                {
                    devInfo.SUBDEVIC.Text = "USB 9 port HUB";
                }
                else if (devInfo.HID.PortCNT == (byte)INFO.PORTCNT_12)
                {
                    devInfo.SUBDEVIC.Text = "USB 12 port HUB";
                }
                else if (devInfo.HID.PortCNT == (byte)INFO.SERIAL)
                {
                    devInfo.SUBDEVIC.Text = "USB SERIAL HUB";

                }
                else if (devInfo.HID.PortCNT == (byte)INFO.PORTCNT_1)
                {
                    devInfo.SUBDEVIC.Text = "AnyplaceUSB MINI";

                }
                else if (devInfo.HID.PortCNT == (byte)INFO.HUB)
                {
                    devInfo.SUBDEVIC.Text = "USB HUB";
                }
                DetectDevice.Add(devInfo);
                retVal = true;
            }

            return retVal;

        }

        /// <summary>
        /// Finds the HidSharp device behind a tree node, runs the command handshake, decrypts the
        /// 48-byte reply into DEVINFO.HID and sets ValidDEVNUM. Returns false when no device
        /// matches, it cannot be opened, reads time out seven times, or the reply is all 0xFF.
        /// </summary>
        public bool HIDCheck(TreeNode currentNode, ref HUBDeivce DEVINFO)
        {
            bool RetVal = false;
            var devices = new HidDeviceLoader().GetDevices(0x70c, 0x5020).ToArray();

            HidDevice device = null;
            String LOC = string.Empty;
            List<USBClass.DeviceProperties> HIDDeviceProperties = new List<USBClass.DeviceProperties>();
            USBClass.GetHIDDevice(0x70c, 0x5020, ref HIDDeviceProperties, false, null);

            Object value;
            // First matching attempt: the node's SERIAL value against each HID device's serial
            // number.
            bool ReVal = u2ec.ServerGetUsbDevValueByName(HandleServer, (IntPtr)currentNode.Tag, "SERIAL", out value);
            string locstring = value.ToString();
            bool FINDDEVICE = false;
            if (ReVal)
            {
                foreach (var dev in devices)
                {
                    // Interfaces whose maximum output report length is 2 are never chosen.
                    if (dev.MaxOutputReportLength != 2)
                    {
                        if (locstring.CompareTo(dev.SerialNumber) == 0)
                        {
                            device = dev;
                            FINDDEVICE = true;
                            break;
                        }
                    }

                }
            }
            if (!FINDDEVICE)
            {
                // Second attempt: the node's USBLOC against a location string built from each HID
                // interface's device path.
                bool RRR = u2ec.ServerGetUsbDevValueByName(HandleServer, (IntPtr)currentNode.Tag, "USBLOC", out value);
                if (!RRR)
                {
                    return RetVal;
                }
                locstring = value.ToString();
                foreach (var dev in devices)
                {
                    if (dev.MaxOutputReportLength != 2)
                    {

                        foreach (USBClass.DeviceProperties P in HIDDeviceProperties)
                        {
                            LOC = string.Empty;
                            if (P.InstanceID.Contains(dev.SerialNumber.ToUpper()))
                            {
                                if (P.DevicePath == null)
                                {
                                    break;
                                }
                                int x = (P.DevicePath).ToUpper().IndexOf("USBROOT");
                                if (x < 0)
                                {
                                    break;
                                }
                                // Same parsing as AddToTree but segment 0 is kept, e.g.
                                // USBROOT(0)#USB(2)#USB(4) gives "0:2:4".
                                string[] TEMP = (P.DevicePath).Substring(x).Split('#');

                                for (int k = 0; k < TEMP.Length; k++)
                                {
                                    string[] TEMPT = TEMP[k].Replace("(", "\\").Replace(")", "\\").Split('\\');
                                    LOC += TEMPT[1];
                                    if (k != TEMP.Length - 1)
                                    {
                                        LOC += ":";
                                    }

                                }
                            }
                            // LOC is reset for each property entry, so only a path built in this
                            // same iteration can match.
                            if (LOC.Length == locstring.Length && string.Compare(LOC, locstring) == 0)
                            {
                                device = dev;
                                break;
                            }
                        }

                    }
                }


            }
            if (device == null)
            {
                return RetVal;
            }

            int FailCNT = 0;
            // One attempt per pass; a timed-out read jumps back here and reopens the device.
            while (true)
            {
                HidStream stream;
                if (device.TryOpen(out stream) == false)
                {
                    return RetVal;

                }
                // Reads wait at most 1000 ms, so an unanswered device costs about a second per
                // attempt.
                stream.ReadTimeout = 1000;
                string SERI = device.SerialNumber;

                int BufferLen = 48;
                byte[] USB_INFO_Buffer = new byte[BufferLen];

                using (stream)
                {
                    byte[] buffer;
                    CMD_T CMD = new CMD_T();
                    // Writes four output reports in a fixed order: command 0xf4, command 0xc3, a
                    // 17-byte report with the MD5 of the serial, then command 0xd2; the reply is
                    // read after the last one.
                    CMD.cmd = (byte)0xf4;
                    CMD.len = 14;
                    CMD.arg1 = 1;
                    CMD.arg2 = 1;
                    CMD.signature = 0x43444948;
                    CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                    buffer = GetBytes(CMD);
                    stream.Write(buffer);
                    CMD.cmd = (byte)0xc3;
                    CMD.len = 14;
                    CMD.arg1 = 0xa5;
                    CMD.arg2 = 1;
                    CMD.signature = 0x43444948;
                    CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                    buffer = GetBytes(CMD);
                    stream.Write(buffer);
                    byte[] sArray = System.Text.Encoding.UTF8.GetBytes(SERI);
                    Byte[] MD5buffer;
                    Byte[] input = new byte[17];
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    MD5buffer = md5.ComputeHash(sArray);
                    // Byte 0 stays zero and the 16-byte digest fills bytes 1 to 16.
                    Array.Copy(MD5buffer, 0, input, 1, 16);
                    stream.Write(input);
                    CMD.cmd = 0xd2;
                    CMD.len = 14;
                    CMD.arg1 = 0xa2;
                    CMD.arg2 = 1;
                    CMD.signature = 0x43444948;
                    CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                    buffer = GetBytes(CMD);
                    stream.Write(buffer);
                    UInt64 ts_byte2 = 0;
                    UInt64 len_buf2 = 0;
                    ts_byte2 = 0;

                    Byte[] USB_INFO_Read = new Byte[1024];
                    try
                    {
                        // The reply is trimmed to the bytes read; the copy below needs at least 49
                        // so that bytes 1 to 48 exist.
                        len_buf2 = (UInt16)stream.Read(USB_INFO_Read);
                        System.Array.Resize(ref USB_INFO_Read, (int)len_buf2);

                    }
                    catch (System.TimeoutException)
                    {
                        // On timeout command 0xf6 is sent and the stream closed before retrying.
                        // FailCNT is checked before it is incremented, so it reaches 6 after six
                        // timeouts and the seventh timeout returns false.
                        CMD.cmd = 0xf6;
                        CMD.len = 14;
                        CMD.arg1 = 1;
                        CMD.arg2 = 1;
                        CMD.signature = 0x43444948;
                        CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                        buffer = GetBytes(CMD);
                        stream.Write(buffer);
                        stream.Close();
                        if (FailCNT > 5)
                        {
                            return RetVal;
                        }
                        FailCNT++;
                        continue;
                    }

                    ts_byte2 += len_buf2;

                    // Skips byte 0 of the input report and keeps the next 48 bytes.
                    Array.Copy(USB_INFO_Read, 1, USB_INFO_Buffer, 0, BufferLen);

                    bool allIs255 = false;
                    // The flag becomes true if any byte differs from 0xFF; a reply of 48 bytes of
                    // 0xFF is treated as a failure and command 0xf6 is sent.
                    foreach (byte element in USB_INFO_Buffer)
                    {
                        if (element != 0xFF) { allIs255 = true; }
                    }
                    if (allIs255 == false)
                    {
                        CMD.cmd = 0xf6;
                        CMD.len = 14;
                        CMD.arg1 = 1;
                        CMD.arg2 = 1;
                        CMD.signature = 0x43444948;
                        CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                        buffer = GetBytes(CMD);
                        stream.Write(buffer);
                        stream.Close();
                        return RetVal;
                    }

                    stream.Close();
                    MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
                    Byte[] tmp;

                    // The AES key is the 16-byte MD5 of the UTF-8 serial, so each controller has
                    // its own key.
                    tmp = MD5Provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(SERI));
                    string Key = Convert.ToBase64String(tmp);

                    // 48 bytes of ciphertext give 48 bytes of plaintext because zero padding is
                    // never stripped.
                    Byte[] tmp2 = DecryptStringFromBytes_Aes(USB_INFO_Buffer, tmp, IV);
                    USB_INFO s = new USB_INFO();

                    int structSize = Marshal.SizeOf(s);
                    // Copies the leading Marshal.SizeOf bytes into unmanaged memory and reads them
                    // back as USB_INFO, freeing the buffer right after.
                    IntPtr ptr = Marshal.AllocHGlobal(structSize);
                    Marshal.Copy(tmp2, 0, ptr, structSize);
                    s = (USB_INFO)Marshal.PtrToStructure(ptr, s.GetType());
                    Marshal.FreeHGlobal(ptr);
                    DEVINFO.HID = s;
                    DEVINFO.SharedDEV = 0;
                    // Maximum shared devices per code, e.g. 0xA3 gives 13 and 0x52 gives 4; any
                    // other code gives 0, which blocks sharing on that hub.
                    switch (s.PortCNT)
                    {
                        case (byte)0xA3:
                            DEVINFO.ValidDEVNUM = 13;
                            break;
                        case (byte)0x82:
                            DEVINFO.ValidDEVNUM = 10;
                            break;
                        case (byte)0x61:
                            DEVINFO.ValidDEVNUM = 7;
                            break;
                        case (byte)0x52:
                            DEVINFO.ValidDEVNUM = 4;
                            break;
                        case (byte)0x23:
                            DEVINFO.ValidDEVNUM = 32;
                            break;
                        case (byte)0x40:
                            DEVINFO.ValidDEVNUM = 2;
                            break;
                        case (byte)0x42:
                            DEVINFO.ValidDEVNUM = 2;
                            break;
                        default:
                            DEVINFO.ValidDEVNUM = 0;
                            break;
                    }


                }
                // Leaves the retry loop after one successful pass.
                break;
            }

            return true;
        }

        /// <summary>
        /// Serializes a command into a 65-byte report: byte 0 stays zero, cmd and len take one byte
        /// each at 1 and 2, and the four UInt32 fields take four bytes each at 3, 7, 11 and 15 in
        /// BitConverter's byte order.
        /// </summary>
        private byte[] GetBytes(CMD_T str)
        {
            byte[] data = new byte[65];
            Array.Copy(BitConverter.GetBytes((short)str.cmd), 0, data, 1, 1);
            Array.Copy(BitConverter.GetBytes((short)str.len), 0, data, 2, 1);
            Array.Copy(BitConverter.GetBytes(str.arg1), 0, data, 3, 4);
            Array.Copy(BitConverter.GetBytes(str.arg2), 0, data, 7, 4);
            Array.Copy(BitConverter.GetBytes(str.signature), 0, data, 11, 4);
            Array.Copy(BitConverter.GetBytes(str.checksum), 0, data, 15, 4);
            return data;
        }

        /// <summary>
        /// Same layout as GetBytes without the leading zero byte, so cmd is at 0 and the checksum
        /// field at 14–17.
        /// </summary>
        private byte[] CheckSumBytes(CMD_T str)
        {
            byte[] data = new byte[18];
            Array.Copy(BitConverter.GetBytes((short)str.cmd), 0, data, 0, 1);
            Array.Copy(BitConverter.GetBytes((short)str.len), 0, data, 1, 1);
            Array.Copy(BitConverter.GetBytes(str.arg1), 0, data, 2, 4);
            Array.Copy(BitConverter.GetBytes(str.arg2), 0, data, 6, 4);
            Array.Copy(BitConverter.GetBytes(str.signature), 0, data, 10, 4);
            Array.Copy(BitConverter.GetBytes(str.checksum), 0, data, 14, 4);
            return data;
        }

        /// <summary>
        /// Plain unsigned sum of the first size bytes. With size 14 it covers cmd, len, arg1, arg2
        /// and signature: for cmd 0xf4, len 14, arg1 1, arg2 1 the first ten bytes add to 0x104,
        /// and the four signature bytes are added to that.
        /// </summary>
        private uint CalCheckSum(byte[] buf, int size)
        {
            uint sum = 0;
            int pos = 0;
            while (size-- > 0)
            {
                sum += buf[pos++];
            }
            return sum;
        }

        static byte[] IV = {18,63,86,232,144,27,205,47,146,116,246,168,156,163,253,95};

        /// <summary>
        /// AES-CBC decryption with zero padding; the input length must be a whole number of 16-byte
        /// blocks, and the output has the same length as the input.
        /// </summary>
        static byte[] DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            byte[] plaintext;

            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.Zeros;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherText, 0, cipherText.Length);
                        // FlushFinalBlock must run before ToArray, or the last block would not yet
                        // be in the memory stream.
                        cs.FlushFinalBlock();
                        plaintext = ms.ToArray();
                    }
                }
            }
            return plaintext;
        }
        /// <summary>
        /// DelayCheck's Elapsed handler, running on a timer thread. It refreshes u2ec's USB tree,
        /// rebuilds the server view through UpdataTreeView, stops the timer so it does not fire
        /// again every five seconds, and resets the cursor on the UI thread.
        /// </summary>
        public void run(Object source, System.Timers.ElapsedEventArgs e)
        {
            u2ec.UpdateUsbTree();
            UpdataTreeView(metroListView_HUB);
            DelayCheck.Stop();
            this.Invoke((MethodInvoker)delegate { this.Cursor = System.Windows.Forms.Cursors.Default; });

        }
        /// <summary>
        /// 5000 ms debounce timer; ChangeDevList restarts it and run stops it.
        /// </summary>
        System.Timers.Timer DelayCheck = new System.Timers.Timer(5000);  //delay to check
        private void Form1_Load(object sender, EventArgs e)
        {
            // The program exits when the Windows service named UsbService is not running.
            ServiceController usbservice = new ServiceController("UsbService");
            if (usbservice.Status != ServiceControllerStatus.Running)
            {
                MessageBox.Show("Service start failed, please try later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Environment.Exit(0);
            }
            // A failed CheckUsbService is tried once more before exiting.
            if (!u2ec.CheckUsbService())
            {
                if (!u2ec.CheckUsbService())
                {
                    MessageBox.Show("Service start failed, please try later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            }

            HandleClient = IntPtr.Zero;
            HandleRemote = IntPtr.Zero;
            Remote = null;
            ShareDEVCNT = 0;
            // The server tree is built before the change callback is registered, so the first
            // rebuild is not driven by a notification.
            CreateServer();
            ClientSERVER.Clear();
            MyCall = new u2ec.OnChangeDevList(ChangeDevList);
            u2ec.SetCallBackOnChangeDevList(MyCall);
            DelayCheck.Elapsed += new System.Timers.ElapsedEventHandler(run);
            // Listeners start before the discovery broadcast so answers to it can be received.
            UDPStart();
            SendDiscover();           
            // Only checks whether the local enumeration has a device at index 0; if so, the Remote
            // row is created.
            u2ec.ClientEnumAvailRemoteDev(out HandleRemote);
            Object value = null;
            if (u2ec.ClientGetRemoteDevName(HandleRemote, 0, out value))
            {
                Remote = new ListViewItem()
                {
                    Text = "Remote Device",
                    ImageIndex = 0,
                    Tag = HandleRemote
                };
            }
           
            // One-shot: the Tick handler stops the 500 ms timer after filling the client list
            // once.
            timer_refreshCLI.Start();
        }

        /// <summary>
        /// Recursively copies the u2ec USB tree into TreeNodes. The top call passes the same handle
        /// as Context and HubContext, which adds children straight under Parent; each nested hub
        /// becomes a node tagged with its hub handle.
        /// </summary>
        private void EnumHubToList(IntPtr Context, IntPtr HubContext, TreeNode Parent)
        {

            TreeNode CurrParent = Parent;
            if (Context != HubContext)
            {
                Object value;
                u2ec.ServerGetUsbDevName(Context, HubContext, out value);
                CurrParent = Parent.Nodes.Add(value.ToString());
                CurrParent.Tag = HubContext;
                CurrParent.ImageIndex = 0;
            }
            IntPtr HandleDev = IntPtr.Zero;
            int i = 0;
            // Device indices are asked for from 0 upward until u2ec returns false.
            while (u2ec.ServerGetUsbDevFromHub(Context, HubContext, i++, out HandleDev) == true)
            {
                bool retVal = u2ec.ServerUsbDevIsHub(Context, HandleDev);
                if (retVal == true)
                {
                    EnumHubToList(Context, HandleDev, CurrParent);
                    continue;
                }

                // A device reported shared but not connected is unshared here and ShareDEVCNT is
                // decremented, so a rebuild can lower the count.
                if (u2ec.ServerUsbDevIsShared(Context, HandleDev))
                {
                    if (u2ec.ServerUsbDevIsConnected(Context, HandleDev) == false)
                    {
                        u2ec.ServerUnshareUsbDev(Context, HandleDev);
                        ShareDEVCNT--;
                    }

                }
                
                TreeNode DevTreeNode = new TreeNode(BuildServerDevName(Context, HandleDev))
                {
                    Tag = HandleDev
                };
                
                byte B, S, P;
                u2ec.ServerGetUsbDevClassCode(Context, HandleDev, out B, out S, out P);
                Object value;
                u2ec.ServerGetUsbDevValueByName(Context, HandleDev, "VID", out value);
                UInt32 VID = Convert.ToUInt32(value);
                u2ec.ServerGetUsbDevValueByName(Context, HandleDev, "PID", out value);
                UInt32 PID = Convert.ToUInt32(value);
                // Marks controller nodes by vendor/product ID; FindMatch later handles only these
                // Checked nodes.
                if (VID == 0x70c && PID == 0x5020)
                {
                    DevTreeNode.Checked = true;
                }
                // The icon index follows the USB class code: 0x08 gives image 4, 0x03 image 2,
                // anything else image 1.
                if (B == 0x08) //mass storage
                {
                    DevTreeNode.ImageIndex = 4;
                }
                else if (B == 0x03) //hid   ALL HID FORMAT
                {
                    DevTreeNode.ImageIndex = 2;
                }
                else
                {
                    DevTreeNode.ImageIndex = 1;
                }
                CurrParent.Nodes.Add(DevTreeNode);
            }
            CurrParent.ExpandAll();
        }
        /// <summary>
        /// Display name for a server-side device: the u2ec name, then " / Shared - " plus the net
        /// settings (prefixed with "callback:" when they contain a colon), then " / Connected  to"
        /// and the peer when status is 2 and the peer is not empty.
        /// </summary>
        private string BuildServerDevName(IntPtr Context, IntPtr HandleDev)
        {
            Object value = null;
            u2ec.ServerGetUsbDevName(Context, HandleDev, out value);
            string DevName = value.ToString();
            Object DstIP = null;
            int status = 0;
            if (u2ec.ServerGetUsbDevStatus(Context, HandleDev, out status, out DstIP))
            {
                if (u2ec.ServerGetSharedUsbDevNetSettings(Context, HandleDev, out value))
                {
                    string NetAddr = value.ToString();
                    DevName += " / Shared - " + (NetAddr.Contains(':') ? "callback:" : "") + NetAddr;
                    if (DstIP.ToString().Length > 0 && status == 2)
                    {
                        DevName += " / Connected  to " + DstIP.ToString();
                    }
                }
            }
            return DevName;
        }
        private void NotifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            Show();
            this.WindowState = FormWindowState.Normal;
        }
        /// <summary>
        /// Minimizing sends the window to the tray: the icon is shown with a 500 ms balloon and the
        /// form is hidden; restoring to Normal hides the icon again.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(500);
                this.Hide();
            }
            else if (FormWindowState.Normal == this.WindowState)
            {
                notifyIcon1.Visible = false;
            }
        }


        private void Button_minimize_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Same rebuild as UpdataTreeView but on the UI thread, with the old enumeration released
        /// first.
        /// </summary>
        private void Button_Refresh_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            u2ec.ServerRemoveEnumUsbDev(HandleServer);
            CreateServer();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Lists the selected hub's devices and recounts its shared ones; the row index is used
        /// directly as the DetectDevice index.
        /// </summary>
        private void MetroListView_HUB_SelectedIndexChanged(object sender, EventArgs e)
        {


            if (metroListView_HUB.SelectedItems.Count > 0)
            {

                listView_Device.Clear();
                int HubListViewIndex = metroListView_HUB.Items.IndexOf(metroListView_HUB.SelectedItems[0]);
                HUBDeivce df = DetectDevice[HubListViewIndex];
                // SharedDEV is reset to zero before Addtolist adds one for each shared device it
                // finds.
                df.SharedDEV = 0;
                DetectDevice[HubListViewIndex] = df;
                foreach (TreeNode node in df.SUBDEVIC.Nodes)
                {
                    Addtolist(node, HubListViewIndex);

                }

               
            }

        }
        /// <summary>
        /// Recursively adds connected, non-hub devices under a node to listView_Device and counts
        /// the shared ones into DetectDevice[lIndex].SharedDEV.
        /// </summary>
        public void Addtolist(TreeNode parentNode, int lIndex)
        {

            // A Checked node (controller, SUBDEVIC or a matched HUB30) is skipped along with its
            // whole subtree.
            if (parentNode.Checked)
            {
                return;
            }
            if (parentNode != null)
            {
                // A node with exactly the text "AnyplaceUSB" is not listed, but its children are
                // still visited.
                if (string.Compare(parentNode.Text, "AnyplaceUSB", false) != 0)
                {
                    if (u2ec.ServerUsbDevIsHub(HandleServer, (IntPtr)parentNode.Tag) == false)
                    {
                        if (u2ec.ServerUsbDevIsConnected(HandleServer, (IntPtr)parentNode.Tag))
                        {
                            if (u2ec.ServerUsbDevIsShared(HandleServer, (IntPtr)parentNode.Tag))
                            {
                                HUBDeivce H = DetectDevice[lIndex];
                                H.SharedDEV++;
                                DetectDevice[lIndex] = H;
                            }

                            ListViewItem LViewTreeNode = new ListViewItem()
                            {
                                Text = parentNode.Text,
                                Tag = parentNode.Tag,
                                ImageIndex = parentNode.ImageIndex
                            };
                            listView_Device.Items.Add(LViewTreeNode);
                        }
                    }
                }
            }
            foreach (TreeNode xNode in parentNode.Nodes)
            {
                Addtolist(xNode, lIndex);
            }

        }


        /// <summary>
        /// Cancels the device context menu unless the mouse is over an item.
        /// </summary>
        private void MetroContextMenu1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Point _PointToClient = listView_Device.PointToClient(Control.MousePosition);
            ListViewHitTestInfo test = listView_Device.HitTest(_PointToClient);
            e.Cancel = test.Item == null;
        }

        /// <summary>
        /// Shares the selected device on the selected hub after asking for settings in Form_Share.
        /// The per-hub limit is checked before the dialog, and the limit is tested with equality.
        /// </summary>
        private void Button_Share_Click(object sender, EventArgs e)
        {
            if(listView_Device.SelectedItems.Count == 0)
            {
                return;
            }

            int HUBlistViewINDEX;

            try
            {
                // With no hub selected, SelectedItems[0] throws and the catch returns.
                HUBlistViewINDEX = metroListView_HUB.Items.IndexOf(metroListView_HUB.SelectedItems[0]);
            }
            catch
            {
                return;
            }
            if (DetectDevice[HUBlistViewINDEX].SharedDEV == DetectDevice[HUBlistViewINDEX].ValidDEVNUM)
            {
                MetroMessageBox.Show(this, "You can not share more device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Form_Share f_share = new Form_Share();
            f_share.ShowDialog();
            bool status = false;
            if (f_share.DialogResult == DialogResult.OK)
            {
               
                try
                {
                    IntPtr tag = (IntPtr)listView_Device.SelectedItems[0].Tag;
                    
                    status = u2ec.ServerShareUsbDev(
                                      HandleServer,
                                      tag,
                                      f_share.Share_NetSetting,
                                      f_share.Share_Description,
                                      f_share.Share_Auth,
                                      f_share.Share_Password,
                                      f_share.Share_Crypt,
                                      f_share.Share_Compress);
                    // Null event args: only re-evaluates button enablement for the new shared
                    // state.
                    listView_Device_ItemSelectionChanged(this, null);
                    if (status == true)
                    {
                        ShareDEVCNT++;
                    }

                }
                catch
                {
                    return;
                }
            }
            // The update broadcast goes out even if the dialog was cancelled or sharing failed.
            SendUpdate();
            if (status ==true)
            {
                MetroMessageBox.Show (this,"Share success!", "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Makes ChangeDevList skip the next two device-list notifications.
                sharedbuttonclick++;
            }
        }
        
        /// <summary>
        /// Also called directly with null arguments. Share is enabled only for an unshared,
        /// non-zero, non-hub handle; Unshare and Status only for a shared one.
        /// </summary>
        private void listView_Device_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if(listView_Device.SelectedItems.Count == 0)
            {
                Button_Unshare.Enabled = Button_Status.Enabled= Button_Share.Enabled = false;
                uNSHAREToolStripMenuItem.Enabled = sTATUSToolStripMenuItem.Enabled = sHAREToolStripMenuItem.Enabled = false;
                return;
            }

            if(listView_Device.SelectedItems[0].Tag == null)
            {
                Button_Unshare.Enabled = Button_Status.Enabled = Button_Share.Enabled = false;
                uNSHAREToolStripMenuItem.Enabled = sTATUSToolStripMenuItem.Enabled = sHAREToolStripMenuItem.Enabled = false;
                return;
            }

            IntPtr HandleDev = (IntPtr)listView_Device.SelectedItems[0].Tag;
            bool IsShared = u2ec.ServerUsbDevIsShared(HandleServer, HandleDev);
            sHAREToolStripMenuItem.Enabled = Button_Share.Enabled = IsShared == false && HandleDev != IntPtr.Zero && !u2ec.ServerUsbDevIsHub(HandleServer, HandleDev);
            uNSHAREToolStripMenuItem.Enabled = sTATUSToolStripMenuItem.Enabled = Button_Status.Enabled = Button_Unshare.Enabled = IsShared;
        }

        /// <summary>
        /// Unshares the selected device and tells clients about it: CLEAR when this was the last
        /// shared device, otherwise UPDATE so clients rediscover.
        /// </summary>
        private void Button_Unshare_Click(object sender, EventArgs e)
        {
            if(listView_Device.SelectedItems.Count == 0)
            {
                return;
            }


            try
            {
                // The index is discarded; the call only makes the handler return when no hub is
                // selected.
                metroListView_HUB.Items.IndexOf(metroListView_HUB.SelectedItems[0]);
            }
            catch
            {
                return ;

            }



            IntPtr HandleDev = (IntPtr)listView_Device.SelectedItems[0].Tag;
        
            u2ec.ServerUnshareUsbDev(HandleServer, HandleDev);
            ShareDEVCNT--;
            if (ShareDEVCNT == 0)
            {
                SendCLEAR();
            }
            else
            {
                SendUpdate();
            }
            // The client list is refreshed only when the Remote row exists.
            if (Remote != null)
            {
                metroButton_CliRefresh_Click(this,null);
            }
   
        }

        /// <summary>
        /// Shows status 2 as connected with net settings and peer, status 1 as waiting with net
        /// settings; any other status gives an empty message.
        /// </summary>
        private void Button_Status_Click(object sender, EventArgs e)
        {
            if(listView_Device.SelectedItems.Count == 0)
            {
                return;
            }
            IntPtr HandleDev = (IntPtr)listView_Device.SelectedItems[0].Tag;
            int status = 0;
            u2ec.ServerGetUsbDevStatus(HandleServer, HandleDev, out status, out Object DstIP);
            u2ec.ServerGetSharedUsbDevNetSettings(HandleServer, HandleDev, out Object value);
            string CurStatus = "";
            if (status == 2)
            {
                CurStatus = "connected / " + value.ToString() + " / " + DstIP.ToString();
            }
            else if (status == 1)
            {
                CurStatus = "waiting for connection / " + value.ToString();
            }
            MetroMessageBox.Show(this, CurStatus, "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void disableCurrentConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(listView_Device.SelectedItems.Count == 0)
            {
                return;
            }

            IntPtr HandleDev = (IntPtr)listView_Device.SelectedItems[0].Tag;
            u2ec.ServerDisconnectRemoteDev(HandleServer, HandleDev);
        }
        private void sTATUSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Button_Status_Click(this, null);
        }

        private void uNSHAREToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Button_Unshare_Click(this, null);
        }

        private void sHAREToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Button_Share_Click(this, null);
        }

        /// <summary>
        /// Adds a manually entered server. Its Tag starts as IntPtr.Zero; a real handle is stored
        /// later when the row is selected.
        /// </summary>
        private void metroButton_add_Click(object sender, EventArgs e)
        {

            Form_AddSERVER F_AddServer = new Form_AddSERVER();
            F_AddServer.ShowDialog();
            if (F_AddServer.DialogResult == DialogResult.OK)
            {
                if (HandleClient != IntPtr.Zero)
                {
                    HandleClient = IntPtr.Zero;
                }

                // A name already found by discovery is not added again; only SearchHANDELS is
                // checked here, not earlier manual entries.
                foreach (var item in SearchHANDELS.Items)
                {
                    if ((item as ListViewItem).Text.CompareTo(F_AddServer.serverName) == 0)
                    {
                        return;
                    }
                }
                // ClientHandle holds one entry per manual server, in the same order as
                // ClientSERVER, which metroButton_Remove_Click relies on.
                ClientHandle.Add(HandleClient);
                ListViewItem CLIscan = new ListViewItem()
                {
                    Text = F_AddServer.serverName,
                    Tag = HandleClient,
                    ImageIndex = 0
                };
                ClientSERVER.Items.Add(CLIscan);
                metroButton_CliRefresh_Click(this, null);
            }
        }


        /// <summary>
        /// Fills listView_ClientDEV with one row per remote device of the handle, from index 0
        /// until BuildClientName fails.
        /// </summary>
        private void EnumRemoteDev(IntPtr Handle)
        {
            ClientDEV.SubItems.Clear();
            Object value = null;
            for (int i = 0; BuildClientName(Handle, i, out value) == true; i++)
            {
                ListViewItem LViewTreeNode = new ListViewItem()
                {
                    Text = (string)value,
                    ImageIndex = 2  //HID ICON
                };
                
                listView_ClientDEV.Items.Add(LViewTreeNode);

            }

        }

        /// <summary>
        /// Builds a client-side device name. Example: name "Scanner", empty NICK and net settings
        /// "7575" give "Scanner / callback:7575"; a shared state of 2 adds " / Connected" and, when
        /// known, " to" and the peer.
        /// </summary>
        private bool BuildClientName(IntPtr Context, int Index, out Object Name)
        {
            if (u2ec.ClientGetRemoteDevName(Context, Index, out Object value) == false)
            {
                Name = null;
                return false;
            }
            string DevName = value.ToString();
            // An empty name is shown as "Unknown".
            if (DevName.Length == 0)
                DevName = "Unknown";
            u2ec.ClientGetRemoteDevNetSettings(Context, Index, out value);
            Object DstIP = null;
            int status = 0;
            string NetAddr = value.ToString();

            if (u2ec.ClientGetRemoteDevValueByName(Context, Index, "NICK", out value))
            {
                if (value.ToString() != "")
                    DevName += " / " + value.ToString();
            }
            DevName += " / ";
            // "callback:" is added only when the address has neither "RDP" nor a colon.
            if (!NetAddr.Contains("RDP"))
                if (!NetAddr.Contains(':'))
                    DevName += "callback:";

            DevName += NetAddr;
            DstIP = null;
            status = 0;
            if (u2ec.ClientGetStateSharedDevice(Context, Index, out status, out DstIP))
            {
                NetAddr = DstIP.ToString();
                switch (status)
                {
                    case 2:
                        DevName += " / Connected";
                        if (NetAddr.Length > 0)
                            DevName += " to " + NetAddr;
                        break;
                       
                }
            }
            Name = DevName;
            return true;
        }
        /// <summary>
        /// Handles for manually added servers, kept parallel to ClientSERVER.Items.
        /// </summary>
        private List<IntPtr> ClientHandle = new List<IntPtr>();
        /// <summary>
        /// Never shown on screen; its Items hold the manually added servers.
        /// </summary>
        ListView ClientSERVER = new ListView();
        ListViewItem ClientDEV = new ListViewItem();
       
        /// <summary>
        /// Entry point for the UDP callback: marshals to the UI thread when needed, then rebuilds
        /// the client list.
        /// </summary>
        public void ClientRefresh(object sender, EventArgs e)
        {
            if (this.metroButton_CliRefresh.InvokeRequired)
            {
                CliRefresh_Click q = new CliRefresh_Click(ClientRefresh);
                this.Invoke(q, new object[] { sender, e });
            }
            else
            {
                metroButton_CliRefresh_Click(sender, e);
            }
        }

        /// <summary>
        /// Rebuilds the client list in a fixed order: discovered servers, manual servers, then the
        /// Remote row. metroButton_Remove_Click's index arithmetic depends on this order.
        /// </summary>
        private void metroButton_CliRefresh_Click(object sender, EventArgs e)
        {
            metroListView_Client.Items.Clear();

            listView_ClientDEV.Items.Clear();
            metroListView_Client.FocusedItem = null;
            listView_ClientDEV.FocusedItem = null;
            foreach (ListViewItem L in SearchHANDELS.Items)
            {
                // Clones are shown so removing or clearing the visible list leaves the stored
                // items intact.
                ListViewItem SerchClone = (ListViewItem)L.Clone();
                metroListView_Client.Items.Add(SerchClone);

            }
            foreach (ListViewItem L in ClientSERVER.Items)
            {
                ListViewItem CliClone = (ListViewItem)L.Clone();
                metroListView_Client.Items.Add(CliClone);
            }
            if (HandleRemote != IntPtr.Zero)
            {
                u2ec.ClientRemoveEnumOfRemoteDev(HandleRemote);
            }
            if (u2ec.ClientEnumAvailRemoteDev(out HandleRemote))
            {
                Object value = null;
                int i = 0;
                // Only tests whether index 0 exists: with no devices i stays 0; with one the loop
                // goes to i = 1 and breaks on the next success, so i is 0 or 1.
                for (; BuildClientName(HandleRemote, i, out value) == true; i++)
                {
                    if (i > 0)
                        break;
                }
                if (i == 0)
                {
                    Remote = null;
                }
                else
                {
                    Remote = new ListViewItem()
                    {
                        Text = "Remote Device",
                        ImageIndex = 0,
                        Tag = HandleRemote
                    };
                }
               
                if (Remote != null)
                {
                    ListViewItem RemoteClone = (ListViewItem)Remote.Clone();
                    metroListView_Client.Items.Add(RemoteClone);
                }
            }
            metroListView_Client.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            metroListView_Client.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        /// <summary>
        /// Shows the state of the selected remote device: 2 connected, 1 connecting, anything else
        /// added, followed by its net settings and, when connected, the peer.
        /// </summary>
        private void metroButton_CliStatus_Click(object sender, EventArgs e)
        {
            if(listView_ClientDEV.SelectedItems.Count!=1)
            {
                return;
            }
            int index = listView_ClientDEV.Items.IndexOf(listView_ClientDEV.SelectedItems[0]);
            int status = 0;
            Object DstIP = null;
            if (u2ec.ClientGetRemoteDevNetSettings((IntPtr)metroListView_Client.SelectedItems[0].Tag, index, out Object value) == true)
            {
                u2ec.ClientGetStateSharedDevice((IntPtr)metroListView_Client.SelectedItems[0].Tag, index, out status, out DstIP);
                string tempStatus ;
                if (2 == status)
                {
                    tempStatus = "connected";
                }
                else if (1 == status)
                {
                    tempStatus = "connecting";
                }
                else
                {
                    tempStatus = "added";
                }
                tempStatus += "/" + value.ToString();
                if (2 == status && DstIP != null)
                {
                    tempStatus += "/" + DstIP.ToString();
                }
                MetroMessageBox.Show(this, tempStatus, "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
           
        }

        /// <summary>
        /// Sets the client buttons from the device state. Remote state 2 enables Status, Remove and
        /// Disconnect; shared state 2 enables only Status; otherwise all but Disconnect are
        /// enabled.
        /// </summary>
        private void listView_ClientDEV_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool bRetVal = true;
            if (listView_ClientDEV.SelectedItems.Count != 1)
            {

                bRetVal = false;
            }


            int pStatus = 0;
            if (bRetVal == true)
            {
                int index = listView_ClientDEV.Items.IndexOf(listView_ClientDEV.SelectedItems[0]);
                Object DstIP = null;
                bRetVal = u2ec.ClientGetStateRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, index, out pStatus, out DstIP);
                if (bRetVal == true && pStatus == 2)
                {
                    metroButton_CliStatus.Enabled = metroButton_Remove.Enabled = bRetVal;
                    metroButton_connect.Enabled = bRetVal && !(pStatus > 0);
                    metroButton_disconnect.Enabled = bRetVal && pStatus > 0;
                }
                else
                {
                    bRetVal = u2ec.ClientGetStateSharedDevice((IntPtr)metroListView_Client.SelectedItems[0].Tag, index, out pStatus, out DstIP);
                    if (bRetVal == true && pStatus == 2)
                    {
                        metroButton_CliStatus.Enabled = bRetVal;
                        // bRetVal is true and pStatus is 2 here, so this expression is false and
                        // all three buttons are disabled.
                        metroButton_Remove.Enabled = metroButton_disconnect.Enabled = metroButton_connect.Enabled = (bRetVal && pStatus != 2);
                    }
                    else
                    {
                        metroButton_CliStatus.Enabled = metroButton_Remove.Enabled = true;
                        metroButton_connect.Enabled = true;
                        metroButton_disconnect.Enabled = false;
                    }
                }
                
            }
            else
            {
                metroButton_Remove.Enabled = metroButton_connect.Enabled = metroButton_disconnect.Enabled = metroButton_CliStatus.Enabled = false;
            }
        }

        /// <summary>
        /// Called by selection changes and directly with null args. It refreshes the selected
        /// server's handle (local enumeration for the Remote row, enumeration by server name
        /// otherwise), stores it in the row Tag and lists its devices.
        /// </summary>
        private void metroListView_Client_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            listView_ClientDEV.Clear();
            if (metroListView_Client.SelectedItems.Count > 0)
            {
                int listviewIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
               

                if (HandleClient != IntPtr.Zero)
                {
                    HandleClient = IntPtr.Zero;
                }
                bool SearchORRemote = false;
                if (Remote != null)
                {


                    // The Remote row is recognised by its text, "Remote Device".
                    if (metroListView_Client.SelectedItems[0].Text.CompareTo(Remote.Text) != 0)
                    {
                        SearchORRemote = true;
                    }

                }
                else
                {
                    SearchORRemote = true;
                }

                if (Remote == null)
                {
                   
                    if (u2ec.ClientEnumAvailRemoteDevOnServer(metroListView_Client.SelectedItems[0].Text, out HandleClient))
                    {
                        metroListView_Client.Items[listviewIndex].Tag = HandleClient;
                    }
                }
                else
                {
                    if (metroListView_Client.SelectedItems[0].Text.CompareTo(Remote.Text) == 0)
                    {
                        if (u2ec.ClientEnumAvailRemoteDev(out HandleClient))
                        {

                            // Remote.Tag is updated too, because refresh makes new rows by cloning
                            // Remote.
                            Remote.Tag = HandleClient;
                            metroListView_Client.Items[listviewIndex].Tag = HandleClient;
                        }
                    }
                    else
                    {
                        if (u2ec.ClientEnumAvailRemoteDevOnServer(metroListView_Client.SelectedItems[0].Text, out HandleClient))
                        {
                            metroListView_Client.Items[listviewIndex].Tag = HandleClient;
                        }
                    }
                }

               

                
                // If enumeration failed, the row's previous Tag is used; for a new manual server
                // that is IntPtr.Zero.
                EnumRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag);
            }


        }
        /// <summary>
        /// Adds a remote device by "IP:port" and refreshes the client list when u2ec accepts it.
        /// </summary>
        private void metroButton_AddDEV_Click(object sender, EventArgs e)
        {
            Form_AddDEV F_AddDEV = new Form_AddDEV();
            F_AddDEV.ShowDialog();
            if (F_AddDEV.DialogResult == DialogResult.OK)
            {

                // The string is built before the null check; concatenating null gives an empty
                // part rather than an exception.
                string LOC = F_AddDEV.IP + ":" + F_AddDEV.TCP_PORT;
                if (F_AddDEV.IP == null || F_AddDEV.TCP_PORT == null)
                {
                    return;
                }
                if (u2ec.ClientAddRemoteDevManually(LOC))
                {
                    metroButton_CliRefresh_Click(this, null);
                }
            }
        }

        /// <summary>
        /// Connects the selected remote device: registers it, asks for a password when the device
        /// needs one, starts it and rebuilds the device list.
        /// </summary>
        private void metroButton_connect_Click(object sender, EventArgs e)
        {
            if (metroListView_Client.SelectedItems.Count == 0 || listView_ClientDEV.SelectedItems.Count == 0)
            {
                return;
            }
            String PASS = string.Empty;

            int Index = listView_ClientDEV.Items.IndexOf(listView_ClientDEV.SelectedItems[0]);
            int ProIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
            u2ec.ClientAddRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, Index);
            u2ec.ClientRemoteDevRequiresAuth((IntPtr)metroListView_Client.SelectedItems[0].Tag, Index, out bool RemotePasswardNeeded);



            if (RemotePasswardNeeded)
            {
                Form_CliPASS F_CliPASS = new Form_CliPASS();
                F_CliPASS.ShowDialog();
                if (F_CliPASS.DialogResult == DialogResult.OK)
                {

                    PASS = F_CliPASS.Passwod;
                }
                else
                {
                    // Cancelling the password dialog shows this message and aborts the connection.
                    MetroMessageBox.Show(this, "Passwords do not match!", "Authorization password Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            }
            if (u2ec.ClientStartRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, Index, true, PASS) == true)
            {
                MetroMessageBox.Show(this, "Connect success!", "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            //re-scan window list
            if (Remote == null)
            {
                metroButton_CliRefresh_Click(this, null);
                metroListView_Client.Items[ProIndex].Focused = true;
                metroListView_Client.Items[ProIndex].Selected = true;

            }




            metroListView_Client_ItemSelectionChanged(this, null);
            
        }

        /// <summary>
        /// Stops and removes the selected remote device. The Remote row is always last, so it is
        /// selected again only if it was not last; after a disconnect it may be gone.
        /// </summary>
        private void metroButton_disconnect_Click(object sender, EventArgs e)
        {
            if (metroListView_Client.SelectedItems.Count == 0 || listView_ClientDEV.SelectedItems.Count == 0)
            {
                return;
            }
            this.Cursor = Cursors.WaitCursor;
            int Index = listView_ClientDEV.Items.IndexOf(listView_ClientDEV.SelectedItems[0]);
            int ProIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
            if (u2ec.ClientStopRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, Index) == true)
            {
                u2ec.ClientRemoveRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, Index);

                MetroMessageBox.Show(this, "Disconnect success!", "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (Remote != null)
            {
                int ccount = metroListView_Client.Items.Count;
                metroButton_CliRefresh_Click(this, null);

                if (ProIndex != ccount - 1)
                {
                    metroListView_Client.Items[ProIndex].Focused = true;
                    metroListView_Client.Items[ProIndex].Selected = true;
                }
            }

            metroListView_Client_ItemSelectionChanged(this, null);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Re-enumerates local remote devices and removes every one whose shared state is known and
        /// not 2.
        /// </summary>
        private void RemoveDeviceWithoutConnect()
        {
            if (HandleRemote != IntPtr.Zero)
            {
                u2ec.ClientRemoveEnumOfRemoteDev(HandleRemote);
            }
            if (u2ec.ClientEnumAvailRemoteDev(out HandleRemote))
            {
                Object value = null;
                for (int i = 0; BuildClientName(HandleRemote, i, out value) == true; i++)
                {
                    if (u2ec.ClientGetStateSharedDevice(HandleRemote, i, out int status, out value) && (status != 2))
                    {
                        u2ec.ClientRemoveRemoteDev(HandleRemote, i);
                    }
                }
            }
           
           
            
        }
        /// <summary>
        /// Removes the selected server row and its devices. Visible rows are laid out as
        /// SearchHANDELS [0..S-1], ClientSERVER [S..S+C-1], Remote last, and the stores are updated
        /// by index before the final refresh rebuilds the list.
        /// </summary>
        private void metroButton_Remove_Click(object sender, EventArgs e)
        {
            if (metroListView_Client.SelectedItems.Count == 0)
            {
                return;
            }
            IntPtr tempRemote = (IntPtr)metroListView_Client.SelectedItems[0].Tag;
            if (Remote != null)
            {
                IntPtr myRemote = (IntPtr)Remote.Tag;
                // Tags are boxed IntPtr, so Object.Equals compares the handle values.
                if (!Object.Equals(tempRemote, myRemote))
                {

                    int proIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
                    for (int i = 0; i < listView_ClientDEV.Items.Count; i++)
                    {
                        u2ec.ClientRemoveRemoteDev(tempRemote, i);
                    }
                    listView_ClientDEV.Clear();
                    // Example with S = 2 discovered and C = 1 manual: row 2 gives 3 > 2, so
                    // position 2 − 2 = 0 is removed from ClientHandle, the visible list and
                    // ClientSERVER.
                    if (proIndex + 1 > SearchHANDELS.Items.Count)
                    {
                        ClientHandle.RemoveAt(proIndex - SearchHANDELS.Items.Count);
                        metroListView_Client.Items.RemoveAt(proIndex - SearchHANDELS.Items.Count);
                        ClientSERVER.Items.RemoveAt(proIndex - SearchHANDELS.Items.Count);
                    }
                    else
                    {
                        SearchHANDELS.Items.RemoveAt(proIndex);
                    }
                }
                else
                {
                    // Remote row with no device selected: the row is dropped only when it has no
                    // devices, and the handler returns without refreshing.
                    if (listView_ClientDEV.SelectedItems.Count == 0)
                    {
                        if (listView_ClientDEV.Items.Count == 0)
                        {
                            int proIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
                            metroListView_Client.Items.RemoveAt(proIndex);
                           

                        }


                        return;
                    }
                    int Index = listView_ClientDEV.Items.IndexOf(listView_ClientDEV.SelectedItems[0]);

                    u2ec.ClientRemoveRemoteDev(tempRemote, Index);
                    // Removing the last device of the Remote row removes the row and clears
                    // Remote.
                    if (listView_ClientDEV.Items.Count == 1)
                    {

                        int proIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
                        metroListView_Client.Items.RemoveAt(proIndex);
                        // For the Remote row, proIndex is S + C, so this test fails and neither
                        // store changes.
                        if (proIndex + 1 <= ClientSERVER.Items.Count + SearchHANDELS.Items.Count)
                        {
                            if (proIndex + 1 > SearchHANDELS.Items.Count)
                            {
                                ClientSERVER.Items.RemoveAt(proIndex - SearchHANDELS.Items.Count);
                            }
                            else
                            {
                                SearchHANDELS.Items.RemoveAt(proIndex);
                            }
                        }

                        Remote = null;
                    }
                    listView_ClientDEV.Clear();
                }
            }
            else
            {
                if (listView_ClientDEV.Items.Count != 0)
                {
                    for (int i = 0; i < listView_ClientDEV.Items.Count; i++)
                    {

                        u2ec.ClientRemoveRemoteDev(tempRemote, i);
                    }
                    listView_ClientDEV.Clear();


                }
                int proIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
                metroListView_Client.Items.RemoveAt(proIndex);
                if (proIndex + 1 <= ClientSERVER.Items.Count + SearchHANDELS.Items.Count)
                {
                    if (proIndex + 1 > SearchHANDELS.Items.Count)
                    {
                        ClientSERVER.Items.RemoveAt(proIndex - SearchHANDELS.Items.Count);
                    }
                    else
                    {
                        SearchHANDELS.Items.RemoveAt(proIndex);
                    }
                }

            }
            // Rebuilds the visible list from the stores, undoing any direct RemoveAt on it.
            metroButton_CliRefresh_Click(this, null);
        }

       

        /// <summary>
        /// Addresses already turned into discovered-server rows; prevents duplicates. Cleared by
        /// SendDiscover and SendDiscoverECHO.
        /// </summary>
        List<string> AddrList = new List<string>();
        /// <summary>
        /// Starts one listener on UDP port 3018 for each local IPv4 address, plus an unbound sender
        /// socket. A listener that cannot bind is reported to the console and skipped.
        /// </summary>
        void UDPStart()
        {
            clientSocket = new UdpClient();
            SearchHANDELS.Items.Clear();
            AddrList.Clear();

            int port = 3018;
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in ipHostInfo.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    try
                    {
                        IPEndPoint e = new IPEndPoint(ip.Address, port);
                        UdpClient u = new UdpClient(e);

                        UdpState s = new UdpState();
                        s.e = e;
                        s.u = u;

                        u.BeginReceive(new AsyncCallback(OnReceive), s);

                    }
                    catch
                    {
                        Console.WriteLine("unable to connect.");
                    }
                }

            }


        }
        /// <summary>
        /// State passed through BeginReceive so OnReceive can re-arm the same listener.
        /// </summary>
        public struct UdpState
        {
            public UdpClient u;
            public IPEndPoint e;
        };
        
        /// <summary>
        /// Receive callback, running off the UI thread. It dispatches on byte 2 of the packet and
        /// then re-arms the receive; ObjectDisposedException and SocketException end the loop for
        /// that listener without re-arming.
        /// </summary>
        void OnReceive(IAsyncResult ar)
        {
            try
            {

                var u = ((UdpState)(ar.AsyncState)).u;
                var e = ((UdpState)(ar.AsyncState)).e;
                var z = ((UdpState)(ar.AsyncState));
                // EndReceive replaces the local e with the sender's endpoint, while z still holds
                // the bound endpoint for re-arming.
                byte[] recvBuffer = u.EndReceive(ar, ref e);

                if (recvBuffer.Length < 3)
                {
                    // too short to hold a command: ignored
                }
                else if (recvBuffer[2] == (byte)CMD.CMD_DISCOVER_TARGET)
                {
                    // A host answers discovery only while it shares at least one device.
                    if (ShareDEVCNT > 0)
                    {
                        SendDiscoverECHO(e.Address.ToString());
                    }

                }
                else if (recvBuffer[2] == (byte)CMD.CMD_DISCOVER_ECHO)
                {

                    if (HandleClient != IntPtr.Zero)
                    {
                        HandleClient = IntPtr.Zero;
                    }
                    // A server that answers is enumerated and added only once per address; the
                    // list change is made on the UI thread through Invoke.
                    if (!AddrList.Contains(e.Address.ToString()))
                    {
                        if (u2ec.ClientEnumAvailRemoteDevOnServer(e.Address.ToString(), out HandleClient))
                        {

                            ListViewItem hostlist = new ListViewItem()
                            {
                                Text = e.Address.ToString(),
                                Tag = HandleClient,
                                ImageIndex = 1
                            };

                            if (!AddrList.Contains(e.Address.ToString()))
                            {
                                AddrList.Add(e.Address.ToString());
                                this.Invoke((MethodInvoker)delegate { SearchHANDELS.Items.Add(hostlist); });
                            }
                        }
                        ClientRefresh(this, null);
                    }
                }
                else if (recvBuffer[2] == (byte)CMD.CMD_SERVER_UPDATE)
                {

                    // An update from a server triggers a full rediscovery on the UI thread.
                    this.Invoke((MethodInvoker)SendDiscover);
                }
                else if (recvBuffer[2] == (byte)CMD.CMD_CLIENT_CLEAR)
                {

                    string Findip = e.Address.ToString();
                    this.Invoke((MethodInvoker)delegate
                    {
                        // Counts down so RemoveAt does not shift entries still to be checked.
                        for (int k = SearchHANDELS.Items.Count - 1; k >= 0; k--)
                        {
                            if (SearchHANDELS.Items[k].Text.Equals(Findip))
                            {
                                SearchHANDELS.Items.RemoveAt(k);
                            }
                        }
                        ClientRefresh(this, null);
                    });
                }


                u.BeginReceive(new AsyncCallback(OnReceive), z);

            }
            catch (ObjectDisposedException)
            {

            }
            catch (System.Net.Sockets.SocketException)
            {
            }
        }
        /// <summary>
        /// Completes an asynchronous send; any error is swallowed.
        /// </summary>
        void OnSend(IAsyncResult ar)
        {
            try
            {
                clientSocket.EndSend(ar);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Clears the discovered-server list and broadcasts a discovery packet to port 3018 from
        /// each local IPv4 address on its own socket; the last socket becomes clientSocket.
        /// </summary>
        void SendDiscover()
        {
            AddrList.Clear();
            // ListView.Clear removes items and columns, which only holds items here.
            SearchHANDELS.Clear();
            byte[] buffer = { (byte)CMD.TAG_CMD, 0x04, (byte)CMD.CMD_DISCOVER_TARGET, 0x20 };

            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in ipHostInfo.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    try
                    {
                        IPEndPoint sendEnd = new IPEndPoint(ip.Address, 0);
                        IPEndPoint broadcastEnd = new IPEndPoint(Broadcast, 3018);
                        clientSocket = new UdpClient(sendEnd);
                        clientSocket.BeginSend(buffer, buffer.Length, broadcastEnd, new AsyncCallback(OnSend), null);
                    }
                    catch
                    {
                        Console.WriteLine("unable to connect.");
                    }

                }
            }
        }

        /// <summary>
        /// Unicast reply to the discovering host on port 3018.
        /// </summary>
        void SendDiscoverECHO(string ADDR)
        {
            AddrList.Clear();
            byte[] buffer = { (byte)CMD.TAG_CMD, 0x04, (byte)CMD.CMD_DISCOVER_ECHO, 0x20 };
            clientSocket.BeginSend(buffer, buffer.Length, ADDR, 3018, new AsyncCallback(OnSend), null);
        }

        /// <summary>
        /// Broadcast asking clients to rediscover this host's devices.
        /// </summary>
        void SendUpdate()
        {
            byte[] buffer = { (byte)CMD.TAG_CMD, 0x04, (byte)CMD.CMD_SERVER_UPDATE, 0x20 };
            clientSocket.BeginSend(buffer, buffer.Length, Broadcast.ToString(), 3018, new AsyncCallback(OnSend), null);
        }

        /// <summary>
        /// Broadcast telling clients to drop this host from their discovered lists.
        /// </summary>
        void SendCLEAR()
        {
            byte[] buffer = { (byte)CMD.TAG_CMD, 0x04, (byte)CMD.CMD_CLIENT_CLEAR, 0x20 };
            clientSocket.BeginSend(buffer, buffer.Length, Broadcast.ToString(), 3018, new AsyncCallback(OnSend), null);
        }
        
        /// <summary>
        /// Fires once 500 ms after load to fill the client list, then stops.
        /// </summary>
        private void timer_refreshCLI_Tick(object sender, EventArgs e)
        {
            metroButton_CliRefresh_Click(this, null);
            timer_refreshCLI.Stop();
        }
        /// <summary>
        /// On close a CLEAR broadcast is sent synchronously and the socket closed, ignoring errors;
        /// the HID command then goes out on another thread.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                byte[] buffer = { (byte)CMD.TAG_CMD, 0x04, (byte)CMD.CMD_CLIENT_CLEAR, 0x20 };
                clientSocket.Send(buffer, buffer.Length, Broadcast.ToString(), 3018);
                clientSocket.Close();
            }
            catch { }

            // The thread is not a background thread, so the process waits for StopInBack to
            // finish.
            Thread UNPLUG = new Thread(StopInBack);
            UNPLUG.Start();
        }

        /// <summary>
        /// Sends command 0xf6 to every matching HID device that opens; any failure is swallowed.
        /// </summary>
        private void StopInBack()
        {
            try
            {
                var devices = new HidDeviceLoader().GetDevices(0x70c, 0x5020).ToArray();
                foreach (var dev in devices)
                {

                    HidStream stream;
                    if (dev.TryOpen(out stream))
                    {
                        string SERI = dev.SerialNumber;
                        byte[] USB_INFO_Buffer = new byte[48];
                        using (stream)
                        {
                            byte[] buffer;
                            CMD_T CMD = new CMD_T();
                            CMD.cmd = 0xf6;
                            CMD.len = 14;
                            CMD.arg1 = 1;
                            CMD.arg2 = 1;
                            CMD.signature = 0x43444948;
                            CMD.checksum = (UInt32)CalCheckSum(CheckSumBytes(CMD), CMD.len);
                            buffer = GetBytes(CMD);
                            stream.Write(buffer);

                        }

                    }

                }


            }
            catch
            {


            }
        }

        /// <summary>
        /// The tray icon is hidden before exiting so it does not stay in the notification area.
        /// </summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            notifyIcon1.Visible = false;
            Application.Exit();
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Stops every device of the selected server, then removes them all in a second pass, by
        /// index up to the count taken at the start. The success message is shown whatever the
        /// calls return.
        /// </summary>
        private void metroButton_disconnectall_Click(object sender, EventArgs e)
        {
            if (metroListView_Client.SelectedItems.Count == 0 )
            {
                return;
            }
            this.Cursor = Cursors.WaitCursor;
            int ccount = listView_ClientDEV.Items.Count;
            int ProIndex = metroListView_Client.Items.IndexOf(metroListView_Client.SelectedItems[0]);
            for (int i = 0; i < ccount; i++)
            {
                u2ec.ClientStopRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag,i);
            }
            for (int i = 0; i < ccount; i++)
            {
                u2ec.ClientRemoveRemoteDev((IntPtr)metroListView_Client.SelectedItems[0].Tag, i);
            }

            MetroMessageBox.Show(this, "Disconnect all success!", "Status", MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (Remote != null)
            {
                int xcount = metroListView_Client.Items.Count;
                metroButton_CliRefresh_Click(this, null);

                // Same reselection rule as metroButton_disconnect_Click: the last row, the Remote
                // row, is not reselected.
                if (ProIndex != xcount - 1)
                {
                    metroListView_Client.Items[ProIndex].Focused = true;
                    metroListView_Client.Items[ProIndex].Selected = true;
                }
            }

            metroListView_Client_ItemSelectionChanged(this, null);
            this.Cursor = Cursors.Default;
        }

       

    }
}
