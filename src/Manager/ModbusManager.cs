/*
 * Lists, filters, inserts, updates and deletes ModbusInfo rows. Each call uses its own SugarDao
 * client, which is disposed at the end. GetEnabledModbuses keeps only rows whose IsEnabled is
 * true.
 */
using OpcUaGateway.Dao;
using OpcUaGateway.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaGateway.Manager
{
    public class ModbusManager
    {
        public IList<ModbusInfo> GetModbuses()
        {
            using(var client = SugarDao.GetInstance())
            {
                return client.Queryable<ModbusInfo>().ToList();
            }
        }

        public IList<ModbusInfo> GetEnabledModbuses()
        {
            using (var client = SugarDao.GetInstance())
            {
                return client.Queryable<ModbusInfo>().Where(p=>p.IsEnabled==true).ToList();
            }
        }

        public int Add(ModbusInfo info)
        {
            using (var client = SugarDao.GetInstance())
            {
                // Whatever Insert returns for this call is converted to int and passed back to the
                // caller.
                return Convert.ToInt32(client.Insert(info, true));
                
            }
        }

        public void Update(ModbusInfo info)
        {
            using (var client = SugarDao.GetInstance())
            {
                client.Update(info);

            }
        }
        public void Delete(ModbusInfo info)
        {
            using (var client = SugarDao.GetInstance())
            {
                // Rows are deleted by Id alone; no other field of info is compared.
                client.Delete<ModbusInfo>(p=>p.Id == info.Id);

            }
        }

    }
}
