/*
 * Maps one row of the Config table: a key/value pair with a nullable integer Id.
 */
using SQLiteSugar;

namespace OpcUaGateway.Entity
{
    [SugarMapping(TableName = "Config")]
    public class Config
    {
        [SugarMapping(ColumnName = "Id")]
        public int? Id { get; set; }

      

        [SugarMapping(ColumnName = "Key")]
        public string Key { get; set; }

        [SugarMapping(ColumnName = "Value")]
        public string Value { get; set; }
    }
}
