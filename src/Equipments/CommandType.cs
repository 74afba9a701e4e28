/*
 * Keeps the assembly file and class named by one command element and builds command objects from
 * them through InstanceCreator, with the assembly resolved against the application's assembly
 * folder.
 */
using System.Xml;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器種別のコマンド定義：&lt;command name assembly class/&gt;
    /// </summary>
    public class CommandType
    {
        private string _assembly;

        private string _class;

        public CommandType(XmlElement element)
        {
            // GetAttribute returns an empty string for a missing attribute; nothing is checked
            // until a command is built.
            _assembly = element.GetAttribute("assembly");
            _class = element.GetAttribute("class");
        }

        /// <summary>機器に対するコマンドを生成する（コマンドのコンストラクタに機器を渡す）</summary>
        public ICommand NewCommand(IEquipment equipment)
        {
            // The path joins the assembly folder and the file name, e.g. folder plus "\" plus the
            // assembly attribute.
            return (ICommand)InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + @"\" + _assembly, _class, equipment);
        }

        /// <summary>機器種別ごとのコマンドを生成する</summary>
        public ICommand NewTypeCommand()
        {
            return (ICommand)InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + @"\" + _assembly, _class);
        }
    }
}
