namespace Lorvolin.Bus.Asx.FW.Equipments
{
    /// <summary>
    /// パノラマ角度とパノラマ天地が画角連動かの情報
    /// </summary>
    public class PanoramaInfo
    {
        /// <summary>
        /// パノラマ角度
        /// </summary>
        public int PanoramaAngle;

        /// <summary>
        /// パノラマ天地が画角連動か
        /// </summary>
        public int WPanoramaUpsideDown;

        /// <summary>
        /// ロール角度
        /// </summary>
        public double WPanoramaAngle;
    }
}
