#region Usings

using System;
using System.Text;
using RalnoRa.Utils;
using Newtonsoft.Json;
using static RalnoRa.Utils.Localization;
using RalnoRa.DataSync.Syncers;

#endregion Usings

namespace RalnoRa.Entities
{
    /// <summary>
    /// Sync connection settings for the cloud store service, kept as JSON through IConfig.
    /// JsonIgnore properties are never written or read back, so MainStorePass lives only in memory.
    /// </summary>
    [DataSyncProvider(typeof(XDCloudSettingsSynchronizer))]
    public class XDCloud : SmartConnection, IConfig
    {
        #region Props

        /// <summary>
        /// Nome de conta do XDCloud.
        /// </summary>
        public string Account { get; set; }
        
        /// <summary>
        /// Password acesso ao XDCloud.
        /// </summary>
        public string Pass { get; set; }
        
        /// <summary>
        /// Id da loja remota XDCloud.
        /// </summary>
        public string Store { get; set; }

        /// <summary>
        /// Idica se o registo corresponde á central.
        ///
        /// (MainStore)
        /// </summary>
        public bool MainStoreConnect { get; set; }
        
        /// <summary>
        /// Nome de conta da loja principal.
        /// </summary>
        public string MainStoreAccount { get; set; }

        /// <summary>
        /// Password acesso á loja principal.
        /// </summary>
        [JsonIgnore]
        public string MainStorePass { get; set; }

        /// <summary>
        /// Indica se a syncronização será pelo servidor xdcloud,
        /// ou pelo servidor remoto.
        /// </summary>
        public bool ServerOnline { get; set; }

        /// <summary>
        /// Endereço do servidor remoto.
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Porta da base de dados remota.
        /// </summary>
        public int ServerPort { get; set; }

        /// <summary>
        /// Nome da base de dados remota.
        /// </summary>
        public string ServerDb { get; set; }

        /// <summary>
        /// Nome do utilizador do servidor remoto.
        /// </summary>
        public string ServerUser { get; set; }

        /// <summary>
        /// Password para o servidor remoto.
        /// </summary>
        public string ServerPass { get; set; }

        /// <summary>
        /// Indica por que loja cliente está a ligar a conta XDCloud
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Indica o quanto foi sincronizado até 
        /// aquele instante, quando a connecção for interrompida,
        /// o sistema continua talvez a sincronizar de onde tinha parado,
        /// ou não, depende do tipo de sinzronização que estiver a ser feita.
        /// </summary>
        public DateTime AccumulatedSyncTime { get; set; }
        /// <summary>
        /// The default window spans the whole day, from midnight to 23:59:59.
        /// </summary>
        public TimeSpan InitialSyncTime { get; set; } = TimeSpan.Zero;
        public TimeSpan FinalSyncTime { get; set; } = new TimeSpan(23, 59, 59);

        /// <summary>
        /// A JSON record without this property loads as true, because the parsed instance keeps
        /// this default.
        /// </summary>
        public bool SingleEntitySync { get; set; } = true;
        #endregion Props

        #region Constructor

        public XDCloud()
        {
        }

        #endregion  Constructor

        #region SmartConnection

        /// <summary>
        /// Identificador deste tipo de configuração.
        /// </summary>
        public static string IConfigId = "XDCloud";
        /// <summary>
        /// Id and SecondaryId both return IConfigId, so the two keys are always the same string.
        /// </summary>
        public string Id
        {
            get { return IConfigId; }
        }
        public string SecondaryId
        {
            get { return IConfigId; }
        }
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Copies each serialized property from a parsed temporary instance, so any new property
        /// must be added here too or it is lost on load. Malformed JSON or a null result returns
        /// false and leaves the current values as they were.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                XDCloud tmp = JsonConvert.DeserializeObject<XDCloud>(objectString);

