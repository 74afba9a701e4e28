/*
 * Maps the recorder settings XML for XmlSerializer. The root element has a version attribute, one
 * recorderidlist, one resolutionXMLfilelist and any number of recorder elements, each listing
 * camera models with their stream and recording setting IDs per screen. Lists marked XmlElement
 * serialize as repeated elements with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// XMLのルートを表すクラス
    /// </summary>
    [XmlRoot("root")]
    public class RecorderSetting
    {
        /// <summary>
        /// Starts with a backslash so it can be appended directly to a folder path.
        /// </summary>
        public const string XML_FILENAME = @"\RecorderSetting.xml";

        [XmlAttribute("version")]
        public string version { get; set; }      // VERシリアル番号(録画装置用)

        [XmlElement("recorderidlist")]
        public recorderidlist recorderidlist { get; set; }

        /// <summary>
        /// Property and element names differ here: the resolutionXMLfile property maps to
        /// resolutionXMLfilelist, and its cameramodellist holds file elements.
        /// </summary>
        [XmlElement("resolutionXMLfilelist")]
        public resolutionXMLfile resolutionXMLfile { get; set; }

        [XmlElement("recorder")]
        public List<recorder> recorder { get; set; }

    }

    public class recorderidlist
    {
        [XmlElement("recorderid")]
        public List<recorderid> recorderid { get; set; }

    }
    public class recorderid
    {
        /// <summary>
        /// id is an int, so a non-numeric id attribute makes deserialization fail.
        /// </summary>
        [XmlAttribute("id")]
        public int id { get; set; }     // 録画装置ID(UINT型)

        [XmlAttribute("name")]
        public string name { get; set; }    // 録画装置名
    }

    public class resolutionXMLfile
    {
        [XmlElement("file")]
        public List<XMLfile> cameramodellist { get; set; }

    }
    public class XMLfile
    {
        [XmlAttribute("name")]
        public string filename { get; set; }     // 解像度XMLファイル名

    }


    public class recorder
    {
        [XmlAttribute("id")]
        public int id { get; set; }     // 録画装置ID(録画装置用)

        [XmlAttribute("version")]
        public string version { get; set; }      // VERシリアル番号(録画装置用)

        [XmlElement("cameramodel")]
        public List<cameramodel> cameramodellist { get; set; }

    }
    public class cameramodel
    {
        [XmlAttribute("model")]
        public string model { get; set; }    // カメラ機種名

        [XmlElement("modelid")]
        public List<modelid> modelidlist { get; set; }

    }
    public class modelid
    {
        [XmlAttribute("comp")]
        public string comp { get; set; }    // 対象画面

        /// <summary>
        /// stream and recsetid are ints, so these attributes must also hold whole numbers for the
        /// document to load.
        /// </summary>
        [XmlAttribute("stream")]
        public int stream { get; set; }     // ストリーム

        [XmlAttribute("recsetid")]
        public int recsetid { get; set; }     // 録画設定ID

    }
}
