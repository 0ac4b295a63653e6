/*
 * Builds a picture of the local USB tree through the u2ec server API, identifies the hub units by
 * exchanging commands with their HID interface, and then carries out one share, unshare,
 * disconnect or remote-client action chosen on the command line. Each parsed run first releases
 * the previous enumeration. CreateServer then walks hubs into TreeNodes, FindMatch and HIDCheck
 * query and decrypt a USB_INFO record for each recognised unit, SearchHIDLOC and ADD30HUB attach
 * container IDs and USB 3 hub paths, and AddToTree with Search30HUB links the matching USB 3 hub
 * node. All of this is shared through static fields: HandleServer, HandleClient and the
 * DetectDevice list. The client branches re-enumerate remote devices and turn a name fragment into
 * an index with BuildClientName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using u2ec = USB2Ethernet_1._1u.U2ECSrv;
using CommandLine;
using CommandLine.Text;
using USBClassLibrary;
using HidSharp;

namespace AnyplaceUSB
{
    /// <summary>
    /// Static-only command front end; every method works on the static handles and the DetectDevice
    /// list, so calls within one run must follow the order set by RunOptionsAndReturnExitCode and
    /// CreateServer.
    /// </summary>
    class console
    {
        /// <summary>
        /// Option set parsed by the CommandLine library; RunOptionsAndReturnExitCode tests these
        /// properties in a fixed if/else order, so only the first matching action is performed even
        /// when several flags are given.
        /// </summary>
        private class Options
        {
            [Option('S', "show-usb-list",
            HelpText = "Display the USB ports list.")]
            public bool all { get; set; }
            [Option('e', "show-shared-usb",
            HelpText = "Display the list of shared USB ports (devices).")]
            public bool shared { get; set; }
            /// <summary>
            /// The value is compared with the Name of tree nodes, which EnumHubToList fills with
            /// the device's USBLOC value, so it must be that location string exactly; sharing also
            /// needs --tcp to be non-zero.
            /// </summary>
            [Option('s', "share-usb-port", MetaValue = "device",
            HelpText = " [--tcp=param] [--desc=param] [--auth=pasw] [--crypt]\n"+"Share a USB port (USB device).")]
            public string device { get; set; }
            /// <summary>
            /// Declared as int, so 0 means "not given" and the share branch is skipped when it
            /// stays 0.
            /// </summary>
            [Option( "tcp", MetaValue = "param",Hidden =true,
            HelpText = "The parameters of TCP connection. If only the TCP port number is indicated, "+
                    "then the server will wait for incoming connection from the client PC.")]
            public int tcp { get; set; }
            [Option( "desc", MetaValue = "param",Hidden = true, 
            HelpText = "The additional description of the device.")]
            public string desc { get; set; }
            /// <summary>
            /// A non-null value turns on password protection for sharing and is passed as the
            /// password when connecting.
            /// </summary>
            [Option("auth",Hidden = true,  MetaValue = "pasw", HelpText = "Indicates the password for connection with this device.")]
            public string auth { get; set; }
            [Option("crypt",Hidden = true, HelpText = "Indicates that all traffic will be encrypted.")]
            public bool crypt{ get; set; }
            /// <summary>
            /// Defaults to true and is passed as the reconnect argument of ClientStartRemoteDev.
            /// </summary>
            [Option("auto-reconnect",Hidden = true, Default = true, HelpText = "Indicates that all traffic will be encrypted.")]
            public bool auto { get; set; }
            [Option('i', "shared-usb-disconnect",
            HelpText = "Interrupt the current connection for this device.")]
            public string interrupt{ get; set; }
            [Option('u', "unshare-usb-port",
            HelpText = "Make a port available to the local system.")]
            public string shareddevice { get; set; }
            [Option('U', "unshare-all-usb-ports", HelpText = "Unshare all ports (devices) on the server and make them available on this computer again.")]
            public bool unsharedall { get; set; }
            [Option('a', "add-remote-device", MetaValue = "device",
            HelpText = "Add the remote shared device.")]
            public string server { get; set; }
            [Option('m', "remove-remote-device", MetaValue = "device",
            HelpText = "Remove the remote device on client.")]
            public string remove { get; set; }
            /// <summary>
            /// Matched as a substring of the names built by BuildClientName; the first remote
            /// device whose name contains it is used.
            /// </summary>
            [Option('c',"connect-remote-device",  MetaValue = "device",
            HelpText = "[--auth] [--auto-reconnect]\n"+"Initiate the TCP connection with the remote device.")]
            public string connect { get; set; }
            [Option('d', "disconnect-remote-device", MetaValue = "device",
            HelpText = "Interrupt the connection with the remote device. ")]
            public string disconnect { get; set; }
            [Option('r', "show-remote-devices",
            HelpText = "Show all added remote devices and their parameters and connection statuses.")]
            public bool remote { get; set; }
            [Option('f', "find-remote-devices", MetaValue = "server",
            HelpText = "Look for shared remote devices on the server.")]
            public string remotedev { get; set; }
            /// <summary>
            /// Read by the CommandLine help generator to print usage examples under the given
            /// alias.
            /// </summary>
            [Usage(ApplicationAlias = "AnyplaceUSB.exe")]
            public static IEnumerable<Example> Examples
            {
                get
                {
                    yield return new Example("Display the USB ports list.", new Options { all = true });
                    // WithUseEqualTokenOnly makes the example render as a single
                    // --unshare-usb-port=1:1 token instead of a separate value.
                    yield return new Example("Make a port available to the local system.", UnParserSettings.WithUseEqualTokenOnly(),new Options { shareddevice = "1:1" });
                }
            }
        }
        /// <summary>
        /// Server enumeration context from ServerCreateEnumUsbDev; every Server* call and the
        /// tree's device handles depend on it, and it is released at the start of each run before
        /// being replaced.
        /// </summary>
        static nint HandleServer;
        /// <summary>
        /// Remote-device enumeration context from the client API; 0 means no enumeration is held,
        /// and the client branches release a non-zero one before enumerating again.
        /// </summary>
        static nint HandleClient;
        /// <summary>
        /// Only cleared at the start of a run; the device tree itself is built under a local root
        /// inside CreateServer.
        /// </summary>
        static TreeNode TreeServer = new TreeNode();
        /// <summary>
        /// One entry per hub unit recognised by FindMatch; the entries are structs, so every update
        /// reads an entry by index, changes the copy and writes it back.
        /// </summary>
        static List<HUBDeivce> DetectDevice = new List<HUBDeivce>();
        /// <summary>
        /// Byte values written into the cmd field of the HID command reports built in HIDCheck.
        /// </summary>
        public enum CMD : int
        {
            TAG_CMD = 250,
            TAG_STATUS = 190,
            CMD_DISCOVER_TARGET = 226,
            CMD_DISCOVER_ECHO  = 229,
            CMD_SERVER_UPDATE = 222,
            CMD_CLIENT_CLEAR = 254
        }
        /// <summary>
        /// ProductID pairs with vendor 0x704 to select the hub's HID interface; the PORTCNT and
        /// SERIAL values are compared with the PortCNT byte of the decrypted USB_INFO, to label the
        /// hub in FindMatch and to set ValidDEVNUM in HIDCheck.
        /// </summary>
        private enum INFO : int
        {
            ProductID = 0x5020,
            PORTCNT_1 = 64,
            PORTCNT_3 = 82,
            PORTCNT_6 = 97,
            PORTCNT_12 = 163,

            SERIAL = 35,
        }
        /// <summary>
        /// Fixed 16-byte initialisation vector for the AES-CBC decryption of the HID reply; its
        /// length matches the AES block size, which the decryptor requires.
        /// </summary>
        static byte[] IV = new byte[] { 0x12, 0x3F, 0x56, 0xe8, 0x90, 0x1B, 0xCD, 0x2F, 0x92, 0x74, 0xF6, 0xA8,0x9C, 0xA3, 0xFD, 0x5F };
        /// <summary>
        /// Filled by Marshal.PtrToStructure from decrypted bytes using sequential layout: Serial
        /// takes bytes 0-23, CID 24-27, PID 28-31, ProID 32-33 and PortCNT 34, and padding to
        /// 4-byte alignment gives Marshal.SizeOf 36, which fits inside the 48 decrypted bytes.
        /// </summary>
        public struct USB_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] Serial;
            public uint CID;
            public uint PID;
            public UInt16 ProID;
            public byte PortCNT;
        };
        /// <summary>
        /// Command record that GetBytes serialises into a 65-byte HID output report and
        /// CheckSumBytes into the 18 bytes the checksum is taken over.
        /// </summary>
        public struct CMD_T
        {
            /* cmd[1]: command value */
            public byte cmd;
            /* len[1]: Length of packet */
            public byte len;
            public uint arg1;  /* args: 32bits value */
            public uint arg2;
            public uint signature; /* signature (SIGNATURE)*/
            public uint checksum; /* checksum[1] */
        };
        /// <summary>
        /// Per-hub record: SUBDEVIC is the tree node of the hub itself (the parent of its HID
        /// function), HUB30 the matched USB 3 hub node, HUBLOC20 and HUBLOC30 colon-separated
        /// USBLOC strings, and ValidDEVNUM the share limit derived from PortCNT.
        /// </summary>
        public struct HUBDeivce
        {
            public TreeNode SUBDEVIC;
            public TreeNode HUB30;
            public USB_INFO HID;
            public int ValidDEVNUM;
            public int SharedDEV;
            public string BaseContainerID;
            public string HUBLOC20;
            public string HUBLOC30;
            public string HUB30Location;
            public string DeviceManufacturer;
            public string DEVICELOC;
            public int HUBlevel;//設備位於HUB層數
        }
        /// <summary>
        /// Lays the command out after a leading zero byte: cmd at 1, len at 2, arg1 at 3-6, arg2 at
        /// 7-10, signature at 11-14 and checksum at 15-18, with the rest of the 65 bytes left zero.
        /// </summary>
        private static byte[] GetBytes(CMD_T str)
        {

            byte[] temp = new byte[65];
            // Converting through short and copying one byte keeps only the low byte on a
            // little-endian machine, so cmd and len each occupy a single byte.
            Array.Copy(BitConverter.GetBytes((short)str.cmd), 0, temp, 1, sizeof(byte));
            Array.Copy(BitConverter.GetBytes((short)str.len), 0, temp, 2, sizeof(byte));
            Array.Copy(BitConverter.GetBytes(str.arg1), 0, temp, 3, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.arg2), 0, temp, 7, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.signature), 0, temp, 11, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.checksum), 0, temp, 15, sizeof(uint));

            return temp;
        }

        /// <summary>
        /// Same field order as GetBytes but without the leading zero byte, so cmd is at 0 and the
        /// signature ends at byte 13; the checksum is computed over this form.
        /// </summary>
        private static byte[] CheckSumBytes(CMD_T str)
        {

            byte[] temp = new byte[18];
            Array.Copy(BitConverter.GetBytes((short)str.cmd), 0, temp, 0, sizeof(byte));
            Array.Copy(BitConverter.GetBytes((short)str.len), 0, temp, 1, sizeof(byte));
            Array.Copy(BitConverter.GetBytes(str.arg1), 0, temp, 2, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.arg2), 0, temp, 6, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.signature), 0, temp, 10, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(str.checksum), 0, temp, 14, sizeof(uint));
            return temp;
        }
        /// <summary>
        /// Adds the first size bytes as unsigned values; callers pass len 14, which covers cmd,
        /// len, arg1, arg2 and the signature but not the checksum field.
        /// </summary>
        private static uint CalCheckSum(byte[] buf, int size)
        {
            uint sum;
            int index = 0;
            sum = 0;
            // Runs exactly size times, so size 0 returns 0; with 14 bytes the sum is at most 14 ×
            // 255 = 3570, well inside uint.
            while (size-- > 0)
            {
                sum += buf[index++];
            }
            return sum;
        }
        /// <summary>
        /// Prints Name and Text for leaf nodes under a hub node, skipping the root label and
        /// nameless nodes; hub nodes get no Name in EnumHubToList, so only devices are printed.
        /// </summary>
        static void Nodeshow(TreeNode IN)
        {

            if (IN.Nodes.Count == 0 && IN.Text.CompareTo("AnyplaceUSB") != 0 && IN.Name != string.Empty)
            {
                Console.WriteLine(IN.Name + " " + IN.Text);
            }
            foreach (TreeNode i in IN.Nodes)
            {
                // A child that has children is not printed itself; each grandchild is passed back
                // into Nodeshow, which prints it if it is a leaf or descends further if it is not.
                if (i.Nodes.Count > 0)
                {
                    foreach (var n in i.Nodes)
                    {
                        Nodeshow((TreeNode)n);
                    }
                }
                else
                {
                    if (i.Text.CompareTo("AnyplaceUSB") != 0 && i.Name != string.Empty)
                    {
                        Console.WriteLine(i.Name + " " + i.Text);
                    }
                }
            }
        }
        /// <summary>
        /// Counts leaf nodes whose text contains "Shared", the marker BuildServerDevName appends
        /// for devices with share settings; the count is added to the caller's NUM, so the caller
        /// must start it at zero.
        /// </summary>
        private static void SharedDEVNUM(TreeNode IN, ref int NUM)
        {

            if (IN.Nodes.Count == 0)
            {
                if (IN.Text.CompareTo("AnyplaceUSB") != 0 && IN.Text.Contains("Shared"))
                {
                    NUM++;
                }
                return;
            }
            foreach (TreeNode i in IN.Nodes)
            {
                if (i.Nodes.Count > 0)
                {
                    foreach (var n in i.Nodes)
                    {

                        SharedDEVNUM((TreeNode)n, ref NUM);
                    }
                }
                else
                {
                    if (i.Text.CompareTo("AnyplaceUSB") != 0 && i.Text.Contains("Shared"))
                    {
                        NUM++;
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search for the first node whose Name equals InName; on a match it returns
        /// the node's Tag (the device context stored by EnumHubToList) and its Text, and it leaves
        /// Handle and DeviceNAME untouched when nothing matches.
        /// </summary>
        private static Boolean SerchDev(TreeNode IN,string InName, ref nint Handle,ref string DeviceNAME)
        {
            if (IN.Name.CompareTo(InName) == 0)
            {
                Handle = (nint)IN.Tag;
                DeviceNAME=IN.Text;
                return true;
            }
            foreach (TreeNode i in IN.Nodes)
            {
                if (i.Nodes.Count > 0)
                {
                    foreach (var n in i.Nodes)
                    {
                        if (SerchDev((TreeNode)n,InName,ref Handle,ref DeviceNAME))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (i.Name.CompareTo(InName) == 0)
                    {
                        Handle = (nint)i.Tag;
                        DeviceNAME = i.Text;
                        return true;
                    }
                }
               
            }
            return false;
        }
        /// <summary>
        /// Parses the arguments into Options and runs the selected action; parse errors go to
        /// HandleParseError, and the default parser prints its own help and error text.
        /// </summary>
        public static void ConsoleMain(string[] args)
        {
            CommandLine.Parser.Default.ParseArguments<Options>(args)
            .WithParsed<Options>(opts => RunOptionsAndReturnExitCode(opts))
            .WithNotParsed<Options>((errs) => console.HandleParseError(errs));
        }
        /// <summary>
        /// Rebuilds the local device list, then performs exactly one action chosen by the first
        /// option that is set; every path returns 0, and success or failure is only reported as
        /// console text.
        /// </summary>
        private static int RunOptionsAndReturnExitCode(Options options)
        {
            // Each run starts with no client enumeration recorded.
            HandleClient = 0;
            // Releases the enumeration from the previous run before CreateServer stores a new
            // context in HandleServer.
            u2ec.ServerRemoveEnumUsbDev(HandleServer);
            console.TreeServer.Nodes.Clear();
            CreateServer();
            Console.WriteLine("");
            if (options.all)
            {
                Console.WriteLine("Devices List:");
                foreach (console.HUBDeivce h in console.DetectDevice)
                {
                 // Lists the devices under each recognised hub, including devices added from its
                 // USB 3 hub node by CreateServer.
                 console.Nodeshow(h.SUBDEVIC);
                }
            }
            else if (options.shared)
            {
                Console.WriteLine("Shared Devices List:");
                foreach (console.HUBDeivce h in console.DetectDevice)
                {
                    // Only direct children of each hub node are checked here, which after
                    // CreateServer also includes the nodes taken over from the matched USB 3 hub.
                    foreach (TreeNode node in h.SUBDEVIC.Nodes)
                    {
                        if (node.Text.CompareTo("AnyplaceUSB") != 0 && node.Text.Contains("Shared"))
                        {
                            Console.WriteLine(node.Name + " " + node.Text);
                        }
                    }
                }
                
            }
            else if (options.device!=null&&options.tcp!=0)
            {
                nint handle=0;
                string Devname = string.Empty;
                int ValidShareddev = 0;
                int validDEV=0;
                bool serch= false ; 
                // Adds up the allowed share count of every hub and the number of devices already
                // marked as shared.
                foreach (console.HUBDeivce h in console.DetectDevice)
                {
                    validDEV += h.ValidDEVNUM;
                    console.SharedDEVNUM(h.SUBDEVIC,ref ValidShareddev);
                }
                // Refuses once the shared count reaches the total; for example one hub reporting
                // PortCNT 97 allows 7, so a seventh shared device blocks any further share.
                if (ValidShareddev>=validDEV) {
                    Console.WriteLine("Share limited");
                    return 0;
                }
                foreach (console.HUBDeivce h in console.DetectDevice)
                {

                    // The OR keeps searching every hub; SerchDev only writes on a match, so when
                    // several hubs match, the last one's handle and name are used.
                    serch |= console.SerchDev(h.SUBDEVIC, options.device, ref handle, ref Devname);
                }
                if (!serch)
                {
                    Console.WriteLine("Share Devices fail");
                    return 0;
                }
                bool isauth = false;
                
                if (options.auth != null)
                {
                    isauth = true;
                }
                // Passes the TCP parameter, optional description, password flag and password, and
                // the encryption flag to the server API; the last argument is always false here.
                if (!u2ec.ServerShareUsbDev(HandleServer, handle, options.tcp,options.desc,isauth,options.auth,options.crypt,false))
                {
                    Console.WriteLine("Share Devices fail");
                    return 0;
                }
                Console.WriteLine("Share Devices:");
                Console.WriteLine(Devname + ".............OK!");
            }
            else if (options.shareddevice!=null) {
                nint handle = 0;
                string Devname = string.Empty;
                // The break leaves only the inner loop, so later hubs are still scanned and a
                // later match replaces the handle; if nothing matches, handle stays 0 and the
                // result depends on ServerUnshareUsbDev.
                foreach (console.HUBDeivce h in console.DetectDevice)
                {
                    foreach (TreeNode node in h.SUBDEVIC.Nodes)
                    {
                        if (node.Name.CompareTo(options.shareddevice) == 0)
                        {
                            handle = (nint)node.Tag;
                            Devname = node.Text;
                            break;
                        }
                    }
                }
                if (!u2ec.ServerUnshareUsbDev(HandleServer, handle))
                {
                    Console.WriteLine("Unshare Devices fail");
                    return 0;
                }
                Console.WriteLine("Unshare Devices:");
                Console.WriteLine(Devname + ".............OK!");
            }
            else if (options.unsharedall) {
                // Takes no handle and its result is not checked, so the message is printed in
                // every case.
                u2ec.ServerUnshareAllUsbDev();
                Console.WriteLine("Unshare all ports (devices) on the server and make them available on this computer again.");
            }
            else if (options.interrupt!=null)
            {
                nint handle = 0;
                string Devname = string.Empty;
                // Same direct-child lookup by location as the unshare branch, feeding the handle
                // to ServerDisconnectRemoteDev.
                foreach (console.HUBDeivce h in console.DetectDevice)
                {
                    foreach (TreeNode node in h.SUBDEVIC.Nodes)
                    {
                        if (node.Name.CompareTo(options.interrupt) == 0)
                        {
                            handle =(nint) node.Tag;
                            Devname = node.Text;
                            break;
                        }
                    }
                }
                if (!u2ec.ServerDisconnectRemoteDev(HandleServer, handle))
                {
                    Console.WriteLine("Interrupt the current connection fail");
                    return 0;
                }
                Console.WriteLine("Interrupt the current connection for this device:");
                Console.WriteLine(Devname + ".............OK!");
            }
           
            else if (options.remotedev != null)
            {
                Console.WriteLine("Remote Server Device:");
                // Frees any earlier client enumeration before asking the given server for its
                // shared devices; the new context is stored in HandleClient for BuildClientName.
                if (HandleClient!=0)
                u2ec.ClientRemoveEnumOfRemoteDev(HandleClient);
                if (u2ec.ClientEnumAvailRemoteDevOnServer(options.remotedev, out HandleClient))
                {
                    console.EnumRemoteDev(HandleClient);
                }
            }
            else if (options.server != null)
            {
                // The result is not checked, so "Add" is printed whether or not the device was
                // added.
                u2ec.ClientAddRemoteDevManually(options.server);
                Console.WriteLine("Add: "+options.server);
            }
            else if (options.remote)
            {
                // Re-enumerates all known remote devices and prints them with the indexes that the
                // connect, remove and disconnect options resolve to.
                if (HandleClient != 0)
                    u2ec.ClientRemoveEnumOfRemoteDev(HandleClient);
                Console.WriteLine("No. : Device");
                if (u2ec.ClientEnumAvailRemoteDev(out HandleClient))
                {
                    console.EnumRemoteDev(HandleClient);
                }
            }
            else if (options.connect != null)
            {
                if (HandleClient != 0)
                    u2ec.ClientRemoveEnumOfRemoteDev(HandleClient);
                int idx = 0;
                // Resolves the name fragment to an index: the first device whose built name
                // contains it. If none matches, the loop ends at the first index where
                // BuildClientName fails, one past the last device; if enumeration fails, idx stays
                // 0.
                if (u2ec.ClientEnumAvailRemoteDev(out HandleClient))
                {
                    object str = null;

                    for (idx = 0; console.BuildClientName(HandleClient, idx, out str); idx++)
                    {
                        if (str.ToString().Contains(options.connect))
                        {
                            break;
                        }
                    }
                }
                // An empty string is passed when no password was given.
                string pas=string.Empty;
                if (options.auth!=null)
                {
                    pas = options.auth;
                }
                
                if (!u2ec.ClientStartRemoteDev(HandleClient, idx,options.auto, pas))
                {
                    Console.WriteLine("Connect fail: " + options.connect);
                    return 0;
                }

                Console.WriteLine("Connect: " + options.connect);

            }
            else if (options.remove !=null)
            {
                if (HandleClient != 0)
                    u2ec.ClientRemoveEnumOfRemoteDev(HandleClient);
                // Same name-to-index lookup as the connect branch, used to remove the device
                // entry.
                int idx = 0;
                if (u2ec.ClientEnumAvailRemoteDev(out HandleClient))
                {
                    object str = null;

                    for (idx = 0; console.BuildClientName(HandleClient, idx, out str); idx++)
                    {
                        if (str.ToString().Contains(options.remove))
                        {
                            break;
                        }
                    }
                }
              
                if (!u2ec.ClientRemoveRemoteDev(HandleClient, idx))
                {
                    Console.WriteLine("Remove fail: " + options.remove);
                    return 0;
                }


                Console.WriteLine("Remove: " + options.remove);
            }
            else if (options.disconnect != null)
            {
                if (HandleClient != 0)
                    u2ec.ClientRemoveEnumOfRemoteDev(HandleClient);
                // Same name-to-index lookup as the connect branch, used to stop the connection.
                int idx = 0;
                if (u2ec.ClientEnumAvailRemoteDev(out HandleClient))
                {
                    object str = null;

                    for (idx = 0; console.BuildClientName(HandleClient, idx, out str); idx++)
                    {
                        if (str.ToString().Contains(options.disconnect))
                        {
                            break;
                        }
                    }
                }

                if (!u2ec.ClientStopRemoteDev(HandleClient, idx))
                {
                    Console.WriteLine("Disconnect fail: " + options.disconnect);
                    return 0;
                }
                   

                Console.WriteLine("Disconnect: " + options.disconnect);
            }


            return 0;
        }
        /// <summary>
        /// Parse errors are not handled here beyond what the parser itself prints.
        /// </summary>
        private static void HandleParseError(IEnumerable<Error> errs)
        {

        }
        /// <summary>
        /// Builds the device tree and the DetectDevice list in a fixed order: enumeration marks the
        /// hub HID functions, SearchNode needs those marks, SearchHIDLOC needs the decrypted
        /// serials, ADD30HUB needs the container IDs, and AddToTree needs the locations gathered by
        /// all of them.
        /// </summary>
        private static void CreateServer() {
            HandleServer = 0;
            TreeNode ROOT = new TreeNode();
            // A placeholder child of the local root; all enumerated hubs and devices hang under
            // it, one level below the root.
            ROOT.Nodes.Add("USB list device");
            // If the server enumeration cannot be created, the tree stays empty but the later
            // steps still run and find nothing to match.
            if (u2ec.ServerCreateEnumUsbDev(out HandleServer))
            {
                EnumHubToList(HandleServer, HandleServer, ROOT.Nodes[0]);
            }
            console.SearchNode(ROOT.Nodes[0]);
            console.SearchHIDLOC();
            ADD30HUB();
            console.AddToTree(ROOT.Nodes[0]);
            foreach (HUBDeivce h in console.DetectDevice)
            {
                if (h.HUB30 != null)
                {
                    // Adds the devices found under the matched USB 3 hub to the hub's own node, so
                    // listing, sharing and the limit count see devices reached through either the
                    // USB 2 or the USB 3 side.
                    foreach (TreeNode n in h.HUB30.Nodes)
                    {
                        h.SUBDEVIC.Nodes.Add(n);
                    }
                }
                // SUBDEVIC is a reference, so this marks the shared tree node even though h is a
                // copy of the list entry.
                h.SUBDEVIC.Checked = true;
            }
        }
        /// <summary>
        /// Recursively adds hubs and connected devices under Parent. The first call passes the same
        /// context twice, so the root hub gets no node of its own and its children attach directly
        /// to Parent.
        /// </summary>
        private static void EnumHubToList(nint Context, nint HubContext, TreeNode Parent)
        {
            TreeNode node = Parent;
            if (Context != HubContext)
            {
                /// 建立Hub節點
                object usbDevName = null;
                u2ec.ServerGetUsbDevName(Context, HubContext, out usbDevName);
             
                // The new hub node becomes the parent for everything enumerated below this hub; it
                // keeps the hub context in Tag but has no Name.
                node = Parent.Nodes.Add(usbDevName.ToString());
                node.Tag = HubContext;
                node.ImageIndex = 0;

            }
            nint DevContext = 0;
            // ServerGetUsbDevFromHub returns false past the last port, which ends the loop.
            for (int idx = 0; u2ec.ServerGetUsbDevFromHub(Context, HubContext, idx, out DevContext); idx++)
            {
                if (u2ec.ServerUsbDevIsHub(Context, DevContext))
                {
                    /// 遇Hub就再進入下一層
                    EnumHubToList(Context, DevContext, node);
                }
                else if (u2ec.ServerUsbDevIsShared(Context, DevContext) && !u2ec.ServerUsbDevIsConnected(Context, DevContext))
                {
                    // A device that is shared but not connected is unshared and gets no node in
                    // the tree.
                    u2ec.ServerUnshareUsbDev(Context, DevContext);

                }
                else if (u2ec.ServerUsbDevIsConnected(Context, DevContext))
                {
                    // The text includes any share and connection status from BuildServerDevName,
                    // which is what the "Shared" checks elsewhere look for.
                    TreeNode n = new TreeNode(BuildServerDevName(Context, DevContext)) { Tag = DevContext };
                    byte byClass, byClassSub, byProtocol;
                    u2ec.ServerGetUsbDevClassCode(Context, DevContext, out byClass, out byClassSub, out byProtocol);
                    object Value;
                    u2ec.ServerGetUsbDevValueByName(Context, DevContext, "VID", out Value);
                    uint VID =Convert.ToUInt32(Value);
                    u2ec.ServerGetUsbDevValueByName(Context, DevContext, "PID", out Value);
                    uint PID = Convert.ToUInt32(Value);
                    // Marks the hub's own HID function; SearchNode later treats checked nodes as
                    // hub candidates and FindMatch uses their parent as the hub.
                    if (VID == 0x704 && PID == (uint)INFO.ProductID)
                    {
                     
                        n.Checked = true;
                    }
                    if (byClass == 0x08)
                    {
                        /// 儲存裝置
                        n.ImageIndex = 4;
                    }
                    else if (byClass == 0x03)
                    {
                        /// 人機裝置
                        n.ImageIndex = 2;
                    }
                    else
                    {
                        /// 其他類型裝置
                        n.ImageIndex = 1;
                    }
                    u2ec.ServerGetUsbDevValueByName(Context, DevContext, "USBLOC", out Value);
                    // USBLOC becomes the node Name, the identifier users pass with the share,
                    // unshare and interrupt options and that the listings print.
                    n.Name= Value.ToString();
                    node.Nodes.Add(n);
                }

            }
        }
        /// <summary>
        /// Starts from the device name and, when both status and share settings are available,
        /// appends " / Shared - " and the network setting, prefixed with "callback:" when the
        /// setting contains a colon; " / Connected to " and the peer address are added only when
        /// status is 2 and the address is not empty.
        /// </summary>
        private static String BuildServerDevName(nint Context, nint HandleDev)
        {
            object value = null;
            u2ec.ServerGetUsbDevName(Context, HandleDev, out value);
            String DevName = value.ToString();
            object DstIP = null;
            int status;

            if (u2ec.ServerGetUsbDevStatus(Context, HandleDev, out status, out DstIP))
            {
             

                if (u2ec.ServerGetSharedUsbDevNetSettings(Context, HandleDev, out value))
                {
                    String NetAddr = value.ToString();
                    DevName += " / Shared - " + (NetAddr.Contains(':') ? "callback:" : "") + NetAddr;
                    if (DstIP.ToString().Length > 0 && status == 2)
                    {
                        DevName += " / Connected to " + DstIP.ToString();
                    }
                }


            }
            return DevName;
        }
        /// <summary>
        /// Depth-first walk that hands each node to FindMatch and does not descend below a node
        /// that matched.
        /// </summary>
        static void SearchNode(TreeNode parentNode)
        {
            //檢查以此結點為Root時是否有符合條件的目標結點
            if (FindMatch(parentNode))
            {
                //如果已經找到就離開
                return;
            }
            else
            {
                //對每個子結點重複呼叫自己
                foreach (TreeNode node in parentNode.Nodes)
                {
                    SearchNode(node);
                }
            }
        }
        /// <summary>
        /// Accepts only nodes marked by EnumHubToList whose HID exchange in HIDCheck succeeds, then
        /// records the parent node as the hub, with its USBLOC and tree depth, and relabels it from
        /// the reported PortCNT.
        /// </summary>
        static bool FindMatch(TreeNode currentNode)
        {
            bool Find = false;
            if (currentNode.Checked)
            {
                
                HUBDeivce DEVINFO = new HUBDeivce();
               
                if (!HIDCheck(currentNode, ref DEVINFO))
                    return Find;
                object Name;
                // The parent's Tag is the hub's context, so this reads the hub's own location, not
                // the HID function's.
                u2ec.ServerGetUsbDevValueByName(HandleServer, (nint)currentNode.Parent.Tag, "USBLOC", out Name);
                DEVINFO.HUBLOC20 = Name.ToString();

                DEVINFO.HUBlevel = currentNode.Parent.Level;
                DEVINFO.HUBLOC30 = string.Empty;
                DEVINFO.HUB30Location = string.Empty;
                DEVINFO.SUBDEVIC= currentNode.Parent;

                // A PortCNT outside these five values leaves the hub's node text unchanged.
                switch (DEVINFO.HID.PortCNT)
                {
                    case (byte)INFO.PORTCNT_3:
                        DEVINFO.SUBDEVIC.Text = "USB 3 port HUB";
                        break;
                    case (byte)INFO.PORTCNT_6:
                        DEVINFO.SUBDEVIC.Text = "USB 6 port HUB";
                        break;
                    case (byte)INFO.PORTCNT_12:
                        DEVINFO.SUBDEVIC.Text = "USB 12 port HUB";
                        break;
                    case (byte)INFO.SERIAL:
                        DEVINFO.SUBDEVIC.Text = "USB SERIAL HUB";
                        break;
                    case (byte)INFO.PORTCNT_1:
                        DEVINFO.SUBDEVIC.Text = "AnyplaceUSB MINI";
                        break;

                }
                console.DetectDevice.Add(DEVINFO);
                Find = true;
            }
            return Find;
        }
        /// <summary>
        /// Finds the HidSharp device for this tree node, sends it a fixed command sequence, reads a
        /// 48-byte encrypted reply and decrypts it into DEVINFO.HID, setting ValidDEVNUM from
        /// PortCNT. DEVINFO is passed by ref so FindMatch receives these values.
        /// </summary>
        public static bool HIDCheck(TreeNode currentNode, ref HUBDeivce DEVINFO)
        {
            bool Find = false;
            var hidDevices = new HidDeviceLoader().GetDevices(0x704, (int)INFO.ProductID).ToArray();
            HidDevice Dev = null;
            string BASE = string.Empty;
            List<USBClass.DeviceProperties> list = new List<USBClass.DeviceProperties>();
            USBClass.GetHIDDevice(0x704, (int)INFO.ProductID, ref list);
                /* 取得USB裝置資訊
                                                    *   VID,PID:USB裝置之唯一ID              
                                                    *   ref list:將資訊存於此處
                                                    *   
                                                    * 回傳：無
                                                    */
              object Name;
            // First tries to match by serial number: the server's SERIAL value against each HID
            // device's serial number.
            bool serialexist = u2ec.ServerGetUsbDevValueByName(HandleServer, (nint)currentNode.Tag, "SERIAL", out Name);
            string Buffer  = Name.ToString();
            bool serchidloc = false;
            if (serialexist)
            {
                foreach (HidDevice h in hidDevices)
                {
                    // Devices whose largest output report is 2 bytes are skipped in both matching
                    // passes.
                    if (h.MaxOutputReportLength != 2 && Buffer.CompareTo(h.SerialNumber) == 0)
                    {
                        Dev = h;
                        serchidloc = true;
                        break;
                    }
                }
            }
            // Fallback match by location: each device path's port chain is rebuilt into the
            // server's USBLOC form and compared with it.
            if (!serchidloc) {
                if (!u2ec.ServerGetUsbDevValueByName(HandleServer, (nint)currentNode.Tag, "USBLOC", out Name))
                    return Find; ;
                Buffer = Name.ToString();
                foreach (HidDevice h in hidDevices)
                {
                    if (h.MaxOutputReportLength != 2)
                    {
                        foreach (USBClass.DeviceProperties d in list)
                        {
                            BASE = String.Empty;
                            if (d.InstanceID.Contains(h.SerialNumber.ToUpper()))
                            {
                                /// 從裝置路徑中取出port路徑資訊
                                if (d.DevicePath == null) break;
                                int idx = d.DevicePath.ToUpper().IndexOf("USBROOT");
                                if (idx < 0) break;      //不是外接USB HUB連線之設備
                                // From "USBROOT" onward the path is split on '#', and each
                                // segment's text inside parentheses becomes one element; for
                                // example "USBROOT(0)#USB(3)#USB(2)" becomes "0:3:2".
                                string[] temp = d.DevicePath.Substring(idx).Split('#');
                                for (int i = 0; i < temp.Length; i++)
                                {
                                    string[] item = temp[i].Replace("(", "\\").Replace(")", "\\").Split('\\');
                                    BASE += item[1];
                                    if (i != temp.Length - 1) BASE += ":";
                                }

                            }
                            if (BASE.Length == Buffer.Length && String.Compare(BASE, Buffer) == 0)
                            {
                                Dev = h;
                                break;
                            }
                        }
                    }
                }
            }
            if (Dev == null) return Find;
            int trye = 0;
            // Each pass opens the device, sends the command sequence and reads one reply; a read
            // timeout sends a clear command and retries. Since trye is tested before it is raised,
            // the seventh timeout ends the method.
            while (true)
            {
                HidStream hidStream;
                if (!Dev.TryOpen(out hidStream))
                {
                    return Find;
                }
            
                // Sets a one-second read timeout, so an unanswered request raises TimeoutException
                // and goes to the retry path below.
                hidStream.ReadTimeout = 1000;

                string tmp = Dev.SerialNumber;
                byte[] InputData = new byte[48];
                using (hidStream)
                {
                    CMD_T test = new CMD_T();

                    test.cmd = (byte)CMD.CMD_SERVER_UPDATE;
                    test.len = 14;
                    test.arg1 = 1;
                    test.arg2 = 1;
                    test.signature = 0x43434353;
                    // The checksum is the byte sum from CalCheckSum over the 14 bytes from cmd
                    // through the signature, computed while the checksum field is still zero.
                    test.checksum = CalCheckSum(console.CheckSumBytes(test), test.len);

                    byte[] temp = console.GetBytes(test);
                    hidStream.Write(temp);
                    test.cmd = (byte)CMD.CMD_DISCOVER_ECHO;
                    test.len = 14;
                    test.arg1 = 0xA5;
                    test.arg2 = 1;
                    test.signature = 0x43434353;
                    test.checksum = CalCheckSum(console.CheckSumBytes(test), test.len);
                    temp = console.GetBytes(test);
                    hidStream.Write(temp);
                    // The MD5 hash of the device's serial number is sent as a 17-byte report with
                    // a leading zero byte; the same hash is used as the AES key for the reply.
                    byte[] Pass = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(tmp));
                    temp = new byte[17];
                    //將MD5碼拷貝到Pass尾部
                    Array.Copy(Pass, 0, temp, 1, 16);
                    //將Pass傳到USB裝置
                    hidStream.Write(temp);


                    test.cmd = (byte)CMD.CMD_DISCOVER_TARGET;
                    test.len = 14;
                    test.arg1 = 0xA2;
                    test.arg2 = 1;
                    test.signature = 0x43434353;
                    test.checksum = CalCheckSum(console.CheckSumBytes(test), test.len);

                    temp = console.GetBytes(test);
                    hidStream.Write(temp);
                    UInt64 totalbytes;
                    UInt64 bytesread = 0;
                    totalbytes = 0;
                    byte[] InBuffer = new byte[1024];
                    try
                    {
                        // The read buffer is trimmed to the bytes actually returned; the copy
                        // below skips the first byte and takes the next 48.
                        bytesread = (UInt64)hidStream.Read(InBuffer);

                        Array.Resize(ref InBuffer, ((int)bytesread));
                    }
                    catch (TimeoutException)
                    {

                        CMD_T cmd = new CMD_T();
                        cmd.cmd = (byte)CMD.CMD_CLIENT_CLEAR;
                        cmd.len = 14;
                        cmd.arg1 = 1;
                        cmd.arg2 = 1;
                        cmd.signature = 0x43434353;
                        cmd.checksum = CalCheckSum(console.CheckSumBytes(cmd), cmd.len);
                        temp = console.GetBytes(cmd);
                        hidStream.Write(temp);

                        hidStream.Close();
                        if (trye > 5)
                        {
                            return Find;
                        }
                        trye++;
                        continue;
                    }
                    totalbytes += bytesread;
                    Array.Copy(InBuffer, 1, InputData, 0, 48);



                    bool CheckMSG = false;
                    // A reply made only of 0xFF bytes counts as no data: a clear command is sent
                    // and the method returns without a match.
                    foreach (byte t in InputData)
                    {
                        if (t != (byte)0xff)
                        {
                            CheckMSG = true;
                        }
                    }
                    if (!CheckMSG)
                    {
                        CMD_T cmd = new CMD_T();
                        cmd.cmd = (byte)CMD.CMD_CLIENT_CLEAR;
                        cmd.len = 14;
                        cmd.arg1 = 1;
                        cmd.arg2 = 1;
                        cmd.signature = 0x43434353;
                        cmd.checksum = CalCheckSum(console.CheckSumBytes(cmd), cmd.len);
                        temp = console.GetBytes(cmd);
                        hidStream.Write(temp);
                       
                        hidStream.Close();
                        return Find;
                    }
                    hidStream.Close();

                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    // The 16-byte MD5 of the serial gives an AES-128 key.
                    byte[] my_key = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(tmp));
                    Convert.ToBase64String(my_key);
                    // 48 bytes are three AES blocks, and with zero padding the plaintext is also
                    // 48 bytes.
                    byte[] PlainText = DecryptStringFromBytes_Aes(InputData, my_key, IV);
                    USB_INFO Info= new USB_INFO();

                    // The plaintext goes through unmanaged memory so the marshaller can build
                    // USB_INFO, including its inline 24-byte serial; the memory is freed right
                    // after.
                    int size = Marshal.SizeOf(Info);
                    IntPtr ptr = Marshal.AllocHGlobal(size);
                    Marshal.Copy(PlainText, 0, ptr, size);
                    Info = (USB_INFO)Marshal.PtrToStructure(ptr, Info.GetType());

                    Marshal.FreeHGlobal(ptr);
                    DEVINFO.HID = Info;
                    DEVINFO.SharedDEV = 0;
                    // Maps the reported port-count code to the number of devices that may be
                    // shared; for example code 97 gives 7 and 163 gives 13, and any unknown code
                    // gives 0, which makes the share check refuse.
                    switch (Info.PortCNT)
                    {
                        case (byte)163:
                            DEVINFO.ValidDEVNUM = 13;
                            break;
                        case (byte)97:
                            DEVINFO.ValidDEVNUM = 7;
                            break;
                        case (byte)82:
                            DEVINFO.ValidDEVNUM = 4;
                            break;
                        case (byte)35:
                            DEVINFO.ValidDEVNUM = 32;
                            break;
                        case (byte)64:
                            DEVINFO.ValidDEVNUM = 2;
                            break;
                        default:
                            DEVINFO.ValidDEVNUM = 0;
                            break;
                    }

                }
                // One successful read ends the loop, and the method reports a match.
                break;
            }
         return true;
        }
        /// <summary>
        /// Decrypts AES-CBC with the given key and IV. With zero padding nothing is removed or
        /// checked, so the output is as long as the input when that is a multiple of 16.
        /// </summary>
        static byte[] DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            AesCryptoServiceProvider AES = new AesCryptoServiceProvider();
            AES.Key = Key;
            AES.IV = IV;
            AES.Mode = CipherMode.CBC;
            AES.Padding = PaddingMode.Zeros;
            byte[] PlainText;
            using (MemoryStream msDecrypt = new MemoryStream())
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, AES.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    csDecrypt.Write(cipherText, 0, cipherText.Length);
                    // FlushFinalBlock pushes the last block into the memory stream before its
                    // contents are read.
                    csDecrypt.FlushFinalBlock();
                    PlainText = msDecrypt.ToArray();
                }
            }
            
            return PlainText;
        }
        /// <summary>
        /// For each HID interface with the hub's identity, finds the DetectDevice entries whose
        /// decrypted serial (upper-cased) appears in the interface's instance ID, then looks among
        /// the USB devices with the second fixed ID pair for one at the same path, location or
        /// physical object name, and copies its container ID into the entry.
        /// </summary>
        public static void SearchHIDLOC()
        {
            List<USBClass.DeviceProperties> HIDDeviceProperties = new List<USBClass.DeviceProperties>();
            USBClass.GetHIDDevice(0x704, (int)INFO.ProductID, ref HIDDeviceProperties);
            foreach (USBClass.DeviceProperties d in HIDDeviceProperties)
            {
                // An interface with an empty instance ID ends the whole scan, not just this entry.
                if (d.InstanceID == string.Empty)
                {
                    return;
                }
                for (int i = 0; i < console.DetectDevice.Count; i++)
                {
                    string serial = Encoding.UTF8.GetString(console.DetectDevice[i].HID.Serial).ToUpper();
                    if (d.InstanceID.Contains(serial))
                    {
                        List<USBClass.DeviceProperties> properties = new List<USBClass.DeviceProperties>();
                        USBClass.GetUSBDevice(0x05E3, 0x0610, ref properties);
                        foreach (USBClass.DeviceProperties d2 in properties)
                        {
                            // An entry with no path, location or physical object name ends the
                            // inner search.
                            if (d2.DevicePath == string.Empty && d2.DeviceLocation == string.Empty && d2.DevicePhysicalObjectName == string.Empty)
                            {
                                break;
                            }
                            if ((d.DevicePath.Equals(d2.DevicePath, StringComparison.OrdinalIgnoreCase) && d.DevicePath != string.Empty) ||
                                (d.DeviceLocation.Equals(d2.DeviceLocation, StringComparison.OrdinalIgnoreCase) && d.DeviceLocation != string.Empty) ||
                                (d.DevicePhysicalObjectName.Equals(d2.DevicePhysicalObjectName, StringComparison.OrdinalIgnoreCase) && d.DevicePhysicalObjectName != string.Empty)
                                )
                            {
                                // The entry is a struct, so it is copied, changed and stored back
                                // for the new container ID to persist.
                                var dev=DetectDevice[i];
                                dev.BaseContainerID = d2.BASEContainerID;
                                DetectDevice[i] = dev;
                                
                                break;
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Gathers the USB devices with either of the two fixed product IDs under one vendor ID
        /// and, for each hub entry with the same container ID, records that device's path,
        /// location, manufacturer and port path for AddToTree.
        /// </summary>
        public static void ADD30HUB()
        {
            List<USBClass.DeviceProperties> HUB30 = new List<USBClass.DeviceProperties>();

            USBClass.GetUSBDevice(0x05E3, 0x0617, ref HUB30);
            List<USBClass.DeviceProperties> HUB30Att = new List<USBClass.DeviceProperties>();
            USBClass.GetUSBDevice(0x05E3, 0x0620, ref HUB30Att);
            HUB30.AddRange(HUB30Att);
            foreach (USBClass.DeviceProperties d in HUB30)
            {
                for (int i = 0; i < console.DetectDevice.Count; i++)
                {
                    var DEV = DetectDevice[i];
                    // Entries whose BaseContainerID was never set by SearchHIDLOC are null here;
                    // the exception from Equals is caught and the entry is skipped.
                    try
                    {
                        if (DEV.BaseContainerID.Equals(d.BASEContainerID, StringComparison.OrdinalIgnoreCase))
                        {
                            DEV.HUBLOC30 = d.DevicePath;
                            DEV.HUB30Location = d.DeviceLocation;
                            DEV.DeviceManufacturer = d.DeviceManufacturer;
                            DEV.DEVICELOC = d.PortPath;
                            DetectDevice[i] = DEV;
                            
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Works out each hub entry's USB 3 USBLOC string in HUBLOC30 from the data collected by
        /// ADD30HUB, stores it back, and lets Search30HUB find the tree node with that location.
        /// </summary>
        public static void AddToTree(TreeNode parentNode)
        {
            for (int i = 0; i < console.DetectDevice.Count; i++)
            {
                var dev = DetectDevice[i];
                string LOC = string.Empty;
                // First choice: the first character of HUBLOC20 followed by DEVICELOC from its
                // second character on; for example HUBLOC20 "1:3" with DEVICELOC "0:5" gives
                // "1:5". Any exception is swallowed and the other rules are tried.
                if (DetectDevice[i].DEVICELOC!=string.Empty&&DetectDevice[i].HUBLOC20!=String.Empty)
                {
                    try
                    {
                        dev.HUBLOC30 = DetectDevice[i].HUBLOC20[0].ToString() + DetectDevice[i].DEVICELOC.Substring(1, DetectDevice[i].DEVICELOC.Length - 1);
                    }
                    catch
                    {

                    }
                }
                // The remaining rules apply only when the first one produced nothing; they read
                // the ADD30HUB values from the list entry, not from the copy being built.
                if (dev.HUBLOC30==string.Empty)
                { 
                    if (DetectDevice[i].HUBLOC30 != string.Empty || DetectDevice[i].HUB30Location != string.Empty)
                    {
                        if (DetectDevice[i].HUBLOC30 != string.Empty)
                        {
                            string temp = string.Empty;
                            int index = DetectDevice[i].HUBLOC30.ToUpper().IndexOf("USBROOT");
                            if (index > 0)
                            {
                                temp = DetectDevice[i].HUBLOC30.Substring(index);
                            }
                            else
                            {
                                temp = DetectDevice[i].HUBLOC30;
                            }
                            // Rebuilds the location from the device path: the first element comes
                            // from HUBLOC20 and the rest from the text inside each segment's
                            // parentheses. With HUBLOC20 "2:1:4" and path
                            // "USBROOT(0)#USB(7)#USB(1)" the result is "2:7:1".
                            string[] item = temp.Split('#');
                            string BASE = string.Empty;
                            string[] item2 = DetectDevice[i].HUBLOC20.Split(':');

                            for (int i2 = 0; i2 < item.Length; i2++)
                            {
                                if (i2 == 0)
                                {
                                    BASE += item2[0] + ":";
                                }
                                else
                                {
                                    string[] itembase = item[i2].Replace("(", "\\").Replace(")", "\\").Split('\\');
                                    BASE += itembase[1];
                                    if (i2 != item.Length - 1)
                                        BASE += ":";
                                }
                            }
                            LOC = BASE;
                            // A result equal to the USB 2 location is not stored, and Search30HUB
                            // is not run for this entry.
                            if (LOC.Equals(DetectDevice[i].HUBLOC20))
                            {
                                continue;
                            }
                            dev.HUBLOC30 = LOC;
                        }
                        else if (DetectDevice[i].HUB30Location != string.Empty&&DetectDevice[i].HUB30Location.IndexOf("port", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Entries whose manufacturer contains the fixed substring are handled
                            // differently from all others.
                            if (DetectDevice[i].DeviceManufacturer.ToUpper().Contains("VIA"))
                            {
                                // For HUBLOC20 longer than five characters, the last element is
                                // dropped and element 2 plus one takes the place of elements 1 and
                                // 2.
                                if (DetectDevice[i].HUBLOC20.Length > 5)//多層
                                {
                                    string[] hubloc20 = DetectDevice[i].HUBLOC20.Split(':');
                                    for (int ii = 0; ii < hubloc20.Length - 1; ii++)
                                    {
                                        if (ii == 1)
                                        {
                                            LOC += (int.Parse(hubloc20[ii + 1]) + 1).ToString();
                                            ii++;
                                        }
                                        else
                                        {
                                            LOC += hubloc20[ii];
                                        }
                                        if (ii < hubloc20.Length - 1)
                                            LOC += ":";
                                    }
                                }
                                else//一層
                                {
                                    char[] str = new char[5];
                                    // Reads the four digits after the six-character prefix of a
                                    // location such as "Port_#0003.Hub_#0002", giving port 3.
                                    DetectDevice[i].HUB30Location.CopyTo(6, str, 0, 4);
                                    str[4] = '\0';
                                    int port = int.Parse(new string(str));
                                    string[] hubloc20 = DetectDevice[i].HUBLOC20.Split(':');
                                    // With HUBLOC20 "1:2:5" and port 3 this gives "1:3": the last
                                    // element is dropped and the one before it is replaced by the
                                    // port.
                                    for (int ii = 0; ii < hubloc20.Length - 1; ii++)
                                    {
                                        if (ii < hubloc20.Length - 2)
                                        {
                                            LOC += hubloc20[ii] + ":";
                                        }
                                        else
                                        {
                                            LOC += port.ToString();
                                        }

                                    }
                                }
                            }

                            else
                            {
                                // Same port parse as above; here only the last element of HUBLOC20
                                // is replaced, so "1:2:5" with port 3 gives "1:2:3".
                                char[] str = new char[5];
                                DetectDevice[i].HUB30Location.CopyTo(6, str, 0, 4);
                                str[4] = '\0';
                                int port = int.Parse(new string(str));
                                string[] hubloc20 = DetectDevice[i].HUBLOC20.Split(':');
                                for (int ii = 0; ii < hubloc20.Length; ii++)
                                {
                                    if (ii < hubloc20.Length - 1)
                                    {
                                        LOC += hubloc20[ii] + ":";
                                    }
                                    else
                                    {
                                        LOC += port.ToString();
                                    }

                                }
                            }

                            dev.HUBLOC30 = LOC;
                        }
                        else if(DetectDevice[i].HUB30Location != string.Empty && DetectDevice[i].HUB30Location.IndexOf("port", StringComparison.OrdinalIgnoreCase) < 0&&
                            DetectDevice[i].DeviceManufacturer.ToUpper().Contains("VIA"))
                        {
                            // A location without "port" from the matching manufacturer uses the
                            // same element-shifting rule as the multi-level case above.
                            string[] hubloc20 = DetectDevice[i].HUBLOC20.Split(':');
                            for (int ii = 0; ii < hubloc20.Length - 1; ii++)
                            {
                                if (ii == 1)
                                {
                                    LOC += (int.Parse(hubloc20[ii + 1]) + 1).ToString();
                                    ii++;
                                }
                                else
                                {
                                    LOC += hubloc20[ii];
                                }
                                if (ii < hubloc20.Length - 1)
                                    LOC += ":";
                            }
                            dev.HUBLOC30 = LOC;
                        }
                    }
                }
                    // Stores the derived location back into the list before Search30HUB reads it
                    // by index.
                    DetectDevice[i] = dev;
                    console.Search30HUB(parentNode, i);

            }
            
        }
        /// <summary>
        /// Depth-first search for the node whose server USBLOC equals the entry's HUBLOC30; a match
        /// is stored as HUB30 and marked checked, and the search does not go below it. A later
        /// sibling match replaces the earlier one.
        /// </summary>
        public static void Search30HUB(TreeNode parentNode,int index)
        {
            // Level 0 is the local root and level 1 the placeholder child with no Tag, so only
            // real hub and device nodes are queried.
            if (parentNode.Level > 1)
            {
                object Name;
                u2ec.ServerGetUsbDevValueByName(HandleServer, (nint)parentNode.Tag, "USBLOC", out Name);
                if (DetectDevice[index].HUBLOC30.Equals(Name))
                {
                    var TMP = DetectDevice[index];
                    TMP.HUB30 = parentNode;
                    TMP.HUB30.Checked = true;
                    DetectDevice[index] = TMP;

                    return;
                }
            }
            foreach (TreeNode node in parentNode.Nodes)
            {
                Search30HUB(node,index);
            }
        }
        /// <summary>
        /// Prints index and built name for each remote device until BuildClientName reports the
        /// end.
        /// </summary>
        private static void EnumRemoteDev(nint Handle)
        {
            object str = null;
            for (int idx = 0; console.BuildClientName(Handle, idx, out str); idx++)
            {
                Console.WriteLine(idx + " : " + str);
            }
        }
        /// <summary>
        /// Builds "name / network setting", with "callback:" added when the setting contains
        /// neither "RDP" nor a colon, and " / Connected" (plus " to " and the address when known)
        /// when the state is 2. It returns false past the last index, which ends the callers'
        /// loops.
        /// </summary>
        private static Boolean BuildClientName(nint Context, int Index, out object Name)
        {
            object value = null;
            // The name and network settings are read through HandleClient, while the state lookup
            // below uses Context; every caller passes HandleClient, so both refer to the same
            // enumeration.
            if (!u2ec.ClientGetRemoteDevName(HandleClient, Index, out value))
            {
                Name = null;
                return false;
            }
            string DevName = value.ToString();
            // An empty name is shown as "Unknown" so the line still starts with text.
            if (DevName.Length == 0)
            {
                DevName = "Unknown";
            }
            string NetAddr;
            object NetSettings = null;
            u2ec.ClientGetRemoteDevNetSettings(HandleClient, Index, out NetSettings);
            object DstIP = null;
            int status;
            NetAddr = NetSettings.ToString();
            DevName += " / ";
            if (!NetAddr.Contains("RDP") && !NetAddr.Contains(':'))
            {
                DevName += "callback:";
            }
            DevName += NetAddr;
            /// 取出該UID對應之USB設備狀態
            if (u2ec.ClientGetStateSharedDevice(Context, Index, out status, out DstIP))
            {
                NetAddr = DstIP.ToString();

                    if (status == /*CLI_STATE_REMOTEDEV_CONNECTED*/2)
                    {
                        DevName += " / Connected";
                        if (NetAddr.Length > 0)
                        {
                            
                            DevName += " to " + NetAddr;
                        }

                    }
              

            }
            
            Name = DevName;
            return true;
        }
    }
}
