// Stand-in for IIS's ADSI provider, for builds off Windows: a plain replacement of
// System.DirectoryServices with only what AdjustIISAspNetConfig calls. The metabase node
// "IIS://localhost/W3SVC" is the registry key HKLM\SOFTWARE\Microsoft\InetStp\Metabase\localhost\W3SVC,
// each property a multi-string value of it; the stand-in's setup command (IISSetup.cs) writes them.
// A value set by index stays in memory until CommitChanges writes it.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace System.DirectoryServices
{
    public class DirectoryEntry : ComponentModel.Component
    {
        private const string METABASE_KEY = @"SOFTWARE\Microsoft\InetStp\Metabase";

        public PropertyCollection Properties { get; private set; }

        public DirectoryEntry(string sPath)
        {
            Properties = new PropertyCollection(METABASE_KEY + @"\" + sPath.Substring(sPath.IndexOf("://") + 3).Replace('/', '\\'));
        }

        public void CommitChanges()
        {
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(Properties.m_sKey))
            {
                foreach (KeyValuePair<string, PropertyValueCollection> oProperty in Properties.m_oRead)
                    oKey.SetValue(oProperty.Key, oProperty.Value.Select(Convert.ToString).ToArray(), RegistryValueKind.MultiString);
            }
        }
    }

    public class PropertyCollection
    {
        internal string m_sKey;
        internal Dictionary<string, PropertyValueCollection> m_oRead = new Dictionary<string, PropertyValueCollection>();

        internal PropertyCollection(string sKey)
        {
            m_sKey = sKey;
        }

        public PropertyValueCollection this[string sName]
        {
            get
            {
                if (!m_oRead.ContainsKey(sName))
                {
                    m_oRead[sName] = new PropertyValueCollection();
                    using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(m_sKey))
                    {
                        if (oKey != null)
                            m_oRead[sName].AddRange((string[])oKey.GetValue(sName, new string[0]));
                    }
                }
                return m_oRead[sName];
            }
        }
    }

    public class PropertyValueCollection : List<object>
    {
    }
}
