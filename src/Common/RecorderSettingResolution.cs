/*
 * Maps an XML settings document onto plain classes for XmlSerializer. The document has a root
 * element with a version attribute, a list of recorder ids, a table pairing recorder ids with
 * resolution ids, and camera lists that group models with their resolution entries. The classes
 * only hold data; reading and writing are done by the serializer.
 */
using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.APLogLib;
using System.Xml.Serialization;

namespace Lorvolin.Bus.Asx.FW.Common
{
    [XmlRoot("root")]
    public class RecorderSettingResolution
    {
        [XmlAttribute("version")]
        public string version { get; set; }

        [XmlElement("recorderidlist")]
        public recorderlist recorderidlist { get; set; }

        [XmlElement("recparametertable")]
        public recparametertable recparametertable { get; set; }

        /// <summary>
        /// XmlElement on a list means each cameraresolutioninfolist element placed directly under
        /// the root adds one entry, with no wrapping element around them.
        /// </summary>
        [XmlElement("cameraresolutioninfolist")]
        public List<cameralist> cameralist { get; set; }
    }

    public class recorderlist
    {
        [XmlElement("recorderid")]
        public List<targetrecorder> recorderid { get; set; }
    }

    public class targetrecorder
    {
        [XmlAttribute("id")]
        public int id { get; set; }


    }


    public class recparametertable
    {
        [XmlElement("recparameter")]
        public List<recparameter> recparameter { get; set; }
    }
    public class recparameter
    {
        /// <summary>
        /// Both values are int, so an attribute that is not an integer makes deserialization fail.
        /// </summary>
        [XmlAttribute("recid")]
        public int recid { get; set; }

        [XmlAttribute("resolutionid")]
        public int resolutionid { get; set; }
    }


    public class cameralist
    {
        [XmlAttribute("version")]
        public string version { get; set; }
        [XmlElement("model")]
        public List<modelinfolist> modelinfolist { get; set; }
    }
    public class modelinfolist
    {
        /// <summary>
        /// The C# property is cameraname, but the XML attribute it maps to is name.
        /// </summary>
        [XmlAttribute("name")]
        public string cameraname { get; set; }

        [XmlElement("resolution")]
        public List<resolutioninfo> resolutionlist { get; set; }

    }
    public class resolutioninfo
    {
        [XmlAttribute("comp")]
        public int comp { get; set; }
        [XmlAttribute("resolutionid")]
        public int resolutionid { get; set; }
        
        [XmlAttribute("imagepattern")]
        public int imagepattern { get; set; } 
        [XmlAttribute("defimagepatternflg")]
        public int defimagepatternflg { get; set; }
        
        

    }


}
