// Stand-in for the Windows service manager, for builds off Windows: a plain replacement of
// System.ServiceProcess with only what AdjustIISAspNetConfig calls. Each service is a subkey of
// HKLM\SYSTEM\CurrentControlSet\Services whose "Status" value holds its status; the stand-in's
// setup command (IISSetup.cs) writes them.
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        internal const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services";

        public string ServiceName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> oServices = new List<ServiceController>();
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(SERVICES_KEY))
            {
                if (oKey != null)
                {
                    foreach (string sName in oKey.GetSubKeyNames())
                    {
                        using (RegistryKey oService = oKey.OpenSubKey(sName))
                            oServices.Add(new ServiceController { ServiceName = sName, Status = (ServiceControllerStatus)oService.GetValue("Status", ServiceControllerStatus.Stopped) });
                    }
                }
            }
            return oServices.ToArray();
        }
    }
}
