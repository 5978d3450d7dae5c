using System;
using System.Diagnostics;
using Xceed.Zip;

namespace FENLETRA
{
    static class Program
    {

       [STAThread]
       static int Main()
        {
            // GetCommandLineArgs puts the executable path at index 0, so user arguments start at
            // args[1] and three of them need a length of 4.
            string[] args = Environment.GetCommandLineArgs();
            // Returned unchanged when fewer than three arguments are given.
            int returnValue = 1; //the default return value; meaning error
            
            int iParamCount = args.Length;

            if (iParamCount >= 4)
            {
                string sSrcZipPath;
                string sDestUnzipFolder;


                string sFilePathInsideZip;

                if (args[1] == "-unzip")
                {
                    sSrcZipPath = args[2];
                    sDestUnzipFolder = args[3];
                    returnValue = DoUnzip(sSrcZipPath, sDestUnzipFolder);
                }
                else
                {
                    // Pack mode: args[1] is the source file, args[2] the archive to create
                    // (despite the variable name), args[3] the entry name inside it.
                    sSrcZipPath = args[1];
                    sDestUnzipFolder = args[2];
                    sFilePathInsideZip = args[3];
                    returnValue = DoJob(sSrcZipPath, sDestUnzipFolder, sFilePathInsideZip);

                }

            }
            return returnValue;
        }

        private static int DoJob(string sSrc, string sDest, string sNameInZip)
        {
            Xceed.Zip.ZipArchive zipArchive = null;
            int returnValue = 0;
            try
            {
                Xceed.Zip.Licenser.LicenseKey = "YOUR-XCEED-ZIP-LICENSE-KEY";
                Xceed.FileSystem.DiskFile zipFile = new Xceed.FileSystem.DiskFile(sDest);
                // Any existing archive is removed first, so each run produces a fresh archive
                // holding only this one entry.
                if (zipFile.Exists)
                    zipFile.Delete();
                zipFile.Create();

                // Create the archive and allow spanning
                zipArchive = new Xceed.Zip.ZipArchive(zipFile);
                zipArchive.BeginUpdate();
                zipArchive.DefaultCompressionLevel = Xceed.Compression.CompressionLevel.Normal;
                zipArchive.DefaultCompressionMethod = Xceed.Compression.CompressionMethod.Deflated;
                zipArchive.AllowSpanning = true;

                // Amanda's job send only one file_to_tar at a time - so we do not have a collection of files to select from actually.
                // We recover the alternate path by using the last parameter from command line args
                //
                // Add from the path
                using (System.IO.Stream stream = System.IO.File.Open(sSrc, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    Xceed.FileSystem.StreamFile zipStreamFile = new Xceed.FileSystem.StreamFile(stream);
                    Xceed.FileSystem.AbstractFile zipInnerFile = zipArchive.CreateFile(sNameInZip, true);
                    zipStreamFile.CopyTo(zipInnerFile, true);
                }
                 
                returnValue = 0;

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                // 1001 marks a packing failure, 1002 an extraction failure, and 1 a bad command
                // line, so the calling job can tell them apart.
                returnValue = 1001;
            }
            finally
            {
                // EndUpdate pairs with BeginUpdate and runs even after an exception, whenever the
                // archive object was created. The archive is written there, so a failure to write
                // it is a packing failure too.
                if (zipArchive != null)
                {
                    try
                    {
                        zipArchive.EndUpdate();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.Message);
                        returnValue = 1001;
                    }
                }
            }

            return returnValue;
        }


        private static int DoUnzip(string sSrc, string sDest)
        {
            int returnValue = 0;

            try
            {
                Xceed.Zip.Licenser.LicenseKey = "YOUR-XCEED-ZIP-LICENSE-KEY";
                // The "*" filter extracts every entry in the archive.
                Xceed.Zip.QuickZip.Unzip(sSrc, sDest, true, true, true, "*");
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                returnValue = 1002;
            }

            return returnValue;
        }






    }
}
