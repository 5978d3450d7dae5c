// Stand-in for Xceed Zip for .NET, the licensed library that FENLETRA uses and that no package
// registry serves. Written from FENLETRA's calls only; the zip work is done on System.IO.Compression.
// Its licensing stays in force: it knows no valid key, so every key is refused and nothing is
// zipped or unzipped.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Xceed.Zip
{
    public static class Licenser
    {
        public static string LicenseKey
        {
            set { throw new InvalidOperationException("The licence key is not valid."); }
        }

        // No key is ever accepted, so every entry point refuses to work.
        internal static void CheckLicense()
        {
            throw new InvalidOperationException("The component is not licensed: the licence key is not valid.");
        }
    }

    public class ZipArchive
    {
        private Xceed.FileSystem.AbstractFile m_oZipFile;
        private System.IO.Compression.ZipArchive m_oArchive;

        public Xceed.Compression.CompressionLevel DefaultCompressionLevel { get; set; }
        public Xceed.Compression.CompressionMethod DefaultCompressionMethod { get; set; }
        // Spanning only matters for removable media; a single archive is always written here.
        public bool AllowSpanning { get; set; }

        public ZipArchive(Xceed.FileSystem.AbstractFile pZipFile)
        {
            Licenser.CheckLicense();
            m_oZipFile = pZipFile;
        }

        public void BeginUpdate()
        {
            m_oArchive = new System.IO.Compression.ZipArchive(m_oZipFile.OpenWrite(), System.IO.Compression.ZipArchiveMode.Update);
        }

        public void EndUpdate()
        {
            if (m_oArchive != null)
                m_oArchive.Dispose();
            m_oArchive = null;
        }

        public Xceed.FileSystem.AbstractFile CreateFile(string sName, bool bOverwrite)
        {
            System.IO.Compression.ZipArchiveEntry oOld = m_oArchive.GetEntry(sName);
            if (oOld != null)
            {
                if (!bOverwrite)
                    throw new IOException("The file " + sName + " already exists in the archive.");
                oOld.Delete();
            }
            // Deflated at the Normal level is the one method and level that FENLETRA asks for.
            return new ZippedFile(m_oArchive.CreateEntry(sName, System.IO.Compression.CompressionLevel.Optimal));
        }
    }

    internal class ZippedFile : Xceed.FileSystem.AbstractFile
    {
        private System.IO.Compression.ZipArchiveEntry m_oEntry;

        internal ZippedFile(System.IO.Compression.ZipArchiveEntry oEntry)
        {
            m_oEntry = oEntry;
        }

        internal override Stream OpenRead()
        {
            return m_oEntry.Open();
        }

        internal override Stream OpenWrite()
        {
            return m_oEntry.Open();
        }
    }

    public static class QuickZip
    {
        /// <summary>
        /// Extracts the entries whose name fits one of the wildcard filters into sDestFolder.
        /// </summary>
        public static void Unzip(string sZipFileName, string sDestFolder, bool bReplaceExisting, bool bRecursive, bool bPreservePaths, params string[] sFilesToUnzip)
        {
            Licenser.CheckLicense();
            using (System.IO.Compression.ZipArchive oArchive = System.IO.Compression.ZipFile.OpenRead(sZipFileName))
            {
                foreach (System.IO.Compression.ZipArchiveEntry oEntry in oArchive.Entries)
                {
                    string sFolder = Path.GetDirectoryName(oEntry.FullName);
                    if (oEntry.Name.Length == 0 || (!bRecursive && sFolder.Length > 0) || !Matches(oEntry.Name, sFilesToUnzip))
                        continue;

                    string sTarget = Path.Combine(sDestFolder, bPreservePaths ? oEntry.FullName : oEntry.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(oEntry, sTarget, bReplaceExisting);
                }
            }
        }

        private static bool Matches(string sName, string[] sFilters)
        {
            foreach (string sFilter in sFilters)
            {
                if (Regex.IsMatch(sName, "^" + Regex.Escape(sFilter).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }
    }
}

namespace Xceed.Compression
{
    public enum CompressionLevel { Normal }

    public enum CompressionMethod { Deflated }
}

namespace Xceed.FileSystem
{
    public abstract class AbstractFile
    {
        internal abstract Stream OpenRead();
        internal abstract Stream OpenWrite();

        /// <summary>
        /// Copies this file's data into pDestination, which must be new unless bReplaceExisting is set.
        /// </summary>
        public void CopyTo(AbstractFile pDestination, bool bReplaceExisting)
        {
            using (Stream oDestination = pDestination.OpenWrite())
            {
                if (oDestination.Length > 0 && !bReplaceExisting)
                    throw new IOException("The destination file already exists.");
                oDestination.SetLength(0);
                OpenRead().CopyTo(oDestination);
            }
        }
    }

    public class DiskFile : AbstractFile
    {
        private string m_sPath;

        public DiskFile(string sPath)
        {
            m_sPath = sPath;
        }

        public bool Exists
        {
            get { return File.Exists(m_sPath); }
        }

        public void Delete()
        {
            File.Delete(m_sPath);
        }

        public void Create()
        {
            File.Create(m_sPath).Dispose();
        }

        internal override Stream OpenRead()
        {
            return File.OpenRead(m_sPath);
        }

        internal override Stream OpenWrite()
        {
            return File.Open(m_sPath, FileMode.Open, FileAccess.ReadWrite);
        }
    }

    public class StreamFile : AbstractFile
    {
        private Stream m_oStream;

        public StreamFile(Stream oStream)
        {
            m_oStream = oStream;
        }

        internal override Stream OpenRead()
        {
            return m_oStream;
        }

        internal override Stream OpenWrite()
        {
            return m_oStream;
        }
    }
}
