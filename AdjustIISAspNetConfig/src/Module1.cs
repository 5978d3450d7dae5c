/*
 * Main asks Module2.CheckIIS for an IIS status code and turns the three failure codes into a
 * critical message box and exit code 1602. Only when IIS is running does it call
 * AdjustWebServerConf, whose result picks exit code 0 or 1602. On IIS 6 and later,
 * AdjustWebServerConf enables disabled ASP.NET v4.0.30319 entries in the W3SVC web service
 * extension restriction list. On IIS 7.0 and 7.5 it also asks the user to accept a pipeline-mode
 * warning.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;



namespace AdjustIISAspNetConfig
{
    static class Module1
    {
        /// <summary>
        /// Exit code for every declined or failed path, whether the user cancelled or a
        /// prerequisite is missing.
        /// </summary>
        const int ERROR_USER_CANCEL = 1602;

        private const string STR_IIS_NOTINSTALLED = "IIS is not installed, please install it from Control Panel - Windows components before continuing this install";
        private const string STR_IIS_NOTRUNNING = "IIS is installed but stopped. Please start the IIS server before continuing";
        private const string STR_IIS_METABASE_NOTINSTALLED = "The IIS 6 Metabase Compatibility Component is required. It's part of the Windows components. To install it:\r\n\r\na) on Windows 2008, Windows 2008 R2 and Windows 7 select :\r\n- Control Panel\r\n\t- Programs and Features\r\n\t- Turn Windows features on or off\r\n\t- Roles\r\n\t- Web Server (IIS)\r\n\t- Add Role Services\r\n\t- IIS 6 Management Compatibility\r\n\t- IIS 6 Metabase Compatibility" + "\r\n\r\nb) on Windows Vista, select :\r\n\t- Control Panel\r\n\t- Programs and Features\r\n\t- Turn Windows features on or off\r\n\t- Internet Services (IIS)\r\n\t- Web Administration Tools\r\n\t- IIS 6 Management Compatibility\r\n\t- IIS 6 Metabase Compatibility";
        private const string STR_IIS_7_POOL_MANAGEMENT_PIPELINE_WARNING = "";
        private const string STR_IIS_SUPPORTED = "ASP.NET v4.0.30319";

        /// <summary>
        /// p_bSilent only skips the enable confirmation; the IIS 7 warning below is shown
        /// regardless.
        /// </summary>
        public static bool AdjustWebServerConf(bool p_bSilent, string sTitle)
        {
            // The IIS version comes from the file version of inetinfo.exe under the system
            // directory, not from the registry value Module2 reads.
            FileVersionInfo oFileVersionInfo = FileVersionInfo.GetVersionInfo(System.Environment.SystemDirectory + @"\inetsrv\inetinfo.exe");

			bool bUpdateConfirmed = false;
   			int	iCount;
            System.DirectoryServices.DirectoryEntry oDirEntry;

            string newVal;
            if (oFileVersionInfo.FileMajorPart >= 6)
            {
                oDirEntry = new System.DirectoryServices.DirectoryEntry("IIS://localhost/W3SVC");
                iCount = oDirEntry.Properties["WebSvcExtRestrictionList"].Count;
                newVal = string.Empty;
                bUpdateConfirmed = false;

                for (int i = 0; i < iCount; i++)
                {
                    newVal = Conversions.ToString(oDirEntry.Properties["WebSvcExtRestrictionList"][i]);

                    // The first character of each entry acts as its enabled flag, so an entry
                    // naming the supported version that does not start with "1" counts as
                    // disabled.
                    if ((newVal.Contains(STR_IIS_SUPPORTED) && !newVal.StartsWith("1")))
                    {
                        MsgBoxResult eMsgBoxResultConfirm = MsgBoxResult.Ok;

                        // bUpdateConfirmed limits the prompt to the first disabled entry; later
                        // ones are enabled without asking. In silent mode the result stays Ok, so
                        // enabling proceeds.
                        if ((!p_bSilent) && (!bUpdateConfirmed))
                            eMsgBoxResultConfirm = Interaction.MsgBox("The support for ASP.NET v4.0.30319 is disabled in IIS Manager. This feature is required to use ZENDALIX Analyzer. Do you want to enable it now and continue the installation ?", MsgBoxStyle.OkCancel, sTitle);

                        if ((eMsgBoxResultConfirm == MsgBoxResult.Ok) || bUpdateConfirmed)
                        {
							bUpdateConfirmed = true;
                            // Only the flag character is replaced, e.g. "0abc" becomes "1abc";
                            // Contains above guarantees the string is not empty.
                            newVal = (newVal.Substring(1));
                            newVal = "1" + newVal; // Enable ASP.NET
                            oDirEntry.Properties["WebSvcExtRestrictionList"][i] = newVal;
                            // A decline can only happen at the first prompt, before any commit, so
                            // cancelling leaves the list unchanged.
                            oDirEntry.CommitChanges();
                        }
                        else
                        {
                            oDirEntry.Dispose();
                            return false;
                        }
                    }
                }
                oDirEntry.Dispose();
            }

            if (oFileVersionInfo.FileMajorPart == 7)
            {
                // Other 7.x minor versions skip the warning.
                if ((oFileVersionInfo.FileMinorPart == 0) || (oFileVersionInfo.FileMinorPart == 5))
                {
                    // Warning, we are on IIS7.

                    MsgBoxResult eMsgBoxResultConfirm = Interaction.MsgBox(GetIISPoolManagmentPipelineWarningString(sTitle), MsgBoxStyle.OkCancel, sTitle);
                    if (MsgBoxResult.Ok != eMsgBoxResultConfirm)
                        return false;

                }
            }

            return true;

        }

        private static string GetIISPoolManagmentPipelineWarningString(string sTitle)
        {
				   // The title is inserted twice, once as the product being installed and once as
				   // what will change the pool mode.
				   return "Warning: the \"Classic\" Managed Pipeline Pool Mode is required to use " + sTitle + " on IIS. If you continue, " +
				 sTitle +
				" will configure this automatically. Beware, this can have impacts in case you are using other Web applications. Do you want to continue the installation ?";

        }

        [STAThread]
        public static int Main(string[] CmdArgs)
        {

            // CheckIIS waits three seconds before probing the registry and services.
            int eRes = Module2.CheckIIS();

            string sTitle = "ZENDALIX Analyzer";
            // A first argument replaces the default title, e.g. "Foo" gives "Foo Setup".
            if ((CmdArgs != null) && CmdArgs.Length > 0)
                sTitle = CmdArgs[0] + " Setup";
            
            switch (eRes)
            {
                case Module2.IIS_METABASE_NOT_INSTALLED:
                    Interaction.MsgBox(STR_IIS_METABASE_NOTINSTALLED, MsgBoxStyle.Critical, sTitle);
                    return ERROR_USER_CANCEL;

                case Module2.IIS_NOT_INSTALLED:
                    Interaction.MsgBox(STR_IIS_NOTINSTALLED, MsgBoxStyle.Critical, sTitle);
                    return ERROR_USER_CANCEL;

                case Module2.IIS_NOT_RUNNING:
                    Interaction.MsgBox(STR_IIS_NOTRUNNING, MsgBoxStyle.Critical, sTitle);
                    return ERROR_USER_CANCEL;

                case Module2.IIS_RUNNING:
                    break;
                default:
                    return eRes;
            }

            // Non-silent, so the user is asked before the restriction list is changed.
            if (AdjustWebServerConf(false, sTitle))
                return 0;

            return ERROR_USER_CANCEL;
        }

    }

}
