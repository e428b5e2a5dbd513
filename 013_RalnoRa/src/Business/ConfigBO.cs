using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Summary description for ConfigBO.
    /// </summary>
    public class ConfigBO
    {
        /// <summary>
        /// The shared instance is created on the first GetInstance call. The field is public, so
        /// outside code can replace or clear it.
        /// </summary>
        public static ConfigBO _instance;
        private ConfigBO _config;

        public static ConfigBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ConfigBO();
            }
            return _instance;
        }


        public ConfigBO()
        {

        }

        /// <summary>
        /// Stores the given instance for the Config property. The default constructor leaves it
        /// null.
        /// </summary>
        public ConfigBO(ConfigBO config)
        {
            _config = config;
        }

        public ConfigBO Config
        {
            get { return _config; }
            set { _config = value; }
        }

        /// <summary>
        /// Método que verifica se já existe o registro se sim executa uma atualização se não uma inserção
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool Save(IConfig config)
        {
            int retorno;
            // Chooses between update and insert using a separate existence check. The check and
            // the write are two distinct calls.
            if (Db.ConfigExists(config))
                retorno = Db.ConfigUpdate(config);
            else
                retorno = Db.ConfigInsert(config);

            // Save reports success only when the chosen Db call returned 0. Any other return code
            // gives false.
            return retorno == 0;
        }


        public int DbInsert(IConfig config)
        {
            return Db.ConfigInsert(config);
        }

        public int DbUpdate(IConfig config)
        {
            return Db.ConfigUpdate(config);
        }

        public int DbDelete(IConfig config)
        {
            return Db.ConfigDelete(config);
        }

        public bool DbSelect(IConfig config)
        {
            return Db.ConfigSelect(config);
        }

        /// <summary>
        /// Retorna uma lista das configurações sem considerar o usuário que está logado.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetAll<T>() where T : IConfig, new()
        {
            return Db.GetAll<T>(null);
        }

        /// <summary>
        /// Retorna uma lista filtrada pelo usuário logado, permitindo configurações gerais e de usuário.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="userToFilter"></param>
        /// <returns></returns>
        public List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
        {
            return Db.GetAll<T>(userToFilter);
        }
    }
}
