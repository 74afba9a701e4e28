/*
 * Maps the five camera settings XML files for XmlSerializer, in the style of RecorderSetting.cs:
 * CameraSetting.xml (categories and per-category camera settings by model and compression),
 * CameraSettingResolution.xml, CameraSettingRate.xml, CameraSettingQuality.xml (each a master list and
 * the types that pick from it) and CameraSettingBitrate.xml (bitrate tables and their items).
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// All five root classes use the element name root, so which file layout is read depends only
    /// on the type handed to XmlSerializer, not on the XML itself.
    /// </summary>
    [XmlRoot("root")]
    public class CameraSetting
    {
        [XmlElement("categorylist")]
        public categorylist categorylist { get; set; }

        /// <summary>
        /// XmlElement on a List reads repeated camsettinglist elements placed directly under root,
        /// with no wrapper element around them.
        /// </summary>
        [XmlElement("camsettinglist")]
        public List<camsettinglist> camsettinglist { get; set; }
    }

    public class categorylist
    {
        [XmlElement("category")]
        public List<category> category { get; set; }
    }

    public class category
    {
        /// <summary>
        /// A missing int attribute is left at 0 when deserialized, so a category without an id
        /// cannot be told apart from one with id 0.
        /// </summary>
        [XmlAttribute("id")]
        public int id { get; set; }         // カテゴリID

        [XmlAttribute("name")]
        public string name { get; set; }    // カテゴリ名
    }

    public class camsettinglist
    {
        /// <summary>
        /// Ties this group of camsetting entries to a category through its id from categorylist.
        /// </summary>
        [XmlAttribute("category")]
        public int category { get; set; }   // カテゴリID

        /// <summary>
        /// The C# name settinglist differs from the XML name camsetting. Only the attribute string
        /// fixes the file format, so renaming the property is harmless but changing the string is
        /// not.
        /// </summary>
        [XmlElement("camsetting")]
        public List<camsetting> settinglist { get; set; }
    }

    public class camsetting
    {
        [XmlAttribute("defaultcomp")]
        public int defaultcomp { get; set; }    // 既定の圧縮方式

        [XmlElement("modellist")]
        public modellist modellist { get; set; }

        /// <summary>
        /// The element name configration must match the files' spelling exactly, because
        /// XmlSerializer matches names case-sensitively.
        /// </summary>
        [XmlElement("configration")]
        public List<configration> configrationlist { get; set; }
    }

    public class modellist
    {
        [XmlElement("model")]
        public List<model> model { get; set; }
    }

    public class model
    {
        [XmlAttribute("name")]
        public string name { get; set; }    // カメラ機種名

        [XmlAttribute("maxstream")]
        public int maxstream { get; set; }  // 最大ストリーム数
    }

    public class configration
    {
        /// <summary>
        /// Each configration pairs one compression with IDs that point into the other files:
        /// resolutiontype into resolutiontype.id, rate into ratetype.id, quality into
        /// qualitytype.id and bitrate into bitratetable.id.
        /// </summary>
        [XmlAttribute("comp")]
        public int comp { get; set; }               // 圧縮方式

        [XmlAttribute("resolution")]
        public int resolution { get; set; }         // 解像度ID(0:全解像度)

        [XmlAttribute("resolutiontype")]
        public int resolutiontype { get; set; }     // 解像度種別ID

        [XmlAttribute("rate")]
        public int rate { get; set; }               // フレームレート種別ID

        [XmlAttribute("quality")]
        public int quality { get; set; }            // 画質種別ID

        [XmlAttribute("bitrate")]
        public int bitrate { get; set; }            // ビットレートテーブルID

        [XmlAttribute("recording")]
        public int recording { get; set; }          // 録画可否(0:不可)
    }

    [XmlRoot("root")]
    public class CameraSettingResolution
    {
        [XmlElement("resolutionlist")]
        public resolutionlist resolutionlist { get; set; }

        /// <summary>
        /// The element name typelist recurs in CameraSettingRate and CameraSettingQuality with a
        /// different type each time. The root class decides which shape is read.
        /// </summary>
        [XmlElement("typelist")]
        public resolutiontypelist typelist { get; set; }

        [XmlElement("imagepatternlist")]
        public imagepatternlist imagepatternlist { get; set; }
    }

    public class resolutionlist
    {
        [XmlElement("resolution")]
        public List<resolution> resolution { get; set; }
    }

    public class resolution
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("width")]
        public int width { get; set; }

        [XmlAttribute("height")]
        public int height { get; set; }
    }

    public class resolutiontypelist
    {
        [XmlElement("resolutiontype")]
        public List<resolutiontype> resolutiontype { get; set; }
    }

    /// <summary>
    /// A resolution type holds its default resolution ID plus the list of resolutionid entries it
    /// allows from resolutionlist.
    /// </summary>
    public class resolutiontype
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("defresolution")]
        public int defresolution { get; set; }  // 既定の解像度ID

        /// <summary>
        /// Each entry picks a resolution by value and attaches an image pattern ID from
        /// imagepatternlist.
        /// </summary>
        [XmlElement("resolutionid")]
        public List<resolutionid> resolutionid { get; set; }
    }

    public class resolutionid
    {
        [XmlAttribute("value")]
        public int value { get; set; }          // 解像度ID

        [XmlAttribute("imagepattern")]
        public int imagepattern { get; set; }   // 撮像モード

        [XmlAttribute("defimagepatternflg")]
        public int defimagepatternflg { get; set; }
    }

    public class imagepatternlist
    {
        [XmlElement("imagepattern")]
        public List<imagepattern> imagepattern { get; set; }
    }

    public class imagepattern
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("cgiparam")]
        public string cgiparam { get; set; }    // 撮像モード設定のCGIパラメータ
    }

    [XmlRoot("root")]
    public class CameraSettingRate
    {
        [XmlElement("ratelist")]
        public ratelist ratelist { get; set; }

        [XmlElement("typelist")]
        public ratetypelist typelist { get; set; }
    }

    public class ratelist
    {
        [XmlElement("rate")]
        public List<rate> rate { get; set; }
    }

    public class rate
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("value")]
        public int value { get; set; }      // フレームレート(ips)
    }

    public class ratetypelist
    {
        [XmlElement("ratetype")]
        public List<ratetype> ratetype { get; set; }
    }

    /// <summary>
    /// Like resolutiontype, a ratetype holds a default (defrate) and the rate IDs it allows.
    /// rateid.value points at rate.id, whose value is frames per second.
    /// </summary>
    public class ratetype
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("defrate")]
        public int defrate { get; set; }

        [XmlElement("rateid")]
        public List<rateid> rateid { get; set; }
    }

    public class rateid
    {
        [XmlAttribute("value")]
        public int value { get; set; }
    }

    [XmlRoot("root")]
    public class CameraSettingQuality
    {
        [XmlElement("qualitylist")]
        public qualitylist qualitylist { get; set; }

        [XmlElement("typelist")]
        public qualitytypelist typelist { get; set; }
    }

    public class qualitylist
    {
        [XmlElement("quality")]
        public List<quality> quality { get; set; }
    }

    public class quality
    {
        [XmlAttribute("id")]
        public int id { get; set; }
    }

    public class qualitytypelist
    {
        [XmlElement("qualitytype")]
        public List<qualitytype> qualitytype { get; set; }
    }

    /// <summary>
    /// Follows the same pattern as ratetype: defquality plus a list of qualityid values pointing at
    /// quality.id.
    /// </summary>
    public class qualitytype
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlAttribute("defquality")]
        public int defquality { get; set; }

        [XmlElement("qualityid")]
        public List<qualityid> qualityid { get; set; }
    }

    public class qualityid
    {
        [XmlAttribute("value")]
        public int value { get; set; }
    }

    [XmlRoot("root")]
    public class CameraSettingBitrate
    {
        [XmlElement("bitratetablelist")]
        public bitratetablelist bitratetablelist { get; set; }

        [XmlElement("bitratelist")]
        public bitratelist bitratelist { get; set; }
    }

    public class bitratetablelist
    {
        [XmlElement("bitratetable")]
        public List<bitratetable> bitratetable { get; set; }
    }

    /// <summary>
    /// A bitrate table, chosen through configration.bitrate, holds one comp entry per compression
    /// and resolution pair. The XML name comp maps to the complist property.
    /// </summary>
    public class bitratetable
    {
        [XmlAttribute("id")]
        public int id { get; set; }

        [XmlElement("comp")]
        public List<bitratecomp> complist { get; set; }
    }

    public class bitratecomp
    {
        [XmlAttribute("id")]
        public int id { get; set; }             // 圧縮方式

        [XmlAttribute("resolutionid")]
        public int resolutionid { get; set; }

        /// <summary>
        /// Here bitrate elements map to the bitrate class. Under bitratelist the same element name
        /// maps to bitratelistitem instead, so the parent element decides the type.
        /// </summary>
        [XmlElement("bitrate")]
        public List<bitrate> bitratelist { get; set; }
    }

    public class bitrate
    {
        [XmlAttribute("quality")]
        public int quality { get; set; }

        [XmlAttribute("rate")]
        public int rate { get; set; }

        /// <summary>
        /// The XML name smartcoding maps to the C# property smartCoding. Attribute names are
        /// matched exactly, so the lowercase spelling in the file is what counts.
        /// </summary>
        [XmlAttribute("smartcoding")]
        public int smartCoding { get; set; }

        /// <summary>
        /// Refers to a bitratelistitem.id in the bitratelist of the same file.
        /// </summary>
        [XmlAttribute("value")]
        public int value { get; set; }          // ビットレート項目ID
    }

    public class bitratelist
    {
        [XmlElement("bitrate")]
        public List<bitratelistitem> bitrate { get; set; }
    }

    /// <summary>
    /// Only id is mapped here. XmlSerializer ignores any other attributes on these elements by
    /// default.
    /// </summary>
    public class bitratelistitem
    {
        [XmlAttribute("id")]
        public int id { get; set; }
    }
}
