/*
 * Builds a device-type description from one XML element and acts as a factory for the equipment,
 * controls and commands that element lists. The constructor reads four attributes, then fills four
 * lookup tables from the first controls, type, commands and informations elements, and throws
 * ArgumentException on any duplicate key. Later calls look a name up in those tables and hand the
 * creation to ControlType or CommandType, throwing ArgumentException when the name is not
 * registered. TryGetInfo and the two Contains methods are the non-throwing checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Lorvolin.Bus.Asx.FW.Common;
using System.Windows.Forms;


namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器のタイプを表すクラスです。
    /// </summary>
    public class EquipmentType
    {
        /// <summary>
        /// 情報名：機器のタイプ
        /// </summary>
        public const string INFO_NAME_TYPE = "Type";

        /// <summary>
        /// レコーダ
        /// </summary>
        public const string INFO_VALUE_TYPE_REC = "Recorder";

        /// <summary>
        /// カメラ
        /// </summary>
        public const string INFO_VALUE_TYPE_CAM = "Camera";

        /// <summary>
        /// エンコードキットオプション
        /// </summary>
        public const string INFO_VALUE_TYPE_ENC = "Encoder";

        /// <summary>
        /// デコードキットオプション
        /// </summary>
        public const string INFO_VALUE_TYPE_DEC = "Decoder";

        /// <summary>
        /// FMサーバ
        /// </summary>
        public const string INFO_VALUE_TYPE_FMS = "FMServer";

        /// <summary>
        /// ネットワークマイク
        /// </summary>
        public const string INFO_VALUE_TYPE_MIC = "NetworkMic";

        /// <summary>
        /// 情報名：独立している
        /// </summary>
        public const string INFO_NAME_INDEPENDENCE_TYPE = "IndependenceType";

        /// <summary>
        /// 独立している
        /// </summary>
        public const string INFO_VALUE_INDEPENDENCE_TYPE_INDEPENDENCE = "True";

        /// <summary>
        /// 独立していない
        /// </summary>
        public const string INFO_VALUE_INDEPENDENCE_TYPE_UNDER_RECORDER = "False";

        /// <summary>
        /// 名前
        /// </summary>
        private string _catalogName;

        /// <summary>
        /// バージョン
        /// </summary>
        private string _version;

        /// <summary>
        /// アセンブリ名
        /// </summary>
        private string _assembly;

        /// <summary>
        /// クラス名
        /// </summary>
        private string _class;

        /// <summary>
        /// コントロールテーブル
        /// </summary>
        private Dictionary<string, ControlType> _controls = new Dictionary<string, ControlType>();

        /// <summary>
        /// コマンドテーブル
        /// </summary>
        private Dictionary<string, CommandType> _commands = new Dictionary<string, CommandType>();

        /// <summary>
        /// 情報テーブル
        /// </summary>
        private Dictionary<string, string> _infos = new Dictionary<string, string>();

        /// <summary>
        /// タイプ共通コマンドテーブル
        /// </summary>
        private Dictionary<string, CommandType> _typeCommands = new Dictionary<string, CommandType>();

        /// <summary>
        /// 機器タイプを作成する
        /// </summary>
        /// <param name="pathNavigate">機器タイプの情報を含んだXMLエレメント</param>
        public EquipmentType(IXPathNavigable pathNavigate)
        {
            if (pathNavigate == null)
            {
                throw new ArgumentNullException("pathNavigate");
            }
            // The navigator is used as an XmlElement; every attribute and child lookup below goes
            // through this element.
            XmlElement element = pathNavigate as XmlElement;

            // Name and version are exposed as CatalogName and Version. The assembly and class are
            // kept only for NewEquipment to load the implementation type.
            _catalogName = element.GetAttribute("name");
            _version = element.GetAttribute("version");
            _assembly = element.GetAttribute("assembly");
            _class = element.GetAttribute("class");

            {
                // GetElementsByTagName searches all descendants, so only the first controls
                // element in document order is used, and every control element anywhere beneath it
                // is registered.
                XmlNodeList nodeList = element.GetElementsByTagName("controls");
                if ((nodeList != null) && (0 < nodeList.Count))
                {
                    XmlNodeList elementList = (nodeList[0] as XmlElement).GetElementsByTagName("control");
                    if (elementList != null)
                    {
                        for (int i = 0; i < elementList.Count; i++)
                        {
                            XmlElement controlElement = elementList.Item(i) as XmlElement;
                            // The ControlType is built from the element before the duplicate
                            // check. The table is keyed by the type attribute, which is the same
                            // string later passed to NewControl.
                            ControlType controlType = new ControlType(controlElement);
                            string controlTypeName = controlElement.GetAttribute("type");
                            // A repeated type stops construction with ArgumentException, so one
                            // duplicate in the XML leaves no EquipmentType at all.
                            if (_controls.ContainsKey(controlTypeName))
                            {
                                throw new ArgumentException("control type:" + controlTypeName + "は重複している");
                            }
                            _controls.Add(controlTypeName, controlType);
                        }
                    }
                }
            }

            {
                // The first element named type supplies the type-wide commands. They go into
                // _typeCommands, are created without an equipment by NewTypeCommand, and are
                // looked up separately from the commands section.
                XmlNodeList nodeList = element.GetElementsByTagName("type");
                if ((nodeList != null) && (0 < nodeList.Count))
                {
                    XmlNodeList elementList = (nodeList[0] as XmlElement).GetElementsByTagName("command");
                    if (elementList != null)
                    {
                        for (int i = 0; i < elementList.Count; i++)
                        {
                            XmlElement commandElement = elementList.Item(i) as XmlElement;
                            CommandType commandType = new CommandType(commandElement);
                            string commandName = commandElement.GetAttribute("name");
                            if (_typeCommands.ContainsKey(commandName))
                            {
                                throw new ArgumentException("コマンド名:" + commandName + "は重複している");
                            }
                            _typeCommands.Add(commandName, commandType);
                        }
                    }
                }
            }

            {
                // Per-equipment commands come from the first commands element and are keyed by
                // their name attribute. Duplicates throw, just as for controls.
                XmlNodeList nodeList = element.GetElementsByTagName("commands");
                if ((nodeList != null) && (0 < nodeList.Count))
                {
                    XmlNodeList elementList = (nodeList[0] as XmlElement).GetElementsByTagName("command");
                    if (elementList != null)
                    {
                        for (int i = 0; i < elementList.Count; i++)
                        {
                            XmlElement commandElement = elementList.Item(i) as XmlElement;
                            CommandType commandType = new CommandType(commandElement);
                            string commandName = commandElement.GetAttribute("name");
                            if (_commands.ContainsKey(commandName))
                            {
                                throw new ArgumentException("コマンド名:" + commandName + "は重複している");
                            }
                            _commands.Add(commandName, commandType);
                        }
                    }
                }
            }

            {
                // Each information element adds one name/value string pair. For example, name
                // "Type" with value "Camera" makes GetInfo(INFO_NAME_TYPE) return
                // INFO_VALUE_TYPE_CAM.
                XmlNodeList nodeList = element.GetElementsByTagName("informations");
                if ((nodeList != null) && (0 < nodeList.Count))
                {
                    XmlNodeList elementList = (nodeList[0] as XmlElement).GetElementsByTagName("information");
                    if (elementList != null)
                    {
                        for (int i = 0; i < elementList.Count; i++)
                        {
                            XmlElement infoElement = elementList.Item(i) as XmlElement;
                            string infoName = infoElement.GetAttribute("name");
                            string infoValue = infoElement.GetAttribute("value");
                            if (_infos.ContainsKey(infoName))
                            {
                                throw new ArgumentException("情報名:" + infoName + "は重複している");
                            }
                            _infos.Add(infoName, infoValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 機器情報を返す
        /// </summary>
        /// <param name="name">機器の情報名</param>
        /// <returns>機器情報</returns>
        public string GetInfo(string name)
        {
            // Throws instead of returning null when the name was not in the informations section;
            // use TryGetInfo when the name may be absent.
            if (_infos.ContainsKey(name))
            {
                return _infos[name];
            }
            throw new ArgumentException("情報名：" + name + "は登録されていない");
        }

        /// <summary>
        /// 機器情報を返す
        /// </summary>
        /// <param name="name">機器の情報名</param>
        /// <param name="value">機器情報</param>
        /// <returns>取得に成功したときtrue</returns>
        public bool TryGetInfo(string name, out string value)
        {
            // value is set to null first, so it is null whenever the method returns false.
            value = null;
            if (_infos.ContainsKey(name))
            {
                value = _infos[name];
                return true;
            }
            return false;
        }

        /// <summary>
        /// 機種名
        /// </summary>
        public string CatalogName
        {
            get
            {
                return _catalogName;
            }
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// 機器情報を返す
        /// </summary>
        public Dictionary<string, string> Infos
        {
            get
            {
                // Returns the internal dictionary itself, not a copy, so entries a caller adds or
                // removes are seen by GetInfo and TryGetInfo.
                return _infos;
            }
        }

        /// <summary>
        /// 機器を作成する
        /// </summary>
        /// <returns>機器の実装クラス</returns>
        public IEquipment NewEquipment()
        {
            // The assembly attribute is taken relative to the directory from
            // ConstantManager.GetAssemblyPath(). If the created object does not implement
            // IEquipment, or nothing comes back, the as-cast gives null and the ArgumentException
            // below names the class.
            IEquipment result = InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + @"\" + _assembly, _class) as IEquipment;
            if (result != null)
            {
                return result;
            }
            throw new ArgumentException("クラス名：" + _class + "はIEquipmentを継承していない");
        }

        /// <summary>
        /// コントロールを作成する
        /// </summary>
        /// <param name="type">コントロールのタイプ</param>
        /// <returns>コントロールのインスタンス</returns>
        public object NewControl(string type)
        {
            if (_controls.ContainsKey(type))
            {
                // The creation itself is left to the registered ControlType; this method only maps
                // the type string to it.
                return _controls[type].NewControl();
            }
            throw new ArgumentException("タイプ：" + type + "のActiveXは登録されていない");
        }

        /// <summary>
        /// コマンドを作成する
        /// </summary>
        /// <param name="name">コマンド名</param>
        /// <param name="equipment">機器情報</param>
        /// <returns>コマンドのインスタンス</returns>
        public ICommand NewCommand(string name, IEquipment equipment)
        {
            if (_commands.ContainsKey(name))
            {
                // The equipment argument is passed on to CommandType.NewCommand, while
                // NewTypeCommand below passes none. That is the practical difference between the
                // two command tables.
                return _commands[name].NewCommand(equipment);
            }
            throw new ArgumentException("コマンド名：" + name + "のコマンドは実装されていない");
        }

        /// <summary>
        /// タイプ毎の共通コマンドを作成する
        /// </summary>
        /// <param name="name">コマンド名</param>
        /// <returns>コマンドのインスタンス</returns>
        public ICommand NewTypeCommand(string name)
        {
            if (_typeCommands.ContainsKey(name))
            {
                // This throws for a name that exists only among the per-equipment commands, just
                // as NewCommand throws for a name that exists only among the type-wide ones.
                return _typeCommands[name].NewTypeCommand();
            }
            throw new ArgumentException("型毎のコマンド名：" + name + "のコマンドは実装されていない");
        }

        /// <summary>
        /// コマンドが登録されているか確認する
        /// </summary>
        /// <param name="name">コマンド名</param>
        /// <returns></returns>
        public bool ContainsCommandName(string name)
        {
            // Checks only the per-equipment commands. A name that exists only among the type-wide
            // commands returns false here and true from ContainsTypeCommandName.
            return _commands.ContainsKey(name);
        }

        /// <summary>
        /// 型毎のコマンドが登録されているか確認する
        /// </summary>
        /// <param name="name">コマンド名</param>
        /// <returns></returns>
        public bool ContainsTypeCommandName(string name)
        {
            return _typeCommands.ContainsKey(name);
        }
    }
}
