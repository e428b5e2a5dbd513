/*
 * Shows waiting dialogs: one takes a cancel action, caption and topmost flag, one takes options,
 * and both return a CancellationTokenSource.
 */
using System.Threading;
using RalnoRa.Framework;

namespace RalnoRa.Interfaces
{
	public interface IExtendedWaitingDialog
	{
		CancellationTokenSource ShowWithCancellationAction(System.Action cancelAction, string caption = null, bool topmost = true);
		CancellationTokenSource ShowWaitingWithOptions(WaitingDialogOptions options);
		WaitingNotifier ShowNotifiableWaitingDialog(WaitingDialogOptions options);
	}
}
