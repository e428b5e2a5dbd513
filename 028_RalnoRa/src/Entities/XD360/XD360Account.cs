using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.XD360
{
	public class XD360Account : IConfig
	{
        #region Private Fields

        private string _dataCriacao;
        private string _modo;
        private string _licenca;
        private string _nomeCliente;
        private string _password;
        private string _versao;
        private string _versaoPro;
        private string _bd;
        private string _pastaDeMedia;
        private string _url;

        #endregion

        #region Properties

        /// <summary>
        /// Data de criação da conta.
        /// </summary>
        public string dataCriacao { 
            get{ return _dataCriacao; }
            set{ _dataCriacao = value; }}


        /// <summary>
        /// Modo da conta (gratis-pago-expirado-bloqueado).
        /// </summary>
        public string modo { 
            get{ return _modo; }
            set{ _modo = value; }}


        /// <summary>
        /// Número de licença.
        /// </summary>
        public string licenca { 
            get{ return _licenca; }
            set{ _licenca = value; }}


        /// <summary>
        /// Nome do cliente associado à licença.
        /// </summary>
        public string nomeCliente { 
            get{ return _nomeCliente; }
            set{ _nomeCliente = value; }}


        /// <summary>
        /// Password da Conta XD360.
        /// </summary>
        public string password { 
            get{ return _password; }
            set{ _password = value; }}


        /// <summary>
        /// Versão de instalação.
        /// </summary>
        public string versao { 
            get{ return _versao; }
            set{ _versao = value; }}


        /// <summary>
        /// Conta Pro.
        /// </summary>
        public string versaoPro { 
            get{ return _versaoPro; }
            set{ _versaoPro = value; }}


        /// <summary>
        /// Base de dados a sincronizar.
        /// </summary>
        public string bd { 
            get{ return _bd; }
            set{ _bd = value; }}


        /// <summary>
        /// Pasta Remota/Pasta de arquivo(Registo).
        /// </summary>
        public string pastaDeMedia { 
            get{ return _pastaDeMedia; }
            set{ _pastaDeMedia = value; }}


        /// <summary>
        /// Link da conta - pra fazer login.
        /// </summary>
        public string url { 
            get{ return _url; }
            set{ _url = value; }}


        #endregion


        #region Methods

        /// <summary>
        /// Serializes the current object in a string.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            return "";
        }

        /// <summary>
        /// Deserializes an object with the object string.
        /// </summary>
        /// <param name="objectString">String to deserialize.</param>
        public bool Deserialize(string objectString)
        {
            XD360Account tmpObj;

            try
            {
                tmpObj = JsonConvert.DeserializeObject<XD360Account>(objectString);
            }
            catch (Exception ex)
            {
                return false;
            }

            if (tmpObj != null)
            {
                this.dataCriacao = tmpObj.dataCriacao;
				this.modo = tmpObj.modo;
				this.licenca = tmpObj.licenca;
				this.nomeCliente = tmpObj.nomeCliente;
				this.password = tmpObj.password;
				this.versao = tmpObj.versao;
				this.versaoPro = tmpObj.versaoPro;
				this.bd = tmpObj.bd;
				this.pastaDeMedia = tmpObj.pastaDeMedia;
				this.url = tmpObj.url;
				return true;
            }

            return false;
        }

        #endregion

        #region ORM

        public string Id
        {
            get { return "XD360ACCOUNT"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        #endregion
    }
}
