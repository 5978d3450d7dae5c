// Setup command of the stand-in IIS (not part of IIS): puts the stand-in in a given state in the
// machine registry (MONO_REGISTRY_PATH gives a run a registry of its own) and writes an inetinfo.exe
// carrying the IIS version where AdjustIISAspNetConfig looks for it; run it in the folder the program
// is then started from.
//   IIS.exe none
//   IIS.exe <major.minor> <metabase|nometabase> <running|stopped> [restriction list entry ...]
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceProcess;
using Microsoft.Win32;

namespace IIS
{
    static class IISSetup
    {
        const string IISRegKeyName = @"SOFTWARE\Microsoft\InetStp";
        const string W3SVCRegKeyName = ServiceController.SERVICES_KEY + @"\W3SVC";

        static int Main(string[] CmdArgs)
        {
            string sInetInfoPath = Environment.SystemDirectory + @"\inetsrv\inetinfo.exe";
            Registry.LocalMachine.DeleteSubKeyTree(IISRegKeyName, false);
            Registry.LocalMachine.DeleteSubKeyTree(W3SVCRegKeyName, false);
            File.Delete(sInetInfoPath);
            if (CmdArgs.Length == 1 && CmdArgs[0] == "none")
                return 0;
            if (CmdArgs.Length < 3)
            {
                Console.Error.WriteLine("IIS.exe none | <major.minor> <metabase|nometabase> <running|stopped> [restriction list entry ...]");
                return 1;
            }

            Version oVersion = Version.Parse(CmdArgs[0]);
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(IISRegKeyName))
            {
                oKey.SetValue("MajorVersion", oVersion.Major, RegistryValueKind.DWord);
                oKey.SetValue("MinorVersion", oVersion.Minor, RegistryValueKind.DWord);
                if (CmdArgs[1] == "metabase")
                {
                    using (RegistryKey oComponents = oKey.CreateSubKey("Components"))
                    {
                        oComponents.SetValue("Metabase", 1, RegistryValueKind.DWord);
                        oComponents.SetValue("ADSICompatibility", 1, RegistryValueKind.DWord);
                    }
                }
            }
            DirectoryEntry oW3SVC = new DirectoryEntry("IIS://localhost/W3SVC");
            oW3SVC.Properties["WebSvcExtRestrictionList"].AddRange(CmdArgs.Skip(3));
            oW3SVC.CommitChanges();
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(W3SVCRegKeyName))
                oKey.SetValue("Status", (int)(CmdArgs[2] == "running" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped), RegistryValueKind.DWord);

            WriteInetInfo(sInetInfoPath, oVersion);
            return 0;
        }

        /// <summary>
        /// Writes an empty .NET exe whose file version is the IIS version.
        /// </summary>
        static void WriteInetInfo(string sPath, Version oVersion)
        {
            string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            AssemblyBuilder oBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("inetinfo"), AssemblyBuilderAccess.Save, sDir);
            oBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { oVersion.Major + "." + oVersion.Minor + ".0.0" }));
            oBuilder.DefineVersionInfoResource();
            oBuilder.DefineDynamicModule("inetinfo.exe", "inetinfo.exe");
            oBuilder.Save("inetinfo.exe");
            File.Copy(Path.Combine(sDir, "inetinfo.exe"), sPath);
            Directory.Delete(sDir, true);
        }
    }
}
