/*
 * Keeps the MySQL connection settings in an XML file in the application's base directory and
 * mirrors the last loaded values in static properties. Saving serializes a ServerConfigData with
 * its password encrypted and then reloads the file, so after a successful save the properties
 * match what was written; loading decrypts the password again. The startup checks either load an
 * existing file or first write a default one. Connection tests build a MySQL connection string
 * from a ServerConfigData and report MySqlException failures as false.
 */
using MySqlConnector;
using System;
using System.IO;
using System.Xml.Serialization;
using RENRELOR.MultiCompany.Entities;
using RalnoRa.Utils;

namespace RENRELOR.MultiCompany.Utils
{
    public static class ServerInfoHandler
    {
        /// <summary>
        /// Used both as the file name and as the second argument to SimpleCrypt on save and load,
        /// so both calls receive the same value.
        /// </summary>
        private static readonly string _fileName = "MultiCompanyServerSettings.xml";
        private static readonly string _baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Within this class these six values are set only by LoadFromXml, directly or through the
        /// methods that call it. Until it runs they hold defaults (null, 0, false). Password holds
        /// the decrypted text.
        /// </summary>
        public static string ServerName { get; set; }
        public static string User { get; set; }        
        public static string Password { get; set; }
        public static string DataBaseName { get; set; }
        public static int Port { get; set; }
        public static bool IsActive { get; set; }

        /// <summary>
        /// Encrypts serverInfo.Password in place before serializing, so the caller's object holds
        /// the encrypted text afterwards. The file is overwritten. Any failure, including one from
        /// the reload, is rethrown as a plain Exception whose message is a Portuguese prefix plus
        /// the original message; the original exception is not attached.
        /// </summary>
        public static bool SaveToXml(ServerConfigData serverInfo)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(_baseDirectory, _fileName)))
                {
                    serverInfo.Password = SimpleCrypt.Encrypt(serverInfo.Password, _fileName); 
                    XmlSerializer serializer = new XmlSerializer(typeof(ServerConfigData));
                    serializer.Serialize(writer, serverInfo);
                    // Closing flushes the XML and releases the file before LoadFromXml reopens it.
                    writer.Close();
                    LoadFromXml();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar o arquivo " + _fileName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// A missing file changes nothing and raises no error, so the properties keep their
        /// previous values. A malformed file or a decryption failure is rethrown with a Portuguese
        /// message.
        /// </summary>
        public static void LoadFromXml()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ServerConfigData));
                string fullPath = Path.Combine(_baseDirectory, _fileName);

                if (File.Exists(fullPath))
                {
                    using (StreamReader reader = new StreamReader(fullPath))
                    {
                        ServerConfigData loadedServer = (ServerConfigData)serializer.Deserialize(reader);
                        ServerName = loadedServer.ServerName;
                        User = loadedServer.User;
                        Password = SimpleCrypt.Decrypt(loadedServer.Password, _fileName);
                        DataBaseName = loadedServer.DataBaseName;
                        Port = loadedServer.Port;
                        IsActive = loadedServer.IsActive;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao carregar o arquivo " + _fileName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false when the file was absent and has just been written with fixed defaults
        /// (IsActive false), and true when an existing file was loaded. Either way the properties
        /// end up populated, because SaveToXml reloads what it writes.
        /// </summary>
        public static bool CreateTxtFileIfNotExists()
        {
            var fullPath = Path.Combine(_baseDirectory, _fileName);
            try
            {           

                if (!File.Exists(fullPath))
                {
                    var confg = new ServerConfigData
                    {
                        ServerName = "localhost",
                        Port = 3308,
                        User = "root",
                        Password = "xd",
                        DataBaseName = "xdsystem",
                        IsActive = false
                    };
                    SaveToXml(confg);
                    return false;
                }
                else
                {                    
                    LoadFromXml();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar o arquivo " + _fileName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// A missing file gives false and leaves the properties untouched; nothing is created.
        /// </summary>
        public static bool CheckConfigFile()
        {
            var fullPath = Path.Combine(_baseDirectory, _fileName);
            try
            {
                if (!File.Exists(fullPath))
                {                  
                    return false;
                }
                else
                {                    
                    LoadFromXml();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar o arquivo " + _fileName + ": " + ex.Message);
            }
        }

        public static bool TestingConnection(ServerConfigData serverConfigData)
        {
            //Teste para MySql apenas
            return TestingMySqlConnection(serverConfigData);
        }
        /// <summary>
        /// The connection string names no database, so success shows only that the server answers
        /// and accepts the user and password. Any exception other than MySqlException reaches the
        /// caller.
        /// </summary>
        private static bool TestingMySqlConnection(ServerConfigData serverConfigData)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = serverConfigData.ServerName,
                Port = (uint)serverConfigData.Port,
                UserID = serverConfigData.User,
                Password = serverConfigData.Password
            };
            string connectionString = builder.ConnectionString;
                try
                {
                    using (MySqlConnection connection = new MySqlConnection(connectionString))
                    {
                        connection.Open();
                        return true;
                    }
                }
                catch (MySqlException ex)
                {
                    Console.WriteLine("Erro ao conectar ao servidor MySQL: " + ex.Message);
                    return false;
                }            
        }

        /// <summary>
        /// Also names the database, so it fails when the server is reachable but that schema is
        /// missing or cannot be opened by the user; the reason goes to the console only.
        /// </summary>
        public static bool TestingMySqlConnectionWithDataBase(ServerConfigData serverConfigData)
        {

            var builder = new MySqlConnectionStringBuilder
            {
                Server = serverConfigData.ServerName,
                Port = (uint)serverConfigData.Port,
                Database = serverConfigData.DataBaseName,
                UserID = serverConfigData.User,
                Password = serverConfigData.Password
            };
            string connectionString = builder.ConnectionString;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (MySqlException ex)
            {
                // Caso o servidor esteja inacessível ou não tenha as credenciais necessárias, a conexão falhará
                Console.WriteLine($"Erro ao conectar ao servidor MySQL ({serverConfigData.ServerName}:{serverConfigData.Port}/{serverConfigData.DataBaseName}): {ex.Message}");
                return false;
            }
        }

        public static bool SaveServerConfigurations(ServerConfigData serverConfigData)
        {
            //Grava para MySql apenas
            return SaveMySqlConfiguration(serverConfigData);
        }

        /// <summary>
        /// Turns any exception from SaveToXml into false, so callers see a bool and lose the error
        /// text.
        /// </summary>
        private static bool SaveMySqlConfiguration(ServerConfigData serverConfigData)
        {
            try
            {
                return SaveToXml(serverConfigData);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Verifica se o diretório informado existe
        /// </summary>
        /// <param name="directory">Diretório</param>
        /// <returns></returns>
        public static bool CheckDirectory(string directory)
        {
            // Directory.Exists also returns false for a null or empty path and for one the process
            // cannot access.
            if (!Directory.Exists(directory))
            {
                return false;
            }
            else
            {
                return true;
            }
        }


    }
}
