/*
 * Tests SanyoDvrManager, a singleton that loads recorder rows from a Shift_JIS CSV under the
 * ProgramData folder, lists their names and opens a recorder's address. Both tests change
 * process-wide state, the console writer and the ProgramData variable. The class is therefore in
 * the "Constants" collection, and xUnit does not run it in parallel with other classes of that
 * collection.
 */
using System;
using System.IO;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    [Collection("Constants")]
    public class SanyoDvrTests
    {
        [Fact]
        public void RecorderListSkipsBadRowsAndOpensItsAddress()
        {
            SanyoDvrManager manager = SanyoDvrManager.Instance;
            var names = manager.GetRecorderNameList();
            Assert.Equal(new[] { "本店レコーダー", "倉庫" }, names.Values);
            Assert.True(manager.SearchId(1));
            Assert.False(manager.SearchId(2));

            // StartOperatingWindow writes to the console, so output is captured here and restored
            // in finally. Ids 0 and 1 each add one line, and the unknown id 9 adds nothing.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                manager.StartOperatingWindow(0);
                manager.StartOperatingWindow(1);
                manager.StartOperatingWindow(9);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("Internet Explorer: http://127.0.0.10" + Environment.NewLine + "Internet Explorer: http://127.0.0.1:8080" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void SettingFolderListSkipsEmptyAndBadPortRows()
        {
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            string folder = Path.Combine(Path.GetTempPath(), "ProgramData");
            Directory.CreateDirectory(Path.Combine(Path.Combine(folder, "Lorvolin"), "ASM300"));
            // The rows with an empty address, a port of 70000, a missing name and the non-numeric
            // port "abc" are all dropped. Only the host-name row with port 0 survives.
            string rows = ",80,名前なし\r\n127.0.0.2,70000,範囲外\r\n127.0.0.3,80\r\n127.0.0.4,abc,数字でない\r\nrecorder.local,0,事務所\r\n";
            File.WriteAllText(Path.Combine(Path.Combine(Path.Combine(folder, "Lorvolin"), "ASM300"), "sanyodvr.csv"), rows, System.Text.Encoding.GetEncoding("Shift_JIS"));
            // Load reads from under ProgramData, so pointing the variable at the temporary folder
            // makes it read this CSV.
            Environment.SetEnvironmentVariable("ProgramData", folder);
            try
            {
                SanyoDvrManager manager = SanyoDvrManager.Instance;
                manager.Load();
                Assert.Equal(new[] { "事務所" }, manager.GetRecorderNameList().Values);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramData", programData);
                Directory.Delete(folder, true);
                // Reloading after the variable is restored returns the shared singleton to the
                // installed rows for the other tests.
                SanyoDvrManager.Instance.Load();
            }
        }
    }
}
