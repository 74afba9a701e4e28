using System;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// プリセットが持つパラメータのクラス
    /// </summary>
    public class PresetInfo
    {
        /// <summary>
        /// ロールの値
        /// </summary>
        public Double Roll;
        /// <summary>
        /// ピッチの値
        /// </summary>
        public Double Pitch;
        /// <summary>
        /// ヨーの値
        /// </summary>
        public Double Yaw;
        /// <summary>
        /// ズームの値
        /// </summary>
        public Double Zoom;
    }
}
