// Stand-in for System.ServiceProcess.ServiceController, Windows' service manager, which Mono can't ask on Linux.
// "UsbService" runs while the u2ec stand-in (U2ECSrv.cs) has its state file; any other service is stopped.
using USB2Ethernet_1._1u;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    public class ServiceController
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get { return serviceName == "UsbService" && U2ECSrv.CheckUsbService() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }
    }
}
