/*
 * Wraps the CTFClientDll calls for card transactions. InitClient configures the library from the
 * global Auttar settings, InitTransaction starts a transaction, ResumeTransaction drives it step
 * by step, and EndTransaction finalizes it with a confirm flag. One Transaction object passes
 * through these stages in that order, and each stage reads fields the earlier one set; Status, for
 * example, decides the confirm flag in EndTransaction. ResumeTransaction keeps calling
 * continuaTransacaoCTF while it returns "99", collects codes and receipt texts from each returned
 * subfield, and raises message and print events, blocking on the static PrintingStatus flag until
 * a confirm call changes it. The started transaction is saved as JSON to a file that
 * EndTransaction deletes, and two static tables turn the library's return codes and error codes
 * into Portuguese text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Newtonsoft.Json;

namespace RalnoRa
{
    /// <summary>
    /// Mixes static and instance state. PrintingStatus, the code tables and the file path are
    /// static and shared by every instance, while the two events and the transaction methods belong
    /// to each instance. Because ResumeTransaction waits on the static flag, a ConfirmPrintSuccess
    /// or ConfirmPrintFailure call on any instance ends the wait in whichever instance is inside
    /// its loop.
    /// </summary>
    public class AuttarCTF
    {
        #region Console Commander
        /// <summary>
        /// A relative path, so File.WriteAllText, File.Exists and File.Delete resolve it against
        /// the process's current working directory. In this class, InitTransaction writes the
        /// started transaction here as JSON and EndTransaction deletes it. A file found here
        /// therefore means a transaction was started and EndTransaction never reached its delete
        /// step. Because the field is public and not readonly, both methods use whatever value it
        /// holds at call time.
        /// </summary>
        public static string FailedTransactionFilePath = "FailedTEFTransaction.bin";
        /// <summary>
        /// Shared print handshake flag. ResumeTransaction sets Printing or Checking, then polls
        /// every 100 ms until ConfirmPrintSuccess or ConfirmPrintFailure changes the value. After
        /// handling a Success or Failed outcome it sets the flag back to NotPrinting. The initial
        /// NotPrinting value lets a pass with no print subfield go through both wait loops without
        /// sleeping.
        /// </summary>
        public static AuttarPrintingFlags PrintingStatus = AuttarPrintingFlags.NotPrinting;

        /// <summary>
        /// Compared with the first four characters of the returned subfield id. On a match,
        /// ResumeTransaction takes the returned subfield data as receipt text and raises
        /// PrintingRequestReceived. Enumerable.Contains on a string array uses exact,
        /// case-sensitive equality, so an id that differs in any character does not match.
        /// </summary>
        public static readonly string[] PrintCommands = new string[] { "7302", "7303", "7304", "7305" };
        /// <summary>
        /// Subfield ids for which ResumeTransaction raises MessageRequestReceived. If the returned
        /// data contains "-EV", the transaction instead ends as Error and the event is not raised.
        /// </summary>
        public static readonly string[] MessageCommands = new string[] { "7385" };

        /// <summary>
        /// States of the print handshake held in PrintingStatus. Printing and Checking are the two
        /// waiting states and are set only by ResumeTransaction. Success and Failed come from
        /// outside through the two confirm methods, and ResumeTransaction consumes them by
        /// returning the flag to NotPrinting.
        /// </summary>
        public enum AuttarPrintingFlags
        {
            /// <summary>
            /// Idle value: neither wait loop in ResumeTransaction blocks while the flag holds it.
            /// </summary>
            NotPrinting = 0,
            /// <summary>
            /// Set by ResumeTransaction right before it raises PrintingRequestReceived. The loop
            /// sleeps while this value holds, so a confirm call must end the wait, either from
            /// inside the handler or from another thread.
            /// </summary>
            Printing = 1,
            /// <summary>
            /// Set by ConfirmPrintSuccess. After a print wait it leads to the second-copy check
            /// when Cupom2Via is filled and ConfirmTEFPrinting is on. Otherwise ResumeTransaction
            /// resets it to NotPrinting at the end of the same pass.
            /// </summary>
            Success = 2,
            /// <summary>
            /// Set by ConfirmPrintFailure. Whenever ResumeTransaction finds this value after its
            /// waits, it writes "9001" into the pending subfield data, marks the transaction Error
            /// and leaves the loop. The ErrorCodes table lists "9001" as a printing error.
            /// </summary>
            Failed = 3,
            /// <summary>
            /// Set by ResumeTransaction before it raises MessageRequestReceived for the second-copy
            /// confirmation. The loop sleeps until a confirm call replaces this value with Success
            /// or Failed.
            /// </summary>
            Checking = 4
        }

        /// <summary>
        /// Operation codes sent to iniciaTransacaoCTF. InitTransaction casts the value to int and
        /// left-pads it with zeros to three digits, so Debito (101) is sent as "101" and
        /// ReimpressaoDoUltimoComprovante (12) as "012". Every listed value is below 1000 and fits
        /// the three-digit field. A value cast from a wider int would give a longer string, because
        /// PadLeft never truncates.
        /// </summary>
        public enum StartTransactionOperation
        {
            /// <summary>
            /// Reimpressão do Ultimo Comprovante
            /// </summary>
            ReimpressaoDoUltimoComprovante = 12,

            /// <summary>
            /// Débito
            /// </summary>
            Debito = 101,

            /// <summary>
            /// Débito Pré-Datado
            /// </summary>
            DebitoPreDatado = 103,

            /// <summary>
            /// Débito Parcelado
            /// </summary>
            DebitoParcelado = 104,

            /// <summary>
            /// Débito Parcelado com Parcela A Vista
            /// </summary>
            DebitoParceladoComParcelaAVista = 105,

            /// <summary>
            /// Débito Voucher                       
            /// </summary>
            DebitoVoucher = 106,

            /// <summary>
            /// Débito CDC com Parcela A Vista
            /// </summary>
            DebitoCDCComParcelaAVista = 108,

            /// <summary>
            /// Débito CDC Sem Parcela A Vista
            /// </summary>
            DebitoCDCSemParcelaAVista = 109,

            /// <summary>
            /// Consulta CDC com Parcela A Vista
            /// </summary>
            ConsultaCDCComParcelaAVista = 110,

            /// <summary>
            /// Consulta CDC Sem Parcela A Vista
            /// </summary>
            ConsultaCDCSemParcelaAVista = 111,

            /// <summary>
            /// Crédito
            /// </summary>
            Credito = 112,

            /// <summary>
            /// Crédito Parcelado Sem Juros
            /// </summary>
            CreditoParceladoSemJuros = 113,

            /// <summary>
            /// Crédito Parcelado Com Juros
            /// </summary>
            CreditoParceladoComJuros = 114,

            /// <summary>
            /// Crédito IATA
            /// </summary>
            CreditoIATA = 115,

            /// <summary>
            /// Crédito IATASem Juros
            /// </summary>
            CreditoIATASemJuros = 116,

            /// <summary>
            /// Crédito IATACom Juros
            /// </summary>
            CreditoIATAComJuros = 117,

            /// <summary>
            /// Consulta Crédito  
            /// </summary>
            ConsultaCredito = 118,

            /// <summary>
            /// Pré-Autorização Crédito                
            /// </summary>
            PreAutorizacaoCredito = 119,

            /// <summary>
            /// Crédito Digitado
            /// </summary>
            CreditoDigitado = 120,

            /// <summary>
            /// Crédito Parcelado Sem Juros Digitado
            /// </summary>
            CreditoDigitadoParceladoSemJuros = 121,

            /// <summary>
            /// Crédito Parcelado Com Juros Digitado
            /// </summary>
            CreditoDigitadoParceladoComJuros = 122,

            /// <summary>
            /// Crédito IATA Digitado
            /// </summary>
            CreditoDigitadoIATA = 123,

            /// <summary>
            /// Crédito IATA Sem Juros Digitado
            /// </summary>
            CreditoDigitadoIATASemJuros = 124,

            /// <summary>
            /// Crédito IATA Com Juros Digitado
            /// </summary>
            CreditoDigitadoIATAComJuros = 125,

            /// <summary>
            /// Consulta Crédito Digitado  
            /// </summary>
            ConsultaCreditoDigitado = 126,

            /// <summary>
            /// Pré-Autorização Crédito Digitado
            /// </summary>
            PreAutorizacaoCreditoDigitado = 127,

            /// <summary>
            /// Cancelamento Genérico                  
            /// </summary>
            CancelamentoGenerico = 128,

            /// <summary>
            /// Consulta Cheque   
            /// </summary>
            ConsultaCheque = 129,

            /// <summary>
            /// Confirmação Pré-Autorização  
            /// </summary>
            ConfirmacaoPreAutorizacao = 132,

            /// <summary>
            /// Confirmação Pré-Autorização Digitada  
            /// </summary>
            ConfirmacaoPreAutorizacaoDigitada = 133,

            /// <summary>
            /// Cancelamento de Pré-Autorização        
            /// </summary>
            CancelamentoDePreAutorizacao = 134,

            /// <summary>
            /// Garantia de Cheque
            /// </summary>
            GarantiaDeCheque = 137,

            /// <summary>
            /// Consulta AVS                           
            /// </summary>
            ConsultaAVS = 139,

            /// <summary>
            /// Cash Private Label Rotativo ou Parcelado
            /// </summary>
            CashPrivateLabelRotativoOuParcelado = 140,

            /// <summary>
            /// Consulta de Cash Private Label
            /// </summary>
            ConsultaDeCashPrivateLabel = 141,

            /// <summary>
            /// Crédito Private Label                  
            /// </summary>
            CreditoPrivateLabel = 142,

            /// <summary>
            /// Crédito Private Label Digitado         
            /// </summary>
            CreditoPrivateLabelDigitado = 143,

            /// <summary>
            /// Consulta Private Label                 
            /// </summary>
            ConsultaPrivateLabel = 144,

            /// <summary>
            /// Consulta Private Label Digitado        
            /// </summary>
            ConsultaPrivateLabelDigitado = 145,

            /// <summary>
            /// Autorização IATA                       
            /// </summary>
            AutorizacaoIATA = 146,

            /// <summary>
            /// Autorização IATA Sem Juros
            /// </summary>
            AutorizacaoIATASemJuros = 147,

            /// <summary>
            /// Autorização IATA Digitado              
            /// </summary>
            AutorizacaoIATADigitado = 149,

            /// <summary>
            /// Autorização IATA Digitado Sem Juros    
            /// </summary>
            AutorizacaoIATADigitadoSemJuros = 150,

            /// <summary>
            /// Pagamento de Título com Consulta       
            /// </summary>
            PagamentoDeTituloComConsulta = 152,

            /// <summary>
            /// Pagamento de Título 
            /// </summary>
            PagamentoDeTitulo = 153,

            /// <summary>
            /// Pagamento de Arrecadação com Consulta  
            /// </summary>
            PagamentoDeArrecadacaoComConsulta = 154,

            /// <summary>
            /// Pagamento de Arrecadação
            /// </summary>
            PagamentoDeArrecadacao = 155,

            /// <summary>
            /// Estorno de Pagamento  
            /// </summary>
            EstornoDePagamento = 156,

            /// <summary>
            /// Cancelamento de Crédito                
            /// </summary>
            CancelamentoDeCredito = 158,

            /// <summary>
            /// Cancelamento de Débito                 
            /// </summary>
            CancelamentoDeDebito = 159,

            /// <summary>
            /// Confirmação Pré-Autorização Sem Juros
            /// </summary>
            ConfirmacaoPreAutorizacaoSemJuros = 167,

            /// <summary>
            /// Confirmação Pré-Autorização Com Juros
            /// </summary>
            ConfirmacaoPreAutorizacaoComJuros = 168,

            /// <summary>
            /// Confirmação Pré-Autorização Digitada Sem Juros
            /// </summary>
            ConfirmacaoPreAutorizacaoDigitadaSemJuros = 169,

            /// <summary>
            /// Confirmação Pré-Autorização Digitada Com Juros
            /// </summary>
            ConfirmacaoPreAutorizacaoDigitadaComJuros = 170,

            /// <summary>
            /// Consulta Analítica SPC
            /// </summary>
            ConsultaAnaliticaSPC = 172,

            /// <summary>
            /// Consulta de Valores de Crédito Digital
            /// </summary>
            ConsultaDeValoresDeCreditoDigital = 173,

            /// <summary>
            /// Compra de Crédito Digital
            /// </summary>
            CompraDeCreditoDigital = 174,

            /// <summary>
            /// Cancelamento de Pagamento de Crediario
            /// </summary>
            CancelamentoDePagamentoDeCrediario = 177,

            /// <summary>
            /// Consulta de Título
            /// </summary>
            ConsultaDeTitulo = 180,

            /// <summary>
            /// Consulta de Arrecadação
            /// </summary>
            ConsultaDeArrecadacao = 181,

            /// <summary>
            /// Pagamento de Fatura
            /// </summary>
            PagamentoDeFatura = 183,

            /// <summary>
            /// Baixa Técnica Manual
            /// </summary>
            BaixaTecnicaManual = 220,

            /// <summary>
            /// Transação Genérica
            /// </summary>
            TransacaoGenerica = 222,

            /// <summary>
            /// Inicio do Dia
            /// </summary>
            InicioDia = 225,

            /// <summary>
            /// Consulta Cartão
            /// </summary>
            ConsultaCartao = 226,

            /// <summary>
            /// Bypass
            /// </summary>
            Bypass = 227,

            /// <summary>
            /// Consulta de configuração                 
            /// </summary>
            ConsultaDeconfiguracao = 228,

            /// <summary>
            /// Reimpressão de Outro Comprovante
            /// </summary>
            ReimpressaoDeOutroComprovante = 229,

            /// <summary>
            /// Pagamento de Título com Cartão de Débito  
            /// </summary>
            PagamentoDeTituloComCartaoDeDebito = 230,

            /// <summary>
            /// Pagamento de Arrecadação com Cartão de Débito  
            /// </summary>
            PagamentoDeArrecadacaoComCartaoDeDebito = 231,

            /// <summary>
            /// Compra Crédito à vista co, Celular
            /// </summary>
            CompraCreditoaVistaComCelular = 232,

            /// <summary>
            /// Compra Crédito parcelada Lojista com celular
            /// </summary>
            CompraCreditoParceladaLojistaComCelular = 233,

            /// <summary>
            /// Compra Crédito parcelada Administradora com Celular 
            /// </summary>
            CompraCreditoParceladaAdministradoraComCelular = 234,

            /// <summary>
            /// Compra de Valegás
            /// </summary>
            CompraDeValegas = 235,

            /// <summary>
            /// Troco Surpresa
            /// </summary>
            TrocoSurpresa = 236,

            /// <summary>
            /// Parcele Mais
            /// </summary>
            ParceleMais = 238,

            /// <summary>
            /// Estatística Manual
            /// </summary>
            EstatisticaManual = 239,

            /// <summary>
            /// Pagamento de Título com Cartão de Crédito
            /// </summary>
            PagamentoDeTituloComCartaoDeCredito = 240,

            /// <summary>
            /// Pagamento de Arrecadação com Cartão de Crédito
            /// </summary>
            PagamentoDeArrecadacaoComCartaoDeCredito = 241,

            /// <summary>
            /// CDC Eletrônico
            /// </summary>
            CDCEletronico = 243,

            /// <summary>
            /// Venda Garantida
            /// </summary>
            VendaGarantida = 244,

            /// <summary>
            /// Saque com Cartão de Crédito
            /// </summary>
            SaqueComCartaoDeCredito = 245,

            /// <summary>
            /// Saque com Cartão de Débito
            /// </summary>
            SaqueComCartaoDeDebito = 246,

            /// <summary>
            /// Resgate Não-Financeiro
            /// </summary>
            ResgateNaoFinanceiro = 254,

            /// <summary>
            /// Fuel Control
            /// </summary>
            FuelControl = 255,

            /// <summary>
            /// Ativação de Cartão Pré-Pago
            /// </summary>
            AtivacaoDeCartaoPrePago = 260,

            /// <summary>
            /// Primeira Compra
            /// </summary>
            PrimeiraCompra = 261,

            /// <summary>
            /// Cartão Small
            /// </summary>
            RecargaDeCartaoPresenteMagnetico = 262,

            /// <summary>
            /// Consulta de Cartão Small
            /// </summary>
            ConsultaCartaoPresente = 263,

            /// <summary>
            /// Depósito/Transferência Domestica
            /// </summary>
            DepositoTransferenciaDomestica = 264,

            /// <summary>
            /// Saque Transferência Domestica
            /// </summary>
            SaqueTransferenciaDomestica = 265,

            /// <summary>
            /// Consulta Transferência Domestica
            /// </summary>
            ConsultaTransferenciaDomestica = 266,

            /// <summary>
            /// Crediario com Cartão de Débito
            /// </summary>
            CrediarioComCartaoDeDebito = 267,

            /// <summary>
            /// Simulação de Crediario com Cartão de Débito
            /// </summary>
            SimulacaoDeCrediarioComCartaoDeDebito = 268,

            /// <summary>
            /// Crediario com Cartão de Crédito
            /// </summary>
            CrediarioComCartaoDeCredito = 269,

            /// <summary>
            /// Simulação de Crediario com Cartão de Crédito
            /// </summary>
            SimulacaoDeCrediarioComCartaoDeCredito = 270,

            /// <summary>
            /// Transação de Troca de Senha
            /// </summary>
            TransacaoDeTrocaDeSenha = 271,

            /// <summary>
            /// Pré-Autorização de Ativação de Cartão Pré-Pago
            /// </summary>
            PreAutorizacaoDeAtivacaoDeCartaoPrePago = 272,

            /// <summary>
            /// Ativação de Cartão Pré-Pago com Pré-Autorização
            /// </summary>
            AtivacaoDeCartaoPrePagoComPreAutorizacao = 273,

            /// <summary>
            /// Desativação de Cartão Pré-Pago
            /// </summary>
            DesativacaoDeCartaoPrePago = 274,

            /// <summary>
            /// Venda FastPIN
            /// </summary>
            VendaFastPIN = 275,

            /// <summary>
            /// Retorno FastPIN
            /// </summary>
            RetornoFastPIN = 276,

            /// <summary>
            /// Confirmação de Pré-Venda
            /// </summary>
            ConfirmacaoDePreVenda = 279,

            /// <summary>
            /// Confirmação pelo NSU do CTF
            /// </summary>
            ConfirmacaoPeloNSUDoCTF = 280,

            /// <summary>
            /// Desfazimento pelo NSU do CTF
            /// </summary>
            DesfazimentoPeloNSUDoCTF = 281,

            /// <summary>
            /// Autorização de Convênio Combustível
            /// </summary>
            AutorizacaoDeConvenioCombustivel = 282,

            /// <summary>
            /// Venda Convênio Combustível
            /// </summary>
            VendaConvenioCombustivel = 283,

            /// <summary>
            /// Ativação de Cartão Small
            /// </summary>
            AtivacaoDeCartaoPresenteMagnetico = 300,

            /// <summary>
            /// Identificação de Cartão Associado
            /// </summary>
            IdentificacaoDeCartaoAssociado = 301,

            /// <summary>
            /// Carga Habilitação de Cartão Small
            /// </summary>
            CargaHabilitacaoDeCartaoPresente = 319,

            /// <summary>
            /// Resgate de Cartão Small
            /// </summary>
            ResgateDeCartaoPresente = 320,

            /// <summary>
            /// Consulta de Cartão Small
            /// </summary>
            ConsultaDeCartaoPresente = 321,

            /// <summary>
            /// Consulta de Estabelecimentos Multi EC     
            /// </summary>
            ConsultaDeEstabelecimentosMultiEC = 329,

            /// <summary>
            /// Captura de Dados no Pinpad
            /// </summary>
            CapturaDadosNoPinpad = 908,

        }

        /// <summary>
        /// Subfield id constants. LookupErrorCode has the value 7300, and ResumeTransaction checks
        /// that id against the string literal "7300" rather than through this enum.
        /// </summary>
        public enum SubCommand
        {
            /// <summary>
            /// Código CTFAuthorizer
            /// </summary>
            CTFAuthorizerCode = 7011,

            /// <summary>
            /// Pesquisa de código de erro
            /// </summary>
            LookupErrorCode = 7300,
        }

        /// <summary>
        /// Lifecycle stored in Transaction.Status. In this class, InitTransaction sets Initialized
        /// when iniciaTransacaoCTF returns "00", and ResumeTransaction sets Ongoing on entry and
        /// later Successful or Error. EndTransaction sends confirm "1" only for Successful. It sets
        /// Error when finalizaTransacaoCTF returns anything other than "00" or "13".
        /// </summary>
        public enum TransactionStatus
        {
            /// <summary>
            /// Status inicial
            /// </summary>
            Instantiated = 0,

            /// <summary>
            /// Concluída com sucesso
            /// </summary>
            Successful = 1,

            /// <summary>
            /// Erro retornado no S50, começar do começo
            /// </summary>
            Error = 2,

            /// <summary>
            /// Inicializada no gateway
            /// </summary>
            Initialized = 3,

            /// <summary>
            /// Concluído no gateway
            /// </summary>
            Ongoing = 4,

            /// <summary>
            /// Cancelada pelo usuário, necessário estornar no gateway
            /// </summary>
            Cancelled = 5,
        }

        /// <summary>
        /// State carried through InitTransaction, ResumeTransaction and EndTransaction. Each method
        /// changes this object in place and returns the same instance. Json.NET also serializes it
        /// into FailedTransactionFilePath, so its public properties decide what that file holds.
        /// Result holds the StringBuilder used as return_code by the most recent library call; each
        /// stage replaces it with a new builder.
        /// </summary>
        public class Transaction
        {
            /// <summary>
            /// Resultado da operação
            /// </summary>
            public System.Text.StringBuilder Result { get; set; }

            /// <summary>
            /// Tipo de transação
            /// </summary>
            public AuttarCTF.StartTransactionOperation Operation { get; set; }

            /// <summary>
            /// Valor
            /// </summary>
            public decimal Amount { get; set; }

            /// <summary>
            /// Número do documento, fatura, nota, etc
            /// </summary>
            public string InvoiceIdentification { get; set; }

            /// <summary>
            /// Data da sessão TEF do Cliente
            /// </summary>
            public System.DateTime SessionDate { get; set; }

            /// <summary>
            /// Número de tentativas TEF da instalação
            /// </summary>
            public int Number { get; set; }

            /// <summary>
            /// Código de autorização da operação
            /// </summary>
            public string TransactionApprovedCode { get; set; }

            /// <summary>
            /// Código NSU CTF
            /// </summary>
            public string NSUCTF { get; set; }

            /// <summary>
            /// GUID do documento para gravar no banco de dados
            /// </summary>
            public string DocumentGuid { get; set; }

            /// <summary>
            /// First receipt text captured by ResumeTransaction. The first print subfield sets it,
            /// with every backslash turned into a newline. Once it is set, the next print subfield
            /// fills Cupom2Via instead.
            /// </summary>
            public string Cupom { get; set; }

            /// <summary>
            /// Entregar a 2ª via ao cliente via impressora não-fiscal
            /// </summary>
            public string Cupom2Via { get; set; }

            /// <summary>
            /// Status
            /// </summary>
            public AuttarCTF.TransactionStatus Status { get; set; }

            /// <summary>
            /// Objeto com informações da próxima instrução
            /// </summary>
            public AuttarCTF.PendingTransactionData PendingData { get; set; }
        }

        /// <summary>
        /// Values from the most recent pass of the continuaTransacaoCTF loop, exposed to event
        /// handlers through Transaction.PendingData. ResumeTransaction assigns its local builders
        /// to these properties, so each property and its local are the same object. SubFieldData is
        /// the exception when it is replaced for the "9001" or "9002" cases.
        /// </summary>
        public class PendingTransactionData
        {
            /// <summary>
            /// The command builder from the most recent pass. It is the same object passed to
            /// continuaTransacaoCTF.
            /// </summary>
            public System.Text.StringBuilder Command { get; set; }

            /// <summary>
            /// Subfield id from the most recent pass. ResumeTransaction bases every decision in its
            /// loop on the first four characters of this value.
            /// </summary>
            public System.Text.StringBuilder SubFieldId { get; set; }

            /// <summary>
            /// Subfield payload from the most recent pass, read by print and message handlers.
            /// ResumeTransaction replaces it with a new builder holding "9002" before the
            /// second-copy message, and with one holding "9001" after a print failure. Neither
            /// replacement changes the local subfield_data builder used by the loop.
            /// </summary>
            public System.Text.StringBuilder SubFieldData { get; set; }

            public System.Text.StringBuilder SubFieldLength { get; set; }

            public System.Text.StringBuilder AuxField { get; set; }
        }

        /// <summary>
        /// Event payload that carries the Transaction object itself. A handler that changes it
        /// changes the same object ResumeTransaction keeps working on and later returns.
        /// </summary>
        public class ResponseArgs : EventArgs
        {
            /// <summary>
            /// Transação TEF
            /// </summary>
            public Transaction Transaction { get; set; }
        }

        /// <summary>
        /// Raised synchronously inside ResumeTransaction, for MessageCommands subfields and for the
        /// second-copy confirmation. For the confirmation, PrintingStatus is already Checking, and
        /// the loop stays blocked until a handler or another thread calls ConfirmPrintSuccess or
        /// ConfirmPrintFailure.
        /// </summary>
        public event EventHandler<ResponseArgs> MessageRequestReceived;

        /// <summary>
        /// Raised synchronously for PrintCommands subfields, after the receipt text is stored in
        /// Cupom or Cupom2Via and PrintingStatus is set to Printing. The wait that follows ends
        /// only when some code calls one of the confirm methods, so a subscriber is expected to
        /// report the print outcome.
        /// </summary>
        public event EventHandler<ResponseArgs> PrintingRequestReceived;

        /// <summary>
        /// Reports a printed receipt. Writing Success ends whichever ResumeTransaction wait loop is
        /// polling PrintingStatus, at its next 100 ms check. Being internal, this method can be
        /// called only from within the same assembly.
        /// </summary>
        internal void ConfirmPrintSuccess()
        {
            PrintingStatus = AuttarPrintingFlags.Success;
        }

        /// <summary>
        /// Reports a failed print. At its next check, ResumeTransaction stores "9001", marks the
        /// transaction Error and leaves the loop. It also resets the flag to NotPrinting itself.
        /// </summary>
        internal void ConfirmPrintFailure()
        {
            PrintingStatus = AuttarPrintingFlags.Failed;
        }
        #endregion

        /// <summary>
        /// Maps the two-digit codes that the library calls leave in return_code to Portuguese
        /// descriptions, for GetMessageForReturnCode. ResumeTransaction treats "99" as "continue"
        /// and "00" as success, and EndTransaction also accepts "13". The collection initializer
        /// calls Add for each pair, so a repeated key would throw while the type initializes; each
        /// code must therefore appear only once.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> returnMessages = new Dictionary<string, string>()
        {
            { "00", "Execução bem sucedida da função." },
            { "04", "Erro no parâmetro comando da função continuaTransacaoCTF" },
            { "05", "Erro no parâmetro num_sc da função continuaTransacaoCTF" },
            { "06", "Erro no parâmetro p_sc da função continuaTransacaoCTF" },
            { "07", "Erro no parâmetro tam_sc da função continuaTransacaoCTF" },
            { "08", "Erro no parâmetro aux da função continuaTransacaoCTF" },
            { "09", "Parâmetro comando da função continuaTransacaoCTF não numérico" },
            { "10", "Parâmetro comando inválido - deveria ser '00'" },
            { "11", "Parâmetro tam_sc do comando ‘04’ inválido" },
            { "12", "Parâmetro tam_sc do comando ‘05’ inválido" },
            { "13", "Parâmetro tam_sc do comando ‘07’ inválido" },
            { "14", "Parâmetro comando inválido" },
            { "15", "Parâmetro comando inválido – deveria ser ‘00’ na primeira chamada" },
            { "16", "Resposta do CTFClient invalida" },
            { "17", "Erro no parâmetro confirmar da função finalizaTransacaoCTF" },
            { "18", "Erro no parâmetro num_trans da função finalizaTransacaoCTF" },
            { "19", "Erro no parâmetro data_cli da função finalizaTransacaoCTF" },
            { "20", "Parâmetro confirmar inválido – deveria ser ‘0’ ou ‘1’" },
            { "21", "Parâmetro num_trans inválido – deveria ser numérico" },
            { "22", "Parâmetro data_cli inválido – deveria ser numérico" },
            { "23", "Parâmetro invalido em iniciaClientCTF" },
            { "24", "Parâmetro criptografia inválido da função iniciaClientCTF" },
            { "25", "Parâmetro log inválido da função iniciaClientCTF" },
            { "26", "Parâmetro interativo inválido da função iniciaClientCTF" },
            { "27", "Parâmetro 23 - parâmetros inválido da função iniciaClientCTF" },
            { "28", "Parâmetro 23 - lista_ips inválido da função iniciaClientCTF" },
            { "29", "Parâmetro 24 - lista_ips inválido da função iniciaClientCTF – porta inválida" },
            { "30", "Parâmetro 24 - operacao inválido da função iniciaTransacaoCTF" },
            { "31", "Parâmetro 24 - valor inválido da função iniciaTransacaoCTF" },
            { "32", "Parâmetro 24 - num_doc inválido da função iniciaTransacaoCTF" },
            { "33", "Parâmetro 24 - data_cli inválido da função iniciaTransacaoCTF" },
            { "34", "Parâmetro 24 - num_trans inválido da função iniciaTransacaoCTF" },
            { "35", "Parâmetro 24 - dados inválido da função iniciaTransacaoCTF" },
            { "36", "Parâmetro 24 - operacao não numérico da função iniciaTransacaoCTF" },
            { "37", "Parâmetro 24 - valor não numérico da função iniciaTransacaoCTF" },
            { "38", "Parâmetro 24 - data_cli não numérico da função iniciaTransacaoCTF" },
            { "39", "Parâmetro 24 - num_trans não numérico da função iniciaTransacaoCTF" },
            { "50", "Biblioteca não foi inicializada" },
            { "51", "Erro parâmetro inválido na função finalizaTransacaoCTF" },
            { "52", "Erro carregando a biblioteca CTFClientC" },
            { "53", "Erro carregando bibliotecas de criptografia" },
            { "54", "Erro ao estabelecer conexão na iniciaClientCTF." },
            { "55", "Erro no envio do comando ‘01’" },
            { "56", "Erro ao receber resposta da finalizaTransacaoCTF" },
            { "57", "Erro ao receber o comando ‘01’" },
            { "58", "Erro interno na função continuaTransacaoCTF" },
            { "59", "Variável de ambiente CTFCLIENT_HOME não está configurada." },
            { "60", "Porta de conexao com o CTFClient nao definida" },
            { "61", "Erro configurando CTFClient através da operação ‘005’" },
            { "62", "Erro ao receber o comando ‘02’" },
            { "63", "Erro ao receber o comando ‘03’" },
            { "64", "Erro ao receber o comando ‘04’" },
            { "65", "Erro ao receber o comando ‘05’" },
            { "66", "Erro ao receber o comando ‘06’" },
            { "67", "Erro ao receber o comando ‘07’" },
            { "68", "Erro ao receber o comando ‘08’" },
            { "69", "Erro ao receber um comando inválido" },
            { "70", "Erro ao receber os dados finais da transação em continuaTransacaoCTF" },
            { "71", "Erro ao receber dados inválidos do CTFClient em continuaTransacaoCTF" },
            { "72", "Erro ao receber dados inválidos do CTFClient em finalizaTransacaoCTF" },
            { "73", "Erro ao receber os dados finais do CTFClient em finalizaTransacaoCTF" },
            { "74", "Erro ao enviar o comando ‘02’" },
            { "75", "Erro ao enviar o comando ‘03’" },
            { "76", "Erro ao enviar o comando ‘04’" },
            { "77", "Erro ao enviar o comando ‘05’" },
            { "78", "Erro ao enviar o comando ‘06’" },
            { "79", "Erro ao enviar o comando ‘07’" },
            { "80", "Erro ao enviar o comando ‘08’" },
            { "81", "Erro ao enviar o comando ‘00’" },
            { "82", "Erro ao enviar os dados em finalizaTransacaoCTF" },
            { "83", "Erro ao enviar os dados em iniciaTransacaoCTF" },
            { "84", "Biblioteca não inicializada ao executar a finalizaTransacaoCTF" },
            { "85", "Biblioteca não inicializada ao executar a iniciaTransacaoCTF" },
            { "86", "Erro de alocação de memória em iniciaClientCTF" },
            { "87", "Erro ao formatar dados de entrada na iniciaTransacaoCTF" },
            { "88", "Erro ao estabelecer conexão na iniciaTransacaoCTF" },
            { "89", "Erro interno na continuaTransacaoCTF" },
            { "90", "Estado da biblioteca incorreto" },
            { "91", "Estado da biblioteca inconsistente" },
            { "92", "Não existe uma conexão estabelecida" },
            { "93", "Erro interno na função continuaTransacaoCTF" },
            { "95", "Não foi possível iniciar a biblioteca CTFClientC" },
            { "98", "Erro interno desconhecido" },
            { "99", "O comando devolvido pela função continuaTransacaoCTF deve ser executado pela AC, e o resultado deve ser enviado em nova chamada da rotina continuaTransacaoCTF" }
        };

        /// <summary>
        /// Four-string entries used by GetMessageForErrorCode. Item1 is the code, matched exactly.
        /// Item2 is always added to the message; Item3 and Item4 are added only when they are
        /// non-empty. The list is searched in order and the first match wins, so a repeated code
        /// would hide later entries, and unlike the dictionary above, a duplicate raises no error.
        /// </summary>
        private static List<Tuple<string, string, string, string>> ErrorCodes = new List<Tuple<string, string, string, string>>()
        {

            new Tuple<string, string, string, string>("4999", "Arquivo POSENTRA não existe", "CTFClient foi executado e não encontrou o arquivo POSENTRA no diretório onde está instalado", "Verificar se o arquivo POSENTRA encontra-se no diretório onde está instalado o CTFClient."),
            new Tuple<string, string, string, string>("5000", "Código do terminal do POSENTRA difere do terminal do CTFClient", "O código do terminal do POSENTRA deve ser igual ao cadastrado no CTFClient. Opcionalmente pode conter brancos.", "Ajustar a identificação do terminal no POSENTRA ou na janela Preferências."),
            new Tuple<string, string, string, string>("5001", "Erro de abertura do arquivo POSENTRA", "Arquivo existe mas não pode ser aberto", "Verificar permissões e atributos do arquivo."),
            new Tuple<string, string, string, string>("5002", "Erro de leitura da primeira linha do POSENTRA", "Primeira linha não pode ser lida", "Verificar problemas no Sistema Operacional e atributos do arquivo."),
            new Tuple<string, string, string, string>("5003", "Primeira linha do POSENTRA não possui avanço de linha (‘\n’).", "", "Verificar layout do arquivo"),
            new Tuple<string, string, string, string>("5004", "Tamanho inválido da primeira linha", "O tamanho deve ser igual a 35 ou 74 posições.", "Verificar layout do arquivo"),
            new Tuple<string, string, string, string>("5005", "Erro de leitura da segunda linha do POSENTRA", "", "Verificar problemas no Sistema Operacional e atributos do arquivo."),
            new Tuple<string, string, string, string>("5006", "Segunda linha do POSENTRA não possui avanço de linha (‘\n’).", "", "Verificar layout do arquivo"),
            new Tuple<string, string, string, string>("5007", "Tamanho inválido da segunda linha do POSENTRA", "O tamanho deve ser igual a 128 posições.", "Verificar layout do arquivo"),
            new Tuple<string, string, string, string>("5008", "Erro de leitura da terceira linha do POSENTRA", "", "Verificar problemas no Sistema Operacional e atributos do arquivo."),
            new Tuple<string, string, string, string>("5009", "Terceira linha do POSENTRA não possui avanço de linha (‘\n’).", "", "Verificar layout do arquivo"),
            new Tuple<string, string, string, string>("5010", "Tamanho inválido da terceira linha do POSENTRA", "O tamanho deve ser igual à soma dos tamanhos dos campos informados na segunda linha do POSENTRA.", ""),
            new Tuple<string, string, string, string>("5011", "POSENTRA contém número do cartão - criptograr POSENTRA", "Arquivo POSENTRA não pode conter dados de seguranças abertos", "Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
            new Tuple<string, string, string, string>("5012", "POSENTRA contém vencimento do cartão - criptograr POSENTRA", "Arquivo POSENTRA não pode conter dados de seguranças abertos", "Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
            new Tuple<string, string, string, string>("5013", "POSENTRA contém código de segurança - criptograr POSENTRA", "Arquivo POSENTRA não pode conter dados de seguranças abertos", "Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
            new Tuple<string, string, string, string>("5014", "POSENTRA contém DDD - criptograr POSENTRA", "Arquivo POSENTRA não pode conter dados de seguranças abertos", "Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
            new Tuple<string, string, string, string>("5015", "POSENTRA contém telefone - criptograr POSENTRA", "Arquivo POSENTRA não pode conter dados de seguranças abertos", "Criptografar o POSENTRA conforme seção 4.3 – Criptografia do arquivo POSENTRA"),
            new Tuple<string, string, string, string>("5100", "Arquivo de configuração do CTFClient (confClientCTF.xml) não foi encontrado", "Provavelmente o arquivo de configuração do CTFClient não existe ou está em um diretório diferente do CTFClient", "Disponibilizar o arquivo de configuração no diretório correto"),
            new Tuple<string, string, string, string>("5101", "Erro na abertura do arquivo de configuração do CTFClient (confClientCTF.xml)", "", ""),
            new Tuple<string, string, string, string>("5102", "Erro lendo arquivo de configuração do CTFClient (confClientCTF.xml)", "", ""),
            new Tuple<string, string, string, string>("5103", "Campo “portClient” não encontrado na configuração do CTFClient (confClientCTF.xml)", "", "Rever arquivo de configuração e incluir o campo “portaClientCTF” com o número da porta de serviço TCP/IP do CTFClient"),
            new Tuple<string, string, string, string>("5104", "Erro conectando-se com CTFClient", "Erro ao abrir conexão de rede com o serviço CTFClient", "O CTFClient pode não estar em execução no momento. Nesse caso, colocar o CTFClient em execução.Verificar se o campo “portaClientCTF” está com o valor correto no arquivo de configuração (confClientCTF.xml). Configurar o valor correto para o parâmetro e reiniciar o CTFClient.Verificar se a rede e protocolo TCP/IP estão configurados de forma correta no computador em questão."),
            new Tuple<string, string, string, string>("5105", "Erro comunicando-se com o CTFClient", "", "Possivelmente, ocorreu um erro fatal durante a comunicação com o CTFClient. Verificar se o serviço ainda está em execução e se a rede está funcionando a contento."),
            new Tuple<string, string, string, string>("5106", "Erro no conteúdo do arquivo de configuração CONFIG.INI do CLIENTCTF.EXE", "", "Deve-se observar no arquivo config.ini a existência e o conteúdo dos campos obrigatórios : ”diretorioWrapper”, “operacoesClientWindows”, “diretorioClientWindows” , “executavelClientWindows” e “porta”"),
            new Tuple<string, string, string, string>("5107", "Diretórios indicados no arquivo de configuração config.ini não encontrados", "", "Criar ou assegurar os diretórios onde residirão o client Windows e o wrapper."),
            new Tuple<string, string, string, string>("5108", "Executável do client Windows não encontrado.", "", "Verificar o nome do client Windows indicado no config.ini."),
            new Tuple<string, string, string, string>("5109", "Erro na conversão de formatos entre as versões antiga e nova do POSENTRA e o POSSAIDA", "", "Verificar a existência e atributos dos arquivos POSENTRA e POSSAIDA, bem como de seus diretórios."),
            new Tuple<string, string, string, string>("5110", "Erro para obter o código da operação no arquivo POSENTRA", "", "Verificar a existência e atributos do arquivo POSENTRA, bem como os 3 primeiros bytes que representam a operação."),
            new Tuple<string, string, string, string>("5120", "Erro para obter o delay de resposta da rede", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5121", "Erro para obter o time out padrão de resposta da transação", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5122", "Erro para obter o número de vias de comprovantes", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5123", "Erro para obter o tipo do pinpad", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5126", "Erro para obter a lista de endereços IPs", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5127", "Erro para obter o nome do teclado", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5128", "Erro para obter o flag de transações digitadas", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5129", "Erro para obter os valores das teclas especiais", "Para os Client's não ficarem disconexos", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5130", "Erro para obter o nome do display", "", "Verificar a existência e atributos do parâmetro no arquivo CONFIG.INI do ClientCTF"),
            new Tuple<string, string, string, string>("5131", "Leitura de cartão desabilitada", "", "Verificar a configuração do tipo do pinpad e a habilitação de transações digitadas do ClientCTF"),
            new Tuple<string, string, string, string>("5132", "Erro no parâmetro flag stand alone", "O parâmetro flag stand alone possui valor inválido", "Rever o parâmetro flag stand alone do arquivo de configuração (valor default = ‘0’: integração via arquivo)"),
            new Tuple<string, string, string, string>("5133", "Erro no parâmetro flag criptografia do POSENTRA", "O parâmetro flag criptografia do POSENTRA possui valor inválido", "Rever o parâmetro flag criptografia do POSENTRA do arquivo de configuração (valor default = ‘0’: não criptografado)"),
            new Tuple<string, string, string, string>("5200", "Erro de timeout. Erro de conexão socket com a AC.", "", ""),
            new Tuple<string, string, string, string>("5220", "Erro não tratado pela camada de integração com o CTFClient", "", ""),
            new Tuple<string, string, string, string>("5300", "Valor não informado", "", ""),
            new Tuple<string, string, string, string>("5301", "Cartão inválido", "", ""),
            new Tuple<string, string, string, string>("5302", "Cartão vencido", "", ""),
            new Tuple<string, string, string, string>("5303", "Data de vencimento inválida", "", ""),
            new Tuple<string, string, string, string>("5304", "Código de segurança inválido", "", ""),
            new Tuple<string, string, string, string>("5305", "Taxa de serviço excede limite", "", ""),
            new Tuple<string, string, string, string>("5306", "Operação não permitida", "", ""),
            new Tuple<string, string, string, string>("5307", "Dados inválidos", "", ""),
            new Tuple<string, string, string, string>("5308", "Valor mínimo da parcela", "", ""),
            new Tuple<string, string, string, string>("5309", "Número de parcelas inválido", "", ""),
            new Tuple<string, string, string, string>("5310", "Número de parcelas excede limite", "", ""),
            new Tuple<string, string, string, string>("5311", "Valor da entrada maior ou igual ao valor da transação", "", ""),
            new Tuple<string, string, string, string>("5312", "Valor da parcela inválido", "", ""),
            new Tuple<string, string, string, string>("5313", "Data inválida", "", ""),
            new Tuple<string, string, string, string>("5314", "Prazo excede limite", "", ""),
            new Tuple<string, string, string, string>("5315", "Transação inválida para o tipo de garantia", "", ""),
            new Tuple<string, string, string, string>("5316", "NSU inválido", "", ""),
            new Tuple<string, string, string, string>("5317", "Operação cancelada pelo usuário", "", ""),
            new Tuple<string, string, string, string>("5318", "Documento inválido (CPF ou CNPJ)", "", ""),
            new Tuple<string, string, string, string>("5319", "Valor do documento inválido", "", ""),
            new Tuple<string, string, string, string>("5320", "Número do plano inválido", "", ""),
            new Tuple<string, string, string, string>("5321", "Número do ciclo inválido", "", ""),
            new Tuple<string, string, string, string>("5322", "Número do item inválido", "", ""),
            new Tuple<string, string, string, string>("5323", "Número da transação inválido", "", ""),
            new Tuple<string, string, string, string>("5324", "Data AC não informada", "", ""),
            new Tuple<string, string, string, string>("5325", "Versão AC não informada", "", ""),
            new Tuple<string, string, string, string>("5326", "Versão AC difere da versão configurada", "", ""),
            new Tuple<string, string, string, string>("5327", "PIN-Pad desconectado", "", ""),
            new Tuple<string, string, string, string>("5328", "Erro na captura de dados do PIN-Pad", "", ""),
            new Tuple<string, string, string, string>("5329", "Erro na captura de dados do CHIP", "", ""),
            new Tuple<string, string, string, string>("5330", "Fluxo não encontrado", "", ""),
            new Tuple<string, string, string, string>("5331", "Erro de processamento do CTFClient", "", "CTFClient não conseguiu recuperar os parâmetros do arquivos de configuração. Rever a configuração do CTFClient.,Erro interno de processamento da transação. Reinstalar o CTFClient."),
            new Tuple<string, string, string, string>("5332", "Captura do valor da entrada não habilitada", "", ""),
            new Tuple<string, string, string, string>("5333", "Captura do valor da parcela não habilitada", "", ""),
            new Tuple<string, string, string, string>("5334", "Data menor que o mínimo", "", ""),
            new Tuple<string, string, string, string>("5335", "Captura da data da 1ª parcela não habilitada", "", ""),
            new Tuple<string, string, string, string>("5336", "Captura do valor do saque não habilitada", "", ""),
            new Tuple<string, string, string, string>("5337", "Byte do POSENTRA não tratado na integração", "", "Rever o mapa de bytes e a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5338", "Erro na leitura do código da operação da terceira linha", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5339", "Erro na leitura do número do documento da terceira linha", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5340", "Erro na leitura do valor da transação", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5341", "Erro na leitura do número do cartão", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5342", "Erro na leitura do campo info", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5343", "Erro na leitura timestamp", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5344", "Erro na leitura da senha", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5345", "Erro na leitura do número do parcelas", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5346", "Erro na leitura do vencimento do cartão", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5347", "Erro na leitura da data de referência", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5348", "Erro na leitura do valor de entrada", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5349", "Erro na leitura NSU CTF", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5350", "Erro na leitura do valor de parcela", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5351", "Erro na leitura do bit 62", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5352", "Erro na leitura do código de segurança", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5353", "Erro na leitura do valor de saque", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5354", "Erro na leitura da garantia do pré-datado", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5355", "Erro na leitura do nome da AC", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5356", "Erro na leitura do valor do desconto", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5357", "Erro na leitura do valor do acréscimo", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5358", "Pinpad sem api compartilhada", "", "O pinpad instalado não possui Api compartilhada. O pinpad deve ser atualizado ou trocado."),
            new Tuple<string, string, string, string>("5359", "Erro na leitura da forma de pagamento do pagamento de contas", "Parâmetro inválido na forma de pagamento", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5360", "Erro na leitura da forma de entrada do código de barras do pagamento de contas", "Parâmetro inválido na forma de entrada", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5361", "Erro na leitura no tipo do documento", "Parâmetro inválido", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5362", "Captura do número de ciclos não habilitada", "", ""),
            new Tuple<string, string, string, string>("5363", "Captura do código de pré-autorização não habilitada", "", ""),
            new Tuple<string, string, string, string>("5364", "Data de emissão do cartão inválida", "", ""),
            new Tuple<string, string, string, string>("5365", "Timestamp do POSENTRA não coincide com o timestamp do CTFClient", "", "Rever a integração com o envio de timestamp."),
            new Tuple<string, string, string, string>("5366", "O tipo de financiamento informado não é coerente com o número de parcelas", "", "Verifique o tipo de financiamento informado, que não condiz com a quantidade de parcelas"),
            new Tuple<string, string, string, string>("5367", "NSU Inválido", "NSU inválido ou transação liberada por timeout", "Refazer a transação e-Commerce"),
            new Tuple<string, string, string, string>("5368", "Não existe terminal disponível", "Estouro do número de terminais configurados para e-Commerce", "Refazer a transação e-Commerce.Aumentar o número de terminais configurados para e-Commerce."),
            new Tuple<string, string, string, string>("5369", "Código identificador da multitransação inválido", "Identificador da multitransação com formato inválido", "Corrigir o subcampo 75 – Código multitransação no POSENTRA"),
            new Tuple<string, string, string, string>("5370", "Operadora de telefonia inválida", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5371", "DDD ou Telefone inválido", "", "Rever a terceira linha do POSENTRA"),
            new Tuple<string, string, string, string>("5372", "A transação não está no log", "", "Foi tentado cancelar uma transação que não está no Log do concentrador TEF, portanto ela não poderá ser cancelada."),
            new Tuple<string, string, string, string>("5373", "Valor de cancelamento inválido", "O valor é maior que o valor permitido para cancelamento", "Corrigir o valor do cancelamento."),
            new Tuple<string, string, string, string>("5374", "Valor de cancelamento inválido", "O valor do cancelamento é maior que o valor da transação original", "Corrigir o valor do cancelamento."),
            new Tuple<string, string, string, string>("5375", "Valor de cancelamento inválido", "O valor é maior que o percentual para cancelamento", "Corrigir o valor do cancelamento."),
            new Tuple<string, string, string, string>("5376", "Valor de cancelamento inválido", "O valor do cancelamento somado ao valor já cancelado é maior que o percentual para cancelamento", "Corrigir o valor do cancelamento."),
            new Tuple<string, string, string, string>("5377", "Pagamento com saldo do voucher não autorizado", "O valor do venda com cartão de Voucher não teve saldo suficiente para pagamento total e o saldo do cartão não foi autorizado para pagamento parcial.", "Utilizar outra forma de pagamento."),
            new Tuple<string, string, string, string>("5378", "Número da transação inválido", "A seqüência do número da transação é inválida", "Corrigir o número da transação informado no subcampo 33 do POSENTRA."),
            new Tuple<string, string, string, string>("5379", "Nenhuma modalidade de pagamento habilitada", "Nenhuma modalidade de pagamento habilitada", "Verificar configuração no CTF"),
            new Tuple<string, string, string, string>("5380", "Dado capturado no pinpad não foi confirmado pelo usuário,Usuário não pressionou a tecla “VERDE” no pinpad. Sendo assim, a informação apresentada não foi confirmada", "", ""),
            new Tuple<string, string, string, string>("2001", "Erro de abertura do arquivo de cupom.", "Erro de criação do arquivo CUPOMCTF.*.Verificar as permissões do usuário para criação de arquivos e a disponibilidade do Sistema Operacional (disco cheio, etc).", ""),
            new Tuple<string, string, string, string>("2011", "Erro de abertura do arquivo C_M_O_S.TEF.", "", ""),
            new Tuple<string, string, string, string>("2012", "Erro de leitura do arquivo C_M_O_S.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2021", "Erro de abertura do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2022", "Erro de busca do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2023", "Erro de leitura do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2031", "Erro de abertura do arquivo C_M_O_S.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2032", "Erro de gravação do arquivo C_M_O_S.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2041", "Erro de abertura do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2042", "Erro de busca do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2043", "Erro de gravação do arquivo TRANSAC.TEF.", "Verificar se os arquivos do diretório, onde está o ClientCTF, foram apagados ou se não estão acessíveis.", ""),
            new Tuple<string, string, string, string>("2040", "Tamanho do buffer recebido do CTF maior que o esperado.", "Verificar se a mensagem recebida do CTF possui mais que 4000 bytes.", ""),
            new Tuple<string, string, string, string>("1004", "Erro na inicialização da Camada de comunicação.", "Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("1005", "Camada de rede não inicializada.", "Camada de rede não inicializada, ao enviar a mensagem para o CTF:\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("1006", "Camada de rede não inicializada.", "Camada de rede não inicializada, ao tratar a mensagem de resposta do CTF:,\uF0B7 Verificar se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("1007", "Camada de rede não inicializada.", "Camada de rede não inicializada, ao enviar a confirmação ao CTF:\uF0B7 Verificar se foi executado o comando “02 – Início TEF”;\uF0B7 Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("1002", "Erro de acesso ao arquivo INTERNET.TEF", "\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;,Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("1003", "Erro de acesso ao arquivo INTERNET.TEF", "\uF0B7 verificar ser a transação está sendo executada do mesmo diretório;\uF0B7 se foi executado o comando “02 – Início TEF”;,Verificar permissões de acesso aos recursos do Sistema Operacional (erro de acesso arquivo INTERNET.TEF).", ""),
            new Tuple<string, string, string, string>("0200", "Parâmetros inválidos.", "", ""),
            new Tuple<string, string, string, string>("0201", "Não conseguiu abrir o canal de comunicação.", "", ""),
            new Tuple<string, string, string, string>("0202", "Não conseguiu resolver o endereço do CTF.", "Verificar a configuração do arquivo Hosts ou do DNS.", ""),
            new Tuple<string, string, string, string>("0203", "Erro no envio da mensagem.", "", ""),
            new Tuple<string, string, string, string>("0204", "Mensagem enviada de tamanho diferente do esperado.", "", ""),
            new Tuple<string, string, string, string>("0205", "Endereço IP já está em uso.", "", ""),
            new Tuple<string, string, string, string>("0206", "Erro ao receber a mensagem.", "", ""),
            new Tuple<string, string, string, string>("0001", "Timeout.", "", ""),
            new Tuple<string, string, string, string>("0208", "Erro receber a mensagem.", "", ""),
            new Tuple<string, string, string, string>("0209", "Erro receber a mensagem.", "", ""),
            new Tuple<string, string, string, string>("9001", "Ocorreu um erro na impressão.", "", "")
        };

        #region Public Static Methods
        /// <summary>
        /// Looks up the code exactly, so case and whitespace count: "00" finds the success text,
        /// while "0" or " 00" falls back to the generic unknown-error text. A null code makes
        /// Dictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string GetMessageForReturnCode(string returnCode)
        {
            if (returnMessages.ContainsKey(returnCode)) {
                return returnMessages[returnCode];
            } else {
                return "Ocorreu um erro desconhecido";
            }
        }

        /// <summary>
        /// Builds multi-line text from the first ErrorCodes entry whose code equals the argument.
        /// AppendLine ends each part with Environment.NewLine, so the result always ends with a
        /// line break. For example, "5300" has empty Item3 and Item4 and gives just "Valor não
        /// informado" plus a newline, while "5001" gives three lines. A code that is not listed
        /// gives the unknown-error text with the code appended.
        /// </summary>
        public static string GetMessageForErrorCode(string errorCode)
        {
            // Equals is called on the stored code, never on the argument. A null argument
            // therefore just finds no match, and the fallback text is returned with nothing
            // appended.
            Tuple<string, string, string, string> error = ErrorCodes.FirstOrDefault(x => x.Item1.Equals(errorCode));
            if (error != null) {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine(error.Item2);
                if (!string.IsNullOrEmpty(error.Item3)) {
                    sb.AppendLine(error.Item3);
                }
                if (!string.IsNullOrEmpty(error.Item4)) {
                    sb.AppendLine(error.Item4);
                }
                return sb.ToString();
            } else {
                return "Ocorreu um erro deconhecido: " + errorCode;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Faz a inicialização e ou a configuração do ClientCTFDLL. Para transações stand-alone, esta funcao irá tambem 
        /// iniciar a conexão entre o ClientCTF e o CTF.
        /// </summary>
        /// <returns></returns>
        public string InitClient()
        {
            // Capacity 2 is a starting size, not a limit. The builder goes into the call holding
            // "00" and is read back afterwards as the return code.
            System.Text.StringBuilder return_code = new System.Text.StringBuilder(2);
            return_code.Append("00");

            // Fixed-width identifier of 5 + 4 + 3 zero-padded digits from the global
            // configuration. For example, Company "12", Shop "3" and POS "7" give "00012" + "0003"
            // + "007" = "000120003007". PadLeft never truncates, so a longer configured value
            // widens the string and shifts every field after it.
            string autentication_identification = Utils.GlobalVars.GlobalAuttarConfig.Company.PadLeft(5, '0') +
                                                  Utils.GlobalVars.GlobalAuttarConfig.Shop.PadLeft(4, '0') +
                                                  Utils.GlobalVars.GlobalAuttarConfig.POS.PadLeft(3, '0');

            // Fixed-width text fields: the version is space-padded on the right to 10 characters
            // and the platform to 20, and the capacity field becomes "01".
            string version = ("2017").PadRight(10);
            string platform = "XD".PadRight(20);
            string pos_character_capacity = "1".PadLeft(2, '0');
            // 24 characters when the values fit: the IP right-padded with spaces to 15, the port
            // left-padded with zeros to 5, then "TCP" plus one space. For example, an 8-character
            // IP gets 7 trailing spaces, and port "2500" becomes "02500".
            string tcp_configuration = Utils.GlobalVars.GlobalAuttarConfig.IP.PadRight(15) +
                                       Utils.GlobalVars.GlobalAuttarConfig.Port.PadLeft(5, '0') + "TCP".PadRight(4);

            string data_capture_mode = "0"; // "0": só aceita transações pelo sistema do lojista
            string interleaving_mode = "1"; // "1": exclusivo
            string is_stand_alone = "0";    // "0": integração direta
            string parameters = "[]";

            // Every argument is a positional string in the order the library takes them. The
            // outcome comes back only through return_code, and InitClient returns it unchecked, so
            // the caller decides what to do with codes other than "00".
            CTFClientDll.iniciaClientCTF(return_code, autentication_identification, version, platform, pos_character_capacity, tcp_configuration,
                                       data_capture_mode, interleaving_mode, is_stand_alone, parameters);

            // Returned as plain text. The transaction methods, by contrast, store the builder
            // itself in Transaction.Result.
            return return_code.ToString();
        }

        /// <summary>
        /// Faz a inicialização de uma nova transação e retorna o status do procedimento
        /// </summary>
        /// <returns></returns>
        public AuttarCTF.Transaction InitTransaction(AuttarCTF.Transaction transaction)
        {
            // Return-code builder seeded with "00". After the call it becomes Transaction.Result
            // itself, so the transaction keeps this object rather than a string.
            System.Text.StringBuilder return_code = new System.Text.StringBuilder(2);
            return_code.Append("00");

            int ti = ((int)transaction.Operation);
            // Converts to cents. The decimal-to-int cast truncates toward zero, so 10.50 becomes
            // 1050 and 10.509 also becomes 1050. If the cent value is above int.MaxValue
            // (2147483647), the cast throws OverflowException before any library call.
            int ta = (int)(transaction.Amount * 100);

            string operation = (ti).ToString().PadLeft(3, '0');
            Console.WriteLine("operacao: \"" + operation + "\"");

            // Twelve zero-padded digits of cents, so 1050 becomes "000000001050". PadLeft only
            // adds characters on the left, so a value with more than twelve characters is sent
            // unchanged.
            string amount = (ta).ToString().PadLeft(12, '0');
            Console.WriteLine("valor: \"" + amount + "\"");

            // Right-padded with spaces to 20 characters, and longer text is sent whole. A null
            // InvoiceIdentification throws NullReferenceException here, before the library is
            // called.
            string invoice_identification = transaction.InvoiceIdentification.PadRight(20);
            Console.WriteLine("num_doc: \"" + invoice_identification + "\"");

            // Year, month and day with no separators. EndTransaction builds the same string from
            // the same property, so both calls name the session the same way.
            string session_date = transaction.SessionDate.ToString("yyyyMMdd");
            Console.WriteLine("data_cli: \"" + session_date + "\"");

            // Two-digit transaction number, so 3 becomes "03". A number of 100 or more is sent
            // with three or more digits, because PadLeft does not cut.
            string number = (transaction.Number).ToString().PadLeft(2, '0');
            Console.WriteLine("num_trans: \"" + number + "\"");

            Console.WriteLine("==============================================");
            CTFClientDll.iniciaTransacaoCTF(return_code, operation, amount, invoice_identification, session_date, number);
            // Result now refers to the builder the call used, not to a copy of its text.
            transaction.Result = return_code;

            // Only "00" moves Status to Initialized. Any other code leaves Status as the caller
            // set it, and the transaction is still written to the file below.
            if (transaction.Result.ToString().Equals("00")) {
                transaction.Status = AuttarCTF.TransactionStatus.Initialized;
            }

            // Serialized after the call whatever its result, so the file reflects the Result and
            // Status just updated. WriteAllText replaces any earlier file, so only the most
            // recently started transaction is kept.
            string json = JsonConvert.SerializeObject(transaction);
            File.WriteAllText(FailedTransactionFilePath, json);

            // Returns the same object that was passed in, with Result and possibly Status updated.
            return transaction;
        }

        /// <summary>
        /// Avanca na sequencia do sub-fluxo realizado. Esta funcao nao tem como argumento o tipo de operacao
        /// sendo realziada.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public AuttarCTF.Transaction ResumeTransaction(AuttarCTF.Transaction transaction)
        {
            // New builders are created on every call to ResumeTransaction; subfield_data can hold
            // 99000 characters before it has to grow. This run passes these same objects to every
            // continuaTransacaoCTF call and also stores them in PendingData.
            System.Text.StringBuilder return_code = new System.Text.StringBuilder(2);
            System.Text.StringBuilder command = new System.Text.StringBuilder(2);
            System.Text.StringBuilder subfield_id = new System.Text.StringBuilder(4);
            System.Text.StringBuilder subfield_data = new System.Text.StringBuilder(99000);
            System.Text.StringBuilder subfield_length = new System.Text.StringBuilder(5);
            System.Text.StringBuilder aux_field = new System.Text.StringBuilder(1);

            return_code.Append("00");
            command.Append("00");

            // Ongoing marks that no outcome has been decided. After the loop, Status is set from
            // the return code only if it is still Ongoing, so an Error set before a break is kept.
            transaction.Status = TransactionStatus.Ongoing;
            // An existing PendingData is reused, so handlers see one object across several
            // ResumeTransaction calls on the same transaction.
            if (transaction.PendingData == null) {
                transaction.PendingData = new PendingTransactionData();
            }

            // The first call is made with command "00", which must open the sequence. Its output
            // is logged and handled in the first pass of the loop below.
            CTFClientDll.continuaTransacaoCTF(return_code, command, subfield_id, subfield_data, subfield_length, aux_field);

            // Each "99" means the command just returned must be acted on here and answered by
            // another call to continuaTransacaoCTF. The loop ends on any other code. The checks
            // below read the first call's response on the first pass, and afterwards what the call
            // at the top of the same pass returned.
            bool first_pass = true;
            while (return_code.ToString().Equals("99")) {
                if (!first_pass) {
                    CTFClientDll.continuaTransacaoCTF(return_code, command, subfield_id, subfield_data, subfield_length, aux_field);
                }
                first_pass = false;
                Console.WriteLine("comando: " + command.ToString());
                // ToString(0, 4) needs subfield_id to hold at least four characters, or it throws
                // ArgumentOutOfRangeException. Every id check below compares this same
                // four-character slice.
                Console.WriteLine("num_sc: " + subfield_id.ToString(0, 4));
                Console.WriteLine("p_sc: " + subfield_data.ToString());
                Console.WriteLine("tam_sc: " + subfield_length.ToString());
                Console.WriteLine("aux: " + aux_field.ToString());
                Console.WriteLine("==============================================");
                // Stores the builder objects, not their text, so PendingData always shows the same
                // objects the next continuaTransacaoCTF call receives.
                transaction.PendingData.Command = command;
                transaction.PendingData.SubFieldId = subfield_id;
                transaction.PendingData.SubFieldData = subfield_data;
                transaction.PendingData.AuxField = aux_field;

                // Id "7300" with data other than exactly "0000" ends the loop as Error, with no
                // further library call. Data of "0000" lets the pass continue to the checks below.
                // The comparison uses the whole data string, so "0000" followed by more characters
                // also counts as an error.
                if (subfield_id.ToString(0, 4).ToString().Equals("7300") && !subfield_data.ToString().Equals("0000")) {
                    transaction.Status = TransactionStatus.Error;
                    break;
                }

                // Copies the first six characters of the data into TransactionApprovedCode. Data
                // shorter than six characters makes ToString(0, 6) throw
                // ArgumentOutOfRangeException.
                if (subfield_id.ToString(0, 4).ToString().Equals("7095")) {
                    transaction.TransactionApprovedCode = subfield_data.ToString(0, 6);
                }

                // Same slicing for NSUCTF: data "123456789" stores "123456".
                if (subfield_id.ToString(0, 4).ToString().Equals("7031")) {
                    transaction.NSUCTF = subfield_data.ToString(0, 6);
                }

                // For a message subfield, "-EV" anywhere in the data ends the loop as Error before
                // any handler runs. Otherwise handlers receive the transaction with PendingData
                // set to this pass's values.
                if (MessageCommands.Contains(subfield_id.ToString(0, 4))) {
                    if (subfield_data.ToString().Contains("-EV")) {
                        transaction.Status = TransactionStatus.Error;
                        break;
                    }

                    ResponseArgs evt = new ResponseArgs();
                    evt.Transaction = transaction;
                    OnMessageRequestReceived(this, evt);
                }

                // A print subfield fills Cupom first and Cupom2Via second. A third one in the same
                // transaction still raises the print event but is stored in neither property, so
                // handlers must read its text from PendingData.SubFieldData.
                if (PrintCommands.Contains(subfield_id.ToString(0, 4))) {
                    string str = transaction.PendingData.SubFieldData.ToString();
                    // Each backslash becomes a newline, so "A\B" becomes two lines. The
                    // replacement works on the copy str, so PendingData.SubFieldData keeps its
                    // backslashes.
                    str = str.Replace('\\', '\n');
                    if (string.IsNullOrEmpty(transaction.Cupom)) {
                        transaction.Cupom = str;
                    } else if (string.IsNullOrEmpty(transaction.Cupom2Via)) {
                        transaction.Cupom2Via = str;
                    }
                    // Set before the event is raised, so a handler that confirms synchronously
                    // writes Success or Failed after Printing, and the wait below ends at once.
                    PrintingStatus = AuttarPrintingFlags.Printing;

                    ResponseArgs evt = new ResponseArgs();
                    evt.Transaction = transaction;
                    OnPrintingRequestReceived(this, evt);
                }

                // Blocks this thread until ConfirmPrintSuccess, ConfirmPrintFailure or any other
                // write changes the flag, checking every 100 ms. On passes with no print subfield
                // the flag is normally NotPrinting, and this loop does not wait.
                while (PrintingStatus == AuttarPrintingFlags.Printing) {
                    Thread.Sleep(100);
                }

                // The second-copy confirmation runs on each pass where Cupom2Via is filled, the
                // ConfirmTEFPrinting setting is on and the last print succeeded. If the setting is
                // off, or no second receipt exists yet, Success falls through to the reset further
                // down.
                if (!string.IsNullOrEmpty(transaction.Cupom2Via) && Utils.IniFile.ConfirmTEFPrinting && PrintingStatus == AuttarPrintingFlags.Success) {
                    transaction.PendingData.SubFieldData = new StringBuilder();
                    transaction.PendingData.SubFieldData.Append("9002");

                    // Checking is set before the message event is raised, so a confirmation made
                    // synchronously inside that handler is not overwritten.
                    PrintingStatus = AuttarPrintingFlags.Checking;

                    ResponseArgs evt = new ResponseArgs();
                    evt.Transaction = transaction;
                    OnMessageRequestReceived(this, evt);
                }

                // Waits for the answer to the second-copy message, and either Success or Failed
                // ends it. If the check above was skipped, the flag is not Checking and this loop
                // falls through at once.
                while (PrintingStatus == AuttarPrintingFlags.Checking) {
                    Thread.Sleep(100);
                }

                // Checked on every pass, not only after printing. Because the flag is static, a
                // Failed value left over from any earlier point also ends this transaction as
                // Error. The reset to NotPrinting comes first, so the next transaction does not
                // see the same failure.
                if (PrintingStatus == AuttarPrintingFlags.Failed) {
                    PrintingStatus = AuttarPrintingFlags.NotPrinting;
                    transaction.PendingData.SubFieldData = new StringBuilder();
                    transaction.PendingData.SubFieldData.Append("9001");
                    transaction.Status = TransactionStatus.Error;
                    break;
                }

                // Clearing Success stops the next pass from running the second-copy check again
                // for the same print, and leaves both wait loops idle until the next print
                // subfield.
                if (PrintingStatus == AuttarPrintingFlags.Success) {
                    PrintingStatus = AuttarPrintingFlags.NotPrinting;
                }
            }

            // When the loop ends without a break, Status becomes Successful if code "00" ended it,
            // and Error otherwise. Result carries that final code for the caller.
            if (transaction.Status == TransactionStatus.Ongoing) {
                transaction.Status = return_code.ToString().Equals("00") ? TransactionStatus.Successful : TransactionStatus.Error;
            }
            // Result is the builder the library calls used. After a break it holds the code from
            // the last call, and Status already reads Error.
            transaction.Result = return_code;

            return transaction;
        }

        /// <summary>
        /// Finaliza o sub-fluxo realizado e retorna o status do procedimento.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public AuttarCTF.Transaction EndTransaction(AuttarCTF.Transaction transaction)
        {
            System.Text.StringBuilder return_code = new System.Text.StringBuilder(2);
            return_code.Append("00");

            // Confirm flag: "1" only for Successful, and "0" for every other status, including
            // Initialized or Ongoing. So a transaction that never reached Successful is finalized
            // with "0".
            int tc = 0;
            if (transaction.Status == TransactionStatus.Successful) {
                tc = 1;
            }

            string confirm = (tc).ToString();
            Console.WriteLine("confirmar: \"" + confirm + "\"");

            string session_date = transaction.SessionDate.ToString("yyyyMMdd");
            Console.WriteLine("data_cli: \"" + session_date + "\"");

            // Built from the same Number and SessionDate properties, and in the same formats, that
            // InitTransaction sent, so finalization names the transaction that was started.
            string number = (transaction.Number).ToString().PadLeft(2, '0');
            Console.WriteLine("num_trans: \"" + number + "\"");

            Console.WriteLine("==============================================");
            // Here the number comes before the session date, the reverse of the order used in the
            // iniciaTransacaoCTF call.
            CTFClientDll.finalizaTransacaoCTF(return_code, confirm, number, session_date);
            transaction.Result = return_code;

            string result = return_code.ToString();
            // "00" and "13" both leave Status unchanged, so a Successful transaction stays
            // Successful. Any other code turns it into Error; for example, a Successful
            // transaction finalized with "84" comes back as Error with Result "84".
            if (!result.Equals("00")  && !result.Equals("13")) {
                transaction.Status = TransactionStatus.Error;
            }

            // The file is deleted whatever the finalization code was, even if Status has just
            // become Error. A failed delete is logged and not rethrown, so EndTransaction still
            // returns the transaction.
            if (File.Exists(FailedTransactionFilePath)) {
                try {
                    File.Delete(FailedTransactionFilePath);
                } catch(Exception e) {
                    Utils.Log.Write(e);
                }
            }

            return transaction;
        }
        #endregion

        /// <summary>
        /// Raises MessageRequestReceived, or does nothing when there are no subscribers. Handlers
        /// run on the calling thread before this method returns; when called from
        /// ResumeTransaction, that is inside its loop, with PrintingStatus as it stood at that
        /// moment.
        /// </summary>
        public void OnMessageRequestReceived(object sender, ResponseArgs args)
        {
            if (MessageRequestReceived != null) {
                MessageRequestReceived(sender, args);
            }
        }

        /// <summary>
        /// Raises PrintingRequestReceived, or does nothing when there are no subscribers. Handlers
        /// run on the calling thread, so a handler called from ResumeTransaction runs while
        /// PrintingStatus is already Printing and the loop has not yet started waiting.
        /// </summary>
        public void OnPrintingRequestReceived(object sender, ResponseArgs args)
        {
            if (PrintingRequestReceived != null) {
                PrintingRequestReceived(sender, args);
            }
        }


    }
}
