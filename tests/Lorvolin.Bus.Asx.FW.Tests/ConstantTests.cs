/*
 * Checks the constants singleton: typed lookups from the shipped XML, camera titles, the limits
 * Load forces or fills in, and limits that follow the licence options and edition. It also checks
 * the OS and memory comparisons. Tests that swap the XML path, options or edition restore them in
 * finally blocks and reload, because every later test reads the same instance. The timeline
 * constants and the service restart helper are tested in their own classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>ConstantManager is one shared instance: tests that reload or change it run one at a time.</summary>
    [Collection("Constants")]
    public class ConstantTests
    {
        private static ConstantManager Constants
        {
            get { return ConstantManager.Instance; }
        }

        [Fact]
        public void ShippedConstantsAndPaths()
        {
            // GetAssemblyPath is the folder of the library's own assembly, the base of every file
            // name checked below.
            Assert.Equal(Path.GetDirectoryName(typeof(ConstantManager).Assembly.Location), ConstantManager.GetAssemblyPath());
            Assert.Equal(4, Constants.GetAsInt("RecorderLicense"));
            Assert.True(Constants.CheckKey("ShowInvalidMessage"));
            Assert.False(Constants.CheckKey("NoSuchKey"));
            // Unknown keys and values that do not parse as the requested type both throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Constants.GetAsString("NoSuchKey"));
            Assert.Throws<ArgumentException>(() => Constants.GetAsInt("IconBmpDir"));
            Assert.Throws<ArgumentException>(() => Constants.GetAsDateTime("IconBmpDir"));
            // Icon file names are built from the assembly path and the image folder, joined with
            // backslashes. An argument pair with no icon throws.
            Assert.Equal(ConstantManager.GetAssemblyPath() + "\\image\\domecam02Alarm.bmp", Constants.GetFileNameOfCameraIconOnMapNew(9, 1));
            Assert.Equal(ConstantManager.GetAssemblyPath() + "\\image\\cameraIconError.bmp", Constants.GetFileNameOfCameraIconOnMapNew(9, 2));
            Assert.Throws<ArgumentException>(() => Constants.GetFileNameOfCameraIconOnMapNew(21, 0));
            Assert.Equal(ConstantManager.GetAssemblyPath() + "\\image\\MainFormSplashDemo.bmp", Constants.GetFileNameOfMainFormSplash(1));
            // No title image exists for this pair, so the result is empty rather than an
            // exception.
            Assert.Equal("", Constants.GetFileNameOfFMFormTitle(1, 1));
        }

        [Fact]
        public void CameraTitlesFromCsv()
        {
            Assert.Equal("入口", Constants.GetCameraTitle("http://127.0.0.1:80/", 1, 2));
            Assert.Equal("Cashier", Constants.GetCameraTitle("http://127.0.0.1:80/", 2, 1));
            // Channel 0 is stored as channel 1.
            Assert.Equal("Parking", Constants.GetCameraTitle("http://127.0.0.2:80/", 1, 1));
            // Combinations not in the table give an empty title instead of an exception.
            Assert.Equal("", Constants.GetCameraTitle("http://127.0.0.1:80/", 3, 1));
            Assert.Equal("", Constants.GetCameraTitle("http://127.0.0.1:80/", 1, 3));
        }

        [Fact]
        public void LoadForcesAndDefaultsLimits()
        {
            // GetTempFileName creates an empty file, and WriteAllText replaces it with a small
            // constants XML.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<constants><constant name=\"MaxRecorder\" value=\"5\" /><constant name=\"MaxIndependenceDecoder\" value=\"500\" />"
                + "<constant name=\"GroupSearch\" value=\"1\" /><constant name=\"MaxFaceServer\" value=\"3\" /><constant name=\"When\" value=\"2026/12/01 10:00:00\" />"
                + "<constant name=\"Interval\" value=\"00:01:30\" /><constant name=\"Ratio\" value=\"1.5\" /></constants>");
            // Kept so that finally can point the shared instance back at the shipped file.
            string shipped = ConstantManager.XmlPathName;
            try
            {
                ConstantManager.XmlPathName = file;
                Constants.Load();
                // Load overrides some given limits: 5 recorders becomes 100, and 500 decoders
                // becomes 10.
                Assert.Equal(100, Constants.GetAsInt("MaxRecorder"));
                Assert.Equal(10, Constants.GetAsInt("MaxIndependenceDecoder"));
                // Keys absent from the file are filled in, such as 2000, 512 and 1, while the
                // given 3 stays 3.
                Assert.Equal(2000, Constants.GetAsInt("MaxCameraGroup"));
                Assert.Equal(3, Constants.GetAsInt("MaxFaceServer"));
                Assert.Equal(512, Constants.GetAsInt("MaxAlarmLinkage"));
                Assert.Equal(1, Constants.GetAsInt("MaxPOS"));
                // Dates, time spans and floats are parsed from their text: 00:01:30 gives 90
                // seconds, and 1.5 gives a float.
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), Constants.GetAsDateTime("When"));
                Assert.Equal(TimeSpan.FromSeconds(90), Constants.GetAsTimeSpan("Interval"));
                Assert.Equal(1.5f, Constants.GetAsFloat("Ratio"));
            }
            finally
            {
                ConstantManager.XmlPathName = shipped;
                Constants.Load();
                File.Delete(file);
            }
            // After the shipped file is reloaded, the filled-in key is gone, so Load rebuilds the
            // table instead of adding to it.
            Assert.False(Constants.CheckKey("MaxCameraGroup"));
        }

        [Fact]
        public void AlarmLogLimitFollowsReportingOption()
        {
            // Saved so the shared option list can be put back.
            List<LicenceKeyManage.OptionFunction> options = ConstantManager.OptionList;
            try
            {
                // With the current options, the alarm log limit becomes 30300.
                Constants.ChangeMaxAlarmLog();
                Assert.Equal(30300, Constants.GetAsInt("MaxAlarmLog"));
                // Reload first, so the second change starts from the file's values rather than the
                // first change's result.
                Constants.Load();
                ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction> { LicenceKeyManage.OptionFunction.Reporting2 };
                Constants.ChangeMaxAlarmLog();
                // With the Reporting2 option, the limit used after deletion becomes 60000.
                Assert.Equal(60000, Constants.GetAsInt("AfterDelAlarmLog"));
            }
            finally
            {
                ConstantManager.OptionList = options;
                Constants.Load();
            }
        }

        [Fact]
        public void LiteEditionHasNoMultiMonitor()
        {
            ConstantManager.EditionType edition = ConstantManager.Edition;
            try
            {
                // The OptionList setter adjusts the list by edition. Lite with an empty list gets
                // fish-eye only, and Product with fish-eye also gains map multi-monitor.
                ConstantManager.Edition = ConstantManager.EditionType.ProductLite;
                ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction>();
                Assert.Equal(new List<LicenceKeyManage.OptionFunction> { LicenceKeyManage.OptionFunction.FishEye }, ConstantManager.OptionList);
                ConstantManager.Edition = ConstantManager.EditionType.Product;
                ConstantManager.OptionList = new List<LicenceKeyManage.OptionFunction> { LicenceKeyManage.OptionFunction.FishEye };
                Assert.Equal(new List<LicenceKeyManage.OptionFunction> { LicenceKeyManage.OptionFunction.FishEye, LicenceKeyManage.OptionFunction.MapMultiMonitor }, ConstantManager.OptionList);
            }
            finally
            {
                ConstantManager.Edition = edition;
            }
        }

        [Fact]
        public void OsVersionAndMemoryComparisons()
        {
            Version os = Environment.OSVersion.Version;
            // Math.Max guards against Version.Build being -1 when it is undefined. The same
            // version gives 1, a lower one 2, a higher major 0, and a two-part string -1.
            Assert.Equal(1, Constants.CheckOSVersion(os.Major + "." + os.Minor + "." + Math.Max(os.Build, 0)));
            Assert.Equal(2, Constants.CheckOSVersion("0.0.0"));
            Assert.Equal(0, Constants.CheckOSVersion((os.Major + 1) + ".0.0"));
            Assert.Equal(-1, Constants.CheckOSVersion("10.0"));
            // A requirement of 1 is below any real memory size and gives 2. The largest ulong is
            // above it and gives 0.
            Assert.Equal(2, Constants.CheckTotalVisibleMemorySize("1"));
            Assert.Equal(0, Constants.CheckTotalVisibleMemorySize(ulong.MaxValue.ToString()));
        }
    }

    public class TimelineTests
    {
        [Fact]
        public void TimelineConstantsFromShippedFile()
        {
            // Values come from the shipped timeline file. A time span key cannot be read as an
            // int.
            TimelineManager timeline = TimelineManager.Instance;
            Assert.Equal(7, timeline.GetAsInt("TimelineDays"));
            Assert.True(timeline.GetAsBool("TimelineShowEvent"));
            Assert.Equal(TimeSpan.FromSeconds(10), timeline.GetAsTimeSpan("TimelineScrollInterval"));
            Assert.Equal(new DateTime(2000, 1, 1), timeline.GetAsDateTime("TimelineStartDate"));
            Assert.Throws<ArgumentException>(() => timeline.GetAsString("NoSuchKey"));
            Assert.Throws<ArgumentException>(() => timeline.GetAsInt("TimelineScrollInterval"));
        }
    }

    public class RestartServiceTests
    {
        [Fact]
        public void StartsBothServices()
        {
            // false: both services reached Running within the wait.
            Assert.False(RestartService.restart());
            // A second call, with both services already running, is also expected to return false.
            Assert.False(RestartService.restart());
        }
    }
}
