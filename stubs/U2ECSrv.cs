// Stand-in for u2ec, the USB-over-network service (UsbService) and its client library, which can't be had here.
// What the service knows is kept in one plain text file, named by the environment variable U2EC_STATE
// (u2ec-state.txt in the working folder where it is not set): read on each call, written back after each change,
// so that the window and the console programs see one state. Without the file the service is stopped: it holds
// nothing and changes nothing. Each line is a kind and its fields, key=value split by ';':
//   dev     a USB device of this machine: USBLOC, name, VID, PID, class (hex; 09 is a hub), SERIAL, plugged (1 or 0),
//           and the USBClass device properties (InstanceID, DevicePath, DeviceLocation, ...)
//   share   a shared device: USBLOC, port, desc, password (when authorization is on), crypt, compress, connected (the client's address)
//   remote  a remote device added on the client: at (host:port)
// The stand-in reaches no other machine: only this machine's own names and addresses show shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace USB2Ethernet_1._1u
{
    public static class U2ECSrv
    {
        public delegate void OnChangeDevList();

        internal class Entry
        {
            public string Kind;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();

            public string this[string key]
            {
                get { return Fields.TryGetValue(key, out string value) ? value : ""; }
                set { Fields[key] = value; }
            }
        }

        private static readonly Dictionary<IntPtr, List<string>> RemoteEnums = new Dictionary<IntPtr, List<string>>();
        private static int LastHandle = 0x10000;
        private static FileSystemWatcher Watcher;

        internal static string StatePath
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("U2EC_STATE") ?? "u2ec-state.txt"); }
        }

        internal static List<Entry> Load()
        {
            List<Entry> all = new List<Entry>();
            foreach (string line in CheckUsbService() ? File.ReadAllLines(StatePath) : new string[0])
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                {
                    continue;
                }
                int space = text.IndexOf(' ');
                Entry entry = new Entry() { Kind = space < 0 ? text : text.Substring(0, space) };
                foreach (string field in (space < 0 ? "" : text.Substring(space + 1)).Split(';'))
                {
                    int eq = field.IndexOf('=');
                    if (eq > 0)
                    {
                        entry[field.Substring(0, eq).Trim()] = field.Substring(eq + 1).Trim();
                    }
                }
                all.Add(entry);
            }
            return all;
        }

        private static void Save(List<Entry> all)
        {
            if (CheckUsbService())
            {
                File.WriteAllLines(StatePath, all.Select(e => e.Kind + " " + string.Join(";", e.Fields.Select(f => f.Key + "=" + f.Value))));
            }
        }

        private static List<Entry> Devices(List<Entry> all)
        {
            return all.Where(e => e.Kind == "dev").ToList();
        }

        /// A device handle is the device's place among the file's devices, plus one: the same in every enumeration.
        private static Entry Device(List<Entry> all, IntPtr HandleDev)
        {
            List<Entry> devices = Devices(all);
            int index = (int)HandleDev - 1;
            return index >= 0 && index < devices.Count ? devices[index] : null;
        }

        private static Entry ShareOf(List<Entry> all, Entry device)
        {
            return device == null ? null : all.FirstOrDefault(e => e.Kind == "share" && e["USBLOC"] == device["USBLOC"]);
        }

        private static IntPtr NewHandle()
        {
            return (IntPtr)(++LastHandle);
        }

        public static bool CheckUsbService()
        {
            return File.Exists(StatePath);
        }

        public static bool UpdateUsbTree()
        {
            return Load() != null;
        }

        public static void SetCallBackOnChangeDevList(OnChangeDevList callback)
        {
            Watcher = new FileSystemWatcher(Path.GetDirectoryName(StatePath), Path.GetFileName(StatePath));
            Watcher.Changed += (sender, e) => callback();
            Watcher.Created += (sender, e) => callback();
            Watcher.EnableRaisingEvents = true;
        }

        // ---- server side: this machine's USB devices ----

        public static bool ServerCreateEnumUsbDev(out IntPtr Context)
        {
            Context = NewHandle();
            return CheckUsbService();
        }

        public static bool ServerRemoveEnumUsbDev(IntPtr Context)
        {
            return true;
        }

        public static bool ServerGetUsbDevFromHub(IntPtr Context, IntPtr HubContext, int Index, out IntPtr HandleDev)
        {
            List<Entry> devices = Devices(Load());
            Entry hub = Context == HubContext ? null : Device(devices, HubContext);
            List<string> locations = devices.Select(d => d["USBLOC"]).ToList();
            List<int> children = new List<int>();
            for (int i = 0; i < devices.Count; i++)
            {
                string location = devices[i]["USBLOC"];
                int colon = location.LastIndexOf(':');
                string parent = colon < 0 ? "" : location.Substring(0, colon);
                if (hub == null ? !locations.Contains(parent) : parent == hub["USBLOC"])
                {
                    children.Add(i + 1);
                }
            }
            HandleDev = Index >= 0 && Index < children.Count ? (IntPtr)children[Index] : IntPtr.Zero;
            return HandleDev != IntPtr.Zero;
        }

        public static bool ServerUsbDevIsHub(IntPtr Context, IntPtr HandleDev)
        {
            Entry device = Device(Load(), HandleDev);
            return device != null && device["class"] == "09";
        }

        public static bool ServerUsbDevIsConnected(IntPtr Context, IntPtr HandleDev)
        {
            Entry device = Device(Load(), HandleDev);
            return device != null && device["plugged"] == "1";
        }

        public static bool ServerUsbDevIsShared(IntPtr Context, IntPtr HandleDev)
        {
            List<Entry> all = Load();
            return ShareOf(all, Device(all, HandleDev)) != null;
        }

        public static bool ServerGetUsbDevName(IntPtr Context, IntPtr HandleDev, out object Name)
        {
            Entry device = Device(Load(), HandleDev);
            Name = device == null ? "" : device["name"];
            return device != null;
        }

        public static bool ServerGetUsbDevClassCode(IntPtr Context, IntPtr HandleDev, out byte Class, out byte SubClass, out byte Protocol)
        {
            Entry device = Device(Load(), HandleDev);
            Class = device == null || device["class"] == "" ? (byte)0 : Convert.ToByte(device["class"], 16);
            SubClass = Protocol = 0;
            return device != null;
        }

        public static bool ServerGetUsbDevValueByName(IntPtr Context, IntPtr HandleDev, string ValueName, out object Value)
        {
            Entry device = Device(Load(), HandleDev);
            Value = "";
            if (device == null)
            {
                return false;
            }
            switch (ValueName)
            {
                case "VID":
                case "PID":
                    Value = device[ValueName] == "" ? 0u : Convert.ToUInt32(device[ValueName], 16);
                    return true;
                case "USBLOC":
                case "SERIAL":
                    Value = device[ValueName];
                    return device[ValueName] != "";
            }
            return false;
        }

        public static bool ServerShareUsbDev(IntPtr Context, IntPtr HandleDev, int TcpPort, string Description, bool Auth, string Password, bool Crypt, bool Compress)
        {
            List<Entry> all = Load();
            Entry device = Device(all, HandleDev);
            if (device == null || all.Any(e => e.Kind == "share" && e["port"] == TcpPort.ToString() && e["USBLOC"] != device["USBLOC"]))
            {
                return false;
            }
            all.Remove(ShareOf(all, device));
            Entry share = new Entry() { Kind = "share" };
            share["USBLOC"] = device["USBLOC"];
            share["port"] = TcpPort.ToString();
            share["desc"] = Description ?? "";
            share["password"] = Auth ? Password ?? "" : "";
            share["crypt"] = Crypt ? "1" : "0";
            share["compress"] = Compress ? "1" : "0";
            share["connected"] = "";
            all.Add(share);
            Save(all);
            return true;
        }

        public static bool ServerUnshareUsbDev(IntPtr Context, IntPtr HandleDev)
        {
            List<Entry> all = Load();
            bool removed = all.Remove(ShareOf(all, Device(all, HandleDev)));
            if (removed)
            {
                Save(all);
            }
            return removed;
        }

        public static bool ServerUnshareAllUsbDev()
        {
            List<Entry> all = Load();
            all.RemoveAll(e => e.Kind == "share");
            Save(all);
            return true;
        }

        public static bool ServerGetUsbDevStatus(IntPtr Context, IntPtr HandleDev, out int Status, out object DstIP)
        {
            List<Entry> all = Load();
            Entry share = ShareOf(all, Device(all, HandleDev));
            DstIP = share == null ? "" : share["connected"];
            Status = share == null ? 0 : share["connected"] == "" ? 1 : 2;
            return share != null;
        }

        public static bool ServerGetSharedUsbDevNetSettings(IntPtr Context, IntPtr HandleDev, out object NetSettings)
        {
            List<Entry> all = Load();
            Entry share = ShareOf(all, Device(all, HandleDev));
            NetSettings = share == null ? "" : share["port"];
            return share != null;
        }

        public static bool ServerDisconnectRemoteDev(IntPtr Context, IntPtr HandleDev)
        {
            List<Entry> all = Load();
            Entry share = ShareOf(all, Device(all, HandleDev));
            if (share == null)
            {
                return false;
            }
            share["connected"] = "";
            Save(all);
            return true;
        }

        // ---- client side: remote devices, each named by host:port ----

        private static bool IsThisMachine(string host)
        {
            if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return IPAddress.TryParse(host, out IPAddress address) && (IPAddress.IsLoopback(address) || Dns.GetHostAddresses(Dns.GetHostName()).Contains(address));
        }

        /// The share that a remote device names, when its host is this machine.
        private static Entry SharedDevice(List<Entry> all, IntPtr Handle, int Index, out string NetSettings)
        {
            NetSettings = RemoteEnums.TryGetValue(Handle, out List<string> list) && Index >= 0 && Index < list.Count ? list[Index] : null;
            int colon = NetSettings == null ? -1 : NetSettings.LastIndexOf(':');
            if (colon < 0 || !IsThisMachine(NetSettings.Substring(0, colon)))
            {
                return null;
            }
            string port = NetSettings.Substring(colon + 1);
            return all.FirstOrDefault(e => e.Kind == "share" && e["port"] == port);
        }

        private static bool NewRemoteEnum(List<string> list, out IntPtr Handle)
        {
            Handle = NewHandle();
            RemoteEnums[Handle] = list;
            return true;
        }

        public static bool ClientEnumAvailRemoteDevOnServer(string Server, out IntPtr Handle)
        {
            List<string> list = new List<string>();
            if (IsThisMachine(Server))
            {
                list.AddRange(Load().Where(e => e.Kind == "share").Select(e => Server + ":" + e["port"]));
            }
            return NewRemoteEnum(list, out Handle);
        }

        public static bool ClientEnumAvailRemoteDev(out IntPtr Handle)
        {
            return NewRemoteEnum(Load().Where(e => e.Kind == "remote").Select(e => e["at"]).ToList(), out Handle);
        }

        public static bool ClientRemoveEnumOfRemoteDev(IntPtr Handle)
        {
            return RemoteEnums.Remove(Handle);
        }

        public static bool ClientGetRemoteDevName(IntPtr Handle, int Index, out object Name)
        {
            List<Entry> all = Load();
            Entry share = SharedDevice(all, Handle, Index, out string NetSettings);
            Entry device = share == null ? null : Devices(all).FirstOrDefault(d => d["USBLOC"] == share["USBLOC"]);
            Name = device == null ? "" : device["name"];
            return NetSettings != null;
        }

        public static bool ClientGetRemoteDevNetSettings(IntPtr Handle, int Index, out object NetSettings)
        {
            SharedDevice(Load(), Handle, Index, out string value);
            NetSettings = value ?? "";
            return value != null;
        }

        public static bool ClientGetRemoteDevValueByName(IntPtr Handle, int Index, string ValueName, out object Value)
        {
            Entry share = SharedDevice(Load(), Handle, Index, out string NetSettings);
            Value = share != null && ValueName == "NICK" ? share["desc"] : "";
            return NetSettings != null && ValueName == "NICK";
        }

        public static bool ClientGetStateSharedDevice(IntPtr Handle, int Index, out int State, out object DstIP)
        {
            Entry share = SharedDevice(Load(), Handle, Index, out string NetSettings);
            DstIP = share == null ? "" : share["connected"];
            State = DstIP.ToString() == "" ? 0 : 2;
            return NetSettings != null;
        }

        public static bool ClientGetStateRemoteDev(IntPtr Handle, int Index, out int State, out object DstIP)
        {
            return ClientGetStateSharedDevice(Handle, Index, out State, out DstIP);
        }

        public static bool ClientRemoteDevRequiresAuth(IntPtr Handle, int Index, out bool Auth)
        {
            Entry share = SharedDevice(Load(), Handle, Index, out string NetSettings);
            Auth = share != null && share["password"] != "";
            return NetSettings != null;
        }

        private static bool AddRemote(string NetSettings)
        {
            List<Entry> all = Load();
            if (!all.Any(e => e.Kind == "remote" && e["at"] == NetSettings))
            {
                Entry remote = new Entry() { Kind = "remote" };
                remote["at"] = NetSettings;
                all.Add(remote);
                Save(all);
            }
            return true;
        }

        public static bool ClientAddRemoteDevManually(string NetSettings)
        {
            int colon = NetSettings.LastIndexOf(':');
            return colon > 0 && int.TryParse(NetSettings.Substring(colon + 1), out _) && AddRemote(NetSettings);
        }

        public static bool ClientAddRemoteDev(IntPtr Handle, int Index)
        {
            SharedDevice(Load(), Handle, Index, out string NetSettings);
            return NetSettings != null && AddRemote(NetSettings);
        }

        public static bool ClientStartRemoteDev(IntPtr Handle, int Index, bool AutoReconnect, string Password)
        {
            List<Entry> all = Load();
            Entry share = SharedDevice(all, Handle, Index, out string NetSettings);
            if (share == null || (share["password"] != "" && share["password"] != Password))
            {
                return false;
            }
            string host = NetSettings.Substring(0, NetSettings.LastIndexOf(':'));
            share["connected"] = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
            Save(all);
            return true;
        }

        public static bool ClientStopRemoteDev(IntPtr Handle, int Index)
        {
            List<Entry> all = Load();
            Entry share = SharedDevice(all, Handle, Index, out string NetSettings);
            if (share == null || share["connected"] == "")
            {
                return false;
            }
            share["connected"] = "";
            Save(all);
            return true;
        }

        public static bool ClientRemoveRemoteDev(IntPtr Handle, int Index)
        {
            List<Entry> all = Load();
            SharedDevice(all, Handle, Index, out string NetSettings);
            if (all.RemoveAll(e => e.Kind == "remote" && e["at"] == NetSettings) == 0)
            {
                return false;
            }
            Save(all);
            return true;
        }
    }
}
