// Stand-in for USBClassLibrary, Windows' SetupAPI device queries, which can't be had here.
// It reads the devices of the u2ec stand-in's state file (U2ECSrv.cs): each DeviceProperties field is the
// field of the same name on the device's line, "" where absent.
using System.Collections.Generic;
using System.Reflection;
using USB2Ethernet_1._1u;

namespace USBClassLibrary
{
    public class USBClass
    {
        public class DeviceProperties
        {
            public string DeviceManufacturer;
            public string DeviceLocation;
            public string DevicePath;
            public string DevicePhysicalObjectName;
            public string InstanceID;
            public string BASEContainerID;
            public string PortPath;
        }

        public static bool GetUSBDevice(uint VID, uint PID, ref List<DeviceProperties> ListOfDP, bool GetCOMPort = false, uint? MI = null)
        {
            foreach (U2ECSrv.Entry device in U2ECSrv.Load())
            {
                if (device.Kind == "dev" && device["VID"] != "" && device["PID"] != "" &&
                    System.Convert.ToUInt32(device["VID"], 16) == VID && System.Convert.ToUInt32(device["PID"], 16) == PID)
                {
                    DeviceProperties properties = new DeviceProperties();
                    foreach (FieldInfo field in typeof(DeviceProperties).GetFields())
                    {
                        field.SetValue(properties, device[field.Name]);
                    }
                    ListOfDP.Add(properties);
                }
            }
            return ListOfDP.Count > 0;
        }

        public static bool GetHIDDevice(uint VID, uint PID, ref List<DeviceProperties> ListOfDP, bool GetCOMPort = false, uint? MI = null)
        {
            return GetUSBDevice(VID, PID, ref ListOfDP, GetCOMPort, MI);
        }
    }
}
