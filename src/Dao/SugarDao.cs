/*
 * Provides SQLite access for the gateway. Each call to GetInstance builds a fresh client on a
 * database file in the application's base directory and echoes every SQL statement to the console
 * before it runs. The table-creation methods run the schema statements held in Constants and
 * dispose their client afterwards. A separate routine changes the password of the database file
 * named by Constants.LicensePath.
 */
using OpcUaGateway.Common;
using SQLiteSugar;
using System;
using System.Data.SQLite;

namespace OpcUaGateway.Dao
{
    public class SugarDao
    {
        /// <summary>
        /// The constructor is private because all members are static.
        /// </summary>
        private SugarDao()
        { }

        public static string ConnectionString
        {
            get
            {
                return "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + Constants.DatabaseName;
            }
        }

        public static SqlSugarClient GetInstance()
        {
            // A new client is created on every call; callers own it and must dispose it, as the
            // using blocks below do.
            var db = new SqlSugarClient(ConnectionString);   //创建链接对象client
            db.IsEnableLogEvent = true;         //启用日志事件
            db.LogEventStarting = (sql, pars) =>           //SQL执行前事件
            {
                Console.WriteLine(sql + "\r\n" + pars + "\r\n------------------");
            };
            return db;
        }

        public static void CreateTable()
        {
            using (SqlSugarClient db = GetInstance())
            {
                db.ExecuteCommand(Constants.ConfigTableSQL, Array.Empty<SQLiteParameter>());
                db.ExecuteCommand(Constants.UserTableSQL, Array.Empty<SQLiteParameter>());

            }
        }

        public static void CreateModbusTable()
        {
            using (SqlSugarClient db = GetInstance())
            {
                db.ExecuteCommand(Constants.ModbusInfoTableSQL, Array.Empty<SQLiteParameter>());
                db.ExecuteCommand(Constants.NodeDataTableSQL, Array.Empty<SQLiteParameter>());

            }
        }

        public static void ChangePassword(string newPassword)
        {
            SQLiteConnection _cn = new SQLiteConnection();
            _cn.ConnectionString = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + Constants.LicensePath;
            try
            {
                _cn.Open();
            }
            catch (Exception ex)
            {
                throw new Exception("打开连接失败：" + ex.Message);
            }

            // Re-keys the opened database file with the new password through System.Data.SQLite.
            _cn.ChangePassword(newPassword);

            _cn.Close();
        }
    }
}
