/*
 * Writes one POS transaction as an XML file through XmlSerializer. Pos and its nested classes
 * mirror the output layout. The root carries type and version attributes, and a transaction
 * element holds children that each have a single value attribute. Optional receipt and note
 * elements repeat a line element for each text line. POSTransactionWrite fills that graph from its
 * string arguments and serializes it to the given path, overwriting any existing file.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace Lorvolin.Bus.Asx.FW.POSTransaction
{
    /// <summary>
    /// With no XmlRoot attribute, XmlSerializer names the root element after the class, so the
    /// document starts with &lt;Pos&gt;.
    /// </summary>
    public class Pos
    {
        [XmlAttribute("type")]
        public string Type {get; set;}
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("transaction")]
        public transaction TD { get; set; }
        /// <summary>
        /// Left null when transactionDataFlag is false; XmlSerializer omits null members, so no
        /// receipt element is written.
        /// </summary>
        [XmlElement("receipt")]
        public receipt RT { get; set; }
        [XmlElement("note")]
        public note NOTE { get; set; }
    }

    public class transaction
    {
           
        [XmlElement("storename")]
        public storename StoreName { get; set; }
        [XmlElement("recordername")]
        public recordername RecorderName { get; set; }
        [XmlElement("cameraname")]
        public cameraname CameraName { get; set; }
        [XmlElement("transactionStartTime")]
        public transactionStartTime StartTime { get; set; }
        [XmlElement("transactionEndTime")]
        public transactionEndTime EndTime { get; set; }
    }

    public class storename
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class recordername
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
    public class cameraname
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
    public class transactionStartTime
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
    public class transactionEndTime
    {
        [XmlAttribute("value")]
        public string Value { get; set; }
    }
    public class receipt
    {
        /// <summary>
        /// POSTransactionWrite sets this to "preserve", the XML standard value that asks readers to
        /// keep whitespace such as each line's padding.
        /// </summary>
        [XmlAttribute("xml:space")]
        public string Space { get; set; }
        /// <summary>
        /// An XmlElement on a list writes each string as its own &lt;line&gt; element directly
        /// under receipt, with no wrapping element.
        /// </summary>
        [XmlElement("line")]
        public List<string> Line { get; set; }
    }
    public class note
    {
        [XmlAttribute("xml:space")]
        public string Space { get; set; }
        [XmlElement("line")]
        public List<string> Line { get; set; }
    }

    public class POSTransactionDataCreate
    {
        // 固定値
        const string POS_TYPE = "Retalix Storeline";
        const string POS_VERSION = "1.0";
        const string NAME_SPACE = "preserve";

        /// <summary>
        /// Each flag decides whether its section is written. When a flag is false, the matching
        /// text argument is never read; when it is true, that text must not be null, because
        /// Replace is called on it.
        /// </summary>
        public static void POSTransactionWrite(string fileName, string storeName, string recorderName, 
                                               string cameraName, string startTime, string endTime, bool transactionDataFlag, 
                                               bool noteFlag, string transactionData, string note)
        {

            Pos POSInfo = new Pos();
            POSInfo.Type = POS_TYPE;
            POSInfo.Version = POS_VERSION;
            POSInfo.TD = new transaction();
            POSInfo.TD.StoreName = new storename();
            POSInfo.TD.RecorderName = new recordername();
            POSInfo.TD.CameraName = new cameraname();
            POSInfo.TD.StartTime = new transactionStartTime();
            POSInfo.TD.EndTime = new transactionEndTime();

            POSInfo.TD.StoreName.Value = storeName;
            POSInfo.TD.RecorderName.Value = recorderName;
            POSInfo.TD.CameraName.Value = cameraName;
            POSInfo.TD.StartTime.Value = startTime;
            POSInfo.TD.EndTime.Value = endTime;


            if (transactionDataFlag)
            {
                POSInfo.RT = new receipt();
                POSInfo.RT.Space = NAME_SPACE;
                POSInfo.RT.Line = new List<string>();

                // 改行コードを"\n"に置き換え。 先に"\r\n"を確認しなければ、2度改行します。
                // archive_eplus側では80バイト固定で分割・表示を行う影響により、80バイト以上の項目（チェックフィールドの文言）を改行した形にしています。
                transactionData = transactionData.Replace("\r\n", "\n");
                // Example: "a\r\nb\rc" becomes "a\nb\nc" and then splits into three lines.
                transactionData = transactionData.Replace("\r", "\n");
                // A trailing line break yields an empty final entry, which becomes an 80-space
                // line; "abc\n" gives "abc" padded and one blank padded line. PadRight counts
                // UTF-16 characters, not bytes, and never truncates, so longer lines stay longer.
                foreach (string s in transactionData.Split('\n'))
                {
                    // 80バイトに満たない場合は、余分に半角スペースをつけます。
                    POSInfo.RT.Line.Add(s.PadRight(80));
                }
            }

            if (noteFlag)
            {
                POSInfo.NOTE = new note();
                POSInfo.NOTE.Space = NAME_SPACE;
                POSInfo.NOTE.Line = new List<string>();

                // 改行コードを"\n"に置き換え。 先に"\r\n"を確認しなければ、2度改行します。
                note = note.Replace("\r\n", "\n");
                note = note.Replace("\r", "\n");
                // Note lines are not padded. A trailing line break still produces one empty <line>
                // element at the end.
                foreach (string s in note.Split('\n'))
                {
                    // ノート欄はそのまま追加します。
                    POSInfo.NOTE.Line.Add(s);
                }
            }


            XmlSerializer transactionSerializer = new XmlSerializer(typeof(Pos));
            // false means any existing file is overwritten. Encoding.UTF8 makes the writer emit a
            // byte-order mark before the XML declaration.
            StreamWriter streamWriter = new StreamWriter(fileName, false, System.Text.Encoding.UTF8);
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xmlns:xsi and xmlns:xsd declarations to the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

            // 名前空間を付与しないように空文字を指定
            ns.Add("", "");
            transactionSerializer.Serialize(streamWriter, POSInfo, ns);
            streamWriter.Close();
        }
    }
}
