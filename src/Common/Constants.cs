/*
 * Holds the single-instance mutex name, the language setting key and culture names, the database
 * file names, and the CREATE TABLE statements for the configuration, user, Modbus device and node
 * data tables. Each statement uses IF NOT EXISTS, so running it against a database that already
 * has the table leaves that table and its rows untouched.
 */
namespace OpcUaGateway.Common
{
    /// <summary>
    /// 程序常量：单实例、语言、数据库
    /// </summary>
    public static class Constants
    {
        /// <summary> 单实例互斥量名称 </summary>
        public const string UniqueString = "OpcUaGateway.SingleInstance";

        /// <summary> 语言配置项（与 Cons.Language 相同） </summary>
        public const string ConfigCodeLanguage = "Language";
        /// <summary> 中文配置值（与 Cons.Cn 相同） </summary>
        public const string Chinese = "cn";
        /// <summary>
        /// Culture names in language-region form, which differ from the short value "cn" that is
        /// stored in the configuration.
        /// </summary>
        public const string ZHCN = "zh-CN";
        public const string EN = "en-US";

        /// <summary> 程序目录下的数据库文件 </summary>
        public const string DatabaseName = "OpcUaGateway.db";
        /// <summary>
        /// Like DatabaseName, this is a bare file name with no folder, so where it points depends
        /// on the path the caller joins it to.
        /// </summary>
        public const string LicensePath = "License.db";

        /// <summary> 配置表 </summary>
        public const string ConfigTableSQL = "CREATE TABLE IF NOT EXISTS \"Config\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Key\" TEXT, \"Value\" TEXT)";
        /// <summary> 用户表 </summary>
        public const string UserTableSQL = "CREATE TABLE IF NOT EXISTS \"User\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Name\" TEXT, \"Password\" TEXT, \"IsAdmin\" INTEGER NOT NULL DEFAULT 0, \"Created\" DATETIME, \"Mark\" TEXT, \"IsOnlyRead\" INTEGER NOT NULL DEFAULT 0)";
        /// <summary> Modbus设备表 </summary>
        public const string ModbusInfoTableSQL = "CREATE TABLE IF NOT EXISTS \"ModbusInfo\" (\"id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"equipName\" TEXT, \"ip\" TEXT, \"port\" INTEGER, \"refreshInterval\" INTEGER, \"com\" TEXT, \"ModbusType\" INTEGER, \"endianType\" INTEGER, \"baudRate\" INTEGER, \"slaveId\" INTEGER, \"Parity\" INTEGER, \"StopBits\" INTEGER, \"isEnabled\" INTEGER, \"Connected\" INTEGER)";
        /// <summary> 节点数据表 </summary>
        public const string NodeDataTableSQL = "CREATE TABLE IF NOT EXISTS \"NodeData\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"NodeId\" TEXT, \"Value\" TEXT, \"DataType\" TEXT, \"Arrary\" TEXT)";
    }
}
