/*
 * Reads and writes key/value Config rows through a SugarDao client that is opened and disposed on
 * each call. It also reads one value from the current user's registry. Rows are looked up by Key,
 * and GetConfigValue and GetConfig return null when no row matches.
 */
using Microsoft.Win32;
using OpcUaGateway.Dao;
using OpcUaGateway.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaGateway.Manager
{
    public class ConfigManager
    {
        public IList<Config> GetConfigs()
        {
            using (var client = SugarDao.GetInstance())
            {
                 return client.Queryable<Config>().ToList();
            }
        }

        public void Update(Config config)
        {
            using (var client = SugarDao.GetInstance())
            {
                client.InsertOrUpdate(config);

            }
        }

        public void Update(List<Config> configs)
        {
            using (var client = SugarDao.GetInstance())
            {
                foreach (var config in configs)
                {
                    // A row with an Id is updated by that identity; a row without one is matched
                    // by Key instead.
                    if (config.Id.HasValue) 
                    { 
                        client.Update(config);
                    }
                    else
                    {
                        if(client.Queryable<Config>().Where(p=>p.Key==config.Key).Count()>0)
                        {
                            // Only the Value column changes here, on every row with this Key, so
                            // other fields of the incoming object are not saved.
                            client.Update<Config>("Value", p => p.Key == config.Key,new { Value = config.Value });
                        }
                        else {
                            // Reached only when no stored row has this Key. A later list entry
                            // with the same Key then takes the update branch.
                            client.Insert(config, true);
                        }
                    }
                }

            }
        }
        public string GetConfigValue(string key)
        {
            using (var client = SugarDao.GetInstance())
            {
                var res = client.Queryable<Config>().Where(p => p.Key == key).FirstOrDefault();
                return res==null?null:res.Value;
            }
        }

        public string GetRegistKey()
        {
            try
            {
                var path = Registry.CurrentUser;
                // Both subkeys are opened as writable. If Software is absent, the second call runs
                // on null and throws, and the catch returns an empty string.
                var key = path.OpenSubKey("Software", true).OpenSubKey("OblaRex", true);
                if (key == null)
                {
                    return string.Empty;
                }
                // A missing LocalKey value also gives an empty string, so callers cannot tell an
                // absent value from an empty one.
                var value = key.GetValue("LocalKey");
                if (value != null)
                {
                    return value.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public Config GetConfig( string key)
        {
            using (var client = SugarDao.GetInstance())
            {
                return client.Queryable<Config>().Where(p=>p.Key==key).FirstOrDefault();
            }
        }
    }
}
