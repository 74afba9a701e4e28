/*
 * Wraps named memory-mapped files used to pass data between processes. An instance creates or
 * opens a map and holds its handle until Dispose, which keeps the named map alive. The static
 * methods reopen the map by name on each call, so they work only while some handle to it is still
 * open. The byte methods write from the start of the view and read the whole view. The Hashtable
 * methods keep a BinaryFormatter-serialized Hashtable at the start of the view;
 * ClearMemoryMapHashtable creates it, and it must exist before AddMemoryMapHashtable or
 * MemoryMapHashtableContains can deserialize it.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Lorvolin.Bus.Asx.FW.APLogLib;

namespace Lorvolin.Bus.Asx.FW.Common
{
    //----------------------------------------------------
    //----------------------------------------------------
    //
    // Name         SharedMemoryManager.cs
    // Overview     SharedMemoryControl
    //
    //----------------------------------------------------
    //----------------------------------------------------
    public class SharedMemoryManager : IDisposable
    {
        /// <summary>
        /// The map held by this instance; null after Dispose.
        /// </summary>
        MemoryMappedFile        _writeMemoryMap;

        private SharedMemoryManager()
        {
        }

        /// <summary>
        /// CreateNew fails if a map with this name already exists, so only one instance can create
        /// a given name this way.
        /// </summary>
        public SharedMemoryManager(SharedMemoryName mapName, long size)
        {
            //長さ0のSharedMemory生成不可
            _writeMemoryMap =
                MemoryMappedFile.CreateNew(mapName.DisplayName(), size);
        }

        //作成されていない場合は作成し、存在する場合は開く
        public SharedMemoryManager(SharedMemoryName mapName, long size, MemoryMappedFileAccess fileAccess, MemoryMappedFileOptions fileOptions, MemoryMappedFileSecurity fileSecurity, HandleInheritability handle)
        {
            // Opens the map when the name already exists and creates it otherwise, so several
            // processes can construct the same name without a creation conflict.
            _writeMemoryMap =
                MemoryMappedFile.CreateOrOpen(
                                              mapName.DisplayName(),
                                              size,
                                              fileAccess,
                                              fileOptions,
                                              fileSecurity,
                                              handle);
        }

        //----------------------------------------------
        // WriteMemoryMap
        //----------------------------------------------
        public static void WriteMemoryMap(SharedMemoryName mapName, byte[] data)
        {
            // A FileNotFoundException from OpenExisting means no open handle still holds the name,
            // which the log reports as already disposed.
            try
            {
                //「OpenExisting」メソッドを呼び出して、
                //既存のデータにアクセスする必要があります。
                using (MemoryMappedFile mmf
                    = MemoryMappedFile.OpenExisting(mapName.DisplayName()))
                {
                    //ストリームに書き込み
                    using (MemoryMappedViewStream ms = mmf.CreateViewStream())
                    {
                        BinaryWriter sw = new BinaryWriter(ms);
                        // Write(byte[]) writes the raw bytes at offset 0 with no length prefix.
                        // Bytes past data.Length keep their old contents, so readers must know the
                        // length themselves.
                        sw.Write(data);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Only logged; the caller cannot tell that nothing was written.
                Log("WriteMemoryMap() Error name=" + mapName.DisplayName() + " Dispose済み");
            }
            catch (Exception ex)
            {
                Log("WriteMemoryMap() Error name=" + mapName.DisplayName() + " ex=" + ex.Message + ", StackTrace=" + ex.StackTrace);
            }
        }

        public static void WriteMemoryMap(SharedMemoryName mapName, byte[] data, int index, int count)
        {
            try
            {
                //「OpenExisting」メソッドを呼び出して、
                //既存のデータにアクセスする必要があります。

                using (MemoryMappedFile mmf
                    = MemoryMappedFile.OpenExisting(mapName.DisplayName()))
                {
                    //ストリームに書き込み
                    using (MemoryMappedViewStream ms = mmf.CreateViewStream())
                    {
                        // Writes count bytes taken from data starting at index, and places them at
                        // offset 0 of the view, not at offset index.
                        BinaryWriter sw = new BinaryWriter(ms);
                        //書く
                        sw.Write(data, index, count);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Log("WriteMemoryMap() Error name=" + mapName.DisplayName() + " Dispose済み");
            }
            catch (Exception ex)
            {
                Log("WriteMemoryMap() Error name=" + mapName.DisplayName() + " ex=" + ex.Message + ", StackTrace=" + ex.StackTrace);
            }
        }

        //----------------------------------------------
        // ReadMemoryMap
        //----------------------------------------------
        public static byte[] ReadMemoryMap(SharedMemoryName mapName)
        {
            // result stays null on any failure, so callers must check for null rather than catch
            // an exception.
            byte[] result = null;
            try
            {
                //「OpenExisting」メソッドを呼び出して、
                //既存のデータにアクセスする必要があります。
                using (MemoryMappedFile mmf
                    = MemoryMappedFile.OpenExisting(mapName.DisplayName()))
                {
                    //ストリームから読み込み
                    using (MemoryMappedViewStream ms = mmf.CreateViewStream())
                    {
                        BinaryReader sr = new BinaryReader(ms);
                        // Returns the whole view, not just the last data written, including any
                        // stale or zero bytes after it.
                        result = sr.ReadBytes((int)ms.Length);
                    }
                }
                return result;
            }
            catch (FileNotFoundException)
            {
                Log("ReadMemoryMap() Error name=" + mapName.DisplayName() + " Dispose済み");
                return result;
            }
            catch (Exception ex)
            {
                Log("ReadMemoryMap() Error name=" + mapName.DisplayName() + " ex=" + ex.Message + ", StackTrace=" + ex.StackTrace);
                return result;
            }
        }

        //----------------------------------------------
        // ClearMemoryMap
        //----------------------------------------------
        public static void ClearMemoryMap(SharedMemoryName mapName, int size)
        {
            try
            {
                //「OpenExisting」メソッドを呼び出して、
                //既存のデータにアクセスする必要があります。
                using (MemoryMappedFile mmf
                    = MemoryMappedFile.OpenExisting(mapName.DisplayName()))
                {
                    //ストリームに書き込み
                    using (MemoryMappedViewStream ms = mmf.CreateViewStream())
                    {
                        // size zero bytes are written from offset 0; a size larger than the view
                        // makes the write throw, which the general catch logs.
                        BinaryWriter sw = new BinaryWriter(ms);
                        //全てクリアして書く
                        sw.Write(new byte[size]);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Log("ClearMemoryMap() Error name=" + mapName.DisplayName() + " Dispose済み");
            }
            catch (Exception ex)
            {
                Log("ClearMemoryMap() Error name=" + mapName.DisplayName() + " ex=" + ex.Message + ", StackTrace=" + ex.StackTrace);
            }
        }

        //----------------------------------------------
        // ClearMemoryMapHashtable
        //----------------------------------------------
        public static void ClearMemoryMapHashtable(SharedMemoryName mapName)
        {
            //「OpenExisting」メソッドでMMAPを取得
            using (var mmf = MemoryMappedFile.OpenExisting(mapName.DisplayName()))
            using (var viewStream = mmf.CreateViewStream())
            {
                // Unlike the byte methods, this one catches nothing, so a missing map reaches the
                // caller as an exception.
                viewStream.Position = 0;
                // Any non-zero byte anywhere in the view makes the method return without writing,
                // so existing contents, such as a table with entries, are never overwritten.
                for (int i = 0; i < viewStream.Capacity; i++)
                {
                    if (viewStream.ReadByte() != 0)
                        return;
                }
                //最初から0なら初期化
                viewStream.Position = 0;
                // An empty Hashtable is serialized at offset 0 so that later deserializations find
                // a valid table.
                BinaryFormatter serializer = new BinaryFormatter();
                Hashtable table = new Hashtable();
                //シリアル化して格納する
                serializer.Serialize(viewStream, table);
            }
        }

        //----------------------------------------------
        // AddMemoryMapHashtable
        //
        // MMapOpen時のExceptionでViewStreamを閉じる
        //----------------------------------------------
        public static void AddMemoryMapHashtable(SharedMemoryName mapName, string key, string value)
        {
            // The handles are kept in locals that the finally block closes, so a failure after
            // OpenExisting, such as a deserialization error, still releases them.
            MemoryMappedFile mmf = null;
            MemoryMappedViewStream viewStream = null;
            try
            {
                mmf = MemoryMappedFile.OpenExisting(mapName.DisplayName(), MemoryMappedFileRights.FullControl);
                viewStream = mmf.CreateViewStream();
                BinaryFormatter serializer = new BinaryFormatter();
                // The binder rejects every type except Hashtable, so other data in the view fails
                // with SerializationException instead of being turned into objects.
                serializer.Binder = new HashtableBinder();
                //既に存在するHashTableを取り出し
                Hashtable table = (Hashtable)serializer.Deserialize(viewStream);

                // An existing key keeps its old value and nothing is written back; a new key
                // rewrites the whole table.
                if (!(table.Contains(key)))
                {
                    table.Add(key, value);
                    //シリアル化してから格納する（領域に収まらなければ書き込む前に例外となり、既存の内容は残る）
                    MemoryStream serialized = new MemoryStream();
                    serializer.Serialize(serialized, table);
                    //ストリームを先頭へ戻す
                    viewStream.Position = 0;
                    // GetBuffer can be longer than the data, so only serialized.Length bytes are
                    // copied.
                    viewStream.Write(serialized.GetBuffer(), 0, (int)serialized.Length);
                    //残りのメモリ領域の初期化（viewStream.Flush();では0詰めできない）
                    for (long i = viewStream.Position; i < viewStream.Capacity; i++)
                        viewStream.WriteByte(0);
                }
            }
            finally
            {
                if (viewStream != null)
                {
                    viewStream.Close();
                }
                if (mmf != null)
                {
                    mmf.Dispose();
                }
            }
        }

        //----------------------------------------------
        // MemoryMapHashtableContains
        //
        // MMapOpen時のExceptionでViewStreamを閉じる
        //----------------------------------------------
        public static bool MemoryMapHashtableContains(SharedMemoryName mapName, string key)
        {
            MemoryMappedFile mmf = null;
            MemoryMappedViewStream viewStream = null;
            try
            {
                //「OpenExisting」メソッドでMMAPを取得
                mmf = MemoryMappedFile.OpenExisting(mapName.DisplayName(), MemoryMappedFileRights.FullControl);
                viewStream = mmf.CreateViewStream();

                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Binder = new HashtableBinder();
                //既に存在するHashTableを取り出し
                Hashtable table = (Hashtable)serializer.Deserialize(viewStream);
                // Returns whether the key is present; a failure to open or deserialize propagates
                // once the handles are closed.
                if (table.Contains(key))
                    return true;
                return false;
            }
            finally
            {
                if (viewStream != null)
                {
                    viewStream.Close();
                }
                if (mmf != null)
                {
                    mmf.Dispose();
                }
            }
        }

        /// <summary>共有メモリから復元できる型をHashtableに限定する</summary>
        private sealed class HashtableBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Allows only Hashtable and its nested SyncHashtable, the type
                // Hashtable.Synchronized returns; every other type name throws.
                if (typeName == typeof(Hashtable).FullName)
                    return typeof(Hashtable);
                if (typeName == typeof(Hashtable).FullName + "+SyncHashtable")
                    return typeof(Hashtable).GetNestedType("SyncHashtable", BindingFlags.NonPublic);
                throw new SerializationException("許可されていない型:" + typeName);
            }
        }

        private static void Log(string msg = "")
        {
            // Every message goes to the log at Error level, including the already-disposed case.
            APLog.Print("Equipments.Common", APLog.LogLevel.Error, "SharedMemoryManager() " + msg);
        }


        /// <summary>
        /// Calls Dispose(true) and tells the garbage collector that this object needs no
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true); // 通常の Dispose
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing false nothing is released. With true the map is disposed once and the
        /// field cleared, so later Dispose calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            if (_writeMemoryMap != null)
            {
                _writeMemoryMap.Dispose();
                _writeMemoryMap = null;
            }
        }
    }
}
