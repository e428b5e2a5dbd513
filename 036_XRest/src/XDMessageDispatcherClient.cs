/*
 * Implements the application's message dispatcher and waiting-dialog interfaces on top of GTK.
 * Each public method hands its dialog work to WidgetUtil.Invoke on the currently active window.
 * Most blocking calls then pump pending GTK events in a loop until a local flag or result, set
 * inside that delegate, shows the dialog has finished. The Show overloads all funnel into
 * ShowWithNoDefault and substitute a default when it yields NoResponse. The waiting-dialog methods
 * instead return a CancellationTokenSource or notifier whose cancellation closes the dialog, and
 * several list and hyperlink variants only write a log line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Framework;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using XRest.UI_Forms;

namespace XRest {
    /// <summary>
    /// Holds no fields; each method reads the active window afresh, so dialogs open over whatever
    /// window is active at call time.
    /// </summary>
    public class XDMessageDispatcherClient: IMessageDispatcher, IExtendedWaitingDialog {
        /// <summary>
        /// Builds a Settings entry per column, with the field type resolved against T, and shows an
        /// 800 by 600 QuickListSearchUI over the active window. It returns whatever item
        /// GetSelectedItem gave back.
        /// </summary>
        public T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class {
            List<Settings> columnsSetting = new List<Settings>();
            foreach (Column c in columns) {
                Settings s = new Settings(c.FieldName, c.FieldCaption, c.GetColumnFieldType(typeof(T)), c.Visible);
                s.Caption = c.FieldCaption;
                // A width of zero or less keeps the Settings defaults; a positive width becomes a
                // fixed width when FixedWidth is set, otherwise an upper bound.
                if (c.Width > 0) {
                    if (c.FixedWidth) {
                        s.FixedWidth = (int)c.Width;
                    } else {
                        s.MaxWidth = (int)c.Width;
                    }
                }
                columnsSetting.Add(s);
            }

            // Both locals are captured by the delegate below; the waiting loop reads dialogOpen to
            // know when selectedItem has been written.
            T selectedItem = default;
            var dialogOpen = true;
            var parentWin = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(parentWin, () => {
                var ui = new QuickListSearchUI<T>(parentWin, list, QuickSearchTypes.AmEnterprises,
                                       800, 600, columnsSetting);
                selectedItem = ui.GetSelectedItem();
                dialogOpen = false;
            });
            // The loop ends once the pick list has returned, so a pick list that yields null
            // returns null.
            while (dialogOpen) {
                ForceGtkEventsToCatchUp();
            }
            return selectedItem;
        }
        
        /// <summary>
        /// Wraps the parameters in a dictionary keyed by position, so three values become item0,
        /// item1 and item2. The dictionary is passed by reference to DataRequestUI, and the method
        /// returns the bool that Request gave.
        /// </summary>
        public bool RequestData(string title, int width, int height, params BaseRequestItem[] values) {
            var valuesDic = new Dictionary<string, BaseRequestItem>();
            for (int i = 0; i < values.Length; i++) {
                valuesDic.Add("item" + i, values[i]);
            }

            // Null marks that the dialog has not answered yet; the loop below pumps GTK events
            // until the delegate assigns a value, which the final cast relies on.
            bool? result = null;
            WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), () => {
                var ui = new DataRequestUI();
                result = ui.Request(title, width, height, ref valuesDic);
                return;
            });
            while (result == null) {
                ForceGtkEventsToCatchUp();
            }
            return (bool)result;
        }
        
        /// <summary>
        /// Shows an information box captioned with the application name; Ok maps to OK and any
        /// other response to Cancel.
        /// </summary>
        public MessageResult Show(string messageBoxText) {
            var result = MessageResult.NoResponse;
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => {
                var r = MessageDG.ShowInfo(tmpActive, Constant.ApplicationName, messageBoxText);
                if (r == MessageDG.MessageResponse.Ok) {
                    result = MessageResult.OK;
                } else {
                    result = MessageResult.Cancel;
                }
            });
            // Any response from ShowInfo sets the result and ends this loop.
            while (result == MessageResult.NoResponse) {
                ForceGtkEventsToCatchUp();
            }
            return result;
        }

        /// <summary>
        /// Same mapping as the one-argument overload, but with a caption chosen by the caller.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption) {
            var result = MessageResult.NoResponse;
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => {
                var r = MessageDG.ShowInfo(tmpActive, caption, messageBoxText);
                if (r == MessageDG.MessageResponse.Ok) {
                    result = MessageResult.OK;
                } else {
                    result = MessageResult.Cancel;
                }
            });
            while (result == MessageResult.NoResponse) {
                ForceGtkEventsToCatchUp();
            }
            return result;
        }

        /// <summary>
        /// Always uses the Information icon and falls back to OK when ShowWithNoDefault returns
        /// NoResponse, as it does for a button value none of its switch cases handles.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button) {
            
            var defaultResponse = MessageResult.OK;
            
            var result = this.ShowWithNoDefault(messageBoxText, caption, button, MessageImage.Information);
            if (result != MessageResult.NoResponse) {
                return result;
            }
            
            return defaultResponse;
        }

        /// <summary>
        /// Falls back to OK on NoResponse, for example OK or OKCancel combined with an icon other
        /// than Warning, Error or Information.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon) {
            
            var defaultResponse = MessageResult.OK;
            
            var result = this.ShowWithNoDefault(messageBoxText, caption, button, icon);
            if (result != MessageResult.NoResponse) {
                return result;
            }

            return defaultResponse;
        }

        /// <summary>
        /// Like the overload above, but the caller chooses the value returned for NoResponse.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult) {

            var result = this.ShowWithNoDefault(messageBoxText, caption, button, icon);
            if (result != MessageResult.NoResponse) {
                return result;
            }

            return defaultResult;
        }
        
        /// <summary>
        /// Picks the MessageDG call from button and icon. OK and OKCancel both use the
        /// single-response Info, Exclamation or Error box, mapping Ok to OK and anything else to
        /// Cancel. YesNo and YesNoCancel use the question boxes and ignore the icon.
        /// </summary>
        private MessageResult ShowWithNoDefault(string messageBoxText, string caption, MessageButton button, MessageImage icon) {
            var result = MessageResult.NoResponse;
            var tmpWindow = WidgetUtil.GetActiveWindow();
            // Set in the finally block so the flag is raised even if the dialog call throws;
            // result then stays NoResponse.
            var dialogDone = false;
            WidgetUtil.Invoke(tmpWindow, () => {
                try {
                switch (button) {
                    case MessageButton.OK:
                        switch (icon) {
                            case MessageImage.Warning:
                                var r = MessageDG.ShowExclamation(tmpWindow, caption, messageBoxText);
                                if (r == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;

                            case MessageImage.Error:
                                var r2 = MessageDG.ShowError(tmpWindow, caption, messageBoxText);
                                if (r2 == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;

                            case MessageImage.Information:
                                var r3 = MessageDG.ShowInfo(tmpWindow, caption, messageBoxText);
                                if (r3 == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;
                        }
                        break;

                    case MessageButton.OKCancel:
                        switch (icon) {
                            case MessageImage.Warning:
                                var r = MessageDG.ShowExclamation(tmpWindow, caption, messageBoxText);
                                if (r == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;

                            case MessageImage.Error:
                                var r2 = MessageDG.ShowError(tmpWindow, caption, messageBoxText);
                                if (r2 == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;

                            case MessageImage.Information:
                                var r3 = MessageDG.ShowInfo(tmpWindow, caption, messageBoxText);
                                if (r3 == MessageDG.MessageResponse.Ok) {
                                    result = MessageResult.OK;
                                } else {
                                    result = MessageResult.Cancel;
                                }
                                return;
                        }
                        break;

                    case MessageButton.YesNo:
                        if (MessageDG.ShowQuestionYesNo(tmpWindow, caption, messageBoxText) == MessageDG.MessageResponse.Yes) {
                            result = MessageResult.Yes;
                        } else {
                            result = MessageResult.No;
                        }
                        break;

                    case MessageButton.YesNoCancel:
                        // Any response other than Yes or No is reported as Cancel.
                        var response = MessageDG.ShowQuestionYesNoCancel(tmpWindow, caption, messageBoxText);
                        if (response == MessageDG.MessageResponse.Yes) {
                            result = MessageResult.Yes;
                        } else if (response == MessageDG.MessageResponse.No) {
                            result = MessageResult.No;
                        } else {
                            result = MessageResult.Cancel;
                        }
                        break;
                }
                } finally {
                    dialogDone = true;
                }
            });
            // The loop ends once the dialog code has run. A combination that sets no result
            // returns NoResponse.
            while (!dialogDone) {
                ForceGtkEventsToCatchUp();
            }
            return result;
        }

        /// <summary>
        /// This overload and the two below only log and return NoResponse, so the Show-style
        /// callers receive no button choice.
        /// </summary>
        public MessageResult ShowMessageList<T>(string messageBoxText, 
            string caption, 
            List<T> listDetails, 
            ObservableCollection<Column> columns, 
            MessageButton button, 
            ViewMessageImage icon, 
            bool isExpanded = false) {
            Log.Write("List message is not implemented in XDRest");
            return MessageResult.NoResponse;
        }
        
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon) {
            Log.Write("List message is not implemented in XDRest");
            return MessageResult.NoResponse;
        }
        
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails) {
            Log.Write("List message is not implemented in XDRest");
            return MessageResult.NoResponse;
        }
        
        /// <summary>
        /// Returns null rather than an empty list, so callers must check for null before iterating.
        /// </summary>
        public List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options) {
            Log.Write("Options message is not implemented in XDRest");
            return null;
        }

        /// <summary>
        /// Yields the dialog's SelectedOption only when Request returns true; otherwise the result
        /// is null.
        /// </summary>
        public MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null) {
            MessageOption selectedOption = null;
            WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), () => {
                var dg = new OptionsMessageDG();
                if (dg.Request(allowCancel, title, caption, message, options, selected)) {
                    selectedOption = dg.SelectedOption;
                }
            });

            return selectedOption;
        }
        //Wait Dialog
        public CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true) {
            // Same as ShowWithCancellationAction with no cancel action.
            return this.ShowWithCancellationAction(null, caption, topmost);
        }

        /// <summary>
        /// Shows the dialog through XDWaitingDialogHandler and pumps GTK events once so it can
        /// appear before returning. Cancelling the returned source runs the registered callback,
        /// which destroys the dialog and pumps events again on the thread that calls Cancel.
        /// </summary>
        public CancellationTokenSource ShowWithCancellationAction(Action cancelAction, string caption = null, bool topmost = true) {
            var cts = new CancellationTokenSource();
            WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), () => XDWaitingDialogHandler.ShowMessage(WidgetUtil.GetActiveWindow(), cancelAction, caption));
            ForceGtkEventsToCatchUp();
            cts.Token.Register(() => {
                WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), XDWaitingDialogHandler.DialogDestroy);
                ForceGtkEventsToCatchUp();
            });
            return cts;
        }

        /// <summary>
        /// Same lifecycle as ShowWithCancellationAction, but the options object is passed to the
        /// handler.
        /// </summary>
        public CancellationTokenSource ShowWaitingWithOptions(WaitingDialogOptions options) {
            var cts = new CancellationTokenSource();
            WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), () => XDWaitingDialogHandler.ShowMessage(WidgetUtil.GetActiveWindow(), options));
            ForceGtkEventsToCatchUp();
            cts.Token.Register(() => {
                WidgetUtil.Invoke(WidgetUtil.GetActiveWindow(), XDWaitingDialogHandler.DialogDestroy);
                ForceGtkEventsToCatchUp();
            });
            return cts;
        }
        
        /// <summary>
        /// The close callback is registered inside the delegate against the specific
        /// XDWaitingDialog instance, so cancelling Cts closes that dialog directly rather than
        /// through XDWaitingDialogHandler.
        /// </summary>
        public WaitingNotifier ShowNotifiableWaitingDialog(WaitingDialogOptions options){
            var waitingNotifier = new WaitingNotifier {
                Cts = new CancellationTokenSource()
            };
            var parent = WidgetUtil.GetActiveWindow();
            
            WidgetUtil.Invoke(parent, () => {
                var ui = new XDWaitingDialog(parent,options,waitingNotifier);
                waitingNotifier.Cts.Token.Register(() => {
                    ui.CloseDialog();
                    ForceGtkEventsToCatchUp();
                });
            });
            ForceGtkEventsToCatchUp();
            
            return waitingNotifier;
        }
        
        /// <summary>
        /// Forwards to the five-argument Show, so the same button and icon mapping and fallback
        /// apply.
        /// </summary>
        public MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            return this.Show(messageBoxText,caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Forwards with useHash set to false.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox) {
            return ValidateFunctionPassword(title, description, password, usePasswordBox, false);
        }

        /// <summary>
        /// Waits for the password box, then compares the text left in MessageDG.PasswordHolder with
        /// password using string ==, which is an ordinal, case-sensitive comparison.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox, bool useHash) {
            var result = MessageDG.MessageResponse.NoResponse;
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => result = MessageDG.ShowPasswordInput(tmpActive, title, description));

            // The loop ends once the delegate has stored any response other than NoResponse.
            while (result == MessageDG.MessageResponse.NoResponse) {
                ForceGtkEventsToCatchUp();
            }

            if (MessageDG.PasswordHolder == password) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whatever MessageDG.PasswordHolder holds after the box answers, whichever
        /// response was given; ValidateFunctionPassword reads the same static value.
        /// </summary>
        public string ValidatePassword(string title, string description) {
            var result = MessageDG.MessageResponse.NoResponse;
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => result = MessageDG.ShowPasswordInput(tmpActive, title, description));
            while (result == MessageDG.MessageResponse.NoResponse) {
                ForceGtkEventsToCatchUp();
            }
            return MessageDG.PasswordHolder;
        }
        
        /// <summary>
        /// Has no waiting loop, so it returns without waiting for the box to close.
        /// </summary>
        public void ViewMessage(string title, string description){
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => MessageDG.ShowInfoNonBlocking(tmpActive, title, description));
        }

        public void ViewMessage(ViewMessageImage icon, string title, string description){
            var tmpActive = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(tmpActive, () => {
                // Info and Ask share the info box; any other icon value shows nothing.
                switch (icon) {
                    case ViewMessageImage.Info:
                    case ViewMessageImage.Ask:
                        MessageDG.ShowInfoNonBlocking(tmpActive, title, description);
                        break;
                    case ViewMessageImage.Error:
                        MessageDG.ShowErrorNonBlocking(tmpActive, title, description);
                        break;
                    case ViewMessageImage.Alert:
                        MessageDG.ShowExclamationNonBlocking(tmpActive, title, description);
                        break;
                }
            });
        }
        
        public void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon) {
            Log.Write("ViewMessage with hyperlinks is not implemented in XDRest");
        }
      

        /// <summary>
        /// Path starts as null and holds whatever SaveFile returned once dialogOpen turns false.
        /// </summary>
        public string ShowSaveFile(string folderPath, string fileName, string ext) {
            string path = null;
            var dialogOpen = true;
            var parent = WidgetUtil.GetActiveWindow();
            WidgetUtil.Invoke(parent, () => {
                path = PathDialog.SaveFile(parent, folderPath, fileName, ext);
                dialogOpen = false;
            });
            while (dialogOpen) {
                ForceGtkEventsToCatchUp();
            }
            return path;
        }
        
        /// <summary>
        /// Runs GTK main-loop iterations until no events are pending and returns at once when the
        /// queue is empty. The waiting loops call it repeatedly so redraws and dialog input keep
        /// being processed while the caller waits.
        /// </summary>
        private void ForceGtkEventsToCatchUp() {
            while (Gtk.Application.EventsPending()) {
                Gtk.Application.RunIteration();
            }
        }

        /// <summary>
        /// When there is no active window, the action is dropped without running.
        /// </summary>
        public void Invoke(Action action) {
          var activeWindow = WidgetUtil.GetActiveWindow();
          if (activeWindow == null) return;
          WidgetUtil.Invoke(activeWindow, action);
        }
    }
}
