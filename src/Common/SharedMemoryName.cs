//----------------------------------------------------
//----------------------------------------------------
//
// Name         SharedMemoryName.cs
// Overview     SharedMemory名管理
//
//----------------------------------------------------
//----------------------------------------------------

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>共有メモリ名</summary>
    public enum SharedMemoryName
    {
        /// <summary>
        /// Member values run from 0 for None upward and double as indexes into nameText.
        /// </summary>
        None,
        Live,           //ライブ
        Live1,          //ライブ1
        Live2,          //ライブ2
        Live3,          //ライブ3
        Main,           //メイン
        Full,           //フルスクリーン
        AXA,            // AXA 通報アラーム
        AXA_DragDrop,   //AXA DragDrop時の情報取得
        AsdQueue        // AutoDeleter DownloadQueue
    };

    public static class SharedMemoryNameExt
    {
        /// <summary>
        /// Looks the name up by the enum's numeric value, so nameText must list names in exactly
        /// the enum's declaration order; a value outside the enum throws IndexOutOfRangeException.
        /// </summary>
        public static string DisplayName(this SharedMemoryName name)
        {
            return nameText[(int)name];
        }

        /// <summary>
        /// Ten entries, one per enum member; None maps to the first, and a new enum member needs
        /// its name added at the matching position.
        /// </summary>
        private static readonly string[] nameText = { 
          "",
          "LiveSharedMem", 
          "Live1SharedMem" , 
          "Live2SharedMem" ,
          "Live3SharedMem" ,
          "MainSharedMem" ,
          "FullSharedMem",

          // AXA通報アラーム SharedMemory用のName
          "ASM200D9A0C118099C4586B891F1359C3699C1",

          "ASM_DragDrop",       //AXA DragDrop時の情報取得
          "ASMDownloadQueueSharedMem"
        };
    }
}
