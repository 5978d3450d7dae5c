using System;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;

namespace AdjustIISAspNetConfig
{
    static class Module2
    {

        /// <summary>
        /// Main turns the three failure codes into 1602 and only IIS_RUNNING continues to the
        /// configuration step.
        /// </summary>
        public const int IIS_RUNNING = 30000;
        public const int IIS_NOT_RUNNING = 30001;
        public const int IIS_METABASE_NOT_INSTALLED = 30002;
        public const int IIS_NOT_INSTALLED = 30003;
        const string IISRegKeyName = "Software\\Microsoft\\InetStp";
        const string IISRegComponentKeyName = "Software\\Microsoft\\InetStp\\Components";
        const string IISRegKeyValue = "MajorVersion";
        const string IISRegKeyMinorVersionValue = "MinorVersion";
        const string IISRegMetaKeyValue = "Metabase";
        const string IISRegADSIKeyValue = "ADSICompatibility";

        /// <summary>
        /// Report the installed version (IIS Major version) of IIS 
        /// </summary>
        /// <param name="pVersion">[out]: Version of IIS, unchanged if not installed</param>
        /// <returns>True if successful</returns>
        static bool IISInstalled(ref int pVersion)
        {
            // A missing value yields null, which converts to 0, so the conversion does not throw.
            // pVersion is only written on success.
            object vers = 0;
            bool ret = CUtil.GetKeyValue(Registry.LocalMachine, IISRegKeyName, IISRegKeyValue, ref vers);
            int version = Conversions.ToInteger(vers);
            if (ret)
                pVersion = version;

            return ret;
        }

        // <summary>
        // Check to see whether is IIS started
        // </summary>
        // <returns>True if started</returns>
        static bool IISRunning()
        {
            // Any W3SVC state other than Running, including start-pending, counts as not running,
            // as does a missing service.
            ServiceController[] Services = ServiceController.GetServices();
            foreach (ServiceController oSrv in Services)
            {
                if (string.Equals(oSrv.ServiceName, "W3SVC", StringComparison.OrdinalIgnoreCase))
                {
                    Trace.WriteLine("W3SVC Service Found, Status : " + Convert.ToString(oSrv.Status));
                    return oSrv.Status == ServiceControllerStatus.Running;
                }
            }
            return false;
        }

        // <summary>
        // Test whether the Metabase Compatibility Component and the Active Directory Service Interface Compatibility Component are installed
        // </summary>
        // <returns>True if both components are installed</returns>
        static bool MetabaseCompatibilityInstalled()
        {
            // Only the presence of both the Metabase and ADSICompatibility values is checked.
            // Their contents are ignored, so a value of 0 still passes.
            object pValue = 0;
            bool bMetaCheck = CUtil.GetKeyValue(Registry.LocalMachine, IISRegComponentKeyName, IISRegMetaKeyValue, ref pValue);
            pValue = Conversions.ToInteger(pValue);
            if (bMetaCheck)
            {
                bool bADSICheck = CUtil.GetKeyValue(Registry.LocalMachine, IISRegComponentKeyName, IISRegADSIKeyValue, ref pValue);
                pValue = Conversions.ToInteger(pValue);
                if (bADSICheck)
                {
                    return true;
                }
            }
            return false;
        }

        // <summary>
        // Check installation prerequisites
        // </summary>
        // <returns>IIS status code</returns>
        public static int CheckIIS()
        {
            // Initialize the return status with the error code
            int eRetCode = IIS_NOT_INSTALLED;
            // Every run pauses for three seconds before any check.
            Thread.Sleep(3000);
            // Check if Internet information service(s) are installed
            int pVersion = 0;
            if (IISInstalled(ref pVersion))
            {
                // The component check applies only to major version 7 and above. It returns before
                // the service check, so a missing component is reported even when the service is
                // stopped.
                if (pVersion > 6) // above (and including) IIS 7
                {
                    // we need to check the existence of the metabase
                    if (!MetabaseCompatibilityInstalled())
                        return IIS_METABASE_NOT_INSTALLED;
                }

                if (IISRunning())   // Check if IIS is running
                {
                    eRetCode = IIS_RUNNING;
                }
                else
                {
                    eRetCode = IIS_NOT_RUNNING;
                }
            }
            else
            {
                eRetCode = IIS_NOT_INSTALLED;
            }
            return eRetCode;
        }

    }
}
