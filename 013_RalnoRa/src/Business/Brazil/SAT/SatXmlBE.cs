namespace RalnoRa.Business.Brazil.SAT
{
    /// <summary>
    /// The fields of a SAT reply, in the order the device writes them between '|'.
    /// </summary>
    public class SatXmlBE
    {
        public string NumeroSessao { get; set; }
        public string EEEEE { get; set; }
        public string CCCC { get; set; }
        public string Mensagem { get; set; }
        public string Cod { get; set; }
        public string MensagemSefaz { get; set; }
        /// <summary>
        /// The CF-e XML, Base64 encoded.
        /// </summary>
        public string ArquivoCfeSat { get; set; }
        public string TimeStamp { get; set; }
        public string ChaveConsulta { get; set; }
        public string ValorTotalCfe { get; set; }
        public string CpfCnpj { get; set; }
        public string AssinaturaQrCode { get; set; }
    }
}
