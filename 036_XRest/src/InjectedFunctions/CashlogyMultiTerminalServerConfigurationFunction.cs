/*
 * Registers function "CASHLOGYMT", which edits the settings stored on a Cashlogy multi-terminal
 * server. ShowConfig reads the local IP and Port through ConfigProvider and loads the server
 * settings by blocking on an async call. It then shows a dialog with the currency mask, the
 * main-window flag, and a second-monitor group holding a show flag and X and Y positions. On
 * confirmation it copies the values back and saves them to the same server. A failed load, a
 * failed save and any exception each produce a message. The properties put no conditions on
 * loading or execution.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(47284)]
    class CashlogyMultiTerminalServerConfigurationFunction : XDFunction
    {
        /// <summary>
        /// Inserted into message 38744 when the server returns no settings.
        /// </summary>
        static readonly string _driverDescription = "Cashlogy Multi";

        CashlogyMultiTerminalServerConfigurationFunctionProperties _properties;

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            try
            {
                ShowConfig();
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.ToString(), Language.Translate(47284), MessageButton.Ok, MessageImage.Error);
            }
        }

        public string GetFunctionName()
        {
            return "CASHLOGYMT";
        }

        public FunctionProperties GetFunctionProperties()
        {
            return _properties ?? (_properties = new CashlogyMultiTerminalServerConfigurationFunctionProperties());
        }

        void ShowConfig()
        {
            try
            {
                var config = new CashlogyMultiTerminalConfig();
                var provider = new ConfigProvider();
                // config is passed to provider.Get before its IP and Port are read. The same IP
                // and Port are used for both the load and the save below.
                provider.Get(config);

                // GetAwaiter().GetResult() blocks the calling thread until the load ends. A fault
                // in the task is rethrown as its own exception rather than as an
                // AggregateException, so the catch below shows it.
                var settings = CashlogyMultiTerminal.LoadServerConfigAsync(config.IP, config.Port).GetAwaiter().GetResult();

                // With no settings there is nothing to edit, so the dialog is never shown.
                if (settings == null)
                {
                    MessageDispatcher.Show(Language.Translate(38744, _driverDescription), Language.Translate(47284), MessageButton.Ok, MessageImage.Error);
                    return;
                }

                var control_CurrencyMask = new RequestItem<string>(Language.Translate(311) + ":", settings.CurrencyMask)
                {
                    CaptionPosition = LabelPosition.Left,
                };

                var control_ShowCashlogyMainWindow = new RequestItem<bool>(Language.Translate(38113) + " Cashlogy", settings.ShowCashlogyMainWindow)
                {
                    CaptionPosition = LabelPosition.Left,
                };

                var control_ShowSecondScreen = new RequestItem<bool>(Language.Translate(35544), settings.ShowSecondScreen)
                {
                    CaptionPosition = LabelPosition.Left,
                };

                // The caption is built from two translation codes; the ?? "" stops a null caption
                // from reaching the control.
                var control_SecondScreenStartX = new RequestItem<int>(Language.Translate(47308, 30279) ?? "", settings.SecondScreenX)
                {
                    CaptionPosition = LabelPosition.Left,
                };

                var control_SecondScreenStartY = new RequestItem<int>(Language.Translate(47308, 30281) ?? "", settings.SecondScreenY)
                {
                    CaptionPosition = LabelPosition.Left,
                };

                // The show flag and both coordinates are stacked vertically in one group that
                // cannot be switched on or off as a whole.
                var itemGroup_Second_Monitor = new RequestItemGroup(Language.Translate(20494))
                {
                    Orientation = ItemGroupOrientation.Vertical,
                    AllowGroupActivation = false,
                    Content = new List<BaseRequestItem> { control_ShowSecondScreen, control_SecondScreenStartX, control_SecondScreenStartY }
                };

                // Rejects negative coordinates and names the one that failed. Example: X = -10
                // shows the X message and returns false before Y is checked; X = 0 and Y = 0 pass.
                var validator = new RequestItemValidator((a) =>
                {
                    if (control_SecondScreenStartX.Value < 0)
                    {
                        MessageDispatcher.Show(Language.Translate(47158, 30279, 42753));
                        return false;
                    }

                    if (control_SecondScreenStartY.Value < 0)
                    {
                        MessageDispatcher.Show(Language.Translate(47158, 30281, 42753));
                        return false;
                    }

                    return true;
                });

                // Values are copied back only when RequestData returns true; cancelling leaves the
                // server untouched.
                if (MessageDispatcher.RequestData(Language.Translate(47284), 450, 0, control_CurrencyMask, control_ShowCashlogyMainWindow, itemGroup_Second_Monitor, validator))
                {
                    // A null mask from the control is stored as an empty string.
                    settings.CurrencyMask = control_CurrencyMask.Value ?? string.Empty;
                    settings.ShowCashlogyMainWindow = control_ShowCashlogyMainWindow.Value;
                    settings.SecondScreenX = control_SecondScreenStartX.Value;
                    settings.SecondScreenY = control_SecondScreenStartY.Value;
                    settings.ShowSecondScreen = control_ShowSecondScreen.Value;

                    // A false result from the save shows a warning, and the edited settings are
                    // not retried.
                    if (!CashlogyMultiTerminal.SaveServerConfigAsync(config.IP, config.Port, settings).GetAwaiter().GetResult())
                    {
                        MessageDispatcher.Show(Language.Translate(34565), Constant.ApplicationName, MessageButton.Ok, MessageImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.ToString(), Language.Translate(47284), MessageButton.Ok, MessageImage.Error);
            }
        }
    }

    class CashlogyMultiTerminalServerConfigurationFunctionProperties : FunctionProperties
    {
        string _unableToExecuteMessage;

        public override string UnableToExecuteMessage => _unableToExecuteMessage;

        public override bool CanBeLoaded()
        {
            return true;
        }

        public override bool CanExecute()
        {
            // CanExecute returns true after clearing the message, so UnableToExecuteMessage is
            // empty after it runs.
            _unableToExecuteMessage = string.Empty;

            return true;
        }
    }
}
