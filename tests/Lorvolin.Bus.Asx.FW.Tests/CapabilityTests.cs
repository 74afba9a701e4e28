/*
 * Tests the capability table singleton: lookups against the shipped base table, staged entries
 * that Update commits under its merge rules, merging a received file, and bundling the user's
 * capability file into database backups through a separate helper program. Every test begins and
 * ends with the user's file deleted and the table reloaded, so a test sees only the base table
 * unless it commits changes itself. The Constants collection keeps these tests from running
 * alongside other tests that reload shared singletons.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lorvolin.Bus.Asx.FW.Common;
using System.Text;
using Lorvolin.Bus.Asx.FW.Equipments;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>
    /// The capability table: the shipped base file, and the user's file in the common application data
    /// folder (Lorvolin/ASM300), which Update writes and each test removes again.
    /// </summary>
    [Collection("Constants")]
    public class CapabilityTests : IDisposable
    {
        /// <summary>
        /// The user's copy sits under the common application data folder, which every test on the
        /// machine shares; this is why both the constructor and Dispose delete it.
        /// </summary>
        private static readonly string UserFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lorvolin"), "ASM300");
        private static readonly string UserFile = Path.Combine(UserFolder, "capabilityinfo.xml");
        private readonly CapabilityInfoManager _capability = CapabilityInfoManager.Instance;
        /// <summary>
        /// A fresh folder for each test instance under the temp path. Guid format N gives 32 hex
        /// digits with no hyphens, so two runs never pick the same name.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public CapabilityTests()
        {
            // The folder must exist before File.Delete runs. File.Delete throws
            // DirectoryNotFoundException for a missing folder but does nothing for a missing file.
            Directory.CreateDirectory(UserFolder);
            Directory.CreateDirectory(_work);
            File.Delete(UserFile);
            // Reloading after the delete drops anything an earlier test committed, leaving only
            // the shipped table.
            _capability.Load();
        }

        public void Dispose()
        {
            File.Delete(UserFile);
            Directory.Delete(_work, true);
            // Reload again so that the next test using the singleton never sees this test's staged
            // or committed entries.
            _capability.Load();
        }

        [Fact]
        public void SearchTheShippedTable()
        {
            // The table is expected to find a version with one more trailing digit (2.105) as well
            // as 2.10. It is not expected to find the higher 2.20.
            Assert.True(_capability.Search("WV-S1131", "2.10"));
            Assert.True(_capability.Search("WV-S1131", "2.105"));
            Assert.False(_capability.Search("WV-S1131", "2.20"));
            // With no version given, any version of the model counts. An unknown model is not
            // found.
            Assert.True(_capability.Search("WV-S6131"));
            Assert.False(_capability.Search("WV-NONE"));
            // A name without its leading prefix is expected to match as well. Given a key, Search
            // also requires that entry to report the capability. The second model exists at 1.50,
            // yet it fails here because of the key.
            Assert.True(_capability.Search("S1131", "2.10", "video_server.audio.supported"));
            Assert.False(_capability.Search("WV-S6131", "1.50", "video_server.audio.supported"));
            // SearchContainsSubKey takes only a fragment of a key name, here the codec part. A
            // null version stands for any version.
            Assert.True(_capability.SearchContainsSubKey("WV-S1131", null, "h265"));
            Assert.False(_capability.SearchContainsSubKey("WV-S6131", null, "h265"));
            string[] resolutions;
            // The out array lists the key's values in their stored order. For an unknown model,
            // Search returns false.
            Assert.True(_capability.Search("WV-S6131", null, "video_server.image.jpeg.resolution", out resolutions));
            Assert.Equal(new[] { "320x180", "640x360", "1280x720" }, resolutions);
            Assert.False(_capability.Search("WV-NONE", null, "video_server.image.jpeg.resolution", out resolutions));
            Assert.True(_capability.CheckResolutionDispType("WV-S1131", null));
            Assert.False(_capability.CheckResolutionDispType("WV-S6131", null));
            // GetXmlVersion returns the entry's version as a float, and -1 for a model that is not
            // in the table.
            Assert.Equal(9f, _capability.GetXmlVersion("WV-SFV481"));
            Assert.Equal(-1f, _capability.GetXmlVersion("WV-NONE"));
            Assert.True(_capability.CheckSpecialDispCatalogName("WV-SFV481"));
            Assert.False(_capability.CheckSpecialDispCatalogName("WV-S1131"));
            // GetCapability maps each model name to its version string. The shipped table is
            // expected to hold four entries, so adding a model to the base file changes this
            // count.
            Assert.Equal("1.50", _capability.GetCapability()["WV-S6131"]);
            Assert.Equal(4, _capability.GetCapabilityInfoAll().Count);
        }

        [Fact]
        public void StagedChangesAreCommittedByTheMergeRules()
        {
            // AddTemp only stages the entry, yet Search finds it before any Update. DeleteTemp
            // then discards the staged entries, and the model is no longer found.
            _capability.AddTemp("WV-S9999", "1.00", "video_server.cam_ctrl.ptz.supported=1");
            Assert.True(_capability.Search("WV-S9999", "1.00"));
            _capability.DeleteTemp();
            Assert.False(_capability.Search("WV-S9999"));

            // A newer version of a model replaces the older one.
            _capability.AddTemp("WV-S1131", "2.50", "video_server.cam_ctrl.ptz.supported=0\nvideo_server.audio.supported=0");
            // The same version stays unless its PTZ support differs.
            _capability.AddTemp("WV-S6131", "1.50", "video_server.cam_ctrl.ptz.supported=1\nvideo_server.image.h265.supported=1");
            _capability.AddTemp("WV-X4171", "1.10", "video_server.cam_ctrl.ptz.supported=1");
            // A special model with capability version 9 or later is replaced whatever its version.
            _capability.AddTemp("WV-SFV481", "8.00", "video_server.cam_ctrl.ptz.supported=0");
            // Update applies all staged entries together and writes the result to the user's file.
            // The test expects it to return true.
            Assert.True(_capability.Update());

            Assert.Equal(2.5f, _capability.GetXmlVersion("WV-S1131"));
            // The newer entry replaced the old one rather than sitting beside it, so the old
            // version no longer matches.
            Assert.False(_capability.Search("WV-S1131", "2.10"));
            // The h265 key from the staged same-version entry is absent, which shows that entry
            // did not replace the stored one.
            Assert.False(_capability.SearchContainsSubKey("WV-S6131", null, "h265"));
            Assert.Equal(new[] { "1" }, Values("WV-X4171", "video_server.cam_ctrl.ptz.supported"));
            // Version 8 replaced the stored 9 even though it is lower, under the special-model
            // rule.
            Assert.Equal(8f, _capability.GetXmlVersion("WV-SFV481"));

            // The user's file keeps the result for the next load.
            Assert.True(File.Exists(UserFile));
            // Reading the file from disk again must bring back the merged version. This proves
            // Update's result lives in the file and not only in memory.
            _capability.Load();
            Assert.Equal(2.5f, _capability.GetXmlVersion("WV-S1131"));

            // Delete takes a model and a version. After it runs, no version of the model is found.
            _capability.Delete("WV-S1131", "2.50");
            Assert.False(_capability.Search("WV-S1131"));
        }

        /// <summary>
        /// Returns the values of one key for any version of the model. The found flag from Search
        /// is dropped, so callers compare the array alone.
        /// </summary>
        private string[] Values(string model, string subKey)
        {
            string[] values;
            _capability.Search(model, null, subKey, out values);
            return values;
        }

        [Fact]
        public void CapabilityFileFromElsewhereIsMergedAndRemoved()
        {
            string file = Path.Combine(_work, "received.xml");
            // The received file uses the capability XML layout: a root list of items, each with a
            // name, a version and data lines.
            File.WriteAllText(file, "<ArrayOfCapabilityInfoItem>"
                + "<CapabilityInfoItem><Name>WV-S2131</Name><Version>1.00</Version><Data>video_server.audio.supported=1</Data></CapabilityInfoItem>"
                + "<CapabilityInfoItem><Name>WV-SC385</Name><Version>9.50</Version><Data>video_server.audio.supported=1</Data></CapabilityInfoItem>"
                + "</ArrayOfCapabilityInfoItem>");
            // ChangeCapabilityFile merges the file into the table and then deletes it. The entry
            // at 1.00 is expected to be added, while the one at 9.50 stays out.
            Assert.True(_capability.ChangeCapabilityFile(file));
            Assert.False(File.Exists(file));
            Assert.True(_capability.Search("WV-S2131", "1.00"));
            Assert.False(_capability.Search("WV-SC385"));
            // A second call on the file, which no longer exists, still reports true.
            Assert.True(_capability.ChangeCapabilityFile(file));
        }

        /// <summary>Runs the helper application that bundles (join) or splits backups; returns what it prints.</summary>
        private static string Bundle(string verb, string backup, string backup2)
        {
            // The helper's project folder sits four levels above the test assembly's folder. Its
            // Debug build output is started under mono with each path quoted.
            string helper = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(ConstantManager.GetAssemblyPath(), ".."), ".."), ".."), ".."), "BackupBundle");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.Combine(Path.Combine(Path.Combine(helper, "bin"), "Debug"), "net48"), "BackupBundle.exe") + "\" " + verb + " \"" + backup + "\" \"" + backup2 + "\"")
            {
                // Redirecting standard output needs UseShellExecute set to false.
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit. Otherwise the helper could block on a
                // full output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void BackupBundleRoundTrip()
        {
            string backup = Path.Combine(_work, "db.bak");
            string backup2 = Path.Combine(_work, "settings.bak");
            // The first backup holds 15 ASCII bytes, the length of its marker text, so an
            // untouched file can be recognised by its size.
            File.WriteAllBytes(backup, Encoding.ASCII.GetBytes("DATABASE-BACKUP"));
            File.WriteAllBytes(backup2, new byte[] { 1, 2, 3 });
            // Without a user capability file there is nothing to bundle.
            Assert.Equal("True", Bundle("join", backup, backup2));
            // Join reported True but left the first backup untouched.
            Assert.Equal(15, new FileInfo(backup).Length);

            _capability.AddTemp("WV-S2131", "1.00", "video_server.audio.supported=1");
            // Update creates the user's file, so the next join has something to bundle. Its bytes
            // are kept to compare with what split extracts.
            _capability.Update();
            byte[] xml = File.ReadAllBytes(UserFile);
            Assert.Equal("True", Bundle("join", backup, backup2));
            // Join folds the second backup into the first and deletes it. The first file now
            // starts with a fixed header whose exact text the assertion pins down.
            Assert.False(File.Exists(backup2));
            Assert.StartsWith("ASM300V170BACKUP00001000070000000003", Encoding.ASCII.GetString(File.ReadAllBytes(backup)));

            // Split restores both backups byte for byte. It prints the path of the extracted
            // capability XML, which must equal the user's file.
            string xmlPart = Bundle("split", backup, backup2);
            Assert.Equal("DATABASE-BACKUP", File.ReadAllText(backup));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(backup2));
            Assert.Equal(xml, File.ReadAllBytes(xmlPart));
            // DeleteFile removes the extracted part and reports true.
            Assert.True(_capability.DeleteFile(xmlPart));
            Assert.False(File.Exists(xmlPart));
        }

        [Fact]
        public void OldBackupCarriesTheDatabaseServerVersion()
        {
            string backup = Path.Combine(_work, "old.bak");
            // An older-format backup built by hand: a header, digit fields, the database data and
            // then the capability XML.
            File.WriteAllBytes(backup, Encoding.ASCII.GetBytes("ASM200V140BACKUP" + "00001000040000000000" + "0000000004" + "00011000000602000000" + "DATA" + "<xml/>"));
            // The second backup path does not exist. SplitFile still leaves only the data in the
            // first file and returns the path of a new file holding the XML.
            string xmlPart = _capability.SplitFile(backup, Path.Combine(_work, "none.bak"));
            Assert.Equal("DATA", File.ReadAllText(backup));
            Assert.Equal("<xml/>", File.ReadAllText(xmlPart));
            // The 20-digit field is read as four 5-digit strings, kept in the static
            // SQLServerVersionBackup.
            Assert.Equal(new[] { "00011", "00000", "06020", "00000" }, CapabilityInfoManager.SQLServerVersionBackup);
            // No database server answers here: the code's own catch leaves the running version empty.
            Assert.Equal(new string[4], CapabilityInfoManager.SQLServerVersion);
            // A missing backup file gives null rather than an exception.
            Assert.Null(_capability.SplitFile(Path.Combine(_work, "missing.bak"), Path.Combine(_work, "none.bak")));
        }
    }
}
