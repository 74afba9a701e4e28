using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// Capability情報（1機種・1バージョン分）
    /// </summary>
    public class CapabilityInfoItem
    {
        /// <summary>DisplayCatalogName</summary>
        public string Name { get; set; }

        /// <summary>バージョン</summary>
        public string Version { get; set; }

        /// <summary>Capability情報（key=value の行）</summary>
        public string Data { get; set; }

        /// <summary>Capability情報を key と value に分割した値（保存しない）</summary>
        [XmlIgnore]
        public Dictionary<string, string> ConvertedData { get; set; }
    }
}
