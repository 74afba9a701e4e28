/*
 * Holds a single SQL Server connection built from the DBConnectionString constant. A caller opens
 * it with SqlConnection, runs commands through ExecQuery, reads the returned readers, then closes
 * it with Disconnect or Dispose.
 */
using System;
using System.Data.SqlClient;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.DBConnectionLib
{
    /// <summary>
    /// データベース(SQL Server)接続。接続文字列は定数定義の DBConnectionString
    /// </summary>
    public class DBConnection : IDisposable
    {
        private System.Data.SqlClient.SqlConnection _connection;

        /// <summary>データベースに接続する</summary>
        public void SqlConnection()
        {
            _connection = new System.Data.SqlClient.SqlConnection(ConstantManager.Instance.GetAsString("DBConnectionString"));
            _connection.Open();
        }

        /// <summary>クエリを実行する</summary>
        public SqlDataReader ExecQuery(SqlCommand command)
        {
            // Needs SqlConnection to have run first. The reader keeps the connection busy until
            // the caller closes it.
            command.Connection = _connection;
            return command.ExecuteReader();
        }

        /// <summary>切断する</summary>
        public void Disconnect()
        {
            // Closes the connection but keeps the object, so Dispose still releases it later.
            if (_connection != null)
            {
                _connection.Close();
            }
        }

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose do nothing.
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}
