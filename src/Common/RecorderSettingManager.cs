/*
 * Answers recorder lookups from XML that the lazily created singleton loads once: Load reads the
 * main recorder settings file and then each resolution file it lists. Every public query first
 * narrows the resolution files to those whose recorderidlist names the recorder ID, then keeps the
 * newest one whose version does not exceed the given recorder version, using Latest. Camera
 * lookups then pick a camera list inside that file by the same version rule and match the model by
 * the end of its name. Some misses are logged at Debug, and a miss gives null, or an empty
 * recparameter list inside the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Common
{
    /// <summary>
    /// 録画装置設定管理クラス
    /// RecorderSetting.xml と、そこに列挙された解像度XMLファイル(RecorderSettingResolution)から、
    /// 録画装置ID・カメラ機種・録画装置バージョンに応じた録画パラメータと解像度を返す。
    /// 解像度ファイルは recorderidlist に録画装置IDを含むもののうち、version が録画装置バージョン以下で最も新しいもの、
    /// カメラ解像度情報(cameraresolutioninfolist)も同じ規則で選ぶ。カメラ機種は末尾一致で照合する。
    /// </summary>
    public class RecorderSettingManager
    {
        /// <summary>
        /// Title passed to every APLog message written by this class.
        /// </summary>
        private const string LOG_MSG_TITLE = "RecorderSettingXMLData";

        /// <summary>
        /// Created on first access to Instance, under double-checked locking on _syncRoot.
        /// </summary>
        private static RecorderSettingManager _instance;

        private static object _syncRoot = new object();

        /// <summary>録画装置設定</summary>
        private RecorderSetting _recorderSetting;

        /// <summary>解像度XMLファイルの内容</summary>
        private List<RecorderSettingResolution> _resolutionSettings = new List<RecorderSettingResolution>();

        /// <summary>
        /// Loading happens here, so the files are read once per process and later edits to them are
        /// not seen. If deserialisation throws, the exception leaves Instance and _instance stays
        /// null, so the next access tries again.
        /// </summary>
        private RecorderSettingManager()
        {
            Load();
        }

        public static RecorderSettingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new RecorderSettingManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>解像度IDから録画パラメータを取得する</summary>
        public recparameter GetRecParameterByResolutionId(int recorder, int resolutionid, string version)
        {
            // Gives the first entry in file order whose resolutionid matches, or the default when
            // none does; an unknown recorder or version yields an empty list and so the default
            // too.
            return GetRecParameters(recorder, version).FirstOrDefault(prm => prm.resolutionid == resolutionid);
        }

        /// <summary>録画設定IDから録画パラメータを取得する</summary>
        public recparameter GetRecParameterByRecId(int recorder, int recid, string version)
        {
            return GetRecParameters(recorder, version).FirstOrDefault(prm => prm.recid == recid);
        }

        /// <summary>カメラ機種の全圧縮方式の解像度情報を取得する（該当なしはnull）</summary>
        public List<resolutioninfo> GetRecorderCompress(int recorderid, string model, string version)
        {
            RecorderSettingResolution setting = GetResolutionSetting(recorderid, version);
            if (setting == null || setting.cameralist == null)
            {
                return null;
            }
            // Inside the chosen file, the camera list is chosen by the same rule: the newest
            // version not above the recorder version.
            cameralist cameras = Latest(setting.cameralist, cam => cam.version, version);
            if (cameras == null || cameras.modelinfolist == null)
            {
                return null;
            }
            // Matching is by suffix and the first entry in list order wins. For example,
            // cameraname "S1131" matches model "WV-S1131", so an earlier entry with a shorter
            // common suffix would take precedence. A null or empty model never matches.
            modelinfolist info = cameras.modelinfolist.FirstOrDefault(prm => !string.IsNullOrEmpty(model) && model.EndsWith(prm.cameraname));
            if (info == null)
            {
                APLog.Print(LOG_MSG_TITLE, APLog.LogLevel.Debug, "No target model data - param: recorderid=" + recorderid + ", model=" + model + ", version=" + version);
                return null;
            }
            // Returns the list held in the loaded settings, not a copy, so a caller that changes
            // it changes what later calls return.
            return info.resolutionlist;
        }

        /// <summary>カメラ機種・圧縮方式の解像度情報を取得する（該当なしはnull）</summary>
        public List<resolutioninfo> GetRecorderResolution(int recorderid, string model, int comp, string version)
        {
            List<resolutioninfo> list = GetRecorderCompress(recorderid, model, version);
            if (list == null)
            {
                return null;
            }
            // Builds a new list; a known model with no entry for comp gives an empty list, not
            // null.
            return list.Where(prm => prm.comp == comp).ToList();
        }

        private void Load()
        {
            string folder = ConstantManager.GetApplicationXmlPath();
            _recorderSetting = (RecorderSetting)Read(folder + RecorderSetting.XML_FILENAME, typeof(RecorderSetting));
            // Without the main file or its resolutionXMLfile element, no resolution file is loaded
            // and every lookup finds nothing.
            if (_recorderSetting == null || _recorderSetting.resolutionXMLfile == null)
            {
                return;
            }
            // Files are added in the order listed; a missing file is skipped after Read logs it.
            // This order decides ties in Latest, where the first of two equal versions is kept.
            foreach (XMLfile file in _recorderSetting.resolutionXMLfile.cameramodellist)
            {
                RecorderSettingResolution setting = (RecorderSettingResolution)Read(folder + "\\" + file.filename, typeof(RecorderSettingResolution));
                if (setting != null)
                {
                    _resolutionSettings.Add(setting);
                }
            }
        }

        private static object Read(string fileName, Type type)
        {
            // A missing file is logged as an error and reported as null; malformed XML is not
            // caught here and makes Deserialize throw.
            if (File.Exists(fileName) == false)
            {
                APLog.Print(LOG_MSG_TITLE, APLog.LogLevel.Error, "File does not exist:" + fileName);
                return null;
            }
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return new XmlSerializer(type).Deserialize(fs);
            }
        }

        private List<recparameter> GetRecParameters(int recorder, string version)
        {
            RecorderSettingResolution setting = GetResolutionSetting(recorder, version);
            if (setting == null || setting.recparametertable == null || setting.recparametertable.recparameter == null)
            {
                // An empty list instead of null lets the callers apply FirstOrDefault directly.
                return new List<recparameter>();
            }
            return setting.recparametertable.recparameter;
        }

        private RecorderSettingResolution GetResolutionSetting(int recorder, string version)
        {
            // The query is deferred and is enumerated once, inside Latest.
            var candidates = _resolutionSettings.Where(prm => prm.recorderidlist != null && prm.recorderidlist.recorderid.Any(target => target.id == recorder));
            RecorderSettingResolution setting = Latest(candidates, prm => prm.version, version);
            if (setting == null)
            {
                APLog.Print(LOG_MSG_TITLE, APLog.LogLevel.Debug, "No recorder resolution data - param: recorder=" + recorder + ", version=" + version);
            }
            return setting;
        }

        /// <summary>versionOf が version 以下のもののうち最も新しいもの</summary>
        private static T Latest<T>(IEnumerable<T> items, Func<T, string> versionOf, string version) where T : class
        {
            // An unparsable recorder version means no match at all. Otherwise, items whose own
            // version is unparsable or greater are skipped, and the largest of the rest wins.
            // Example: candidates "1.00", "1.50", "2.00" with version "1.60" give the "1.50" item,
            // and "0.90" gives null. System.Version compares each part as a number, so "2.10" is
            // newer than "2.9".
            Version target;
            if (Version.TryParse(version, out target) == false)
            {
                return null;
            }
            T result = null;
            Version best = null;
            foreach (T item in items)
            {
                Version from;
                if (Version.TryParse(versionOf(item), out from) && from <= target && (best == null || from > best))
                {
                    best = from;
                    result = item;
                }
            }
            return result;
        }
    }
}
