/*
 * Writes a POS transaction file with POSTransactionDataCreate.POSTransactionWrite and loads it
 * back with XmlDocument to check its shape. The file has a Pos root with version 1.0, a
 * transaction section and optional receipt and note sections. Each test writes to a temporary file
 * and deletes it once it is loaded.
 */
using System.IO;
using System.Xml;
using Lorvolin.Bus.Asx.FW.POSTransaction;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    public class POSTransactionWriteTests
    {
        [Fact]
        public void WritesHeaderPaddedReceiptAndNote()
        {
            string file = Path.GetTempFileName();
            // The receipt text splits on CRLF into two line elements, each padded with spaces to
            // 80 characters. The note splits on a bare CR, so "void\rchecked" gives "checked" as
            // its second line.
            POSTransactionDataCreate.POSTransactionWrite(file, "Store", "NX400", "cam1", "2026/12/01 10:00:00", "2026/12/01 10:01:00",
                true, true, "BEER 1.00\r\nTOTAL 1.00", "void\rchecked");
            var doc = new XmlDocument();
            doc.Load(file);
            File.Delete(file);
            var root = doc.DocumentElement;
            Assert.Equal("Pos", root.Name);
            Assert.Equal("1.0", root.GetAttribute("version"));
            Assert.Equal("NX400", root.SelectSingleNode("transaction/recordername/@value").Value);
            var lines = root.SelectNodes("receipt/line");
            Assert.Equal(2, lines.Count);
            Assert.Equal("TOTAL 1.00".PadRight(80), lines[1].InnerText);
            Assert.Equal("checked", root.SelectNodes("note/line")[1].InnerText);
        }

        [Fact]
        public void LeavesOutReceiptAndNoteWhenNotAsked()
        {
            string file = Path.GetTempFileName();
            // Both flags are false and both texts are null, so neither a receipt nor a note
            // element is written.
            POSTransactionDataCreate.POSTransactionWrite(file, "Store", "NX400", "cam1", "s", "e", false, false, null, null);
            var doc = new XmlDocument();
            doc.Load(file);
            File.Delete(file);
            Assert.Null(doc.DocumentElement.SelectSingleNode("receipt"));
            Assert.Null(doc.DocumentElement.SelectSingleNode("note"));
        }
    }
}
