/*
 * Classifies camera model names by substring. Names containing X8570 or S8530 count as
 * multi-sensor cameras, and only S8530 names as supporting image pattern settings, so the second
 * set lies inside the first. Case is ignored, and null or empty names return false.
 */
namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// マルチセンサーカメラ共通クラス
    /// </summary>
    public class MultiSensorCameraCommon
    {
        /// <summary>
        /// 全天候マルチセンサーカメラか
        /// </summary>
        /// <param name="catalogName">モデル名</param>
        /// <returns>全天候マルチセンサーカメラ true・false</returns>
        public static bool IsMultiSensorCamera(string catalogName)
        {
            // Example: "wv-x8570n" becomes "WV-X8570N", contains X8570 and returns true here, but
            // IsSetImagePatternCamera returns false for it.
            if (!string.IsNullOrEmpty(catalogName) && (
                catalogName.ToUpper().Contains("X8570") ||
                catalogName.ToUpper().Contains("S8530")))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 画像パターン設定が可能な全天候マルチセンサーカメラか
        /// </summary>
        /// <param name="catalogName">モデル名</param>
        /// <returns>全天候マルチセンサーカメラ true・false</returns>
        public static bool IsSetImagePatternCamera(string catalogName)
        {
            if (!string.IsNullOrEmpty(catalogName) && (
                catalogName.ToUpper().Contains("S8530")))
            {
                return true;
            }
            return false;
        }
    }
}
