/*
 * Reads and saves TorleDorConfiguration entries through a ConfigProvider that each instance
 * creates for itself in its constructor. A lookup by key asks the provider for all entries under
 * that key and returns the first, or null when none is stored. GetAll passes no key. Fill looks up
 * the entry matching the given entity's Id and hands it to that entity's CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;

namespace RalnoRa.Entities.TorleDor
{
    public class TorleDorConfigurationProvider : IEntityProvider<TorleDorConfiguration>, IEntityProvider<TorleDorConfiguration, string>
    {
        private readonly ConfigProvider _configProvider;

        public TorleDorConfigurationProvider()
        {
            _configProvider = new ConfigProvider();
        }

        public bool Delete(TorleDorConfiguration entity)
        {
            throw new NotImplementedException();
        }

        public void Fill(TorleDorConfiguration entity)
        {
            entity.CopyFrom(Get(entity.Id));
        }

        public TorleDorConfiguration Get()
        {
            // Reads the entry stored under TorleDorConfiguration.IConfigId and returns null when none
            // is saved.
            return _configProvider.GetAll<TorleDorConfiguration>(TorleDorConfiguration.IConfigId).FirstOrDefault();
        }

        public TorleDorConfiguration Get(string primaryKey)
        {
            return _configProvider.GetAll<TorleDorConfiguration>(primaryKey).FirstOrDefault();
        }

        public List<TorleDorConfiguration> GetAll()
        {         
            return _configProvider.GetAll<TorleDorConfiguration>();
        }

        /// <summary>
        /// isNew is passed through unchanged, and the result is whatever ConfigProvider.Save
        /// returns.
        /// </summary>
        public bool Save(TorleDorConfiguration entity, bool isNew)
        {
            return _configProvider.Save(entity, isNew);
        }
    }
}
