using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// Carries out the interactive steps CliSiTef asks for while a transaction runs, through the
    /// program's message dispatcher: messages for the operator and the customer go to the waiting
    /// dialog (when one is given), questions, menus and values are asked in dialogs. The steps
    /// follow the CliSiTef library's command codes (the "next command" of its resume call):
    /// 1-3 show a message (operator, customer, both), 4 sets the title of the next menu or
    /// question, 11-13 clear those messages, 14 and 16 clear the header, 15 shows one,
    /// 20 asks yes or no ("0" yes, "1" no), 21 offers a menu ("1:Credit;2:Debit;"), 22 shows a
    /// message to acknowledge, 23 lets the operator give up while the pinpad waits,
    /// 29-35 and 41 ask for a value (text, cheque, amount, barcode, masked field).
    /// </summary>
    public class SiTefCommandProcessor : ITefCommandProcessor
    {
        private const string Caption = "TEF";

        private readonly WaitingNotifier _waitingNotifier;
        private string _title;

        public SiTefCommandProcessor() : this(null)
        {
        }

        public SiTefCommandProcessor(WaitingNotifier waitingNotifier)
        {
            _waitingNotifier = waitingNotifier;
        }

        public TefCommandResponse ProcessCommand<T>(T tefCommand) where T : TefCommand
        {
            var siTefCommand = tefCommand as SiTefCommand;
            if (siTefCommand == null || !int.TryParse(siTefCommand.Command, out int command))
            {
                return Respond(TefCommandStatus.NotSupported);
            }

            string buffer = siTefCommand.SiTefBuffer ?? string.Empty;
            switch (command)
            {
                case 1:
                case 2:
                case 3:
                    _waitingNotifier?.ChangeWaitingMessage(buffer.Trim());
                    return Respond(TefCommandStatus.Processed);
                case 4:
                    _title = buffer.Trim();
                    return Respond(TefCommandStatus.Processed);
                case 11:
                case 12:
                case 13:
                    _waitingNotifier?.ChangeWaitingMessage(string.Empty);
                    return Respond(TefCommandStatus.Processed);
                case 14:
                case 16:
                    _title = null;
                    return Respond(TefCommandStatus.Processed);
                case 15:
                    _waitingNotifier?.ChangeTitleMessage(buffer.Trim());
                    return Respond(TefCommandStatus.Processed);
                case 20:
                    return AskYesNo(buffer);
                case 21:
                    return AskMenu(buffer);
                case 22:
                    MessageDispatcher.Show(buffer.Trim(), TakeTitle(), MessageButton.OK, MessageImage.Information);
                    return Respond(TefCommandStatus.Processed);
                case 23:
                    return OperatorGaveUp() ? Respond(TefCommandStatus.CanceledByOperator) : Respond(TefCommandStatus.Processed);
                case 29:
                case 30:
                case 31:
                case 34:
                case 35:
                case 41:
                    return AskValue(siTefCommand, command == 34);
                default:
                    return Respond(TefCommandStatus.NotSupported);
            }
        }

        private TefCommandResponse AskYesNo(string question)
        {
            MessageResult answer = MessageDispatcher.Show(question.Trim(), TakeTitle(), MessageButton.YesNo, MessageImage.Question);
            return Respond(TefCommandStatus.Processed, answer == MessageResult.Yes ? "0" : "1");
        }

        /// <summary>
        /// The menu's options come as "key:text" separated by ';'; the key of the option chosen
        /// goes back. Closing the menu gives the transaction up.
        /// </summary>
        private TefCommandResponse AskMenu(string menu)
        {
            List<MessageOption> options = ParseMenu(menu)
                .Select(x => new MessageOption(null, x.Value, x.Value) { Tag = x.Key })
                .ToList();
            if (options.Count == 0)
            {
                return Respond(TefCommandStatus.Error, error: "Menu TEF sem opções");
            }

            MessageOption chosen = MessageDispatcher.ShowOptionsMessage(true, TakeTitle(), Caption, string.Empty, options);
            return chosen == null
                ? Respond(TefCommandStatus.CanceledByOperator)
                : Respond(TefCommandStatus.Processed, (string)chosen.Tag);
        }

        /// <summary>
        /// The options of a menu buffer, in order: "1:Crédito;2:Débito;" gives (1, Crédito),
        /// (2, Débito). Entries without a key are left out.
        /// </summary>
        public static List<KeyValuePair<string, string>> ParseMenu(string menu)
        {
            var options = new List<KeyValuePair<string, string>>();
            foreach (string entry in (menu ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = entry.IndexOf(':');
                if (separator <= 0)
                {
                    continue;
                }

                options.Add(new KeyValuePair<string, string>(entry.Substring(0, separator).Trim(), entry.Substring(separator + 1).Trim()));
            }

            return options;
        }

        /// <summary>
        /// Asks for the value SiTef wants, within the lengths it gives; an amount goes back with
        /// two decimals and no separator (12,34 as "1234"), as CliSiTef reads amounts.
        /// </summary>
        private TefCommandResponse AskValue(SiTefCommand command, bool isAmount)
        {
            string title = TakeTitle();
            string prompt = string.IsNullOrWhiteSpace(command.SiTefBuffer) ? title : command.SiTefBuffer.Trim();
            while (true)
            {
                var item = new RequestItem<string>(prompt, string.Empty);
                if (!MessageDispatcher.RequestData(title, item))
                {
                    return Respond(TefCommandStatus.CanceledByOperator);
                }

                string value = (item.Value ?? string.Empty).Trim();
                if (isAmount)
                {
                    if (!StringUtils.TryGetDecimal(value, out decimal amount) || amount < 0)
                    {
                        MessageDispatcher.Show("Valor inválido", Caption, MessageButton.OK, MessageImage.Warning);
                        continue;
                    }

                    value = Math.Round(amount * 100, 0, MidpointRounding.AwayFromZero).ToString("0");
                }

                if (!IsWithinLength(value, command.MinBufferSize, command.MaxBufferSize))
                {
                    MessageDispatcher.Show($"O valor deve ter entre {command.MinBufferSize} e {command.MaxBufferSize} caracteres", Caption, MessageButton.OK, MessageImage.Warning);
                    continue;
                }

                return Respond(TefCommandStatus.Processed, value);
            }
        }

        /// <summary>
        /// A value fits when it has at least min and at most max characters (a limit of 0 or less
        /// is no limit).
        /// </summary>
        public static bool IsWithinLength(string value, int min, int max)
        {
            int length = (value ?? string.Empty).Length;
            return (min <= 0 || length >= min) && (max <= 0 || length <= max);
        }

        private bool OperatorGaveUp()
        {
            return _waitingNotifier?.Cts != null && _waitingNotifier.Cts.IsCancellationRequested;
        }

        private string TakeTitle()
        {
            string title = string.IsNullOrWhiteSpace(_title) ? Caption : _title;
            _title = null;
            return title;
        }

        private static TefCommandResponse Respond(TefCommandStatus status, string response = null, string error = null)
        {
            return new TefCommandResponse { Status = status, ResponseToTefServer = response, ErrorMessage = error };
        }
    }
}
