/*
 * Drives a SiTef card and Pix payment session through CliSiTefCaller. InitClient configures the
 * server once for a given config. InitTransaction starts a function, then ResumeTransaction loops
 * while the library returns 10000, sending each prompt to the injected command processor and
 * copying returned fields into the transaction. EndTransaction, Confirm or Reverse then finish the
 * transaction with or without confirmation. The static _lastConfigUsed is shared by every
 * instance, and numeric result codes become Portuguese messages through the two lookup tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    public class CliSiTef : ITefClient
    {
        /// <summary>
        /// Shared across all instances and compared with SiTefConfig.Equals, so setup is skipped
        /// whenever the config loaded by a new instance matches the one applied last.
        /// </summary>
        private static Entities.Brazil.Tef.SiTefConfig _lastConfigUsed;
        private readonly ITefCommandProcessor _tefCommandProcessor;
        /// <summary>
        /// Set only when a field of type 210 arrives during ResumeTransaction and not cleared
        /// afterwards; RefundPendingTransactions returns it only when it has a value.
        /// </summary>
        private int? _quantityOfPendingTransactions;
        public event EventHandler<Entities.Brazil.TEF.TefGeneric.PrintingResponseEventArgs> PrintingRequestReceived;
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        /// <summary>
        /// Filled by _configProvider.Get in the constructor; construction fails if nothing can be
        /// loaded.
        /// </summary>
        private readonly Entities.Brazil.Tef.SiTefConfig _siTefConfig = new Entities.Brazil.Tef.SiTefConfig();
        private readonly CliSiTefCaller _cliSiTefCaller = new CliSiTefCaller();
        
        /// <summary>
        /// Texts for a nonzero SetUpSiTefServer result, keyed by the code as a string; codes not
        /// listed become "Erro desconhecido" in GetMessageForReturnCode.
        /// </summary>
        private readonly Dictionary<string, string> _setUpSiTefServerReturns = new()
        {
            {"0", "Não ocorreu erro"},
            {"1", "Endereço IP inválido ou não resolvido"},
            {"2", "Código da loja inválido"},
            {"3", "Código de terminal inválido"},
            {"6", "Erro na inicialização do Tcp/Ip"},
            {"7", "Falta de memória"},
            {"8", "Não encontrou a CliSiTef ou ela está com problemas"},
            {"9", "Configuração de servidores SiTef foi excedida."},
            {"10", "Erro de acesso na pasta CliSiTef (possível falta de permissão para escrita)"},
            {"11", "Dados inválidos passados pela automação."},
            {"12", "Modo seguro não ativo (possível falta de configuração no servidor SiTef do arquivo .cha)."},
            {
                "13",
                "Caminho DLL inválido (o caminho completo das bibliotecas está muito grande)."
            }
        };

        /// <summary>
        /// Texts for StartSiTefFunction and ResumeSiTefFunction results; 10000 means the
        /// interactive loop must go on, and GetMessageForErrorCode gives generic text for unlisted
        /// codes.
        /// </summary>
        private readonly Dictionary<string, string> _siTefCodeReturns = new()
        {
            {"0", "Sucesso na execução da função."},
            {"10000", "Deve ser chamada a rotina de continuidade do processo"},
            {"-1", "Módulo não inicializado. O PDV tentou chamar alguma rotina sem antes executar a função configura."},
            {"-2", "Operação cancelada pelo operador."},
            {"-3", "O parâmetro função / modalidade é inexistente/inválido."},
            {"-4", "Falta de memória no PDV."},
            {"-5", "Sem comunicação com o SiTef."},
            {"-6", "Operação cancelada pelo usuário (no pinpad)."},
            {"-7", "Reservado"},
            {
                "-8",
                "A CliSiTef não possui a implementação da função necessária, provavelmente está desatualizada (a CliSiTefI é mais recente)."
            },
            {
                "-9",
                "A automação chamou a rotina ContinuaFuncaoSiTefInterativo sem antes iniciar uma função iterativa"
            },
            {"-10", "Algum parâmetro obrigatório não foi passado pela automação comercial."},
            {
                "-12",
                "Erro na execução da rotina iterativa. Provavelmente o processo iterativo anterior não foi executado até o final (enquanto o retorno for igual a 10000)."
            },
            {
                "-13",
                "Documento fiscal não encontrado nos registros da CliSiTef. Retornado em funções de consulta tais como ObtemQuantidadeTransaçõesPendentes."
            },
            {"-15", "Operação cancelada pela automação comercial."},
            {"-20", "Parâmetro inválido passado para a função."},
            {
                "-21",
                "Utilizada uma palavra proibida, por exemplo SENHA, para coletar dados em aberto no pinpad. Por exemplo na função ObtemDadoPinpadDiretoEx."
            },
            {"-25", "Erro no Correspondente Bancário: Deve realizar sangria."},
            {
                "-30",
                "Erro de acesso ao arquivo. Certifique-se que o usuário que roda a aplicação tem direitos de leitura/escrita."
            },
            {"-40", "Transação negada pelo servidor SiTef."},
            {"-41", "Dados inválidos."},
            {"-42", "Reservado"},
            {"-43", "Problema na execução de alguma das rotinas no pinpad."},
            {"-50", "Transação não segura."},
            {"-100", "Erro interno do módulo. outro valor negativo Erros detectados internamente pela rotina."},
        };
        
        /// <summary>
        /// Field type ids reported by ResumeSiTefFunction that FillTransactionDetails acts on; any
        /// other field type is ignored.
        /// </summary>
        private enum SupportedFieldType
        {
            ViaCliente = 121,
            ViaLoja = 122,
            SiTefNSU = 133,
            HostNSU = 134,
            CupomFiscal = 160,
            QuantityOfPendingTransactions = 210
        }

        /// <summary>
        /// Passed as the continue option on each ResumeSiTefFunction call, telling the library to
        /// proceed, go back a step or stop.
        /// </summary>
        private enum TransactionFlowOptions
        {
            ContinueTransaction = 0,
            BackToLastStep = 1,
            EndTransaction = -1
        }

        /// <summary>
        /// Function ids passed to StartSiTefFunction; GetOperationId maps transaction operations
        /// onto the first six.
        /// </summary>
        private enum Function
        {
            Debit = 2,
            Credit = 3,
            SaleByDigitalWallet = 122,
            CancellationByDigitalWallet = 123,
            ReprintLastCoupon = 114,
            NormalCancellation = 200,
            FindPendingTransactionsByTerminal = 130
        }

        /// <summary>
        /// The command processor may be null, in which case ResumeTransaction answers no prompts
        /// and only collects fields.
        /// </summary>
        public CliSiTef(ITefCommandProcessor tefCommandProcessor)
        {
            if (!_configProvider.Get(_siTefConfig))
            {
                throw new InvalidOperationException("SiTef configuration must exist on this terminal");
            }

            _tefCommandProcessor = tefCommandProcessor;
        }

        public TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction> InitClient()
        {
            var response = new TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction>();
            // Returns an empty, successful response without calling the library when this config
            // was already set up.
            if (_lastConfigUsed != null && _lastConfigUsed.Equals(_siTefConfig))
            {
                return response;
            }

            var extraParams = BuildConfigurationExtraParams();
            var initClientResponse = _cliSiTefCaller.SetUpSiTefServer(_siTefConfig, extraParams);
            if (initClientResponse != 0)
            {
                return response
                    .AppendNewError("Ocorreu um erro ao iniciar o cliente SiTef")
                    .AppendNewLineError(
                        $"Retorno {initClientResponse}: {GetMessageForReturnCode(initClientResponse.ToString())}")
                    .Build();
            }

            // Recorded only after a zero result, so a failed setup is attempted again on the next
            // call.
            _lastConfigUsed = _siTefConfig;
            return response;
        }

        public TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction> InitTransaction(
            Entities.Brazil.TEF.TefGeneric.Transaction transaction)
        {
            // GetOperationId throws NotSupportedException for an unmapped operation before
            // anything reaches the library.
            return StartSiTefFunction(GetOperationId(transaction.Operation), transaction);
        }
        
        public TefFunctionResponse<(Entities.Brazil.TEF.TefGeneric.Transaction transaction, bool hasReceipt)> ResumeTransaction(
            Entities.Brazil.TEF.TefGeneric.Transaction transaction)
        {
            // The second tuple element is named isValid here but matches the declared hasReceipt
            // by position; it is true only on the success path.
            var response = new TefFunctionResponse<(Entities.Brazil.TEF.TefGeneric.Transaction transaction, bool isValid)>();
            // Once set, it makes the result a failure even if the library finally returns 0.
            string commandProcessingInternalError = null;
            // Passed by ref: the library fills it with prompt or field data, and its value on the
            // next call is the answer sent back.
            string stringBuffer = null;
            var continueOption = TransactionFlowOptions.ContinueTransaction;
            var resumeSiTefFunctionResponse = 0;

            do
            {
                try
                {
                    // continueOption carries the decision from the previous iteration, so an end
                    // or back-step chosen after a prompt reaches the library only on the following
                    // call.
                    resumeSiTefFunctionResponse = _cliSiTefCaller.ResumeSiTefFunction(out var command,
                        out var fieldType, out var minBufferSize, out var maxBufferSize, ref stringBuffer,
                        (int)continueOption);

                    // Fields are captured on every iteration, whether or not a command is pending.
                    FillTransactionDetails(transaction, fieldType, stringBuffer);

                    // A nonzero command is a prompt needing an answer; without a processor the
                    // code falls through and clears the buffer.
                    if (command != 0 && _tefCommandProcessor != null)
                    {
                        var commandResponse = ProcessSupportedCommands(transaction, command, fieldType, minBufferSize,
                            maxBufferSize, stringBuffer);

                        continueOption = GetContinueOptionByTefCommandStatus(commandResponse.Status);
                        if (commandResponse.Status is TefCommandStatus.CanceledByOperator or TefCommandStatus.Error)
                        {
                            // A cancel or error without a message is recorded as "-2", which
                            // GetMessageForErrorCode later turns into the operator-cancelled text.
                            commandProcessingInternalError = commandResponse.ErrorMessage ?? "-2";
                        }
                        else
                        {
                            // This answer is what the next ResumeSiTefFunction call sends to the
                            // server.
                            stringBuffer = commandResponse.ResponseToTefServer;
                        }

                        // In a do-while this jumps to the condition, so the loop still stops once
                        // the last result is not 10000.
                        continue;
                    }

                    // Cleared so the data just read is not sent back as an answer.
                    stringBuffer = null;
                }
                catch (Exception e)
                {
                    // An exception does not leave the loop directly: it records the message and
                    // asks the library to end; if ResumeSiTefFunction itself threw, the stored
                    // result keeps its previous value (0 before the first call), which ends the
                    // loop.
                    Utils.Log.Write(e);
                    commandProcessingInternalError = e.Message;
                    continueOption = TransactionFlowOptions.EndTransaction;
                    stringBuffer = null;
                }
            } while (ContinueToIterateOnResumeSiTefFunction(resumeSiTefFunctionResponse));

            // Null here means the library finished with 0 and nothing failed internally.
            var responseTefError = GetTefResponseIfTransactionFailed(transaction, resumeSiTefFunctionResponse,
                commandProcessingInternalError);

            if (responseTefError != null && !responseTefError.Success)
            {
                return responseTefError;
            }

            response.ResponseData =
                new ValueTuple<Entities.Brazil.TEF.TefGeneric.Transaction, bool>(transaction, true);

            return response;
        }

        public TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction> EndTransaction(
            Entities.Brazil.TEF.TefGeneric.Transaction transaction, bool confirm)
        {
            // Uses the current time as the transaction date, while Confirm and Reverse pass the
            // stored CreatedAt; Success mirrors confirm, so an unconfirmed finish reports failure.
            _cliSiTefCaller.FinishSiTefFunction(confirm, transaction.TefCounter, DateTime.Now, "[]");

            var returnToCaller = new TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction>
            {
                ResponseData = transaction,
                Success = confirm
            };
            return returnToCaller;
        }

        /// <summary>
        /// Finishes the authorized transaction at SiTef with confirmation, by its fiscal coupon
        /// number and date.
        /// </summary>
        public TefFunctionResponse Confirm(Entities.Brazil.Tef.TefTransactionDetail transaction)
        {
            // Reports success without reading anything back from the finish call.
            _cliSiTefCaller.FinishSiTefFunction(true, transaction.TefCounter, transaction.CreatedAt, "[]");
            return new TefFunctionResponse(true);
        }

        /// <summary>
        /// Finishes the authorized transaction at SiTef without confirmation, which undoes it.
        /// </summary>
        public TefFunctionResponse Reverse(Entities.Brazil.Tef.TefTransactionDetail transaction)
        {
            _cliSiTefCaller.FinishSiTefFunction(false, transaction.TefCounter, transaction.CreatedAt, "[]");
            return new TefFunctionResponse(true).AppendSuccessMessage("Transação TEF desfeita.");
        }

        /// <summary>
        /// Queries pending transactions for this terminal with a fresh transaction whose only set
        /// field is SessionDate. On a failed interactive run it marks that transaction for refund;
        /// otherwise it finishes unconfirmed and returns the pending count, if one was reported.
        /// </summary>
        public TefFunctionResponse<int> RefundPendingTransactions()
        {
            var response = new TefFunctionResponse<int>();

            var responseStartFunction =
                StartSiTefFunction((int)Function.FindPendingTransactionsByTerminal,
                    new Entities.Brazil.TEF.TefGeneric.Transaction() { SessionDate = DateTime.Now });

            // Merge copies the start failure into the int-typed response, so the caller sees the
            // same error messages.
            if (responseStartFunction is {Success: false})
            {
                return response.Merge(responseStartFunction);
            }

            var responseResumeTransaction = ResumeTransaction(responseStartFunction.ResponseData);
            var (transaction, isValid) = responseResumeTransaction.ResponseData;

            // Failures from GetTefResponseIfTransactionFailed always carry isValid false, so any
            // failed run goes to the pending manager.
            if (responseResumeTransaction is { Success: false } && !isValid)
            {
                Entities.Brazil.TEF.TefGeneric.PendingTefTransactionManager.GetInstance().SetPendingTransactionToBeRefunded(transaction);
                return response.Merge(responseResumeTransaction);
            }

            // Finished with confirm false, so the query itself is not confirmed at SiTef.
            EndTransaction(transaction, false);

            if (_quantityOfPendingTransactions.HasValue)
            {
                response.ResponseData = _quantityOfPendingTransactions.Value;
            }

            return response;
        }
         private TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction> StartSiTefFunction(int siTefFunctionId,
         Entities.Brazil.TEF.TefGeneric.Transaction transaction)
     {
         var returnToCaller = new TefFunctionResponse<Entities.Brazil.TEF.TefGeneric.Transaction>()
         {
             ResponseData = transaction
         };

         // Set on every started transaction, including the pending-transaction query.
         transaction.TefHouseName = "SiTef from Fiserv";

         var extParms = "[]";
         // Pix sale and Pix cancellation add the enabled digital wallets parameter; every other
         // function sends empty brackets.
         if (transaction.Operation is RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.Pix or RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.PixCancellation)
         {
             var entry = "027160110024";
             extParms = "{CarteirasDigitaisHabilitadas=" + entry + "}";
         }

         // The operator name is looked up by UserId in the global employee list and is null when
         // the list is missing or has no match.
         var startFunctionResponse = _cliSiTefCaller.StartSiTefFunction(siTefFunctionId, transaction.Amount,
             transaction.TefCounter, transaction.SessionDate,
             Utils.GlobalVars.GlobalListEmployee?.FirstOrDefault(e => e.Id == transaction.UserId)?.Name, extParms);

         // Only 10000 counts as a started interactive flow; any other result, including 0, becomes
         // an error, and -5 also sets TefServerIsDown.
         if (startFunctionResponse != 10000)
         {
             returnToCaller
                 .AppendNewError("Ocorreu um erro ao iniciar a transação:")
                 .AppendNewLineError(GetMessageForErrorCode(startFunctionResponse.ToString()))
                 .Build()
                 .TefServerIsDown = startFunctionResponse == -5;
         }

         return returnToCaller;
     }
     /// <summary>
     /// Looks the code up in _siTefCodeReturns; a missing key yields a default pair with a null
     /// Value. Example: "-40" gives the denial text; "-77" is unlisted and negative, giving the
     /// internal-error text; "7" gives "Negada pelo autorizador"; a non-numeric processor message
     /// is returned unchanged.
     /// </summary>
     private string GetMessageForErrorCode(string errorCode)
     {
         var possibleOption = _siTefCodeReturns.FirstOrDefault(x => x.Key == errorCode);
         if (possibleOption.Value == null)
         {
             if (!int.TryParse(errorCode, out var num))
             {
                 return errorCode;
             }

             return num > 0 ? "Negada pelo autorizador" : "Erros detectados internamente pela rotina.";
         }

         return possibleOption.Value;
     }
     
     /// <summary>
     /// Unlisted codes give "Erro desconhecido".
     /// </summary>
     private string GetMessageForReturnCode(string returnCode)
     {
         var possibleOption = _setUpSiTefServerReturns.FirstOrDefault(x => x.Key == returnCode);

         return possibleOption.Value ?? "Erro desconhecido";
     }

     private int GetOperationId(RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation operation)
     {
         return operation switch
         {
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.Debit => (int)Function.Debit,
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.Credit => (int)Function.Credit,
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.ReprintLast => (int)Function.ReprintLastCoupon,
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.CardCancellation => (int)Function.NormalCancellation,
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.Pix => (int)Function.SaleByDigitalWallet,
             RalnoRa.Entities.Brazil.TEF.TefGeneric.Operation.PixCancellation => (int)Function.CancellationByDigitalWallet,
             _ => throw new NotSupportedException($"Can't process {operation}")
         };
     }
     
     /// <summary>
     /// Builds the ParmsClient block keyed by the anonymous object's numbers. If ClientVat
     /// validates as a CNPJ, the CPFOrCNPJ value goes under key 1, otherwise under key 3; key 2
     /// holds the fixed software-house value. Sorting by key gives "[ParmsClient=1=doc;2=…]" or
     /// "[ParmsClient=2=…;3=doc]".
     /// </summary>
     private string BuildConfigurationExtraParams()
     {
         var t = new { CNPJEstabelecimento = 1, CNPJSoftwareHouse = 2, CPFEstabelecimento = 3, CPFSoftwareHouse = 4 };
         var cpfOrCnpj = RalnoRa.Utils.GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
         bool flag = RalnoRa.Utils.FunctionValidation.ValidateCNPJ(RalnoRa.Utils.SolroMex.ClientVat);
         var val = (from x in new Dictionary<int, string>
         {
             {
                 t.CNPJSoftwareHouse,
                 "00000000000000"
             },
             {
                 (!flag) ? t.CPFEstabelecimento : t.CNPJEstabelecimento,
                 cpfOrCnpj
             }
         }
         orderby x.Key
         select x).Select((KeyValuePair<int, string> p) => string.Format("{0}={1}", p.Key, p.Value));
         StringBuilder stringBuilder = new StringBuilder();
         stringBuilder.Append("[ParmsClient=" + string.Join(";", val) + "]");
         // The TLS section is appended, after a semicolon, only outside an attached debugger and
         // when a token is configured.
         if (!System.Diagnostics.Debugger.IsAttached && !string.IsNullOrWhiteSpace(this._siTefConfig.TLSToken))
         {
             stringBuilder.Append(";[TipoComunicacaoExterna=TLSGWP;TokenRegistro=" + this._siTefConfig.TLSToken + "]");
         }
         return stringBuilder.ToString();
     }
     
     /// <summary>
     /// True only for 10000, the code that asks for another ResumeSiTefFunction call.
     /// </summary>
     private bool ContinueToIterateOnResumeSiTefFunction(int resumeSiTefFunctionResponse)
     {
         const int resumeAfter = 10000;

         return resumeSiTefFunctionResponse == resumeAfter;
     }

     /// <summary>
     /// Wraps the current prompt and the library's buffer, field type and size limits for the
     /// processor, whose status and answer drive the next loop step.
     /// </summary>
     private TefCommandResponse ProcessSupportedCommands(
         RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction tefTransaction, int command, long fieldType,
         short minBufferSize, short maxBufferSize, string buffer)
     {
         var siTefCommand = new SiTefCommand(tefTransaction)
         {
             Command = command.ToString(),
             SiTefBuffer = buffer,
             FieldType = fieldType,
             MinBufferSize = minBufferSize,
             MaxBufferSize = maxBufferSize
         };

         return _tefCommandProcessor.ProcessCommand(siTefCommand);
     }

     /// <summary>
     /// Copies one returned field onto the transaction by reflection. Example: field 133 with
     /// "123456" sets TefNSU; field 160 with "42" sets TefCounter to 42; field 210 with "3" only
     /// stores 3 in _quantityOfPendingTransactions. Non-numeric text for 160 or 210 makes int.Parse
     /// throw, and ResumeTransaction's catch then ends the transaction.
     /// </summary>
     private void FillTransactionDetails(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction transaction, long fieldType,
         string buffer)
     {
         if (string.IsNullOrEmpty(buffer))
         {
             return;
         }

         // Evaluated before the property switch, so the local Func below can cast the already
         // parsed int.
         var finalBuffer = (SupportedFieldType)(int)fieldType switch
         {
             SupportedFieldType.CupomFiscal or SupportedFieldType.QuantityOfPendingTransactions =>
                 (object)int.Parse(buffer),
             _ => buffer
         };

         // The 210 arm runs Func for its side effect and returns null, so no property is set for
         // it.
         var propertyName = (SupportedFieldType)(int)fieldType switch
         {
             SupportedFieldType.ViaLoja => nameof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction.StoreCoupon),
             SupportedFieldType.ViaCliente => nameof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction.ClientCoupon),
             SupportedFieldType.SiTefNSU => nameof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction.TefNSU),
             SupportedFieldType.HostNSU => nameof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction.HostNSU),
             SupportedFieldType.CupomFiscal => nameof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction.TefCounter),
             SupportedFieldType.QuantityOfPendingTransactions => Func(),
             _ => (string)null
         };


         if (string.IsNullOrEmpty(propertyName))
         {
             return;
         }

         var transactionPropertyType = typeof(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction);
         // SetValue needs the property to accept the value's type: int for TefCounter and string
         // for the coupons and NSUs.
         var transactionPropertyInfo = transactionPropertyType.GetProperty(propertyName);
         transactionPropertyInfo.SetValue(transaction, finalBuffer);
         return;

         string Func()
         {
             _quantityOfPendingTransactions = (int)finalBuffer;

             return null;
         }
     }
     
     /// <summary>
     /// Cancel and error end the flow, a back-step request goes back, and every other status
     /// continues.
     /// </summary>
     private TransactionFlowOptions GetContinueOptionByTefCommandStatus(TefCommandStatus status)
     {
         return status switch
         {
             TefCommandStatus.CanceledByOperator or TefCommandStatus.Error => TransactionFlowOptions.EndTransaction,
             TefCommandStatus.ReturnToLastStep => TransactionFlowOptions.BackToLastStep,
             _ => TransactionFlowOptions.ContinueTransaction
         };
     }
     
     private TefFunctionResponse<(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction transaction, bool isValid)>
         GetTefResponseIfTransactionFailed(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction currentTransaction,
             int resumeSiTefFunctionResponse, string commandProcessingInternalError)
     {
         // Returns null when the result is 0 and no internal error was recorded, which the caller
         // treats as success. Any other outcome becomes an error with isValid false.
         if (resumeSiTefFunctionResponse != 0 || commandProcessingInternalError != null)
         {
             // The internal error message takes precedence over the numeric code, and
             // TefServerIsDown is set only for -5.
             return new TefFunctionResponse<(RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction transaction, bool isValid)>
                 {
                     ResponseData = new ValueTuple<RalnoRa.Entities.Brazil.TEF.TefGeneric.Transaction, bool>
                         (currentTransaction, false),
                     TefServerIsDown = resumeSiTefFunctionResponse == -5
                 }
                 .AppendNewError("Ocorreu um erro ao efetuar a transação:")
                 .AppendNewLineError(
                     GetMessageForErrorCode(commandProcessingInternalError ?? resumeSiTefFunctionResponse.ToString()))
                 .Build();
         }
         return null;
     }
    }
}
