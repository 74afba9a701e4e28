/*
 * Collects the product attribute of every name element in capabilitytarget.xml, in document order
 * and with duplicates kept, and hands the list out through a lazily created shared instance. The
 * constructor reads nothing, so ProductTypeCollection returns null until Load has run. Each Load
 * builds a new list.
 */
using System.Xml;
using System.Xml.XPath;
using Lorvolin.Bus.Asx.FW.Common;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器のタイプを表すクラスです。
    /// </summary>
    public class ProductType
    {
        private Collection<string> _products;
        private XmlDocument _reader;
        private static ProductType _ProductType;
        private static object _syncRoot = new object();
        private static string _fileName = ConstantManager.GetApplicationXmlPath() + @"\capabilitytarget.xml";        

        public ProductType()
        {

        }
        public void Load()
        {
            _products = new Collection<string>();

            _reader = new XmlDocument();
            // Nothing is caught here, so a missing or malformed file throws to the caller after
            // _products has already been replaced by an empty list.
            _reader.Load(_fileName);

            string product;
            // カメラ名称でフィルタをかけ、キャストした自階層以下を取得します
            XmlNodeList node = ((XmlDocument)_reader.Clone()).GetElementsByTagName("name");

            for (int i = 0; i < node.Count; i++)
            {
                product = ((XmlElement)(node.Item(i))).GetAttribute("product");
                _products.Add(product);
            }
        }

        public Collection<string> ProductTypeCollection()
        {
            return _products;
        }

        public static ProductType Instance
        {
            get
            {
                if (_ProductType == null)
                {
                    lock (_syncRoot)
                    {
                        if (_ProductType == null)
                        {
                            _ProductType = new ProductType();
                        }
                    }
                }
                return _ProductType;
            }
        }

    }
}
