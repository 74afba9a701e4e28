namespace Lorvolin.Bus.Asx.FW.Equipments
{
    public class PtzInfo
    {
        /// <summary>
        /// パン角度
        /// </summary>
        public double Pan;

        /// <summary>
        /// チルト角度
        /// </summary>
        public double Tilt;

        /// <summary>
        /// ズーム角度
        /// </summary>
        public double Zoom;
    }
}
