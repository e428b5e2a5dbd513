/*
 * Issues and cancels Brazilian SAT fiscal coupons (CFe) through a pluggable ISatDllCall device
 * caller, and archives the exchanged XML and QR code images on disk. A sale runs through
 * SellingOnSat. The caller is reloaded from configuration, GetXML builds the XML, and GetReturnSat
 * splits the device reply. SaveXmlFile, GetQRCode and InsertOnSalesSat then store the results.
 * CancelSale uses the same session and commit pattern, builds its XML with GetCancellationData and
 * marks the stored SalesSat row. The caller and SAT configuration live in static fields shared by
 * every instance, so LoadDllCaller in any instance replaces them for all, while database work uses
 * each instance's own connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using System.Xml;
using System.Drawing;
using MessagingToolkit.QRCode.Codec;
using System.IO;
using System.Xml.Serialization;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.Brazil;
using RalnoRa.Exceptions;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Entities.Brazil.SAT.XMLModels;
using RalnoRa.Utils;


namespace RalnoRa.Business.Brazil.SAT
{
    using SalesSatBE = RalnoRa.Entities.Brazil.SAT.SalesSatBE;
    /// <summary>
    /// One object per database connection, with GetInstance keeping a process-wide one. Sale and
    /// cancel requests to the caller sit between StartTransaction and Commit, with a session number
    /// from GeraNumeroSessaoInt taken in between.
    /// </summary>
    public class SatFiscalBO : IDisposable
    {
        #region Properties
        /// <summary>
        /// Shared by all instances. LoadDllCaller sets it, a failed load or a failed sale sets it
        /// to null, and Dispose leaves it in place after closing its serial port. CancelSale
        /// reloads it only when it is null.
        /// </summary>
        private static ISatDllCall _satDllCall;
        /// <summary>
        /// Connection this instance uses for configuration loads and for SalesSat reads and writes.
        /// It is set once in the constructor.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// The current RalnoRa.Entities.Brazil.SatConfigBE
        /// </summary>
        private static SatConfigBE _satEntity;
        /// <summary>
        /// Singleton returned by GetInstance. Dispose clears it, so the next GetInstance builds a
        /// new object and reloads the caller.
        /// </summary>
        private static SatFiscalBO _instance;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first successful sale of the process writes the
        /// module usage entry. After that the entry is written at most once per calendar day.
        /// </summary>
        private static DateTime _lastSyncDate;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize SatFiscalBO with default connection
        /// </summary>
        public SatFiscalBO() : this(Db.CurrentDatabase)
        {
        }

        /// <summary>
        /// No device work happens here. The SAT caller is loaded only by GetInstance, SellingOnSat
        /// or CancelSale.
        /// </summary>
        public SatFiscalBO(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Method to create o load the dll that will be called
        /// </summary>
        public static SatFiscalBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SatFiscalBO();
                // Loads the shared caller with Db.CurrentDatabase, the same connection the new
                // instance was given.
                LoadDllCaller(Db.CurrentDatabase);
            }

            return _instance;
        }

        /// <summary>
        /// Indicates if Sat Fiscal Module is active
        /// </summary>
        public static bool IsActive => SolroMex.ClientCountryCode == 55 && IniFile.TerminalConfiguration.SatFiscalBr;

        public void Dispose()
        {
            // The singleton is cleared first, so a later GetInstance creates a fresh object even
            // if closing the port then throws.
            _instance = null;
            try
            {
                if(_satDllCall != null)
                {
                    // Close the Serial Port
                    _satDllCall.CloseSerialCall();
                }
                System.GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                // Failures while closing are only logged and are not rethrown.
                Log.Write(e);
            }
        }

        /// <summary>
        /// Method to load the dll that will make the SAT method calls
        /// </summary>
        private static void LoadDllCaller(DbUniversal dbContext)
        {
            try
            {
                // A fresh configuration object is filled from the database on each load, so
                // configuration changes reach the next sale.
                _satEntity = new SatConfigBE();
                new ConfigProvider(dbContext).Get(_satEntity);

                // Terminals configured as SAT client or server always get the SatClient caller and
                // skip the device test.
                if (_satEntity.IsClient || _satEntity.IsServer)
                {
                    _satDllCall = SatDllCallFactory.GetInstance(SatDllEnum.SatClient, false);
                }
                else
                {
                    _satDllCall = SatDllCallFactory.GetInstance((SatDllEnum) _satEntity.DllEnumValue, false);

                    // A configured caller that fails TestDllCaller is replaced by the factory
                    // default, which is not tested.
                    if (!TestDllCaller(_satDllCall)) _satDllCall = SatDllCallFactory.GetDefaultDllCaller();
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                // On any failure the caller is left null. The next device call then throws, which
                // SellingOnSat wraps as SatFiscalException and CancelSale reports as a plain
                // Exception.
                _satDllCall = null;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Method to Sell on the Sat
        /// </summary>
        /// <param name="docHeader">The sales document</param>
        /// <param name="listDocBodys">The sales document lines</param>
        /// <param name="qrcodePath">Where the QrCode is stored</param>
        /// <param name="accessKey">The access key of the returned CFe</param>
        /// <param name="satNCFe">The nº of fiscal note</param>
        /// <returns></returns>
        public bool SellingOnSat(DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys, out string qrcodePath, out string accessKey, out string satNCFe)
        {
            // Demo builds return false with empty outputs, without touching the device and without
            // throwing.
            if (SolroMex.IsBRDemo)
            {
                Log.Write("As opções Fiscais não estão disponíveis em versões demonstrativas.");
                qrcodePath = string.Empty;
                accessKey = string.Empty;
                satNCFe = string.Empty;
                return false;
            }

            try
            {
                // Defaults for the quiet false return below. The value 000000 also stays as the
                // nCFe if the CFe decode further down fails.
                qrcodePath = "";
                accessKey = "";
                satNCFe = "000000";

                // With the terminal's SAT flag off, the method returns false quietly, unlike the
                // failure paths, which throw.
                if (!IniFile.TerminalConfiguration.SatFiscalBr) return false;

                // The caller and configuration are reloaded on every sale, which also replaces the
                // shared caller that CancelSale reuses.
                LoadDllCaller(_currentDb);

                _satDllCall.StartTransaction();

                int nSession = _satDllCall.GeraNumeroSessaoInt();

                string xml = GetXML(docHeader, listDocBodys, _satEntity);
                Log.Write("[SAT] Gerou o XML para envio: " + xml);

                string codAtivacao = _satEntity.ActivationCode;

                string satReturn = _satDllCall.EnviarDadosVendaStr(nSession, codAtivacao, xml);
                // Commit runs right after the send and before the reply is checked, so it happens
                // even when the reply reports an error.
                _satDllCall.Commit();

                // A null reply or the port-open error text means the device was not reached. The
                // exception raised here is caught below and rethrown as SatFiscalException.
                if (satReturn == null || satReturn.Contains("Erro ao tentar abrir a porta"))
                {
                    Log.Write("[SAT NAO CONECTADO] Venda registrada no sistema, mas não enviada ao SAT");
                    throw new Exception("Nao foi efetuada a Venda. Por favor verifique a ligaçao ao equipamento SAT.");
                }
                else
                {
                    Log.Write("[SAT] EnviarDadosVendaStr, retorno: " + satReturn);
                    // Success is recognised only by these two phrases in the reply, compared
                    // case-insensitively. Any other reply counts as a rejection, and its full text
                    // becomes the exception message.
                    if (StringUtils.Contains(satReturn, "emitido com sucesso", StringComparison.InvariantCultureIgnoreCase) || StringUtils.Contains(satReturn, "a mais atual", StringComparison.InvariantCultureIgnoreCase))
                    {
                        SatXmlBE objSatXmlEt = GetReturnSat(satReturn);
                        // The out value drops every CFe from the key, so CFe123 becomes 123.
                        // SalesSat and the file names keep the full key.
                        accessKey = objSatXmlEt.ChaveConsulta.Replace("CFe", "");
                        // The XML sent to the device goes to the SAT tree. The XML the device
                        // returns goes to the SAT_CONTADOR tree further down.
                        SaveXmlFile(xml, objSatXmlEt.ChaveConsulta, _satEntity, false);
                        // The QR code is built from zero-based reply fields 7 to 11: timestamp,
                        // key, total, CPF/CNPJ and signature.
                        qrcodePath = GetQRCode(objSatXmlEt.ChaveConsulta, objSatXmlEt.TimeStamp, objSatXmlEt.ValorTotalCfe, objSatXmlEt.CpfCnpj, objSatXmlEt.AssinaturaQrCode, _satEntity);

                        // The SalesSat row is saved before the nCFe decode and the second file
                        // write. The sale is already emitted, so a failure in those steps is only
                        // logged.
                        int nNumeroVenda = InsertOnSalesSat(objSatXmlEt.ChaveConsulta, docHeader.PaidAmount, docHeader.Guid, docHeader.EntityVat);
                        try
                        {
                            // Invalid Base64 or malformed XML throws here and leaves satNCFe at
                            // 000000. A root element not named CFe gives an empty string.
                            satNCFe = DecodeFromBase64(objSatXmlEt.ArquivoCfeSat);

                            // The same Base64 field is decoded again so the device's returned CFe
                            // XML can be archived as text.
                            byte[] dataBytes = Convert.FromBase64String(objSatXmlEt.ArquivoCfeSat);
                            string cfeStringBase64ToString = Encoding.UTF8.GetString(dataBytes);
                            SaveXmlFile(cfeStringBase64ToString, objSatXmlEt.ChaveConsulta, _satEntity, true);
                        }
                        catch (Exception exCfe)
                        {
                            Log.Write(exCfe);
                        }

                        Log.Write("[SAT sucesso] Emitido com sucesso. Numero da Venda: " + nNumeroVenda + " ");

                        // Only calendar dates are compared, so a sale just after midnight writes a
                        // new entry even if one was written minutes before midnight.
                        if(_lastSyncDate.Date < DateTime.Now.Date)
                        {
                            TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.BRSAT);
                            _lastSyncDate = DateTime.Now;
                        }

                        return true;
                    }
                    else
                    {
                        Log.Write("[Erro SAT] " + satReturn);
                        throw new Exception(satReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                // Dropping the caller after any failure makes the next CancelSale load it again.
                // SellingOnSat reloads it in any case.
                _satDllCall = null;
                Log.Write(ex);
                // Every failure in the try block, including the two exceptions thrown above,
                // leaves as SatFiscalException with the original as the inner exception.
                throw new SatFiscalException("[Erro SAT] Erro ao emitir CFe - Detalhes: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Método para obter o número do CFe (nCFe) do XML codificado em Base64
        /// </summary>
        /// <param name="arquivoCfeSat">XML do CFe codificado em Base64</param>
        /// <returns></returns>
        private string DecodeFromBase64(string arquivoCfeSat)
        {
            // The decoded bytes are read as UTF-8. Invalid Base64 throws FormatException and
            // malformed XML throws XmlException to the caller.
            byte[] dataBytes = Convert.FromBase64String(arquivoCfeSat);
            string cfeStringBase64ToString = Encoding.UTF8.GetString(dataBytes);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(cfeStringBase64ToString);
            string expressao = "CFe";
            // The relative path CFe matches only a root element named CFe with no namespace.
            // Otherwise the loop never runs and an empty string is returned.
            XmlNodeList nodeList = doc.SelectNodes(expressao);
            string ncfe = "";
            foreach (XmlNode item in nodeList)
            {
                // //nCFe searches the whole document, so the first nCFe anywhere is taken. A CFe
                // without nCFe throws when InnerText is read on the null result.
                ncfe = item.SelectSingleNode("//nCFe").InnerText;
            }

            return ncfe;
        }

        /// <summary>
        /// Método para inserir dados fiscais na tabela SalesSat
        /// </summary>
        /// <param name="chaveConsulta">Chave de Acesso utilizada na consulta a receita.</param>
        /// <param name="totalPago">Valor Total Pago do Cupom Fiscal</param>
        public int InsertOnSalesSat(string chaveConsulta, decimal totalPago, Guid headerGuid, string entityVat)
        {
            // The row starts as not cancelled with empty cancellation data. CancelSale later sets
            // both and saves the same row again.
            SalesSatBE objSalesSat = new SalesSatBE();
            objSalesSat.AccessKey = chaveConsulta;
            objSalesSat.SaleDate = DateTime.Now;
            objSalesSat.Canceled = false;
            objSalesSat.CancellationData = "";
            objSalesSat.Total = totalPago;
            objSalesSat.DocumentGuid = headerGuid.ToString();
            objSalesSat.CpfCnpj = entityVat;

            SalesSatProvider objSalesSatPrv = new SalesSatProvider(_currentDb);
            objSalesSatPrv.Save(objSalesSat);

            // Returns whatever the provider reports as the next id after this save. SellingOnSat
            // only logs it as the sale number.
            return objSalesSatPrv.GetNextIdNumber();
        }

        private SatXmlBE GetReturnSat(string satReturn)
        {
            SatXmlBE objSatXmlEt = new SatXmlBE();

            try
            {
                // Fixed pipe positions: 0 NumeroSessao, 1 EEEEE, 2 CCCC, 3 Mensagem, 4 Cod, 5
                // MensagemSefaz, 6 Base64 CFe, 7 timestamp, 8 key, 9 total, 10 CPF/CNPJ, 11 QR
                // signature. A reply with 9 fields fills up to ChaveConsulta and leaves the rest
                // at their defaults.
                string[] satRetorno = satReturn.Split('|');

                if (satRetorno.Count() > 0) objSatXmlEt.NumeroSessao = satRetorno[0];
                if (satRetorno.Count() > 1) objSatXmlEt.EEEEE = satRetorno[1];
                if (satRetorno.Count() > 2) objSatXmlEt.CCCC = satRetorno[2];
                if (satRetorno.Count() > 3) objSatXmlEt.Mensagem = satRetorno[3];
                if (satRetorno.Count() > 4) objSatXmlEt.Cod = satRetorno[4];
                if (satRetorno.Count() > 5) objSatXmlEt.MensagemSefaz = satRetorno[5];
                if (satRetorno.Count() > 6) objSatXmlEt.ArquivoCfeSat = satRetorno[6];
                if (satRetorno.Count() > 7) objSatXmlEt.TimeStamp = satRetorno[7];
                if (satRetorno.Count() > 8) objSatXmlEt.ChaveConsulta = satRetorno[8];
                if (satRetorno.Count() > 9) objSatXmlEt.ValorTotalCfe = satRetorno[9];
                if (satRetorno.Count() > 10) objSatXmlEt.CpfCnpj = satRetorno[10];
                if (satRetorno.Count() > 11) objSatXmlEt.AssinaturaQrCode = satRetorno[11];
            }
            catch(Exception ex)
            {
                Log.Write($"[SatFiscalBO.GetReturnSat] {ex}");
                // Parsing failures are logged and rethrown as SatFiscalException, which
                // SellingOnSat wraps once more.
                throw new SatFiscalException("Erro ao recuperar os dados do retorno SAT.", ex);
            }


            return objSatXmlEt;
        }

        /// <summary>
        /// Método que grava o conteúdo do XML SAT para posterior envio pelo processamento de faturas eletrônicas.
        /// </summary>
        /// <param name="satXml">Conteúdo do XML</param>
        /// <param name="satKey">Chave de Acessso do CFe</param>
        /// <param name="satEntity">Configurações do SAT</param>
        public void SaveXmlFile(string satXml, string satKey, SatConfigBE satEntity, bool contadorTypeXml)
        {
            try
            {
                // The layout is XmlPath/SAT or SAT_CONTADOR/year/month/Processadas, with the month
                // not zero-padded, so March is folder 3. The flag selects the SAT_CONTADOR tree,
                // which is used for the XML returned by the device.
                string diretorio = Path.Combine(satEntity.XmlPath, contadorTypeXml ? "SAT_CONTADOR": "SAT", DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), "Processadas");
                if (!Directory.Exists(diretorio)) Directory.CreateDirectory(diretorio);

                string XmlNameFile = string.Empty;

                // Every CFe in the key becomes AD, so CFe123 gives AD123.xml. An existing file
                // with that name is overwritten.
                XmlNameFile = satKey.Replace("CFe", "AD") + ".xml";

                diretorio = Path.Combine(diretorio, XmlNameFile);
                // This overload writes UTF-8 without a byte-order mark.
                File.WriteAllText(diretorio, satXml);

            }
            catch(Exception ex)
            {
                Log.Write($"[SatFiscalBO.SaveXmlFile] {ex}");
                throw new SatFiscalException($"Erro ao criar o XML do arquivo SAT.", ex);
            }
        }

        /// <summary>
        /// Método para gravar o QrCode em Arquivo
        /// </summary>
        /// <param name="satKey"></param>
        /// <param name="satEntity"></param>
        public void SaveQrCodeFile(string satKey, SatConfigBE satEntity)
        {
            try
            {
                // Same year/month layout as SaveXmlFile, but under Imagens and only in the SAT
                // tree. Whatever SatQRCode.png and SatBarCode.png hold at call time is archived
                // under this key, overwriting earlier copies.
                string diretorio = Path.Combine(satEntity.XmlPath, "SAT", DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), "Imagens");
                string nomeQrCode = satKey + ".png";
                string nomeBarcode = "BC_" + satKey + ".png";
                if (!Directory.Exists(diretorio)) Directory.CreateDirectory(diretorio);
                //Guarda cópia da imagem qrcode gerada no diretorio de trabalho da dll do SAT
                File.Copy(Constant.PathImage + "SatQRCode.png", Path.Combine(diretorio, nomeQrCode), true);
                //Guarda cópia da imagem barcode gerada no diretorio de trabalho da dll do SAT
                File.Copy(Constant.PathImage + "SatBarCode.png", Path.Combine(diretorio, nomeBarcode), true);

            }
            catch (global::System.Exception ex)
            {
                Log.Write("Erro a gravar QrCode do SAT para impressão futura: " + ex);
                throw new SatFiscalException($"Erro ao salvar QrCode do arquivo SAT.", ex);
            }
        }

        /// <summary>
        /// Método para carregar o QrCode de um ficheiro
        /// </summary>
        /// <param name="satKey"></param>
        /// <param name="satEntity"></param>
        public void LoadQrCodeFile(string satKey, SatConfigBE satEntity)
        {
            try
            {
                // Root of the SAT tree. It is searched recursively when the current month lacks
                // the image, for example a March sale reprinted in April.
                string raiz = Path.Combine(satEntity.XmlPath, "SAT");
                string diretorio = Path.Combine(satEntity.XmlPath, "SAT", DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), "Imagens");
                string nomeQrCode = satKey + ".png";
                string nomeBarcode = "BC_" + satKey + ".png";
                // The current month's folder is searched first, then the other archived folders.
                // Errors are logged and never thrown.
                if (!File.Exists(Path.Combine(diretorio, nomeQrCode)) && Directory.Exists(raiz)) diretorio = Path.GetDirectoryName(Directory.GetFiles(raiz, nomeQrCode, SearchOption.AllDirectories).FirstOrDefault() ?? Path.Combine(diretorio, nomeQrCode));
                // When no image is found anywhere, the current month's folder is kept, and the
                // method returns if that folder does not exist. The barcode is taken from the same
                // folder as the QR image, and each file is restored only if present, overwriting
                // the working copy.
                if (!Directory.Exists(diretorio)) return;
                //Repõe a imagem qrcode guardada no diretorio de imagens
                if (File.Exists(Path.Combine(diretorio, nomeQrCode))) File.Copy(Path.Combine(diretorio, nomeQrCode), Constant.PathImage + "SatQRCode.png", true);
                //Repõe a imagem barcode guardada no diretorio de imagens
                if (File.Exists(Path.Combine(diretorio, nomeBarcode))) File.Copy(Path.Combine(diretorio, nomeBarcode), Constant.PathImage + "SatBarCode.png", true);

            }
            catch (global::System.Exception ex)
            {
                Log.Write("Erro a carregar QrCode do SAT para impressão: " + ex);
            }
        }

        /// <summary>
        /// Método que grava o conteúdo dos XML Sat para posterior envio pelo processamento de faturas eletrônicas.
        /// </summary>
        /// <param name="satXml">Conteúdo do XML</param>
        /// <param name="satKey">Chave de Acessso do CFe</param>
        /// <param name="satEntity">Configurações do SAT</param>
        public void SaveXmlFileCancelation(string satXml, string satKey, SatConfigBE satEntity)
        {
            // Builds XmlPath/<tree>/year/month/Canceladas for the given tree name.
            string GetPath(string contadorTypeXml)
            {
                return Path.Combine(satEntity.XmlPath, contadorTypeXml, DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), "Canceladas");
            }

            try
            {
                // Each cancellation is written to both the SAT and SAT_CONTADOR trees under one
                // file name. A sale writes one tree per SaveXmlFile call.
                string diretorio = GetPath("SAT");
                string diretorioContador = GetPath("SAT_CONTADOR");

                if (!Directory.Exists(diretorio)) Directory.CreateDirectory(diretorio);
                if (!Directory.Exists(diretorioContador)) Directory.CreateDirectory(diretorioContador);

                string XmlNameFile = string.Empty;

                XmlNameFile = satKey.Replace("CFe", "AD") + ".xml";

                diretorio = Path.Combine(diretorio, XmlNameFile);

                diretorioContador = Path.Combine(diretorioContador, XmlNameFile);

                // Encoding.UTF8 writes a byte-order mark, unlike the overload used in SaveXmlFile.
                // Both copies are overwritten if present.
                File.WriteAllText(diretorio, satXml, Encoding.UTF8);
                File.WriteAllText(diretorioContador, satXml, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Write($"[SatFiscalBO.SaveXmlFileCancelation] {ex}");
                throw new SatFiscalException($"Erro ao criar o XML do arquivo SAT CANCELAMENTO.", ex);
            }
        }
        /// <summary>
        /// Método para obter o XmlString para o SAT
        /// </summary>
        /// <param name="docHeader">Entidade de cabeçalho de documentos</param>
        /// <param name="listDocBodys">Entidade estilo lista de linhas de cabeçalho (ItemHeader)</param>
        /// <param name="satConfig">Entidades das configurações do SAT BR</param>
        /// <returns></returns>
        public string GetXML(DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys, SatConfigBE satConfig)
        {
            // The factory picks the XML generator from the SAT configuration. The result is a
            // batch whose first CFe is serialized.
            var xmlDevolve = SatXmlGeneratorFactory.Create(satConfig).GenerateSalesXml(docHeader, listDocBodys);
            var stringXML = GetStringXML(xmlDevolve);

            return stringXML;
        }

        /// <summary>
        /// Método para formar o texto com valores de entidade de CFe
        /// </summary>
        /// <param name="xmlObject"></param>
        /// <returns></returns>
        private string GetStringXML(RalnoRa.Entities.Brazil.SAT.XMLModels.envCFe xmlObject)
        {
            string sXml = string.Empty;

            try
            {
                // The serializer is built for CFe and only LoteCFe[0] is written. An empty batch
                // throws and is wrapped below.
                XmlSerializer x = new XmlSerializer(typeof(CFe));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                //To Remove Namespaces from XML document when Post XML document on the Web Services. 
                ns.Add("", "");

                using (var writer = new Utf8StringWriter())
                {
                    using (var w = XmlWriter.Create(writer))
                    {
                        x.Serialize(w, xmlObject.LoteCFe[0], ns);

                        //XML is loaded into writer - Convert it to a string. 
                        sXml = writer.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Serialization errors surface as SatFiscalException carrying the inner message.
                throw new SatFiscalException("Erro gerar xml SAT: " + ex.Message, ex);
            }

            return sXml.GetClearString(false);
        }

        /// <summary>
        /// Método para gerar a imagem do QrCode
        /// </summary>
        /// <param name="chaveConsulta">Chave de acesso a resolver</param>
        /// <param name="timeStamp">Timestamp correspondente ao: AAAAMMDDhhmmss</param>
        /// <param name="valorTotal">Valor total do CFe</param>
        /// <param name="CPFCNPJValue">Número do CPF Do Cliente (caso preenchido)</param>
        /// <param name="assinaturaQRCODE">Assinatura QRCode</param>
        /// <param name="satEntity">Enitdades contendo as configurações do SAT</param>
        /// <returns></returns>
        public string GetQRCode(string chaveConsulta, string timeStamp, string valorTotal, string CPFCNPJValue, string assinaturaQRCODE, SatConfigBE satEntity)
        {
            // With images disabled nothing is written, yet the same file name is returned, so the
            // result does not show whether an image exists.
            if (satEntity.DisableImages)
            {
                Log.Write($"[SAT:GetQRCode] O QRCode não será gerado (DisableImages)");
                return "SatQRCode.png";
            }

            string PathQRCodeImg = "";
            // Key, timestamp, total, CPF/CNPJ and signature are joined with pipes, giving
            // key|stamp|total||signature when no CPF/CNPJ is present.
            string ConteudoqrCode = chaveConsulta + "|" + timeStamp + "|" + valorTotal + "|" + CPFCNPJValue + "|" + assinaturaQRCODE;

            int attempts = 0;
            // Up to three attempts, 500 ms apart. After the third failure the error is only logged
            // and the file name is still returned.
            while (true)
            {
                try
                {
                    attempts++;
                    QRCodeEncoder qrcodeEncoder = new QRCodeEncoder();
                    qrcodeEncoder.QRCodeBackgroundColor = System.Drawing.Color.White;
                    qrcodeEncoder.QRCodeForegroundColor = System.Drawing.Color.Black;
                    qrcodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                    qrcodeEncoder.QRCodeScale = 2;
                    qrcodeEncoder.QRCodeVersion = 0;
                    qrcodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.Q;

                    // Each sale overwrites this single working file. SaveQrCodeFile and
                    // LoadQrCodeFile copy it to and from the dated archive.
                    PathQRCodeImg = Constant.PathImage + "SatQRCode.png";
                    using (Image image = qrcodeEncoder.Encode(ConteudoqrCode))
                    {
                        image.Save(PathQRCodeImg);
                    }
                }
                catch (Exception ex)
                {
                    if (attempts < 3)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }

                    Log.Write("[SAT:GetQRCode Erro] " + ConteudoqrCode);
                    Log.Write($"[SatFiscalBO.GetQRCode] {ex}");
                }

                break;
            }

            return "SatQRCode.png";
        }

        public string CancelSale(string accessKey)
        {
            try
            {
                SalesSatProvider objSalesSatPrv = new SalesSatProvider(_currentDb);

                // Returns a marker string instead of throwing when SAT is off. VoidDocument then
                // throws, because the marker lacks the success word.
                if (!IniFile.TerminalConfiguration.SatFiscalBr) return "NAO_UTILIZA_SAT";

                // Unlike SellingOnSat, the caller is reloaded only when missing, so the caller
                // left by the last sale is reused.
                if (_satEntity == null || _satDllCall == null) LoadDllCaller(_currentDb);

                _satDllCall.StartTransaction();

                int nSession = _satDllCall.GeraNumeroSessaoInt();
                string codAtivacao = _satEntity.ActivationCode;

                // Single quotes in the key are doubled, so it stays one SQL string literal. With
                // no matching row, indexing the empty result throws, and the failure is rethrown
                // as a plain Exception.
                SalesSatBE objSalesSatEt = objSalesSatPrv.GetAll("Where AccessKey = '" + (accessKey ?? string.Empty).Replace("'", "''") + "'")[0];

                // FormatTerminalNumber pads the terminal number to three digits.
                var CancellationXML = GetCancellationData(accessKey, _satEntity.CompanyCnpj, _satEntity.CompositeKey, FormatTerminalNumber(IniFile.Terminal), objSalesSatEt.CpfCnpj, objSalesSatEt.TotalStr.Replace(",", "."));
                Log.Write("[CancelSale] XML: " + CancellationXML);

                // Commit follows immediately, before the reply is inspected.
                string SatReturn = _satDllCall.CancelarUltimaVendaStr(nSession, codAtivacao, accessKey, CancellationXML);
                _satDllCall.Commit();

                // The reply uses the same pipe positions as a sale reply: field 6 holds the Base64
                // cancellation CFe and field 3 the message.
                string[] objReturn = SatReturn.Split('|');
                // Success is detected by a case-sensitive search for the lowercase word anywhere
                // in the reply.
                if (SatReturn.Contains("sucesso"))
                {
                    try
                    {
                        byte[] dataBytes = Convert.FromBase64String(objReturn[6]);
                        string cfeStringBase64ToString = Encoding.UTF8.GetString(dataBytes);
                        SaveXmlFileCancelation(cfeStringBase64ToString, accessKey, _satEntity);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("[ErroSat] Resposta ao cancelamento: " + SatReturn);
                        Log.Write(ex);
                        // The row is marked only after the XML is archived, so a decode or write
                        // failure here leaves it marked as not cancelled.
                        throw new SatFiscalException("Erro a interpretar a mensagem de cancelamento recebida do SAT.", ex);
                    }

                    if (objSalesSatEt != null)
                    {
                        objSalesSatEt.Canceled = true;
                        // The cancellation time is stored as local time text in yyyy-MM-dd
                        // HH:mm:ss form.
                        objSalesSatEt.CancellationData = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        objSalesSatPrv.Save(objSalesSatEt);
                    }
                }
                else
                {
                    // A rejection is logged but not thrown. The caller learns of it only from the
                    // returned message.
                    Log.Write("[ErroSat] Ocorreu um erro e o cupom não foi cancelado. (erro: " + SatReturn + ")");
                }

                // The message field is turned into bytes with the system default code page and
                // read back as UTF-8. A reply with three fields or fewer is returned whole.
                if (objReturn.Length > 3) return Encoding.UTF8.GetString(Encoding.Default.GetBytes(objReturn[3]));
                else return SatReturn;
            }
            catch (Exception ex)
            {
                Log.Write($"[SatFiscalBO.CancelLastSale] {ex}");
                // Every failure, SatFiscalException included, reaches the caller as a plain
                // Exception with only the message. The stack and inner exception remain only in
                // the log.
                throw new Exception(ex.Message);
            }
        }

        public bool VoidDocument(SalesSatBE salesSat)
        {
            var result = CancelSale(salesSat.AccessKey);

            // Success means the returned text contains sucesso. Any other message, including the
            // NAO_UTILIZA_SAT marker, becomes an exception.
            if (result.Contains("sucesso")) return true;

            throw new Exception("Ocorreu um erro e o cupom não foi cancelado. (erro: " + result + ")");
        }

        /// <summary>
        /// Builds the CFeCanc XML by string formatting. The access key goes in the chCanc
        /// attribute, the AC CNPJ, signature and terminal number go in ide, and the output always
        /// carries &lt;emit/&gt;, &lt;dest/&gt; and &lt;total/&gt;.
        /// </summary>
        public string GetCancellationData(string chaveAcesso, string cnpjAC, string assinaturaAC, string numCaixa, string cnpjCliente, string totalStr)
        {

            string cliente = "<dest/>";
            totalStr = string.Empty;

            string total = (totalStr != string.Empty ? $"<total>{totalStr}</total>" : "<total/>");

            return string.Format(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<CFeCanc><infCFe chCanc=\"{0}\">" +
                "<ide><CNPJ>{1}</CNPJ>" +
                "<signAC>{2}</signAC>" +
                "<numeroCaixa>{3}</numeroCaixa></ide><emit/>{4}{5}" +
                "</infCFe></CFeCanc>",
                chaveAcesso, cnpjAC, assinaturaAC, numCaixa, cliente, total);
        }
        /// <summary>
        /// Left-pads to three digits: 7 gives 007 and 42 gives 042, while 123 and longer numbers
        /// come back unchanged.
        /// </summary>
        private string FormatTerminalNumber(int terminal)
        {
            if (terminal.ToString().Length == 1) return "00" + terminal.ToString();
            else if (terminal.ToString().Length == 2) return "0" + terminal.ToString();
            return terminal.ToString();
        }

        /// <summary>
        /// Method to make a call to test the ISatDllCall
        /// </summary>
        /// <param name="satDllCall"></param>
        /// <returns>True if successful</returns>
        public static bool TestDllCaller(ISatDllCall satDllCall)
        {
            try
            {
                // The caller passes only if a session number is obtained and the status reply
                // lacks the text Erro. Any exception, including one from a null reply, counts as
                // failure.
                int nSession = satDllCall.GeraNumeroSessaoInt();
                string result = satDllCall.ConsultarSatStr(nSession);
                if (result.Contains("Erro")) return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses this terminal's own ServerTerminalId when it is non-zero. Otherwise it takes the
        /// first stored configuration flagged as server, in GetAll order, or 0 when none is. It
        /// reads through a default ConfigProvider, not an instance connection.
        /// </summary>
        public static int FindServerTerminalId()
        {
            var cp = new ConfigProvider();
            var serverConfig = new SatConfigBE();
            cp.Get(serverConfig);

            if (serverConfig.ServerTerminalId != 0) return serverConfig.ServerTerminalId;

            List<SatConfigBE> listAllSatConfigs = cp.GetAll<SatConfigBE>();
            int terminalIdWithServer = 0;

            foreach (SatConfigBE config in listAllSatConfigs)
            {
                if (config.IsServer)
                {
                    terminalIdWithServer = config.TerminalId;
                    break;
                }
            }

            return terminalIdWithServer;
        }

        /// <summary>
        /// Builds a caller straight from the configured enum, without LoadDllCaller's client/server
        /// override or its test and fallback, and leaves the shared static caller untouched. The
        /// second argument is true only with a debugger attached, whereas LoadDllCaller always
        /// passes false.
        /// </summary>
        public static ISatDllCall GetDllCallerFromConfig()
        {
            var satConfig = new SatConfigBE();
            new ConfigProvider().Get(satConfig);

            return SatDllCallFactory.GetInstance((SatDllEnum) satConfig.DllEnumValue, Debugger.IsAttached);
        }

        #endregion
    }
}
