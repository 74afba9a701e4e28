/*
 * Checks small shared helpers: model-name classification, named shared-memory regions with their
 * host table, and three text cipher converters. Each test feeds known inputs and asserts the exact
 * outputs, including null, empty and oversized cases.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    public class ModelNameTests
    {
        [Fact]
        public void MultiSensorAndNxSeriesChecks()
        {
            // The multi-sensor check ignores case and gives false for null. The image-pattern
            // check accepts one multi-sensor name but not this one.
            Assert.True(MultiSensorCameraCommon.IsMultiSensorCamera("wv-x8570n"));
            Assert.False(MultiSensorCameraCommon.IsSetImagePatternCamera("WV-X8570N"));
            Assert.True(MultiSensorCameraCommon.IsSetImagePatternCamera("WV-S8530N"));
            Assert.False(MultiSensorCameraCommon.IsMultiSensorCamera(null));

            Assert.True(NxSeriesCommon.IsNxSeries("wj-nx300"));
            Assert.False(NxSeriesCommon.IsNxSeries("WJ-HD716"));
            Assert.True(NxSeriesCommon.IsTwoPortRecoder("WJ-NX400"));
            Assert.False(NxSeriesCommon.IsTwoPortRecoder("WJ-NX100"));
            // The two-port recorder check is case-sensitive: the lower-case form of a name it
            // accepts is refused.
            Assert.False(NxSeriesCommon.IsTwoPortRecoder("wj-nx400"));
            Assert.True(NxSeriesCommon.IsTwoPortRecoderNV("WJ-NV300"));
            Assert.False(NxSeriesCommon.IsTwoPortRecoderNV("WJ-NV200"));
        }
    }

    public class SharedMemoryTests
    {
        [Fact]
        public void RawBytesRoundTripAndClear()
        {
            // The manager owns the 16-byte region for the using block, while the static methods
            // look the region up by name.
            using (new SharedMemoryManager(SharedMemoryName.Live1, 16))
            {
                // Writes 3 bytes taken from offset 2 of the source, c, d and e, to the start of
                // the region, as the read-back shows.
                SharedMemoryManager.WriteMemoryMap(SharedMemoryName.Live1, Encoding.ASCII.GetBytes("abcdef"), 2, 3);
                Assert.Equal("cde", Encoding.ASCII.GetString(SharedMemoryManager.ReadMemoryMap(SharedMemoryName.Live1), 0, 3));
                // Clearing all 16 bytes leaves every byte zero.
                SharedMemoryManager.ClearMemoryMap(SharedMemoryName.Live1, 16);
                Assert.All(SharedMemoryManager.ReadMemoryMap(SharedMemoryName.Live1), b => Assert.Equal(0, b));
            }
        }

        [Fact]
        public void MissingMapReadsNullAndWriteIsIgnored()
        {
            // No region of this name exists. The write is ignored without an exception, and the
            // read gives null.
            SharedMemoryManager.WriteMemoryMap(SharedMemoryName.Live3, new byte[] { 1 });
            Assert.Null(SharedMemoryManager.ReadMemoryMap(SharedMemoryName.Live3));
        }

        [Fact]
        public void HostTableAddsEachKeyOnce()
        {
            // A 4096-byte region, too small for the 8000-character value added below.
            using (new SharedMemoryManager(SharedMemoryName.AXA_DragDrop, 4096, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, null, System.IO.HandleInheritability.None))
            {
                SharedMemoryManager.ClearMemoryMapHashtable(SharedMemoryName.AXA_DragDrop);
                Assert.False(SharedMemoryManager.MemoryMapHashtableContains(SharedMemoryName.AXA_DragDrop, "127.0.0.1"));
                SharedMemoryManager.AddMemoryMapHashtable(SharedMemoryName.AXA_DragDrop, "127.0.0.1", "1");
                SharedMemoryManager.AddMemoryMapHashtable(SharedMemoryName.AXA_DragDrop, "127.0.0.1", "2");
                SharedMemoryManager.ClearMemoryMapHashtable(SharedMemoryName.AXA_DragDrop);
                Assert.True(SharedMemoryManager.MemoryMapHashtableContains(SharedMemoryName.AXA_DragDrop, "127.0.0.1"));
                Assert.False(SharedMemoryManager.MemoryMapHashtableContains(SharedMemoryName.AXA_DragDrop, "127.0.0.2"));
                // A table too large for the region is refused and the stored keys stay.
                Assert.ThrowsAny<Exception>(() => SharedMemoryManager.AddMemoryMapHashtable(SharedMemoryName.AXA_DragDrop, "127.0.0.2", new string('x', 8000)));
                Assert.True(SharedMemoryManager.MemoryMapHashtableContains(SharedMemoryName.AXA_DragDrop, "127.0.0.1"));
            }
        }
    }

    public class CryptoTests
    {
        [Fact]
        public void TdesConverterRoundTripsWithItsKeyOnly()
        {
            // Encoding non-ASCII text with a key gives a string of lower-case hex digits.
            string encoded = TdesConverter.Encode("secret-key", "パスワード123");
            Assert.Matches("^[0-9a-f]+$", encoded);
            Assert.Equal("パスワード123", TdesConverter.Decode("secret-key", encoded));
            // With a different key, decoding either throws CryptographicException, which the
            // helper turns into null, or yields other text. Both outcomes count as not equal.
            Assert.NotEqual("パスワード123", Decode("other-key", encoded));
            Assert.Throws<ArgumentNullException>(() => TdesConverter.Encode(null, "x"));
        }

        private static string Decode(string key, string text)
        {
            try { return TdesConverter.Decode(key, text); }
            catch (System.Security.Cryptography.CryptographicException) { return null; }
        }

        [Fact]
        public void TripleDESCryptUrlEncodesAndDecodes()
        {
            // Empty input encodes to empty output.
            Assert.Equal("", TripleDESCrypt.Encode(""));
            string encoded = TripleDESCrypt.Encode("admin:12345");
            byte[] data = System.Web.HttpUtility.UrlDecodeToBytes(encoded);
            // Eleven characters become 16 bytes, two 8-byte Triple DES blocks.
            Assert.Equal(16, data.Length);
            Assert.Equal("admin:12345", TripleDESCrypt.Decode(data));
            // Decoding null gives an empty string.
            Assert.Equal("", TripleDESCrypt.Decode(null));
        }

        [Fact]
        public void SecureStringConverterRoundTrips()
        {
            var secure = SecureStringConverter.Encode("p@ss");
            // The SecureString holds one character per input character, and null becomes an empty
            // one.
            Assert.Equal(4, secure.Length);
            Assert.Equal("p@ss", SecureStringConverter.Decode(secure));
            Assert.Equal(0, SecureStringConverter.Encode(null).Length);
        }
    }
}
