/*
 * Reads and writes single named values under a subkey of a given registry root. Each call opens
 * that subkey and closes it before returning, and the write path turns any exception into false.
 */
using System;
using Microsoft.Win32;

namespace AdjustIISAspNetConfig
{
    public class CUtil
    {
        public static bool GetKeyValue(RegistryKey pRegistryKey, string pDirName, string pEntryName, ref object pEntryValue)
        {
            RegistryKey rdir = pRegistryKey.OpenSubKey(pDirName);
            if ((rdir != null))
            {
                pEntryValue = rdir.GetValue(pEntryName);
                rdir.Close();
                // A subkey that exists but lacks the named value yields false, and pEntryValue is
                // left null.
                return !(pEntryValue == null);
            }

            return false;
        }

        public static bool SetKeyValue(RegistryKey pRegistryKey, string pDirName, string pEntryName, string pEntryValue)
        {
            try
            {

                RegistryKey rdir = pRegistryKey.OpenSubKey(pDirName, true);
                if (rdir == null)
                {
                    // A missing subkey is created, so a new path does not by itself make the write
                    // fail.
                    rdir = pRegistryKey.CreateSubKey(pDirName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (rdir == null)
                        return false;
                }

                rdir.SetValue(pEntryName, pEntryValue);
                rdir.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