                if (tmp != null)
                {
                    // MainStorePass is not copied, since it is never part of the JSON.
                    Account = tmp.Account;
                    Pass = tmp.Pass;
                    Store = tmp.Store;
                    MainStoreConnect = tmp.MainStoreConnect;
                    MainStoreAccount = tmp.MainStoreAccount;
                    ServerOnline = tmp.ServerOnline;
                    ServerAddress = tmp.ServerAddress;
                    ServerPort = tmp.ServerPort;
                    ServerDb = tmp.ServerDb;
                    ServerUser = tmp.ServerUser;
                    ServerPass = tmp.ServerPass;
                    StoreId = tmp.StoreId;
                    AccumulatedSyncTime = tmp.AccumulatedSyncTime;
                    InitialSyncTime = tmp.InitialSyncTime;
                    FinalSyncTime = tmp.FinalSyncTime;
                    SingleEntitySync = tmp.SingleEntitySync;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        public string GetCheckSum()
        {
            // The hash is taken over the Base64 form of the UTF-8 JSON. Any change to a serialized
            // property changes it, and JsonIgnore properties never affect it.
            return Hash.GetHash(Convert.ToBase64String(Encoding.UTF8.GetBytes(Serialize())), Hash.HashType.SHA256);
        }

        #endregion SmartConnection

        #region SmartConnection Related

        /// <summary>
        /// Tipo de ligação.
        /// </summary>
        [JsonIgnore]
        public override SmartConnectionType Type
        {
            get { return SmartConnectionType.XDCloud; }
            // Assignments are ignored, so the type is always XDCloud.
            set { }
        }

        /// <summary>
        /// Conta do utilizador a que se liga, (Descritivo Primário).
        /// </summary>
        [JsonIgnore]
        public override string CredentialDescription
        {
            get
            {
                // Example: StoreId 4 and Store "S1" give "<translated label>: 4 - S1".
                return Language.Translate(14256) + ": " + StoreId.ToString() + " - " + Store;
            }
        }

        /// <summary>
        /// Servidor a que se liga, (Descritivo Secundário).
        /// ex: Hostname da Ftp.
        /// </summary>
        [JsonIgnore]
        public override string CredentialExtraDescription
        {
            get
            {
                // Empty unless this connection targets the main store.
                if (!MainStoreConnect)
                    return "";
                return Language.Translate(39086) + " " + MainStoreAccount;
            }
        }

        /// <summary>
        /// Indica se a licença expirou.
        /// </summary>
        [JsonIgnore]
        public override bool IsExpired { get; set; }

        /// <summary>
        /// Referencia se está ativa.
        /// </summary>
        [JsonIgnore]
        public override bool Active { get; set; }

        /// <summary>
        /// Retorna uma cópia do objeto.
        /// </summary>
        /// <returns></returns>
        public override SmartConnection Clone()
        {
            // Shallow copy.
            return (XDCloud)this.MemberwiseClone();
        }

        /// <summary>
        /// Compara este registo com outro.
        /// </summary>
        /// <param name="obj">Registo a comparar.</param>
        /// <returns></returns>
        public override bool IsEqual(object obj)
        {
            if (obj == null || (!(obj is XDCloud)))
                return false;

            XDCloud tocompare = (XDCloud)obj;

            // Pass, MainStorePass, ServerPass and AccumulatedSyncTime are not compared, so two
            // records that differ only in those count as equal.
            return (Account == tocompare.Account && Store == tocompare.Store && MainStoreConnect == tocompare.MainStoreConnect && MainStoreAccount == tocompare.MainStoreAccount && ServerOnline == tocompare.ServerOnline && ServerAddress == tocompare.ServerAddress && ServerPort == tocompare.ServerPort && ServerDb == tocompare.ServerDb && ServerUser == tocompare.ServerUser && StoreId == tocompare.StoreId && InitialSyncTime == tocompare.InitialSyncTime && FinalSyncTime == tocompare.FinalSyncTime && SingleEntitySync == tocompare.SingleEntitySync);
        }
        #endregion SmartConnection Related
    }
}
