/*
 * Tests the licence manager's key decoding, in-memory key lists, trial period, option counts and
 * backup against installation facts written to the registry before each test. xUnit builds the
 * class anew for each test: the constructor writes the product code and region, and Dispose
 * deletes the key tree and the backup file, so no fingerprint carries over. Several tests load a
 * second manager to check what was actually stored. Instance is shared, so the test that blanks
 * its installation data restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorvolin.Bus.Asx.FW.Common;
using Lorvolin.Bus.Asx.Logic.LicenceRemoteObject;
using Microsoft.Win32;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>
    /// The licence jobs through the refusing licence server and hidden store, with the installation
    /// facts (model 0x231, Japan) that an installer writes to HKLM\SOFTWARE\Lorvolin\ASM300.
    /// </summary>
    [Collection("Constants")]
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// Paired demo keys and registration numbers used as fixed inputs; the tests assert only
        /// what the manager derives from them.
        /// </summary>
        private const string DemoAsm300Key = "0000001000000002";
        private const string DemoAsm300No = "002000001000";
        private const string DemoAse202Key = "0000003000000002";
        private const string DemoAse202No = "002000003000";
        private static readonly string BackupFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Marnosys"), "SystemInfo.bin");

        public LicenceTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Lorvolin\ASM300"))
            {
                // Written as decimal text; the local load reports model code "0231", and region
                // "0" becomes destination code 0.
                key.SetValue("ProductCode", "561");
                key.SetValue("RegionType", "0");
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Lorvolin", false);
            File.Delete(BackupFile);
        }

        private static LicenceKeyManage LoadLocal()
        {
            // Builds a new manager on each call, so a reload shows only what was stored, not what
            // an earlier manager holds in memory.
            var licence = new LicenceKeyManage(true);
            licence.GetRegistryDirect();
            return licence;
        }

        [Fact]
        public void RemoteLoadReachesTheServerAndFindsNoLicence()
        {
            LicenceServerHost.Start();
            LicenceKeyManage licence = LicenceKeyManage.Instance;
            licence.GetRegistry();
            // With the server host started, Instance reports access ready yet holds no main key
            // and no registration.
            Assert.True(licence.RegistryAccessReady);
            Assert.Empty(licence.RegistKeyInfoMain);
            Assert.Equal(0, licence.RegistKeyInfoMainRegisted.RegistrationExistence);
        }

        [Fact]
        public void LocalLoadReadsInstallationButNoLicence()
        {
            LicenceKeyManage licence = LoadLocal();
            Assert.Equal("0231", licence.InstallationInfo.ModelCode);
            Assert.Equal(0, licence.InstallationInfo.DestinationsCode);
            Assert.Equal("01", licence.InstallationInfo.EncryptedVersion);
            Assert.Empty(licence.RegistKeyInfoMain);
            Assert.Empty(licence.RegistKeyInfoOption);
        }

        [Fact]
        public void FingerprintCarriesInstallationFactsAndCheckByte()
        {
            LicenceKeyManage licence = LoadLocal();
            Assert.True(licence.CreateMPRIDInfo());
            string id = licence.MPRIDInfo;
            // The fingerprint is 16 hex characters: a check byte, then seven bytes whose
            // characters 2 to 7 are fixed for this installation.
            Assert.Equal(16, id.Length);
            Assert.Equal("013000", id.Substring(2, 6));
            int sum = 0;
            for (int i = 2; i < 16; i += 2)
                sum += Convert.ToInt32(id.Substring(i, 2), 16);
            // The check byte is the low 8 bits of the sum of the seven bytes after it, as two
            // upper-case hex digits. If those bytes were 01 30 00 00 00 00 00, the sum 0x31 would
            // make the first two characters "31".
            Assert.Equal((sum & 0xFF).ToString("X2"), id.Substring(0, 2));
            // A new manager reads the fingerprint back from the registry.
            Assert.Equal(id, LoadLocal().MPRIDInfo);
        }

        [Fact]
        public void DemoKeyDecodesAndRegistrationIsRefused()
        {
            LicenceKeyManage licence = LoadLocal();
            licence.CreateMPRIDInfo();
            string no = null, model = null, seq = null, mac = null;
            // Decoding needs only the fingerprint. It yields the registration number, a model, a
            // sequence and a last part that equals the fingerprint's last four characters.
            Assert.True(licence.GetCheckRegistKeyInfo(DemoAsm300Key, ref no, ref model, ref seq, ref mac));
            Assert.Equal(DemoAsm300No, no);
            Assert.Equal("1002", model);
            Assert.Equal(licence.MPRIDInfo.Substring(12, 4), mac);

            string key = null;
            // Going from the number back gives the same key, and the number alone is enough to
            // find the software category.
            Assert.True(licence.GetRegistKeyFromRegistrationNo(DemoAsm300No, ref key));
            Assert.Equal(DemoAsm300Key, key);
            var asmType = LicenceKeyManage.SoftCategory.None;
            Assert.True(licence.CheckRegistKeyAsmType(DemoAsm300No, ref asmType));
            Assert.Equal(LicenceKeyManage.SoftCategory.Asm300, asmType);

            // The hidden store refuses: nothing is written and a reload finds no key.
            Assert.False(licence.CreateRegistry(DemoAsm300No, (int)LicenceKeyManage.RegistSetting.MainDemo, 3, DateTime.MinValue));
            Assert.Empty(LoadLocal().RegistKeyInfoMain);
        }

        [Fact]
        public void MalformedKeysAndNumbersFail()
        {
            LicenceKeyManage licence = LoadLocal();
            licence.CreateMPRIDInfo();
            string no = null, model = null, seq = null, mac = null, key = null;
            // A key of the wrong length, a 16-digit key that does not decode, a short registration
            // number and an unknown integrity pair all give false.
            Assert.False(licence.GetCheckRegistKeyInfo("12345", ref no, ref model, ref seq, ref mac));
            Assert.False(licence.GetCheckRegistKeyInfo("0000000000999999", ref no, ref model, ref seq, ref mac));
            Assert.False(licence.GetRegistKeyFromRegistrationNo("0123", ref key));
            bool main = false;
            int category = 0;
            Assert.False(licence.CheckRegistKeyIntegrity("0231", "FFFF", ref main, ref category));
        }

        [Fact]
        public void KeyListIsKeptInMemoryAndChecked()
        {
            LicenceKeyManage licence = LoadLocal();
            licence.CreateMPRIDInfo();
            // A main key's lookup reads the model through Instance, whose licence server gave none.
            Assert.True(licence.AddRegistKeyInfo(DemoAsm300No, "1002", DemoAsm300Key, 0, 1, DateTime.MinValue));
            Assert.Empty(licence.RegistKeyInfoMain);
            Assert.True(licence.AddRegistKeyInfo(DemoAse202No, "3002", DemoAse202Key, 0, 3, DateTime.MinValue));
            // An option key lands in the option list with its product number and function filled
            // in.
            RegistKeyInfoOption option = Assert.Single(licence.RegistKeyInfoOption);
            Assert.Equal("DG-ASE202", option.ProductNo);
            Assert.Equal((int)LicenceKeyManage.OptionFunction.MultiPicture, option.Function);

            // An option key needs a registered main key beside it.
            var errors = new List<RegistKeyInfoOption>();
            var deletes = new List<RegistKeyInfoOption>();
            // With no registered main key, the option fails the combination check: the count error
            // is returned and the option itself, the same object as in the key list, is put in the
            // error list.
            Assert.Equal((int)RegistKeyCheck.Key_Combination_Count, licence.CheckRegistKeyCombinationOption(ref errors, ref deletes, false));
            Assert.Same(option, Assert.Single(errors));

            var asmType = LicenceKeyManage.SoftCategory.None;
            // A failed check returns false and leaves the category at None.
            Assert.False(licence.CheckAsmType(0x292, LicenceKeyManage.SoftCategory.Asm300, ref asmType));
            Assert.Equal(LicenceKeyManage.SoftCategory.None, asmType);

            // With 1 as the third argument nothing is removed; with 0 the option is deleted.
            Assert.False(licence.DeleteRegistKeyInfo(DemoAse202Key, null, 1));
            Assert.True(licence.DeleteRegistKeyInfo(DemoAse202Key, null, 0));
            Assert.Empty(licence.RegistKeyInfoOption);
        }

        [Fact]
        public void TrialPeriodIsNinetyDays()
        {
            var licence = new LicenceKeyManage(true);
            int remain = 0;
            // The trial runs 90 days from the given start: a start 10 days ago leaves 80 days, one
            // a minute past 90 days fails, and a start in the future fails too.
            Assert.True(licence.CheckRegistKeyPeriod(DateTime.Now.AddDays(-10), ref remain));
            Assert.Equal(80, remain);
            Assert.False(licence.CheckRegistKeyPeriod(DateTime.Now.AddDays(-90).AddMinutes(-1), ref remain));
            Assert.False(licence.CheckRegistKeyPeriod(DateTime.Now.AddDays(1), ref remain));
        }

        [Fact]
        public void OptionCountsAndCapacityWithoutOptions()
        {
            LicenceKeyManage licence = LoadLocal();
            int count = 0;
            // With no option keys, the count for a function is 0 and the call returns false; one
            // added key in memory makes it 1 and true.
            Assert.False(licence.GetRegistedFunctionFromRegistKeyInfoOption((int)LicenceKeyManage.OptionFunction.MultiPicture, ref count));
            Assert.Equal(0, count);
            licence.AddRegistKeyInfo(DemoAse202No, "3002", DemoAse202Key, 0, 3, DateTime.MinValue);
            Assert.True(licence.GetRegistedFunctionFromRegistKeyInfoOption((int)LicenceKeyManage.OptionFunction.MultiPicture, ref count));
            Assert.Equal(1, count);

        }

        [Fact]
        public void CapacityThroughInstanceReadsTheInstalledModel()
        {
            LicenceServerHost.Start();
            LicenceKeyManage licence = LicenceKeyManage.Instance;
            InstallationInfo saved = licence.InstallationInfo;
            try
            {
                // The served manager has no model yet; the capacity call reads the registry's decimal ProductCode.
                licence.InstallationInfo = new InstallationInfo();
                int recorders = 0, cameras = 0, encoders = 0, mics = 0;
                // With no options the counts are the base values for the installed model, and the
                // model code is filled in along the way.
                Assert.True(licence.GetOptionInfoCountFromRegistKeyInfoOptionList(ref recorders, ref cameras, ref encoders, ref mics));
                Assert.Equal(new[] { 100, 256, 64, 256 }, new[] { recorders, cameras, encoders, mics });
                Assert.Equal("0231", licence.InstallationInfo.ModelCode);
                // A recorder count above the limit on the way in comes back as 500.
                recorders = 10000;
                licence.GetOptionInfoCountFromRegistKeyInfoOptionList(ref recorders, ref cameras, ref encoders, ref mics);
                Assert.Equal(500, recorders);
                var type = LicenceKeyManage.CombinationType.ERR;
                // Null key lists with the main model code passed in give CombinationType.OK.
                licence.CheckRegistKeyCombination(null, null, (int)SoftModelCode.ASM300_JP, 0, ref type);
                Assert.Equal(LicenceKeyManage.CombinationType.OK, type);
            }
            finally
            {
                // Instance outlives this test, so its installation data is put back even when an
                // assert fails.
                licence.InstallationInfo = saved;
            }
        }

        [Fact]
        public void BackupAndRestoreFindOnlyTheFingerprint()
        {
            LicenceKeyManage licence = LoadLocal();
            // Without a fingerprint there is nothing to recover.
            Assert.Equal(LicenceKeyManage.LicenseStatus.None, licence.CheckLicense());
            licence.CreateMPRIDInfo();
            // The fingerprint stands but the hidden store opens nothing: restore, not backup.
            Assert.Equal(LicenceKeyManage.LicenseStatus.RecoveryAllowed, licence.CheckLicense());
            // Writes the backup under the common application data folder; Dispose deletes it.
            licence.WriteBackupLicenseInfo();
            Assert.True(File.Exists(BackupFile));
            // The file matches this installation; restoring it writes to the store, which refuses.
            Assert.True(licence.TryRecoverLicense());
            Assert.Empty(LoadLocal().RegistKeyInfoMain);
        }
    }
}
