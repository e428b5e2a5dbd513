/*
 * Turns the text received from XD clients into command objects and builds the response strings
 * sent back. Input is split on '#' with empty entries dropped, and the upper-cased first field
 * picks a parser. Each parser checks an exact field count and then reads fields by position; any
 * failure is logged and yields null. Because empty fields vanish, one empty field shifts every
 * later field and the count check then fails. Each protocol token is kept both with and without
 * its '#' wrappers, and the stripped form is what the switch compares.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal.Commands
{
    internal static class CommandParserAndCreator
    {
        #region Commands

        public const string CommandCancelOperation = "#!#";

        public const string CommandCharge = "#C#";
        public const string CommandChargeStripped = "C";

        private const string _commandDispenseStripped = "P";

        public const string CommandInitialize = "#I#";
        public const string CommandInitializeStripped = "I";

        public const string CommandExit = "#E#";
        public const string CommandExitStripped = "E";

        public const string CommandPaymentCurrentInsertedValue = "#Q#";
        public const string CommandPaymentEnd = "#J#";

        /// <summary>
        /// Built from the stripped constant so the two strings always agree; a C# const may refer
        /// to another const declared later in the class.
        /// </summary>
        public const string CommandServerConfigurationGet = "#" + CommandServerConfigurationGetStripped + "#";
        public const string CommandServerConfigurationGetStripped = "XD:CONFIGGET";

        public const string CommandServerConfigurationSave = "#" + CommandServerConfigurationSaveStripped + "#";
        public const string CommandServerConfigurationSaveStripped = "XD:CONFIGSAVE";

        /// <summary>
        /// Client-facing token for cancelling a running charge, separate from the device-level #!#.
        /// </summary>
        public const string CommandCancelPayment = "#XD:!#";
        private const string _commandCancelPaymentStripped = "XD:!";
        #endregion

        #region Responses
        /// <summary>
        /// Invalid request: the command could not be parsed or failed validation.
        /// </summary>
        public const string ResponseErrorBadData = "#ER:BAD_DATA#";

        /// <summary>
        /// Payment failed. Different reasons, cashbox error, timeout, transaction error, etc
        /// </summary>
        public const string ResponseErrorGeneric = "#ER:GENERIC#";
        public const string ResponseErrorGenericStripped = "ER:GENERIC";

        /// <summary>
        /// Success code in case of the query was processed successfully 
        /// </summary>
        public const string ResponseSuccessCode = "#0#";

        public const string ResponseWarningCancel = "#WR:CANCEL#";
        public const string ResponseWarningCancelStripped = "WR:CANCEL";

        public const string ResponseWarningUniqueIdNotFound = "#WR:UNIQUE_ID_NOT_FOUND#";

        #endregion

        /// <summary>
        /// Example: an exchange of 350 gives #P#350#0#0#0#, which by the #P# layout sets
        /// screen-on-top, second screen and coins-only all to 0.
        /// </summary>
        internal static string CreateCommandDispense(int exchange)
        {
            return $"#{_commandDispenseStripped}#{exchange}#0#0#0#";
        }
        /// <summary>
        /// Uses the charge-response layout with WR:CANCEL as the code, so (1000, 250, 0, 0) gives
        /// #WR:CANCEL#1000#250#0#0#.
        /// </summary>
        internal static string CreateCancelResponse(int amountInsertedByCustomer, int amountDispensed, int amountManuallyInserted, int exchangeAmountAdded)
        {
            return CreateChargeResponse(amountInsertedByCustomer, amountDispensed, amountManuallyInserted, exchangeAmountAdded, ResponseWarningCancelStripped);
        }

        /// <summary>
        /// The code is passed without its '#' wrappers and the four amounts follow in parameter
        /// order; for example, code 0 with (1000, 250, 0, 0) gives #0#1000#250#0#0#.
        /// </summary>
        internal static string CreateChargeResponse(int amountInsertedByCustomer, int amountDispensed, int amountManuallyInserted, int exchangeAmountAdded, string responseCodeStripped)
        {
            return $"#{responseCodeStripped}#{amountInsertedByCustomer}#{amountDispensed}#{amountManuallyInserted}#{exchangeAmountAdded}#";
        }

        /// <summary>
        /// Requires exactly four non-empty fields. The constructor takes unique ID, hash, nonce, so
        /// indices 1, 3 and 2 are passed in that order. Example: #XD:!#U7#N1#H9# gives UniqueId U7,
        /// NOnce N1 and ApiKeyHash H9.
        /// </summary>
        private static CashlogyTransactionCancelCommand TryParseCancelPaymentCommand(string command)
        {
            // #XD:!#[UniqueId]#[NONCE]#[ApiKeyHash]#
            try
            {
                var parts = command.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 4)
                {
                    XDLogger.Error("Cancel Payment command does not contain enough fields: " + command);
                    return null;
                }
                return new CashlogyTransactionCancelCommand(parts[1].Trim(), parts[3].Trim(), parts[2].Trim());
            }
            catch (Exception ex)
            {
                XDLogger.Error(ex, "Failed to parse command: " + command);
            }
            return null;
        }

        /// <summary>
        /// Receives fields that are already split, so the leading C is parts[0] and 14 values
        /// follow, 15 in all. It has no try block of its own and relies on TryParseCommand to catch
        /// exceptions. Example: an empty TILL field leaves only 14 parts, so the request is
        /// rejected.
        /// </summary>
        private static CashlogyChargeCommand TryParseChargeCommand(string[] parts)
        {
            // #C#OPERATION#TILL#AMOUNT#COPY#X#Y#SHOW_ACCEPT#ACCEPT_PARTIAL#VISIBLE#SHOW_CASHBOX_MANUAL_CENT_INPUT#SHOW_MANUAL_DEPOSIT#UNIQUE_ID#NONCE#DIGEST#
            if (parts.Length != 15)
            {
                XDLogger.Error("Charge code does not contain enough fields: #" + string.Join("#", parts));
                return null;
            }
            var chargeTransaction = new CashlogyChargeCommand()
            {
                OperationId = parts[1].Trim(),
                TillCode = parts[2].Trim(),
                AmountInCents = parts[3].ParseIntOrDefault(),
                ShowSecondScreen = parts[4].ParseIntOrDefault().ToBool(),
                SecondScreenXTwips = parts[5].ParseIntOrDefault(),
                SecondScreenYTwips = parts[6].ParseIntOrDefault(),
                ShowAcceptButton = parts[7].ParseIntOrDefault().ToBool(),
                AcceptPartialCharging = parts[8].ParseIntOrDefault().ToBool(),
                ScreenOnTop = parts[9].ParseIntOrDefault().ToBool(),
                ShowCashboxManualCentInput = parts[10].ParseIntOrDefault().ToBool(),
                ShowManualDepositButton = parts[11].ParseIntOrDefault().ToBool(),
                UniqueId = parts[12].Trim(),
                NOnce = parts[13].Trim(),
                ApiKeyHash = parts[14].Trim(),
            };
            // Captures the device string now that every field has been assigned.
            chargeTransaction.SetRawCommand();
            return chargeTransaction;
        }

        /// <summary>
        /// Re-splits the full text and requires exactly eight fields. Unique ID, hash and nonce are
        /// passed from indices 5, 7 and 6 to match the constructor order.
        /// </summary>
        private static CashlogyDispenseCommand TryParseDispenseCommand(string dispenseCode)
        {
            // #P#AMOUNT#VISIBLE#COPY#ONLY_COINS#UNIQUE_ID#NONCE#DIGEST#
            try
            {
                var parts = dispenseCode.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 8)
                {
                    XDLogger.Error("Dispense code does not contain enough fields: " + dispenseCode);
                    return null;
                }
                var dispenseTransaction = new CashlogyDispenseCommand(parts[5].Trim(), parts[7].Trim(), parts[6].Trim())
                {
                    AmountInCents = parts[1].ParseIntOrDefault(),
                    ScreenOnTop = parts[2].ParseIntOrDefault().ToBool(),
                    ShowSecondScreen = parts[3].ParseIntOrDefault().ToBool(),
                    OnlyDispenseCoins = parts[4].ParseIntOrDefault().ToBool(),
                };
                dispenseTransaction.SetRawCommand();

                return dispenseTransaction;
            }
            catch (Exception ex)
            {
                XDLogger.Error(ex, "Failed to parse dispense request: " + dispenseCode);
            }
            return null;
        }

        /// <summary>
        /// Dispatch is case-insensitive: #c#... is parsed as a charge, although a raw command keeps
        /// its original text. Input that is empty or consists only of '#' gives no parts, so
        /// parts[0] throws, the exception is logged and null is returned. An unrecognised first
        /// field falls through to a plain raw command with no authentication checks.
        /// </summary>
        internal static CashlogyCommandBase TryParseCommand(string command)
        {
            try
            {
                var parts = command.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                // #C#OPERATION#TILL#AMOUNT#COPY#X#Y#SHOW_ACCEPT#ACCEPT_PARTIAL#VISIBLE#SHOW_CASHBOX_MANUAL_CENT_INPUT#SHOW_MANUAL_DEPOSIT#UNIQUE_ID#NONCE#DIGEST#
                // #P#AMOUNT#VISIBLE#COPY#ONLY_COINS#UNIQUE_ID#NONCE#DIGEST#
                // #I#
                // #{_commandCancelPaymentStripped}#[UniqueId]#[NONCE]#[ApiKeyHash]#
                // #XD:CONFIGGET#[NONCE]#[ApiKeyHash]#
                // #XD:CONFIGSAVE#[NONCE]#[ApiKeyHash]#[data(base64)]
                // Parse command
                return parts[0].ToUpperInvariant() switch
                {
                    CommandChargeStripped => TryParseChargeCommand(parts),
                    _commandDispenseStripped => TryParseDispenseCommand(command),
                    _commandCancelPaymentStripped => TryParseCancelPaymentCommand(command),
                    CommandServerConfigurationGetStripped => TryParseGetServerConfigurationCommand(command),
                    CommandServerConfigurationSaveStripped => TryParseSaveServerConfigurationCommand(command),
                    CommandInitializeStripped => new CashlogyRawCommand(command, CashlogyCommandType.Initialize),
                    CommandExitStripped => new CashlogyRawCommand(command, CashlogyCommandType.Exit),
                    _ => new CashlogyRawCommand(command),
                };
            }
            catch (Exception ex)
            {
                XDLogger.Error(ex, "Failed to parse command: " + command);
            }
            return null;
        }

        /// <summary>
        /// Requires exactly the tag, a nonce and a hash. The result is a plain base command that
        /// needs an API key but no unique ID.
        /// </summary>
        internal static CashlogyCommandBase TryParseGetServerConfigurationCommand(string request)
        {
            //#XD:CONFIGGET#[NONCE]#[ApiKeyHash]#
            var parts = request.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                XDLogger.Error("Server configuration save command does not contain enough fields: " + request);
                return null;
            }
            return new CashlogyCommandBase(CashlogyCommandType.GetServerConfiguration, true, false)
            {
                ApiKeyHash = parts[2],
                NOnce = parts[1],
            };

        }
        /// <summary>
        /// Splits into at most four pieces so the base64 payload, the last piece, stays whole. The
        /// payload is decoded to UTF-8 text and deserialized from JSON with Newtonsoft. Invalid
        /// base64 or JSON throws inside the try, so the method returns null.
        /// </summary>
        internal static CashlogySaveServerConfigurationCommand TryParseSaveServerConfigurationCommand(string request)
        {
            //#XD:CONFIGSAVE#[NONCE]#[ApiKeyHash]#[data(base64)]
            const int maxParts = 3;
            var parts = request.Split(new[] { '#' }, maxParts + 1, StringSplitOptions.RemoveEmptyEntries); // we need to split only to 4 parts -> Last one must remain unparsed for deserialization.
            if (parts.Length != maxParts + 1)
            {
                XDLogger.Error("Server configuration save command does not contain enough fields: " + request);
                return null;
            }
            int xdConfigServerDataStripped = maxParts;// strippedInfo NOT dropped -> thus it the index of this element in variable parts is maxParts (3)            
            CashlogyMultiTerminalServerConfig serverConfig = null;
            try
            {
                serverConfig = JsonConvert.DeserializeObject<CashlogyMultiTerminalServerConfig>(Encoding.UTF8.GetString(Convert.FromBase64String(parts[xdConfigServerDataStripped])));
            }
            catch (Exception ex)
            {
                XDLogger.Error(ex, "Failed to deserialize server configuration: " + parts[xdConfigServerDataStripped]);
                return null;
            }
            // Constructor order is config, then hash from parts[2], then nonce from parts[1].
            return new(serverConfig, parts[2], parts[1]);

        }

        /// <summary>
        /// The success code is followed directly by the base64 of the UTF-8 serialized config, with
        /// no closing '#'. This matches the payload encoding the save command expects.
        /// </summary>
        internal static string CreateServerConfigurationResponse(CashlogyMultiTerminalServerConfig config)
        {
            return $"{ResponseSuccessCode}{Convert.ToBase64String(Encoding.UTF8.GetBytes(config.Serialize()))}";
        }
    }

}
