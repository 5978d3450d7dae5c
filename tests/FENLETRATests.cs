/*
 * Each test runs FENLETRA.exe in a fresh folder and checks its exit code, stderr and files. The
 * exit codes go through Mono.ExitCode because only their low byte survives.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FENLETRA run as the backup job runs it. The stand-in Xceed Zip refuses every licence key, so
    /// both jobs fail with their own code and touch no file.
    /// </summary>
    public class FENLETRATests
    {
        [Fact]
        public void FewerThanThreeArgumentsIsABadCommandLine()
        {
            string sErr;
            // "-unzip" with one name gives only two arguments. Exit code 1 fits in a byte, so it
            // is compared directly.
            Assert.Equal(1, Mono.Run(Mono.NewFolder(), out sErr, "FENLETRA.exe", "-unzip", "a.zip"));
        }

        [Fact]
        public void PackWithoutLicenceReturns1001AndWritesNoArchive()
        {
            string sDir = Mono.NewFolder();
            string sSrc = Path.Combine(sDir, "data.txt");
            File.WriteAllText(sSrc, "backup data");
            string sErr;

            string sNewZip = Path.Combine(sDir, "new.zip");
            // The pack call takes the source file, the archive path and the name inside the
            // archive. With the licence refused, no archive may be created.
            Assert.Equal(Mono.ExitCode(1001), Mono.Run(sDir, out sErr, "FENLETRA.exe", sSrc, sNewZip, "dir/data.txt"));
            Assert.Contains("licence key is not valid", sErr);
            Assert.False(File.Exists(sNewZip));

            string sOldZip = Path.Combine(sDir, "old.zip");
            File.WriteAllText(sOldZip, "an earlier archive");
            // When the archive already exists, its content must stay as it was.
            Assert.Equal(Mono.ExitCode(1001), Mono.Run(sDir, out sErr, "FENLETRA.exe", sSrc, sOldZip, "data.txt"));
            Assert.Equal("an earlier archive", File.ReadAllText(sOldZip));
        }

        [Fact]
        public void UnzipWithoutLicenceReturns1002AndExtractsNothing()
        {
            string sDir = Mono.NewFolder();
            string sZip = Path.Combine(sDir, "backup.zip");
            // The archive is built with System.IO.Compression, so the archive itself is sound and
            // readable.
            using (ZipArchive oZip = ZipFile.Open(sZip, ZipArchiveMode.Create))
            using (StreamWriter oWriter = new StreamWriter(oZip.CreateEntry("data.txt").Open()))
                oWriter.Write("backup data");
            string sOut = Path.Combine(sDir, "out");
            string sErr;

            Assert.Equal(Mono.ExitCode(1002), Mono.Run(sDir, out sErr, "FENLETRA.exe", "-unzip", sZip, sOut));
            Assert.Contains("licence key is not valid", sErr);
            // Passes both when the output folder was never made and when it was made but left
            // empty.
            Assert.False(Directory.Exists(sOut) && Directory.EnumerateFileSystemEntries(sOut).GetEnumerator().MoveNext());
        }
    }
}
