/*
 * Wraps one registered process for the progress view, adding dismiss, cancel and show-log commands
 * and holding the ProcessEventArgs the manager stores when the process starts. Cancel works only
 * through that stored object, so it has no effect before the first start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Framework;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Utils.BackgroundProcess
{
    public class BackgroundProcessItem
    {
        public BackgroundProcessItem(BackgroundProcess process)
        {
            Process = process;
            // All three actions ignore their command parameter.
            DismissCommand = new DelegateCommand<CommandParameter>("", DismissCommandAction);
            CancelCommand = new DelegateCommand<CommandParameter>("", CancelCommandAction);
            ShowLogCommand = new DelegateCommand<CommandParameter>("", ShowLogCommandAction);
        }

        public DelegateCommand<CommandParameter> DismissCommand { get; }
        public DelegateCommand<CommandParameter> CancelCommand { get; }
        public DelegateCommand<CommandParameter> ShowLogCommand { get; }
        public BackgroundProcess Process { get; }
        public ProcessEventArgs EventArgs { get; set; }

        private void DismissCommandAction(CommandParameter obj)
        {
            // Only Finish or Canceled processes can be dismissed; a Registered or Running one
            // stays listed.
            if (Process.Status == ProcessStatus.Finish || Process.Status == ProcessStatus.Canceled)
                BackgroundProcessManager.Remove(this);
        }

        private void CancelCommandAction(CommandParameter obj)
        {
            if (EventArgs != null)
                EventArgs.CancellationPending = true;
        }

        private void ShowLogCommandAction(CommandParameter obj)
        {
            // The log is shown only when entries exist, with grid columns built by GetColumns from
            // DetailLog and its attributes.
            var list = Process.DetailLogList;
            if (list != null && list.Count > 0)
                MessageDispatcher.ShowMessageList(Process.Description, $"{Language.Translate(38091)} - {Process.Name}", Process.DetailLogList, typeof(BackgroundProcess.DetailLog).GetColumns(), MessageButton.OK, ViewMessageImage.Information, true);

        }
    }
}
