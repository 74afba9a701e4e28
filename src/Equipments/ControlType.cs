/*
 * Keeps the assembly file and class of a control element and creates an instance of that class
 * through InstanceCreator, from the application's assembly folder.
 */
using System.Xml;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// 機器種別の制御（ActiveX）定義：&lt;control type assembly class/&gt;
    /// </summary>
    public class ControlType
    {
        private string _assembly;

        private string _class;

        public ControlType(XmlElement element)
        {
            _assembly = element.GetAttribute("assembly");
            _class = element.GetAttribute("class");
        }

        /// <summary>制御のインスタンスを生成する</summary>
        public object NewControl()
        {
            // Unlike CommandType, no constructor argument is passed.
            return InstanceCreator.FromName(ConstantManager.GetAssemblyPath() + @"\" + _assembly, _class);
        }
    }
}
