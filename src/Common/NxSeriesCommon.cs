/*
 * Classifies camera and recorder model names by substring checks. None of the three methods checks
 * for null, so a null name throws NullReferenceException.
 */
namespace Lorvolin.Bus.Asx.FW.Common
{
    public class NxSeriesCommon
    {
        /// <summary>
        /// NXシリーズかどうか
        /// </summary>
        /// <param name="catalogName">カメラ機種名</param>
        /// <returns>NXなら <see langword="true"/>、それ以外なら<see langword="false"/></returns>
        public static bool IsNxSeries(string catalogName)
        {
            // The check ignores case through ToUpper: "nx300" matches once it becomes "NX300".
            if (catalogName.ToUpper().Contains("NX400") || 
                catalogName.ToUpper().Contains("NX200") || 
                catalogName.ToUpper().Contains("NX300") ||
                catalogName.ToUpper().Contains("NX100"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 2port対応録画装置かどうか
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <returns> <CODE>true</CODE> の場合、2port対応録画装置 </returns>
        public static bool IsTwoPortRecoder(string modelName)
        {
            // NX100は除外
            if (modelName.IndexOf("NX") >= 0 && !modelName.Contains("NX100"))
            {
                // Unlike IsNxSeries, this check is case-sensitive: "NX400" returns true, while
                // "NX100" and "nx400" return false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 2port対応録画装置かどうか
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <returns> <CODE>true</CODE> の場合、2port対応録画装置 </returns>
        public static bool IsTwoPortRecoderNV(string modelName)
        {
            // NX100は除外
            if ( !modelName.Contains("NV2") && !modelName.Contains("NX100"))
            {
                // True for every name without NV2 or NX100, including an empty string: "NV300"
                // gives true and "NV200" gives false.
                return true;
            }
            return false;
        }


    }
}
