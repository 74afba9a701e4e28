/*
 * Keeps one process-wide table of objects keyed by equipment ID, stream type and child ID, so
 * entries can be stored, read, checked and removed per stream. Instance creates the single object
 * lazily under a double-checked lock. Each public operation logs a debug line, builds the key with
 * MakeKey and then works on the same shared dictionary.
 */
using System.Collections.Generic;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Equipments
{
    public class MultiAutoLogOnInfoManager
    {
        /// <summary>
        /// シングルトンオブジェクト
        /// </summary>
        private static MultiAutoLogOnInfoManager _multiAutoLogonManager;

        /// <summary>
        /// InfoDictionary objects container
        /// </summary>
        private Dictionary<string, object> _infoDictionary;

        /// <summary>
        /// 同期用オブジェクト
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// privateコンストラクタ
        /// </summary>
        private MultiAutoLogOnInfoManager()
        {
            _infoDictionary = new Dictionary<string, object>();
        }

        /// <summary>
        /// privateデストラクタ
        /// </summary>
        ~MultiAutoLogOnInfoManager()
        {
        }


        /// <summary>
        /// シングルトンオブジェクトを取得する
        /// </summary>
        public static MultiAutoLogOnInfoManager Instance
        {
            get
            {
                // The outer null check skips the lock once the instance exists. The inner check
                // under _syncRoot stops two first callers from each creating an instance.
                if (_multiAutoLogonManager == null)
                {
                    lock (_syncRoot)
                    {
                        if (_multiAutoLogonManager == null)
                        {
                            _multiAutoLogonManager = new MultiAutoLogOnInfoManager();
                        }
                    }
                }

                return _multiAutoLogonManager;
            }
        }

        /// <summary>
        /// Dictionaryに情報を登録
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <param name="streamType"></param>
        /// <param name="childId"></param>
        /// <param name="data"></param>
        public void Add(string equipmentId, string streamType, string childId, object data)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "MultiAutoLogonInfoManager.Add()");

            string key = MakeKey(equipmentId, streamType, childId);

            // Add overwrites: an existing entry under the same key is removed first, so
            // Dictionary.Add never sees a duplicate and the newest data wins.
            if (true == _infoDictionary.ContainsKey(key))
            {
                _infoDictionary.Remove(key);
            }

            _infoDictionary.Add(key, data);
        }

        /// <summary>
        /// Dictionaryに登録した情報を参照
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <param name="streamType"></param>
        /// <param name="childId"></param>
        /// <returns></returns>
        public object GetValue(string equipmentId, string streamType, string childId)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "MultiAutoLogonInfoManager.GetValue()");

            string key = MakeKey(equipmentId, streamType, childId);
            object value;

            // TryGetValue leaves value null when the key is absent, so GetValue returns null both
            // for a missing entry and for one stored with null data; Search tells the two apart.
            _infoDictionary.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// Dictionaryに登録した情報を削除
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <param name="streamType"></param>
        /// <param name="childId"></param>
        /// <returns></returns>
        public void Delete(string equipmentId, string streamType, string childId)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "MultiAutoLogonInfoManager.Delete()");

            string key = MakeKey(equipmentId, streamType, childId);

            // Deleting a key that is not present does nothing rather than throwing.
            if(true == _infoDictionary.ContainsKey(key))
            {
                _infoDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Dictionaryに登録した情報を全削除
        /// </summary>
        public void DeleteAll()
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "MultiAutoLogonInfoManager.DeleteAll()");

            // Clear runs only when there is something to remove; either way the table ends up
            // empty.
            if (_infoDictionary.Count > 0)
            {
                _infoDictionary.Clear();
            }
        }

        /// <summary>
        /// Dictionaryに登録した情報を検索
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <param name="streamType"></param>
        /// <param name="childId"></param>
        /// <returns></returns>
        public bool Search(string equipmentId, string streamType, string childId)
        {
            APLog.Print("FW", APLog.LogLevel.Debug, "MultiAutoLogonInfoManager.Search()");

            string key = MakeKey(equipmentId, streamType, childId);

            // Reports only whether the key exists, whatever value is stored under it, including
            // null.
            if (true == _infoDictionary.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ディクショナリー用のキーを生成するメソッド
        /// </summary>
        /// <param name="equipmentId"></param>
        /// <param name="streamType"></param>
        /// <param name="childId"></param>
        /// <returns></returns>
        private string MakeKey(string equipmentId, string streamType, string childId)
        {
            // Joins the three parts with underscores; for example, ("CAM01", "Main", "2") gives
            // "CAM01_Main_2". A null part formats as nothing, so a null stream type gives
            // "CAM01__2".
            return string.Format("{0}_{1}_{2}", equipmentId, streamType, childId);
        }
        
    }
}
