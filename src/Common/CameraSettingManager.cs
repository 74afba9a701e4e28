/*
 * Loads five XML camera definition files once into a lazily created singleton and answers camera
 * configuration queries against them: codec lists, resolution, frame rate and quality choices,
 * bitrate entries, image patterns and recorder parameters. The constructor deserializes each file
 * into its own field. A file that is absent leaves its field null, and the getters generally check
 * the field they use, log, and return null, false, 0, -1 or an empty result instead of throwing.
 * Per-model queries first resolve a configration through GetConfig, which walks the categories,
 * matches the model name by suffix and then by substring, and falls back to the category named by
 * CATEGORY_ETC. The list getters then follow the ids in that configration into the resolution,
 * rate, quality and bitrate tables, and recorder queries delegate to
 * RecorderSettingManager.Instance and map the ids it returns back onto the resolution table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// カメラ設定ファイル管理クラス
    /// </summary>
    public class CameraSettingManager
    {
        #region メンバ定義

        /// <summary>
        /// カテゴリ名
        /// </summary>
        private const string CATEGORY_ETC = "その他";

        /// <summary>
        /// ログ出力タイトル
        /// </summary>
        private const string LOG_MSG_TITLE = "CameraSettingXMLData";
        /// <summary>
        /// ログメッセージ定義
        /// </summary>
        private const string LOG_MSG_ERROR_FILEEXISTS = "File does not exist:";
        /// <summary>
        /// Most log lines are built by concatenation: a message constant, then
        /// LOG_MSG_ERROR_PARAMETER with key=value pairs, then LOG_MSG_ERROR_FILENAME, a backslash
        /// and one of the file-name constants below. The file-unread form uses only the message, a
        /// backslash and the file name.
        /// </summary>
        private const string LOG_MSG_ERROR_FILEUNREAD = "File unread - filename:";
        private const string LOG_MSG_ERROR_FILENAME = " filename=";
        private const string LOG_MSG_ERROR_PARAMETERILLEGAL = "Parameter illegal:";
        private const string LOG_MSG_ERROR_PARAMETER = " - param:";
        /// <summary>
        /// Logged when a category listed in categorylist has no camsettinglist with the same id.
        /// GetAllCameraModel skips such a category, while GetCompList, CheckH265Function,
        /// GetCategory and GetConfig end their whole search on it.
        /// </summary>
        private const string LOG_MSG_ERROR_NOCAMERACATEGORY = "No target category";
        private const string LOG_MSG_ERROR_NOETCCATEGORY = "No etc category";
        private const string LOG_MSG_ERROR_NOOTHERCATEGORY = "No other category";
        private const string LOG_MSG_ERROR_NOTARGETCAMERADATA = "No target camera data";
        private const string LOG_MSG_ERROR_NOTARGETMODELDATA = "No target model data";
        private const string LOG_MSG_ERROR_NOETCCAMERATDATA = "No etc camera data";
        private const string LOG_MSG_ERROR_NOTARGETCOMPDATA = "No target comp data";
        private const string LOG_MSG_ERROR_NOETCTARGETCOMPDATA = "No etc comp data";
        private const string LOG_MSG_ERROR_NOTARGETRECORDINGDATA = "No target recording data";
        private const string LOG_MSG_ERROR_NOTARGETCOMPLISTDATA = "No target complist data";
        /// <summary>
        /// Logged at Debug level after a lookup has fallen back to the catch-all category's
        /// definitions, so the fallback is visible only at that level.
        /// </summary>
        private const string LOG_MSG_WARNING_GETETCDATA = "Get Etc data";

        private const string LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA = "No target resolution data";
        private const string LOG_MSG_ERROR_NODEFAULTRESOLUTIONDATA = "No default resolution data";
        private const string LOG_MSG_ERROR_NORECPARAMETERTABLE = "No recparametertable data";
        private const string LOG_MSG_ERROR_NOTARGETRECPARAMETER = "No target recparameter data";
        private const string LOG_MSG_ERROR_NORECPARAMETER = "No recparameter data";
        private const string LOG_MSG_ERROR_NORESOLUTIONLIST = "No resolutionlist data";
        private const string LOG_MSG_ERROR_NORESOLUTION = "No resolution data";
        private const string LOG_MSG_ERROR_NORECORDERRESOLUTION = "No recorder resolution data";
        private const string LOG_MSG_ERROR_NO_IMAGEPATTERN = "No imagepattern data";
        private const string LOG_MSG_ERROR_NOTARGETBITRATETABLE = "No target bitrate table";
        private const string LOG_MSG_ERROR_NOTARGETBITRATEDATA = "No target bitrate data";

        /// <summary>
        /// Frame rate messages. They cover an unknown ratetype id, a ratetype whose default rate id
        /// is absent from ratelist, and a file without a ratelist.
        /// </summary>
        private const string LOG_MSG_ERROR_NOTARGETRATEDATA = "No target rate data";
        private const string LOG_MSG_ERROR_NODEFAULTRATEDATA = "No default rate data";
        private const string LOG_MSG_ERROR_NORATELISTDATA = "No ratelist data";
        
        /// <summary>
        /// Quality messages. They are used by GetQualityByID, GetQualityList and CheckReadQuality,
        /// the last one distinguishing a missing qualitylist from a missing quality array.
        /// </summary>
        private const string LOG_MSG_ERROR_NOTARGETQUALITYDATA = "No target quality data";
        private const string LOG_MSG_ERROR_NODEFAULTQUALITYDATA = "No default quality data";
        private const string LOG_MSG_ERROR_NOREQUALITYLIST = "No qualitylist data";
        private const string LOG_MSG_ERROR_NOQUALITY = "No quality data";

        /// <summary>
        /// The five camera file names do double duty. Each Read method joins one of them to
        /// ConstantManager.GetApplicationXmlPath() with a backslash to build the path it loads, and
        /// the same names label log lines and ShowInvalidMessage output.
        /// </summary>
        private const string LOG_MSG_FILE_NAME_CAMERA_SETTING = "CameraSetting.xml";
        private const string LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION = "CameraSettingResolution.xml";
        private const string LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE = "CameraSettingRate.xml";
        private const string LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY = "CameraSettingQuality.xml";
        private const string LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE = "CameraSettingBitrate.xml";
        private const string LOG_MSG_FILE_NAME_RECORDER_SETTING = "RecorderSetting.xml";
        /// <summary>
        /// Used only as a label in ShowInvalidMessage calls for recorder-side lookups; nothing in
        /// this class reads a file under this name.
        /// </summary>
        private const string LOG_MSG_FILE_NAME_RECORDER_SETTING_RESOLUTION = "RecorderSettingResolution.xml";

        /// <summary>
        /// カメラ機種情報
        /// </summary>
        private CameraSetting _cameraSetting;
        /// <summary>
        /// カメラビットレート情報
        /// </summary>
        private CameraSettingBitrate _cameraSettingBitrate;
        /// <summary>
        /// カメラ画質情報
        /// </summary>
        private CameraSettingQuality _cameraSettingQuality;
        /// <summary>
        /// カメラフレームレート情報
        /// </summary>
        private CameraSettingRate _cameraSettingRate;
        /// <summary>
        /// カメラ解像度情報
        /// </summary>
        private CameraSettingResolution _cameraSettingResolution;

        /// <summary>
        /// インスタンス
        /// </summary>
        public static CameraSettingManager _CameraSettingManager = null;
        /// <summary>
        /// ロックオブジェクト
        /// </summary>
        private static object _syncRoot = new object();

        #endregion

        #region プロパティ

        /// <summary>
        /// インスタンス取得
        /// </summary>
        public static CameraSettingManager Instance
        {
            // Lazily creates the shared instance on first access. Initialize does the locked
            // double check, so concurrent first readers still end up with one instance. If the
            // constructor throws, the field stays null and the exception reaches the reader, and
            // the next access tries construction again.
            get
            {
                //インスタンスがnullの場合は生成
                if (_CameraSettingManager == null)
                {
                    CameraSettingManager.Initialize();
                }

                return _CameraSettingManager;
            }
        }

        #endregion

        /// <summary>
        /// カメラ情報
        /// </summary>
        public class CamInfo
        {
            /// <summary>
            /// カメラ設定情報
            /// </summary>
            public ConfigInfo camconfig { get; set; }
            /// <summary>
            /// 解像度情報
            /// </summary>
            public ResolutionInfo resolution { get; set; }
            /// <summary>
            /// フレームレート
            /// </summary>
            public RateInfo rate { get; set; }
            /// <summary>
            /// 画質情報
            /// </summary>
            public QualityInfo quality { get; set; }
            /// <summary>
            /// 記録可能カメラか
            /// </summary>
            public bool isecording { get; set; }
            /// <summary>
            /// ビットレート情報
            /// </summary>
            public bitratelistitem bitrate { get; set; }
        }

        /// <summary>
        /// カメラ設定情報
        /// </summary>
        public class ConfigInfo
        {
            /// <summary>
            /// カテゴリ情報
            /// </summary>
            public category category { get; set; }
            /// <summary>
            /// カメラ型式
            /// </summary>
            public string model { get; set; }
            /// <summary>
            /// 符号化形式
            /// </summary>
            public int comp { get; set; }
            /// <summary>
            /// カメラ設定情報
            /// </summary>
            public configration camconf { get; set; }
        }

        /// <summary>
        /// 解像度情報
        /// </summary>
        /// <remarks>処理形態データ管理クラスのリストから返却されたオブジェクトをマッピングする用のクラス</remarks>
        public class ResolutionInfo
        {
            /// <summary>
            /// Default resolution. For type-based lookups it is the resolutiontype's defresolution
            /// entry. For recorder lookups it is the first mapped entry, or a blank resolution when
            /// nothing mapped. The pattern-filtered overloads also return a blank one on failure.
            /// </summary>
            public resolution defresolution { get; set; }
            /// <summary>
            /// Resolutions in the order their ids appear in the source list. Ids with no entry in
            /// the resolution table are skipped without a log line.
            /// </summary>
            public List<resolution> resolutionlist { get; set; }
        }

        /// <summary>
        /// フレームレート
        /// </summary>
        /// <remarks>処理形態データ管理クラスのリストから返却されたオブジェクトをマッピングする用のクラス</remarks>
        public class RateInfo
        {
            /// <summary>
            /// Default frame rate, resolved from the ratetype's defrate id. It is non-null in every
            /// RateInfo that GetRateList returns, because that method returns null instead.
            /// </summary>
            public rate defrate { get; set; }
            /// <summary>
            /// Rates in the order of the ratetype's rateid entries; rateid values missing from
            /// ratelist are dropped.
            /// </summary>
            public List<rate> ratelist { get; set; }
        }

        /// <summary>
        /// 画質情報
        /// </summary>
        /// <remarks>処理形態データ管理クラスのリストから返却されたオブジェクトをマッピングする用のクラス</remarks>
        public class QualityInfo
        {
            /// <summary>
            /// Default quality, resolved from the qualitytype's defquality id. It is non-null in
            /// every QualityInfo that GetQualityList returns.
            /// </summary>
            public quality defquality { get; set; }
            /// <summary>
            /// Qualities in the order of the qualitytype's qualityid entries; ids missing from the
            /// quality table are dropped.
            /// </summary>
            public List<quality> qualitylist { get; set; }
        }


        /// <summary>
        /// 符合化情報
        /// </summary>
        public class CompListInfo
        {
            /// <summary>
            /// デフォルト
            /// </summary>
            public int defcomp { get; set; }
            /// <summary>
            /// 符合化リスト
            /// </summary>
            public List<int> complist { get; set; }
        }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// 本クラスは本クラスのInstanceプロパティを使用して初期化してください。
        /// </summary>
        private CameraSettingManager()
        {
            // Reads all five camera definition files synchronously, so construction costs file I/O
            // plus XML deserialization under the Initialize lock. An exception from
            // deserialization leaves the constructor, so no instance is stored.
            Load();
        }
        #endregion


        #region 公開メソッド

        /// <summary>
        /// 定義ファイルに登録されている全カメラモデルの取得
        /// </summary>
        /// <returns>全カメラモデル</returns>
        public List<model> GetAllCameraModel()
        {

            // Starts empty, so a missing CameraSetting file yields an empty list rather than null.
            List<model> listdata = new List<model>();
            if (this._cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return listdata;
            }

            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                // Where(...).DefaultIfEmpty(null).First() is the idiom used throughout for "first
                // match or null". DefaultIfEmpty turns an empty sequence into a single null
                // element, so First never throws when nothing matches. Only the first
                // camsettinglist with this category id is used.
                var camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist == null)
                {
                    // Here a category without a settings list is logged and skipped, and the
                    // remaining categories are still collected.
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "category=" + cat.id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    continue;
                }

                foreach (var setting in camsetlist.settinglist)
                {
                    // Union keeps the items already collected and appends only those not yet
                    // present under model's equality. ToList then builds a new list on each pass.
                    // For example, lists [A, B] then [B, C] give [A, B, C] when the two B items
                    // compare equal.
                    listdata = listdata.Union(setting.modellist.model).ToList();
                }
            }

            return listdata;
        }


        /// <summary>
        /// Double-checked locking. The unlocked null test avoids taking _syncRoot on every call
        /// after creation. The second test inside the lock stops two threads that both saw null
        /// from each constructing an instance.
        /// </summary>
        public static void Initialize()
        {
            if (_CameraSettingManager == null)
            {
                lock (_syncRoot)
                {
                    if (_CameraSettingManager == null)
                    {
                        // The constructor runs Load while the lock is held, so any other thread
                        // entering Initialize waits until all five files have been read.
                        _CameraSettingManager = new CameraSettingManager();
                    }
                }
            }
        }

        /// <summary>
        /// recparameterの情報を取得
        /// </summary>
        /// <returns>recparameter情報</returns>
        public recparameter GetRecParamByWidthAndHeight(int recorder, int width, int height, string version)
        {
            // Resolves width and height to a resolution id in the camera resolution table and
            // hands it to GetRecParamResolutionId. When that table was not loaded, it returns null
            // without consulting the recorder.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }
            // Stays 0 when no entry has exactly this width and height. The call still proceeds
            // with id 0, so the recorder side decides what id 0 yields.
            int resolutionId = 0;
            // Width and height must both match exactly: 1280x720 matches only an entry with width
            // 1280 and height 720. If several entries qualify, the first one wins.
            resolution widthResolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.width == width).Where(prm => prm.height == height).DefaultIfEmpty(null).First();

            if (widthResolution != null)
            {
                resolutionId = widthResolution.id;
            }
            else
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
            }

            // Both a successful parameter set and a null come straight from
            // GetRecParamResolutionId.
            return GetRecParamResolutionId(recorder, resolutionId, version);
        }

        /// <summary>
        /// recparameterの情報を取得
        /// </summary>
        /// <returns>recparameter情報</returns>
        public int GetRecParamByWidthAndHeight(int width, int height)
        {
            // Despite sharing the name, this overload only maps width and height to a resolution
            // id and returns that id. A result of 0 means either the table was not loaded or no
            // entry matched exactly.
            int resolutionID = 0;
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return resolutionID;
            }

            resolution widthResolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.width == width).Where(prm => prm.height == height).DefaultIfEmpty(null).First();

            if (widthResolution != null)
            {
                resolutionID = widthResolution.id;
            }
            else
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
            }

            return resolutionID;
        }

        /// <summary>
        /// recparameterの情報を取得
        /// </summary>
        /// <returns>recparameter情報</returns>
        public recparameter GetRecParamResolutionId(int recorder, int resolutionid, string version)
        {
            //この解像度に対応するレコーダ圧縮設定パラメータを取得
            recparameter recparam = RecorderSettingManager.Instance.GetRecParameterByResolutionId(recorder, resolutionid, version);
            // No field of this class is read. The result depends entirely on
            // RecorderSettingManager.Instance, and a null from it is logged against the camera
            // resolution file name and passed on.
            if (recparam == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRECPARAMETER + LOG_MSG_ERROR_PARAMETER + "resolutionid=" + resolutionid.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }

            return recparam;
        }

        /// <summary>
        /// recparameterの情報を取得
        /// </summary>
        /// <returns>recparameter情報</returns>
        public recparameter GetRecParamRecId(int recorder, int recid, string version)
        {
            //この解像度に対応するレコーダ圧縮設定パラメータを取得
            recparameter recparam = RecorderSettingManager.Instance.GetRecParameterByRecId(recorder, recid, version);
            // Same pattern as GetRecParamResolutionId, except the recorder is searched by recid
            // instead of resolution id; a null result is logged and returned as null.
            if (recparam == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRECPARAMETER + LOG_MSG_ERROR_PARAMETER + "recid=" + recid.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }

            return recparam;
        }

        /// <summary>
        /// 画質情報の情報を取得
        /// </summary>
        /// <returns>画質情報</returns>
        public quality GetQualityByID(int id)
        {
            // CheckReadQuality confirms the file, its qualitylist and the quality array are all
            // present, so the query below cannot touch a null collection. It already logs the
            // specific missing level, and this branch adds a generic unread-file line on top.
            if (CheckReadQuality() == false)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return null;
            }


            // Matches on id; with duplicate ids, the first entry in file order is the one
            // returned.
            quality quality = this._cameraSettingQuality.qualitylist.quality.Where(prm => prm.id == id).DefaultIfEmpty(null).First();
            if (quality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETQUALITYDATA + LOG_MSG_ERROR_PARAMETER + "id=" + id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return null;
            }

            return quality;
        }

        /// <summary>
        /// 全ての画質情報を取得
        /// </summary>
        /// <returns>画質情報</returns>
        public qualitylist GetAllQuality()
        {
            if (CheckReadQuality() == false)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return null;
            }

            // Returns the deserialized qualitylist object itself, so any change a caller makes to
            // it is seen by every later query on the shared instance.
            return this._cameraSettingQuality.qualitylist;
        }

        /// <summary>
        /// 解像度情報の情報を取得
        /// </summary>
        /// <returns>解像度情報</returns>
        public resolution GetResolutionByID(int id)
        {
            // CheckReadResolution guards the resolution array. On failure, a log line and a
            // ShowInvalidMessage report are both produced, the latter labelled with the
            // CameraSetting file name.
            if (CheckReadResolution() == false)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "resolutionId=" + id);
                return null;
            }

            // Lookup by resolution id, not by size; the first entry with this id in file order
            // wins.
            resolution resolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == id).DefaultIfEmpty(null).First();
            if (resolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "id=" + id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "resolutionId=" + id);
                return null;
            }

            return resolution;
        }

        /// <summary>
        /// 全ての解像度情報の情報を取得
        /// </summary>
        /// <returns>解像度情報</returns>
        public resolutionlist GetAllResorution()
        {
            if (CheckReadResolution() == false)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }
            // Hands out the shared resolutionlist object, not a copy, so callers must not modify
            // it.
            return this._cameraSettingResolution.resolutionlist;
        }

        /// <summary>
        /// カメラ解像度情報パターンIDを取得する
        /// </summary>
        /// <param name="model"></param>
        /// <param name="comp"></param>
        /// <param name="resolutionId"></param>
        /// <returns></returns>
        public int GetImagePattern(string model, int comp, int resolutionId, ref int defResolutionID, configration config = null)
        {
            // Returns an image-pattern id for a model, codec and resolution id, and writes through
            // defResolutionID the resolution id flagged as that pattern's default. A value of -1
            // in either means failure. An early failure returns -1 without touching
            // defResolutionID.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "resolutionId=" + resolutionId);
                return -1;
            }
            // A caller that already holds the configration can pass it in to skip the GetConfig
            // category search.
            configration conf = config;
            if (conf == null)
            {
                // Width and height 0 are passed, so unless the resolution table has a 0x0 entry
                // the resolution id becomes 0. GetConfig then takes the model's resolution-0
                // configration for this comp, or falls back to the catch-all category.
                ConfigInfo configinfo = GetConfig(model, comp, 0, 0);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp);
                    return -1;
                }

                conf = configinfo.camconf;
            }

            // The configration's resolutiontype id selects the resolutiontype. Its resolutionid
            // entries carry the value, imagepattern and defimagepatternflg fields read below.
            var reso = this._cameraSettingResolution.typelist.resolutiontype.Where(prm => prm.id == conf.resolutiontype).DefaultIfEmpty(null).First();
            if (reso == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "type=" + conf.resolutiontype);
                return -1;
            }

            ResolutionInfo resoinfo = new ResolutionInfo();
            resoinfo.resolutionlist = new List<resolution>();
            // The type's default resolution must exist in the resolution table. If it does not,
            // the call fails with -1 before any pattern lookup.
            resoinfo.defresolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == reso.defresolution).DefaultIfEmpty(null).First();
            if (resoinfo.defresolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "type=" + conf.resolutiontype);
                return -1;
            }
            // The first resolutionid entry whose value equals resolutionId gives the pattern. For
            // entries {value 3, pattern 2, flag 0} and {value 5, pattern 2, flag 1}, resolutionId
            // 3 yields pattern 2, and an unknown id yields -1.
            int imgpattern = (from data in reso.resolutionid where data.value == resolutionId select data.imagepattern).DefaultIfEmpty(-1).First();
            // Among entries sharing that pattern, the first one with defimagepatternflg 1 supplies
            // the default id; in the example above it is 5. When the pattern is -1, this search
            // succeeds only if some entry itself carries pattern -1.
            defResolutionID = (from data in reso.resolutionid where data.imagepattern == imgpattern where data.defimagepatternflg == 1 select data.value).DefaultIfEmpty(-1).First();

            // A -1 in either value raises the reference-error message, but imgpattern is still
            // returned as-is. Callers must therefore test both the result and defResolutionID.
            if (imgpattern == -1 || defResolutionID == -1)
            {
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "resolutionId=" + resolutionId, "imagepattern=" + imgpattern, "defresolutionid=" + defResolutionID);
            }

            return imgpattern;
        }

        /// <summary>
        /// 解像度情報から解像度情報パターンを取得する
        /// </summary>
        /// <param name="recorderid"></param>
        /// <param name="model"></param>
        /// <param name="resolutionId"></param>
        /// <returns></returns>
        public int GetImagePattern(int recorderid, string model, int resolutionId, int comp, string version, ref int defResolutionID)
        {
            // Same contract as the other GetImagePattern, but the pattern comes from the
            // recorder's list of supported resolutions for this model and version. The camera
            // resolution file is only checked for being loaded.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "recorderid=" + recorderid, "model=" + model, "resolutionId=" + resolutionId, "comp=" + comp);
                return -1;
            }
            
            // The recorder side returns resolutioninfo entries for this recorder and model. A null
            // list is treated as "no definition" and ends the call with -1.
            List<resolutioninfo> resolist = RecorderSettingManager.Instance.GetRecorderCompress(recorderid, model, version);
            if (resolist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORECORDERRESOLUTION + LOG_MSG_ERROR_PARAMETER + "recorderid=" + recorderid.ToString() + ", model=" + model);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_RECORDER_SETTING_RESOLUTION, "recorderid=" + recorderid, "model=" + model, "resolutionId=" + resolutionId);
                return -1;
            }

            // Both resolution id and comp must match, so the same resolution listed only under a
            // different comp does not count.
            int imgpattern = (from data in resolist where data.resolutionid == resolutionId
                              where data.comp == comp
                              select data.imagepattern).DefaultIfEmpty(-1).First();
            // The default id is the first entry with the same pattern and defimagepatternflg 1,
            // whatever its comp. Entries {res 3, comp 1, pattern 2} and {res 6, comp 2, pattern 2,
            // flag 1} give default 6 for res 3 and comp 1.
            defResolutionID = (from data in resolist where data.imagepattern == imgpattern where data.defimagepatternflg == 1 select data.resolutionid).DefaultIfEmpty(-1).First();
            // The failure is reported, but -1 is passed back through the return value and the ref
            // argument, just as the other overload does.
            if (imgpattern == -1 || defResolutionID == -1)
            {
                ShowInvalidMessage(LOG_MSG_FILE_NAME_RECORDER_SETTING_RESOLUTION, "recorderid=" + recorderid, "model=" + model, "comp=" + comp, "resolutionId=" + resolutionId, "imgpattern=" + imgpattern, "defresolutionid=" + defResolutionID);
            }
            return imgpattern;
        }

        /// <summary>
        /// IMAGE_PATTERNを取得する
        /// </summary>
        /// <param name="imagePatternId"></param>
        /// <returns></returns>
        public string GetImagePatternCgiParam(int imagePatternId)
        {
            // imagepatternlist is checked separately below, because CheckReadResolution covers
            // only resolutionlist and its resolution array.
            if (CheckReadResolution() == false)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "imagepattern=" + imagePatternId);
                return null;
            }
            if (this._cameraSettingResolution.imagepatternlist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "imagepattern=" + imagePatternId);
                return null;
            }

            // Returns the cgiparam string of the first imagepattern with this id. A missing id and
            // an entry whose cgiparam is null both yield null.
            string cgiparam = (from data in this._cameraSettingResolution.imagepatternlist.imagepattern where data.id == imagePatternId select data.cgiparam).DefaultIfEmpty(null).First();
            if (cgiparam == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NO_IMAGEPATTERN + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION + "imagepattern" + " = " + imagePatternId);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "imagepattern=" + imagePatternId);
            }
            // Null is returned after the warning, so callers must handle a missing parameter
            // string.
            return cgiparam;
        }

        /// <summary>
        /// その他機種であるか
        /// </summary>
        public bool IsOtherCamera(string model)
        {
            // Only the category whose name is exactly "other" is examined. A missing file,
            // category or settings list all answer false, which is indistinguishable from "not in
            // that category".
            if (_cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            //その他カテゴリ取得
            category cat = this._cameraSetting.categorylist.category.Where(prm => prm.name == "other").DefaultIfEmpty(null).First();
            if (cat == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOOTHERCATEGORY + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            //拡張対応対象機種を全て確認
            camsettinglist camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
            if (camsetlist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", category=" + cat.id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;

            }
            // Two passes over the same settings: a suffix match across all settings first, then a
            // substring match. For model "XY-100A", an entry "100A" matches in the first pass and
            // an entry "100" only in the second.
            foreach (camsetting setting in camsetlist.settinglist)
            {
                //カメラモデル取得
                if (SearchModel(setting.modellist.model, model))
                {
                    return true;
                }
            }

            foreach (camsetting setting in camsetlist.settinglist)
            {
                //カメラモデル取得
                if (SearchModelContains(setting.modellist.model, model))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 符合化情報を取得
        /// </summary>
        /// <returns>符合化情報</returns>
        public CompListInfo GetCompList(string model)
        {
            // Finds the model's camsetting across the categories and returns the distinct comp
            // values of its configrations, with defaultcomp as the default. An unknown model uses
            // the first camsetting of the catch-all category instead.
            if (this._cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return null;
            }

            //指定機種の符合化情報を取得
            camsetting targetsetting = null;
            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                var camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist == null)
                {
                    // A category without a settings list ends the whole call with null, even if a
                    // later category would have matched the model.
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", category=" + cat.id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return null;
                }
                // Within one category, the suffix pass runs first and the substring pass only if
                // it found nothing, so a suffix match in a later setting beats a substring match
                // in an earlier one. Categories are tried in categorylist order, and the first
                // with any match wins.
                foreach (camsetting setting in camsetlist.settinglist)
                {
                    //カメラモデル取得
                    if (SearchModel(setting.modellist.model, model))
                    {
                        targetsetting = setting;
                        break;
                    }
                }

                if (targetsetting == null)
                {
                    foreach (camsetting setting in camsetlist.settinglist)
                    {
                        //カメラモデル取得
                        if (SearchModelContains(setting.modellist.model, model))
                        {
                            targetsetting = setting;
                            break;
                        }
                    }
                }

                if (targetsetting != null)
                {
                    break;
                }
            }

            //機種定義情報が存在しない場合は、その他機種の定義情報を利用する
            if (targetsetting == null)
            {
                // Not finding the model is logged only at Debug level, because the catch-all
                // definition is the intended fallback.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Debug, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                category etccat = null;
                // GetEtcCamSetting fills targetsetting with the first camsetting of the category
                // named CATEGORY_ETC. Failure there is the only path that returns null after the
                // search loop.
                if (GetEtcCamSetting(ref targetsetting, ref etccat) == false)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOETCCAMERATDATA + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return null;
                }

                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Debug, LOG_MSG_WARNING_GETETCDATA);
            }

            CompListInfo complist = new CompListInfo();
            complist.complist = new List<int>();
            // defcomp is copied from the setting's defaultcomp and is not checked against the
            // comps collected below.
            complist.defcomp = targetsetting.defaultcomp;
            // Collects distinct comps in first-seen order: configrations with comps 1, 1, 2, 1, 3
            // give [1, 2, 3]. A setting with an empty configrationlist yields an empty list that
            // still carries defcomp.
            foreach (var config in targetsetting.configrationlist)
            {
                if (complist.complist.Contains(config.comp) == false)
                {
                    complist.complist.Add(config.comp);
                }
            }
            return complist;
        }

        /// <summary>
        /// フレームレート情報を取得
        /// </summary>
        /// <returns>フレームレート情報</returns>
        public rate GetRateByVal(int value)
        {
            if (this._cameraSettingRate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                return null;
            }

            // The deserialized object can lack its ratelist, so that is checked before the query.
            if (this._cameraSettingRate.ratelist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORATELISTDATA + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                return null;
            }

            // Matches on the rate's value field, not its id, unlike the list getters below, which
            // resolve ids. The first rate with that value wins.
            rate rate = this._cameraSettingRate.ratelist.rate.Where(prm => prm.value == value).DefaultIfEmpty(null).First();
            if (rate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRATEDATA + LOG_MSG_ERROR_PARAMETER + "value=" + value.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                return null;
            }

            return rate;
        }

        /// <summary>
        /// 指定機種がH.265の符号化形式に対応しているかを確認する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <returns>true:対応／false:非対応</returns>
        public bool CheckH265Function(string model)
        {
            if (this._cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            // Uses the same category walk and suffix-then-substring matching as GetConfig, but
            // with no catch-all fallback, so an unknown model gives false.
            camsetting targetsetting = null;

            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                var camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", category=" + cat.id.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    // A category without a settings list makes the whole check return false.
                    return false;
                }
                foreach (camsetting setting in camsetlist.settinglist)
                {
                    //カメラモデル取得
                    if (SearchModel(setting.modellist.model, model))
                    {
                        targetsetting = setting;
                        break;
                    }
                }
                if (targetsetting == null)
                {
                    foreach (camsetting setting in camsetlist.settinglist)
                    {
                        //カメラモデル取得
                        if (SearchModelContains(setting.modellist.model, model))
                        {
                            targetsetting = setting;
                            break;
                        }
                    }
                }
                if (targetsetting != null)
                {
                    break;
                }
            }

            if (targetsetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            // The decision rests only on whether any configration of the matched setting has comp
            // equal to 5; resolution is ignored.
            configration config = targetsetting.configrationlist.Where(prm => prm.comp == 5).DefaultIfEmpty(null).First();
            if (config == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// moduleで使用するカメラコンフィグ情報
        /// CamInfoを取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>CamInfo</returns>
        public CamInfo GetCamInfo(string model, int comp, int width, int height, int smartCoding)
        {
            //指定機種のカメラコンフィグ情報を取得
            ConfigInfo configinfo = GetConfig(model, comp, width, height);
            // GetConfig resolves the configuration once. Its camconf is passed to every later
            // lookup, so none of them repeats the category search or can land on a different
            // configration.
            if (configinfo == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                return null;
            }


            //指定機種の解像度設定一覧取得
            ResolutionInfo resolution = GetResolutionList(model, comp, width, height, configinfo.camconf);
            // Each stage fails fast: the first null result is logged, reported through
            // ShowInvalidMessage, and ends the call with null. A CamInfo is built only when all
            // five parts exist.
            if (resolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                return null;
            }

            //指定機種のフレームレート情報を取得
            RateInfo rate = GetRateList(model, comp, width, height, configinfo.camconf);
            if (rate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                return null;
            }

            //指定機種の画質情報を取得
            QualityInfo quality = GetQualityList(model, comp, width, height, configinfo.camconf);
            if (quality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETQUALITYDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                return null;
            }

            //指定機種のビットレート情報を取得
            bitratelistitem bitraterate = GetBitRate(model, comp, resolution.defresolution.width, resolution.defresolution.height, quality.defquality.id, rate.defrate.id, smartCoding, configinfo.camconf);
            // The bitrate is chosen for this configuration's default resolution size, default
            // quality id and default rate id, not for the requested width and height, together
            // with the caller's smartCoding. Those defaults are non-null here because each list
            // getter returns null rather than a result without a default.
            if (bitraterate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETBITRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                return null;
            }

            CamInfo info = new CamInfo();

            info.camconfig = configinfo;
            info.resolution = resolution;
            info.rate = rate;
            info.quality = quality;
            // A recording value of 0 means not recordable; any other value means recordable, the
            // same rule IsRecording applies.
            info.isecording = configinfo.camconf.recording == 0 ? false : true;
            info.bitrate = bitraterate;
            return info;
        }

        /// <summary>
        /// カメラの設定画質リストを取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>画質情報</returns>
        public QualityInfo GetQualityList(string model, int comp, int width, int height, configration config = null)
        {
            if (this._cameraSettingQuality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return null;
            }
            // The optional config skips GetConfig. When it is omitted, width and height decide
            // which resolution-specific configration is used, through the exact-size lookup in
            // GetConfig.
            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                    return null;
                }
                conf = configinfo.camconf;
            }

            // conf.quality is a qualitytype id, not a quality id. The type names a default quality
            // and the list of quality ids allowed for this configuration.
            qualitytype type = this._cameraSettingQuality.typelist.qualitytype.Where(prm => prm.id == conf.quality).DefaultIfEmpty(null).First();
            if (type == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETQUALITYDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", quality=" + conf.quality.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "quality=" + conf.quality);
                return null;
            }

            QualityInfo qualityinfo = new QualityInfo();
            qualityinfo.qualitylist = new List<quality>();
            // The default is looked up independently of the allowed list, so it need not appear in
            // qualitylist.
            qualityinfo.defquality = this._cameraSettingQuality.qualitylist.quality.Where(prm => prm.id == type.defquality).DefaultIfEmpty(null).First();
            if (qualityinfo.defquality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTQUALITYDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", quality=" + conf.quality.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "quality=" + conf.quality, "defquality=" + type.defquality);
                return null;
            }

            // Ids are resolved in type order, and an id with no quality entry is skipped without a
            // log line. The list can therefore be shorter than type.qualityid, or even empty,
            // while a valid default is still returned.
            foreach (qualityid id in type.qualityid)
            {
                quality quality = this._cameraSettingQuality.qualitylist.quality.Where(prm => prm.id == id.value).DefaultIfEmpty(null).First();
                if (quality != null)
                {
                    qualityinfo.qualitylist.Add(quality);
                }
            }

            return qualityinfo;
        }

        /// <summary>
        /// カメラフレームレート情報を取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>カメラフレームレート情報</returns>
        public RateInfo GetRateList(string model, int comp, int width, int height, configration config = null)
        {
            if (this._cameraSettingRate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                return null;
            }
            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);
                    return null;
                }
                conf = configinfo.camconf;
            }

            // conf.rate selects a ratetype; its defrate and rateid values are ids into ratelist,
            // not frame-rate values.
            ratetype type = this._cameraSettingRate.typelist.ratetype.Where(prm => prm.id == conf.rate).DefaultIfEmpty(null).First();
            if (type == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", rate=" + conf.rate.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "rate=" + conf.rate);
                return null;
            }

            RateInfo rateinfo = new RateInfo();
            rateinfo.ratelist = new List<rate>();
            // A ratetype whose defrate id is missing from ratelist fails the whole call with null,
            // even when its rateid list would resolve.
            rateinfo.defrate = this._cameraSettingRate.ratelist.rate.Where(prm => prm.id == type.defrate).DefaultIfEmpty(null).First();
            if (rateinfo.defrate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", rate=" + type.defrate.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "rate=" + conf.rate, "defrate=" + type.defrate);
                return null;
            }

            // Unknown rate ids are dropped silently, and the order follows the ratetype's rateid
            // entries. For rateid values 1, 9, 3 with no rate 9, the list holds rates 1 and 3.
            foreach (rateid id in type.rateid)
            {
                rate rate = this._cameraSettingRate.ratelist.rate.Where(prm => prm.id == id.value).DefaultIfEmpty(null).First();
                if (rate != null)
                {
                    rateinfo.ratelist.Add(rate);
                }
            }

            return rateinfo;
        }

        /// <summary>
        /// カメラ解像度情報を取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>カメラ解像度情報</returns>
        public ResolutionInfo GetResolutionList(string model, int comp, int width, int height, configration config = null)
        {
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }
            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height);

                    return null;
                }
                conf = configinfo.camconf;
            }

            // conf.resolutiontype picks the resolutiontype; its defresolution and resolutionid
            // values are ids into the resolution table.
            var reso = this._cameraSettingResolution.typelist.resolutiontype.Where(prm => prm.id == conf.resolutiontype).DefaultIfEmpty(null).First();
            if (reso == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "resolutiontype=" + conf.resolutiontype);
                return null;
            }

            ResolutionInfo resoinfo = new ResolutionInfo();
            resoinfo.resolutionlist = new List<resolution>();
            // The default resolution must exist in the table, otherwise the call returns null and
            // no list is built.
            resoinfo.defresolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == reso.defresolution).DefaultIfEmpty(null).First();
            if (resoinfo.defresolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "resolutiontype=" + conf.resolutiontype, "defresolution=" + reso.defresolution);
                return null;
            }

            // Every id of the type is included, regardless of image pattern. The overload taking
            // imagePattern filters on it.
            foreach (resolutionid id in reso.resolutionid)
            {
                resolution resolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == id.value).DefaultIfEmpty(null).First();
                if (resolution != null)
                {
                    resoinfo.resolutionlist.Add(resolution);
                }
            }

            return resoinfo;
        }

        /// <summary>
        /// レコーダ接続可能なカメラ符合化形式情報を取得する
        /// </summary>
        /// <param name="recorderid">レコーダID</param>
        /// <param name="model">カメラ型式</param>
        /// <returns>カメラ符合化形式</returns>
        public CompListInfo GetRecorderCompressList(int recorderid, string model, string version)
        {
            // Only the camera resolution file's loaded state is checked; the comp values
            // themselves come entirely from the recorder's definitions.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }

            List<resolutioninfo> list = RecorderSettingManager.Instance.GetRecorderCompress(recorderid, model, version);
            if (list == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORECORDERRESOLUTION + LOG_MSG_ERROR_PARAMETER + "recorderid=" + recorderid.ToString() + ", model=" + model);
                return null;
            }

            CompListInfo complist = new CompListInfo();
            complist.complist = new List<int>();
            // defcomp is overwritten each time a new comp is added, so it ends as the last
            // distinct comp seen. Entries with comps 1, 3, 1, 2 give complist [1, 3, 2] and
            // defcomp 2. An empty recorder list gives an empty complist and defcomp 0.
            foreach (resolutioninfo info in list)
            {
                if (complist.complist.Contains(info.comp) == false)
                {
                    complist.complist.Add(info.comp);
                    complist.defcomp = info.comp;
                }
            }

            return complist;
        }

        /// <summary>
        /// レコーダ接続可能なカメラ解像度情報を取得する
        /// </summary>
        /// <param name="recorderid">レコーダID</param>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <returns>カメラ解像度情報</returns>
        public ResolutionInfo GetRecorderResolutionList(int recorderid, string model, int comp, string version)
        {
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }

            List<resolutioninfo> list = RecorderSettingManager.Instance.GetRecorderResolution(recorderid, model, comp, version);
            if (list == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORECORDERRESOLUTION + LOG_MSG_ERROR_PARAMETER + "recorderid=" + recorderid.ToString() + ", model=" + model + ", comp=" + comp.ToString());
                return null;
            }

            ResolutionInfo resoinfo = new ResolutionInfo();
            resoinfo.resolutionlist = new List<resolution>();
            // A blank resolution is the placeholder default. The name == null test below treats it
            // as "not chosen yet", and it stays the default if no recorder id maps to a known
            // resolution.
            resoinfo.defresolution = new resolution();
            foreach (resolutioninfo reso in list)
            {
                // Each recorder resolution id is mapped onto this class's resolution table; ids
                // the table lacks are skipped.
                resolution resolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == reso.resolutionid).DefaultIfEmpty(null).First();
                if (resolution != null)
                {
                    // The first mapped resolution with a non-null name becomes the default, so the
                    // default follows the recorder list's order. A mapped entry whose own name is
                    // null would leave the slot open for the next one.
                    if (resoinfo.defresolution.name == null)
                    {
                        resoinfo.defresolution = resolution;
                    }
                    resoinfo.resolutionlist.Add(resolution);
                }

            }

            return resoinfo;
        }

        /// <summary>
        /// カメラ解像度情報を取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="imagePattern">解像度情報パターン</param>
        /// <returns>カメラ解像度情報</returns>
        public ResolutionInfo GetResolutionList(string model, int comp, int width, int height, int imagePattern, configration config = null)
        {
            // Unlike the other overload, every failure path here returns an empty ResolutionInfo
            // with a blank default instead of null. Callers need no null check, but must look at
            // resolutionlist.Count.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern);

                return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
            }
            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern);

                    return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
                }
                conf = configinfo.camconf;
            }

            var reso = this._cameraSettingResolution.typelist.resolutiontype.Where(prm => prm.id == conf.resolutiontype).DefaultIfEmpty(null).First();
            if (reso == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern, "type=" + conf.resolutiontype);

                return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
            }

            ResolutionInfo resoinfo = new ResolutionInfo();
            resoinfo.resolutionlist = new List<resolution>();
            resoinfo.defresolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == reso.defresolution).DefaultIfEmpty(null).First();
            if (resoinfo.defresolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", type=" + conf.resolutiontype.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern, "type=" + conf.resolutiontype);
                return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
            }

            // Only resolutionid entries whose imagepattern equals the requested pattern
            // contribute. For pattern 2 and entries {value 3, pattern 2}, {value 4, pattern 1},
            // {value 5, pattern 2}, the list holds resolutions 3 and 5.
            foreach (resolutionid id in reso.resolutionid)
            {
                if (imagePattern == id.imagepattern)
                {
                    resolution resolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == id.value).DefaultIfEmpty(null).First();
                    if (resolution != null)
                    {
                        resoinfo.resolutionlist.Add(resolution);
                    }
                }
            }

            // An empty list is reported but still returned with the type's default resolution,
            // which is chosen without regard to the requested pattern.
            if (resoinfo.resolutionlist.Count == 0)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NODEFAULTRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", type=" + conf.resolutiontype.ToString() + ", imagepattern=" + imagePattern + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern, "type=" + conf.resolutiontype);

            }

            return resoinfo;
        }

        /// <summary>
        /// レコーダ接続可能なカメラ解像度情報を取得する
        /// </summary>
        /// <param name="recorderid">レコーダID</param>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="imagePattern">解像度情報パターン</param>
        /// <returns>カメラ解像度情報</returns>
        public ResolutionInfo GetRecorderResolutionList(int recorderid, string model, int comp, int imagePattern, string version)
        {
            // On failure this returns the same empty result as the pattern-filtered
            // GetResolutionList: a blank default and an empty list.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION, "recorderid=" + recorderid, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern);
                return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
            }

            List<resolutioninfo> list = RecorderSettingManager.Instance.GetRecorderResolution(recorderid, model, comp, version);
            if (list == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORECORDERRESOLUTION + LOG_MSG_ERROR_PARAMETER + "recorderid=" + recorderid.ToString() + ", model=" + model + ", comp=" + comp.ToString() + ", imagepattern=" + imagePattern.ToString());
                ShowInvalidMessage(LOG_MSG_FILE_NAME_RECORDER_SETTING_RESOLUTION, "recorderid=" + recorderid, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern);
                return new ResolutionInfo() { defresolution = new resolution(), resolutionlist = new List<resolution>() };
            }

            ResolutionInfo resoinfo = new ResolutionInfo();
            resoinfo.resolutionlist = new List<resolution>();
            resoinfo.defresolution = new resolution();

            foreach (resolutioninfo reso in list)
            {
                // Filters the recorder list to this image pattern before mapping ids. As in the
                // overload without a pattern, the first mapped entry with a name becomes the
                // default.
                if (reso.imagepattern == imagePattern)
                {
                    resolution resolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.id == reso.resolutionid).DefaultIfEmpty(null).First();
                    if (resolution != null)
                    {
                        if (resoinfo.defresolution.name == null)
                        {
                            resoinfo.defresolution = resolution;
                        }
                        resoinfo.resolutionlist.Add(resolution);
                    }
                }
            }

            // No matching resolution is reported, and the placeholder default with an empty list
            // is returned.
            if (resoinfo.resolutionlist.Count == 0)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORECORDERRESOLUTION + LOG_MSG_ERROR_PARAMETER + "recorderid=" + recorderid.ToString() + ", model=" + model + ", comp=" + comp.ToString() + ", imagepattern=" + imagePattern.ToString());
                ShowInvalidMessage(LOG_MSG_FILE_NAME_RECORDER_SETTING_RESOLUTION, "recorderid=" + recorderid, "model=" + model, "comp=" + comp, "imagepattern=" + imagePattern);

            }

            return resoinfo;
        }

        /// <summary>
        /// ビットレート管理番号を取得する
        /// </summary>
        /// <param name="model"></param>
        /// <param name="comp"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="qualityid"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public bitratelistitem GetBitRate(string model, int comp, int width, int height, int qualityid, int rate, int smartCoding, configration config = null)
        {
            // Resolves a bitrate in four steps. conf.bitrate picks a bitratetable; width and
            // height give a resolution id; comp and that id pick a complist entry; quality id,
            // rate id and smartCoding pick a bitrate whose value is an id into bitratelist.
            if (this._cameraSettingBitrate == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                return null;
            }

            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);
                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", qualityid=" + qualityid.ToString() + ", rate=" + rate.ToString() + ", smartCoding=" + smartCoding.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "rate=" + rate, "quality=" + qualityid, "smartcoding=" + smartCoding);

                    return null;
                }
                conf = configinfo.camconf;
            }

            // conf.bitrate is a table id, so configrations of different models or resolutions can
            // share or differ in their bitrate tables.
            bitratetable bitratetable = this._cameraSettingBitrate.bitratetablelist.bitratetable.Where(prm => prm.id == conf.bitrate).DefaultIfEmpty(null).First();

            if (bitratetable == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETBITRATETABLE + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", qualityid=" + qualityid.ToString() + ", rate=" + rate.ToString() + ", smartCoding=" + smartCoding.ToString() + ", tableid=" + conf.bitrate.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE, "model=" + model, "comp=" + comp, "width=" + width, "height=" + height, "rate=" + rate, "quality=" + qualityid, "smartcoding=" + smartCoding, "bitratetable=" + conf.bitrate);

                return null;
            }

            // Stays 0 when no resolution has exactly this width and height. The search then
            // continues with resolution id 0 and succeeds only if the table defines entries for id
            // 0.
            int resolution = 0;
            var widthResolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.width == width).Where(prm => prm.height == height).DefaultIfEmpty(null).First();

            if (widthResolution != null)
            {
                resolution = widthResolution.id;
            }

            // Both codec and resolution must match: an entry for comp 2 and resolution 4 does not
            // serve a request for comp 2 at resolution 3.
            var complist = bitratetable.complist.Where(prm => prm.id == comp).Where(prm => prm.resolutionid == resolution).DefaultIfEmpty(null).First();
            if (complist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETBITRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", qualityid=" + qualityid.ToString() + ", rate=" + rate.ToString() + ", smartCoding=" + smartCoding.ToString() + ", tableid=" + conf.bitrate.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE, "model=" + model, "comp=" + comp, "resolutiont=" + resolution, "rate=" + rate, "quality=" + qualityid, "smartcoding=" + smartCoding, "bitratetable=" + conf.bitrate);

                return null;
            }

            // All three keys must match exactly, and the first match wins. The qualityid and rate
            // arguments are ids, which is what GetCamInfo passes as defquality.id and defrate.id.
            bitrate bitrateinfo = complist.bitratelist.Where(prm => prm.quality == qualityid).Where(prm => prm.rate == rate).Where(prm => prm.smartCoding == smartCoding).DefaultIfEmpty(null).First();
            if (bitrateinfo == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETBITRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", qualityid=" + qualityid.ToString() + ", rate=" + rate.ToString() + ", smartCoding=" + smartCoding.ToString() + ", tableid=" + conf.bitrate.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE, "model=" + model, "comp=" + comp, "resolutiont=" + resolution, "rate=" + rate, "quality=" + qualityid, "smartcoding=" + smartCoding, "bitratetable=" + conf.bitrate);

                return null;
            }

            // bitrateinfo.value is the id of a bitratelist item. That item, not the table cell, is
            // returned, so several cells can share one item.
            bitratelistitem item = this._cameraSettingBitrate.bitratelist.bitrate.Where(prm => prm.id == bitrateinfo.value).DefaultIfEmpty(null).First();
            if (item == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETBITRATEDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + ", qualityid=" + qualityid.ToString() + ", rate=" + rate.ToString() + ", smartCoding=" + smartCoding.ToString() + ", tableid=" + conf.bitrate.ToString() + ", value=" + bitrateinfo.value.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE);
                ShowInvalidMessage(LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE, "model=" + model, "comp=" + comp, "resolutiont=" + resolution, "rate=" + rate, "quality=" + qualityid, "smartcoding=" + smartCoding, "bitratetable=" + conf.bitrate, "bitrate=" + bitrateinfo.value);

                return null;
            }
            return item;

        }

        /// <summary>
        /// 記録可能なカメラか
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>記録可能カメラか（true:記録可能／false:記録不可能）</returns>
        public bool IsRecording(string model, int comp, int width, int height, configration config = null)
        {
            // A false result covers both "not recordable" and "no configuration found"; only the
            // log tells them apart.
            configration conf = config;
            if (conf == null)
            {
                ConfigInfo configinfo = GetConfig(model, comp, width, height);

                if (configinfo == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return false;
                }
                conf = configinfo.camconf;
            }

            // Guards a ConfigInfo whose camconf is null, which would otherwise fail at the
            // recording test.
            if (conf == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }


            // Any non-zero recording value means recordable, matching the isecording flag that
            // GetCamInfo sets.
            if (conf.recording == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 最大ストリーム数を取得
        /// </summary>
        /// <param name="dispCatalogName">表示用型式名</param>
        /// <returns>最大ストリーム数（取得できない場合、初期値である1を返却する）</returns>
        public int GetMaxStreamCount(string dispCatalogName)
        {
            // A null or empty name returns 0, while every other failure, including a missing file,
            // returns 1.
            if (string.IsNullOrEmpty(dispCatalogName))
            {
                return 0;
            }

            string findModelName = string.Empty;
            // The name is split on '-', and the second piece is searched when there is more than
            // one. "AB-123" searches "123", and "AB-123-X" also searches "123" because later
            // pieces are dropped.
            string[] getNamewithFrag = dispCatalogName.Split(new char[] { '-' });
            if (getNamewithFrag.Length > 1)
            {
                //検索対象はフラグの後半（WV-xxx）
                findModelName = getNamewithFrag[1];
            }
            else
            {
                findModelName = getNamewithFrag[0];
            }

            // 1 is returned when the file is missing or no model matches.
            int streamCount = 1;
            bool searchEnd = false;

            if (this._cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return streamCount;
            }

            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                // Categories without a settings list are skipped here rather than ending the
                // search.
                var camsetlist = this._cameraSetting.camsettinglist.Where(parm => parm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist != null)
                {

                    foreach (camsetting setting in camsetlist.settinglist)
                    {
                        // The substring test runs the other way from SearchModelContains: the
                        // definition name must contain the search text. So "123" matches a
                        // definition named "AB123C", and an empty search text, as from "AB-",
                        // matches the first model.
                        var model = setting.modellist.model.Where(parm => parm.name.Contains(findModelName)).DefaultIfEmpty(null).First();
                        if (model != null)
                        {
                            // The maxstream of the first match in category, setting and model
                            // order is returned, and the flag ends both loops.
                            streamCount = model.maxstream;
                            searchEnd = true;
                            break;
                        }
                    }

                    if (searchEnd)
                    {
                        break;
                    }
                }
            }

            return streamCount;
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// カテゴリを取得する
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int GetCategory(string model)
        {
            // Returns the id of the first category whose settings suffix-match the model. There is
            // no substring pass and no catch-all fallback, and 0 means no match, no file, or a
            // category without settings.
            if (_cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return 0;
            }

            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                var camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist == null)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "category id =" + cat.id + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return 0;
                }
                foreach (camsetting setting in camsetlist.settinglist)
                {
                    //カメラモデル取得
                    if (SearchModel(setting.modellist.model, model))
                    {
                        return cat.id;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// その他機種の定義情報を取得する
        /// </summary>
        /// <param name="category">カテゴリ</param>
        /// <returns>符合化情報</returns>
        private bool GetEtcCamSetting(ref camsetting pcamsetting, ref category pcat)
        {
            //その他カテゴリ取得
            category cat = this._cameraSetting.categorylist.category.Where(prm => prm.name == CATEGORY_ETC).DefaultIfEmpty(null).First();
            // Precondition: _cameraSetting is loaded. Both callers, GetCompList and GetConfig,
            // check it before reaching here. The catch-all category is found by exact name
            // comparison with CATEGORY_ETC.
            if (cat == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;

            }

            // The first camsettinglist for that category supplies the settings, and only its first
            // camsetting serves as the catch-all definition.
            camsettinglist camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
            pcamsetting = camsetlist.settinglist.DefaultIfEmpty(null).First();
            if (pcamsetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOETCCATEGORY + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            // pcat is written only on success. pcamsetting, by contrast, has already been
            // overwritten, possibly with null, before the check above.
            pcat = cat;

            return true;
        }

        /// <summary>
        /// その他機種のconfigrationを取得する
        /// </summary>
        /// <param name="category">カテゴリ</param>
        /// <param name="comp">符合化情報</param>
        /// <param name="resolution">解像度ID</param>
        /// <returns>符合化情報</returns>
        private bool GetEtcCamConf(int comp, int resolution, ref configration conf, ref category cat)
        {
            // 機種定義情報取得
            camsetting targetsetting = null;
            // Picks a configration from the catch-all setting: first by requested comp, else by
            // the setting's defaultcomp. It then prefers one whose resolution equals the requested
            // id, else the first of that comp.
            if (GetEtcCamSetting(ref targetsetting, ref cat) == false)
            {
                return false;
            }

            //符合化形式が等しい設定を取得
            int compcondition = comp;
            // The lambda captures compcondition, which is reassigned below, so the second query
            // filters on defaultcomp; ToList runs each query at once.
            List<configration> listdataref = targetsetting.configrationlist.Where(prm => prm.comp == compcondition).ToList();
            // With no configration for the requested comp, it retries with defaultcomp. For
            // example, comp 7 absent with defaultcomp 1 selects the comp-1 configrations, and the
            // returned ConfigInfo then reports comp 1.
            if (listdataref.Count() == 0)
            {
                listdataref = null;

                //デフォルトのCOMPを指定して検索
                compcondition = targetsetting.defaultcomp;
                listdataref = targetsetting.configrationlist.Where(prm => prm.comp == compcondition).ToList();
                if (listdataref.Count() == 0)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOETCTARGETCOMPDATA + LOG_MSG_ERROR_PARAMETER + "comp=" + comp.ToString() + ", resolution=" + resolution.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return false;
                }
            }

            configration defaultconf = null;
            // defaultconf keeps the first configration. conf takes every configration whose
            // resolution matches, and continue does not end the loop, so with matches at positions
            // 2 and 4 the one at position 4 is kept.
            foreach (var config in listdataref)
            {
                if (config != null)
                {
                    //取得対象の既定の設定情報がnullの場合は返却値にセット
                    //1件目のデータを既定解像度の値として設定情報を保持
                    if (defaultconf == null)
                    {
                        defaultconf = config;
                    }

                    //符合化形式と解像度が一致しているものがある場合、そちらの符合化形式を返却する
                    if (config.resolution == resolution)
                    {
                        //符合化情報
                        conf = config;
                        continue;
                    }
                }
            }

            //解像度が一致しているものが1件もない場合は1件目で返却する
            if (conf == null && defaultconf == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOETCCAMERATDATA + LOG_MSG_ERROR_PARAMETER + "comp=" + comp.ToString() + ", resolution=" + resolution.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return false;
            }

            // Without a resolution match, the first configration of the chosen comp is used.
            // Resolution 9 with configrations for resolutions 0 and 3, listed in that order,
            // returns the resolution-0 one.
            if (conf == null)
            {
                conf = defaultconf;
                return true;
            }
            return true;
        }

        /// <summary>
        /// 検索対象の型式とカメラ定義の型式比較（完全一致）
        /// </summary>
        /// <param name="modellist">カメラモデル</param>
        /// <param name="model">検索対象型式名</param>
        /// <returns>true：一致／false：不一致</returns>
        /// <remarks>後方一致で比較する</remarks>
        private bool SearchModel(List<model> modellist, string model)
        {
            // An empty search text never matches. The model argument must not be null, because its
            // Length is read first.
            if (model.Length <= 0)
            {
                return false;
            }

            if (modellist == null)
            {
                return false;
            }

            //検索対象の型式と検索パターン型式を比較
            foreach (var modelinfo in modellist)
            {
                // Definition names longer than the search text are skipped, which also keeps
                // Substring's start index from going negative.
                if (model.Length >= modelinfo.name.Length)
                {
                    // Ordinal, case-sensitive suffix comparison: "AB-1234" matches "1234" and
                    // "-1234", while "AB-12345" does not match "1234".
                    if (model.Substring(model.Length - modelinfo.name.Length) == modelinfo.name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 検索対象の型式とカメラ定義の型式比較（部分一致）
        /// </summary>
        /// <param name="modellist">カメラモデル</param>
        /// <param name="model">検索対象型式名</param>
        /// <returns>true：一致／false：不一致</returns>
        /// <remarks>部分一致で比較する</remarks>
        private bool SearchModelContains(List<model> modellist, string model)
        {
            if (model.Length <= 0)
            {
                return false;
            }

            if (modellist == null)
            {
                return false;
            }

            //検索対象の型式と検索パターン型式を比較
            foreach (var modelinfo in modellist)
            {
                // Ordinal substring test of the definition name inside the search text: "AB-1234X"
                // matches "1234". A definition with an empty name would match every non-empty
                // model.
                if (model.Contains(modelinfo.name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// カメラモデルコンフィグ設定情報を取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="width">解像度幅</param>
        /// <param name="height">解像度高</param>
        /// <returns>カメラモデル設定情報</returns>
        private ConfigInfo GetConfig(string model, int comp, int width, int height)
        {
            // Translates width and height into a resolution id and defers to the id-based
            // overload. The resolution file must be loaded even though the camera file is the one
            // searched.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return null;
            }

            //指定機種の解像度取得
            int resolution = 0;
            var widthResolution = this._cameraSettingResolution.resolutionlist.resolution.Where(prm => prm.width == width).Where(prm => prm.height == height).DefaultIfEmpty(null).First();

            if (widthResolution != null)
            {
                resolution = widthResolution.id;
            }
            else
            {
                // A size not in the table is only logged at Debug level; it becomes id 0, which
                // the next overload treats as the resolution-independent entry.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Debug, LOG_MSG_ERROR_NOTARGETRESOLUTIONDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", width=" + width.ToString() + ", height=" + height.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
            }

            return GetConfig(model, comp, resolution);
        }

        /// <summary>
        /// カメラモデルコンフィグ設定情報を取得する
        /// </summary>
        /// <param name="model">カメラ型式</param>
        /// <param name="comp">符号化形式</param>
        /// <param name="resolution">解像度ID</param>
        /// <returns>カメラモデル設定情報</returns>
        private ConfigInfo GetConfig(string model, int comp, int resolution)
        {
            if (this._cameraSetting == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                return null;
            }

            //指定機種のカテゴリと、カメラ設定情報を取得
            category targetcategory = null;
            // targetcategory and targetsetting are set together on the first match. The category
            // records where the model was found and travels back in ConfigInfo.
            camsetting targetsetting = null;
            //全てのカテゴリを対象
            foreach (var cat in this._cameraSetting.categorylist.category)
            {
                var camsetlist = this._cameraSetting.camsettinglist.Where(prm => prm.category == cat.id).DefaultIfEmpty(null).First();
                if (camsetlist == null)
                {
                    // As in GetCompList, one category without a settings list aborts the search
                    // with null before the catch-all is tried.
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOCAMERACATEGORY + LOG_MSG_ERROR_PARAMETER + "category id =" + cat.id + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return null;
                }
                // Suffix pass, then substring pass within each category. The outer loop stops at
                // the first category with any match, so a substring match in an early category
                // beats a suffix match in a later one.
                foreach (camsetting setting in camsetlist.settinglist)
                {
                    //カメラモデル取得
                    if (SearchModel(setting.modellist.model, model))
                    {
                        targetcategory = cat;
                        targetsetting = setting;
                        break;
                    }
                }
                if (targetsetting == null)
                {
                    foreach (camsetting setting in camsetlist.settinglist)
                    {
                        //カメラモデル取得
                        if (SearchModelContains(setting.modellist.model, model))
                        {
                            targetcategory = cat;
                            targetsetting = setting;
                            break;
                        }
                    }
                }
                if (targetsetting != null)
                {
                    break;
                }
            }

            //符合化IDが等しい機種を取得
            configration targetconfig = null;

            if (targetsetting != null)
            {
                // Exact comp and resolution first. With configrations (comp 1, res 0) and (comp 1,
                // res 3), resolution 3 picks the second, and resolution 4 falls back to the first
                // through the next query.
                targetconfig = targetsetting.configrationlist.Where(prm => prm.comp == comp).Where(prm => prm.resolution == resolution).DefaultIfEmpty(null).First();
                //nullの場合は初期値で再検索(0は全機種共通)
                if (targetconfig == null)
                {
                    // The retry with resolution 0 happens only for positive ids. A lookup already
                    // at 0 has no further fallback within the model and goes straight to the
                    // catch-all.
                    if (resolution > 0)
                    {
                        targetconfig = targetsetting.configrationlist.Where(prm => prm.comp == comp).Where(prm => prm.resolution == 0).DefaultIfEmpty(null).First();
                    }
                }
            }

            // Reached when the model is unknown, or known but without any configration for this
            // comp and resolution. Both cases go to the catch-all category, whose configration and
            // category then replace the model's.
            if (targetconfig == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Debug, LOG_MSG_ERROR_NOTARGETCAMERADATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", resolution=" + resolution.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);

                //機種定義情報が存在しない場合は、その他機種の定義情報を利用する
                if (GetEtcCamConf(comp, resolution, ref targetconfig, ref targetcategory) == false)
                {
                    APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOETCCAMERATDATA + LOG_MSG_ERROR_PARAMETER + "model=" + model + ", comp=" + comp.ToString() + ", resolution=" + resolution.ToString() + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING);
                    return null;
                }

                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Debug, LOG_MSG_WARNING_GETETCDATA);

            }

            //設定情報を返却
            ConfigInfo configinfo = new ConfigInfo();
            // category may be the catch-all one. model echoes the caller's string, not the matched
            // definition name, and comp is the configration's own, which after the defaultcomp
            // fallback can differ from the requested comp.
            configinfo.category = targetcategory;
            configinfo.model = model;
            configinfo.comp = targetconfig.comp;
            configinfo.camconf = targetconfig;

            return configinfo;
        }

        /// <summary>
        /// ファイルを読込む
        /// </summary>
        /// <returns></returns>
        private void Load()
        {
            //カメラ機種情報
            ReadCameraSetting();
            //カメラ解像度情報
            ReadCameraSettingResolution();
            //カメラフレームレート情報
            ReadCameraSettingRate();
            //カメラ画質情報
            ReadCameraSettingQuality();

            //カメラビットレート情報
            ReadCameraSettingBitrate();

        }

        /// <summary>
        /// カメラビットレート情報XMLファイルを読込み、各値を保持する。
        /// </summary>
        /// <returns>true:読込成功/false:読込失敗</returns>      
        private bool ReadCameraSettingBitrate()
        {
            //ファイル名
            string filename = ConstantManager.GetApplicationXmlPath() + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_BITRATE;


            //カメラビットレート情報の定義ファイルが存在有無
            if (System.IO.File.Exists(filename) == false)
            {
                // A missing file is only logged. The field stays null, and the queries that depend
                // on it report the file as unread instead of throwing.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEEXISTS + filename);
                return false;
            }

            //カメラビットレート情報の定義ファイルを展開
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // XmlSerializer is built for CameraSettingBitrate as the root type. Malformed XML
            // makes Deserialize throw InvalidOperationException, which propagates out of the
            // constructor.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CameraSettingBitrate));

            //デシリアライズ
            this._cameraSettingBitrate = (CameraSettingBitrate)serializer.Deserialize(fs);

            // Closed only after Deserialize has consumed the stream; true is returned once the
            // field holds the parsed tables.
            fs.Close();

            return true;
        }

        /// <summary>
        /// カメラ画質情報XMLファイルを読込み、各値を保持する。
        /// </summary>
        /// <returns>true:読込成功/false:読込失敗</returns>      
        private bool ReadCameraSettingQuality()
        {
            //ファイル名
            string filename = ConstantManager.GetApplicationXmlPath() + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY;


            //カメラ画質情報の定義ファイルが存在有無
            if (System.IO.File.Exists(filename) == false)
            {
                // Without the quality file, GetQualityList, GetQualityByID and GetAllQuality
                // return null, and GetCamInfo fails at its quality stage.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEEXISTS + filename);
                return false;
            }

            //カメラ画質情報の定義ファイルを展開
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CameraSettingQuality));

            //デシリアライズ
            this._cameraSettingQuality = (CameraSettingQuality)serializer.Deserialize(fs);

            fs.Close();

            return true;
        }
        /// <summary>
        /// カメラフレームレート情報XMLファイルを読込み、各値を保持する。
        /// </summary>
        /// <returns>true:読込成功/false:読込失敗</returns>      
        private bool ReadCameraSettingRate()
        {
            //ファイル名
            string filename = ConstantManager.GetApplicationXmlPath() + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RATE;


            //カメラフレームレート情報の定義ファイルが存在有無
            if (System.IO.File.Exists(filename) == false)
            {
                // Without the rate file, GetRateList and GetRateByVal return null, and GetCamInfo
                // fails at its rate stage.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEEXISTS + filename);
                return false;
            }

            //カメラフレームレート情報の定義ファイルを展開
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CameraSettingRate));

            //デシリアライズ
            this._cameraSettingRate = (CameraSettingRate)serializer.Deserialize(fs);

            fs.Close();

            return true;
        }

        /// <summary>
        /// カメラ解像度情報XMLファイルを読込み、各値を保持する。
        /// </summary>
        /// <returns>true:読込成功/false:読込失敗</returns>      
        private bool ReadCameraSettingResolution()
        {
            //ファイル名
            string filename = ConstantManager.GetApplicationXmlPath() + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION;


            //カメラ解像度情報の定義ファイルが存在有無
            if (System.IO.File.Exists(filename) == false)
            {
                // Without the resolution file, GetConfig returns null, so nearly every per-model
                // query fails, not just the resolution getters.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEEXISTS + filename);
                return false;
            }

            //カメラ解像度情報の定義ファイルを展開
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CameraSettingResolution));

            //デシリアライズ
            this._cameraSettingResolution = (CameraSettingResolution)serializer.Deserialize(fs);

            fs.Close();

            return true;
        }

        /// <summary>
        /// カメラ符合化情報XMLファイルを読込み、各値を保持する。
        /// </summary>
        /// <returns>true:読込成功/false:読込失敗</returns>      
        private bool ReadCameraSetting()
        {
            //ファイル名
            string filename = ConstantManager.GetApplicationXmlPath() + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING;


            //カメラ符合化情報の定義ファイルが存在有無
            if (System.IO.File.Exists(filename) == false)
            {
                // This file supplies the categories and the per-category settings with model names
                // and configrations. Without it, every model search ends in null, false or 0.
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEEXISTS + filename);
                return false;
            }

            //カメラ符合化情報の定義ファイルを展開
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CameraSetting));

            //デシリアライズ
            this._cameraSetting = (CameraSetting)serializer.Deserialize(fs);

            fs.Close();

            return true;
        }

        /// <summary>
        /// 解像度情報が正しく取得できているかを確認する
        /// </summary>
        /// <returns></returns>
        public bool CheckReadResolution()
        {
            // Checks three levels in order, so each missing level gets its own message; only the
            // first missing level is reported.
            if (this._cameraSettingResolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return false;
            }

            if (this._cameraSettingResolution.resolutionlist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORESOLUTIONLIST + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return false;
            }

            if (this._cameraSettingResolution.resolutionlist.resolution == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NORESOLUTION + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_RESOLUTION);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 画質情報が正しく取得できているかを確認する
        /// </summary>
        /// <returns></returns>
        public bool CheckReadQuality()
        {
            // Same three-level check as CheckReadResolution, applied to the quality file, its
            // qualitylist and the quality array.
            if (this._cameraSettingQuality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_FILEUNREAD + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return false;
            }

            if (this._cameraSettingQuality.qualitylist == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOREQUALITYLIST + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return false;
            }

            if (this._cameraSettingQuality.qualitylist.quality == null)
            {
                APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, LOG_MSG_ERROR_NOQUALITY + LOG_MSG_ERROR_FILENAME + "\\" + LOG_MSG_FILE_NAME_CAMERA_SETTING_QUALITY);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// メッセージを表示する処理
        /// </summary>
        /// <param name="fileName">参照先ファイル名</param>
        /// <param name="messageParam">参照パラメータ</param>
        private static void ShowInvalidMessage(string fileName, params string[] messageParam)
        {
            // Builds a multi-line text: a fixed heading, "param:", each parameter on its own line,
            // then the file name. For ("A.xml", "id=3"), the lines are the heading, "param:",
            // "id=3" and "filename=A.xml".
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            strBuilder.AppendLine("Reference error occurred.");
            strBuilder.AppendLine("param:");
            foreach (string param in messageParam)
            {
                strBuilder.AppendLine(param);
            }

            strBuilder.AppendLine("filename=" + fileName);
            string message = strBuilder.ToString();

            // Always logged at Error level, so a failure whose caller has already logged it
            // appears in the log twice.
            APLog.PrintEx(LOG_MSG_TITLE, APLog.LogLevel.Error, message);

            // The dialog appears only when the "ShowInvalidMessage" setting reads as 1.
            // MessageBox.Show is modal and blocks the calling thread until it is dismissed, so the
            // lookup that triggered it waits for the user.
            if (ConstantManager.Instance.GetAsInt("ShowInvalidMessage") == 1)
            {
                System.Windows.Forms.MessageBox.Show(message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }
    }
}
