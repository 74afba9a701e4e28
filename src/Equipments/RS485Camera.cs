/*
 * Collects the product attribute of every name element in RS485target.xml into a list, in document
 * order and with duplicates kept, reachable through a lazily created shared instance.
 * RS485CameraCollection returns null until Load has run, and each Load replaces the list.
 */
using System.Xml;
using System.Xml.XPath;
using Lorvolin.Bus.Asx.FW.Common;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    public class RS485Camera
    {
        private Collection<string> _rs485Cams;
        private XmlDocument _reader;
        private static RS485Camera _RS485Camera;
        private static object _syncRoot = new object();
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + @"\RS485target.xml";

        /// <summary>
        /// The constructor is public, so instances other than Instance can exist, each with its own
        /// list that needs its own Load call.
        /// </summary>
        public RS485Camera()
        {

        }

        public void Load()
        {
            _rs485Cams = new Collection<string>();
            
            _reader = new XmlDocument();
            // Exceptions from reading the file propagate; by then the list is already a new, empty
            // one.
            _reader.Load(_fileName);

            string rs485Cam;
            // カメラ名称でフィルタをかけ、キャストした自階層以下を取得します
            XmlNodeList node = ((XmlDocument)_reader.Clone()).GetElementsByTagName("name");

            for (int i = 0; i < node.Count; i++)
            {
                rs485Cam = ((XmlElement)(node.Item(i))).GetAttribute("product");
                _rs485Cams.Add(rs485Cam);
            }
        }

        public Collection<string> RS485CameraCollection()
        {
            return _rs485Cams;
        }


        public static RS485Camera Instance
        {
            get
            {
                if (_RS485Camera == null)
                {
                    lock (_syncRoot)
                    {
                        if (_RS485Camera == null)
                        {
                            _RS485Camera = new RS485Camera();
                        }
                    }
                }
                return _RS485Camera;
            }
        }
    }
}
