/*
 * Loads an assembly from a file path and creates an instance of a named class in it, passing args
 * to the matching constructor.
 */
using System.Reflection;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// アセンブリファイルとクラス名からインスタンスを生成する
    /// </summary>
    public static class InstanceCreator
    {
        /// <summary>
        /// 指定アセンブリファイルを読み込み、指定クラスのインスタンスを生成する
        /// </summary>
        /// <param name="assemblyFilePath">アセンブリファイルのパス</param>
        /// <param name="className">クラスの完全名</param>
        /// <param name="args">コンストラクタの引数</param>
        /// <returns>生成したインスタンス（クラスがない場合はnull）</returns>
        public static object FromName(string assemblyFilePath, string className, params object[] args)
        {
            // The class name is matched case-sensitively (ignoreCase false). A missing or
            // unloadable file makes LoadFrom throw rather than return null.
            return Assembly.LoadFrom(assemblyFilePath).CreateInstance(className, false, BindingFlags.Default, null, args, null, null);
        }
    }
}
