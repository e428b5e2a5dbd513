using System;
using System.Collections.Generic;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Single entry point for user dialogs, so callers stay independent of the UI toolkit.
    /// </summary>
    public interface IMessageDispatcher		
	{
		MessageResult Show (string messageBoxText);
		MessageResult Show (string messageBoxText, string caption);
		MessageResult Show (string messageBoxText, string caption, MessageButton button);
		MessageResult Show (string messageBoxText, string caption, MessageButton button, MessageImage icon);
		/// <summary>
		/// Each shorter Show overload takes a subset of these arguments: text, caption, buttons,
		/// icon and default result.
		/// </summary>
		MessageResult Show (string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult);
		MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult);

		/// <summary>
		/// Lets the user pick one of the list's items in a search window (with the given columns); null when cancelled.
		/// </summary>
		T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class;
		
		/// <summary>
		/// Shows a grid-control like a dialog with given information
		/// </summary>
		/// <param name="messageBoxText">Message box text.</param>
		/// <param name="caption">Caption.</param>
		/// <param name="listDetails">List details.</param>
		MessageResult ShowMessageList<T> (string messageBoxText, string caption, List<T> listDetails, RalnoRa.Framework.MessageButton button, ViewMessageImage icon);
		/// <summary>
		/// Variant without button or icon arguments.
		/// </summary>
		MessageResult ShowMessageList<T> (string messageBoxText, string caption, List<T> listDetails);
		/// <summary>
		/// Variant with the grid's columns (null lets the client build them) and the list shown expanded.
		/// </summary>
		MessageResult ShowMessageList<T> (string messageBoxText, string caption, List<T> listDetails, System.Collections.ObjectModel.ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false);

		/// <summary>
		/// Shows an non-modal message to the user. Allows the usage of a hyperlink and a delegate command passing a CommandParameter
		/// </summary>
		/// <param name="title">Title</param>
		/// <param name="description">Description.</param>
		void ViewMessage (string title, string description);
		void ViewMessage(ViewMessageImage icon, string title, string description);
		void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon);

		/// <summary>
		/// Shows an option-message box. If user closes the box, return null, otherwise the option the entity has selected
		/// </summary>
		MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null);

		/// <summary>
		/// Shows a menubar-like message to the user in which he can select multiple options in a checkbox-mode
		/// </summary>
		/// <param name="allowCancel">If set to <c>true</c> allow cancel.</param>
		/// <param name="title">Title.</param>
		/// <param name="caption">Caption.</param>
		/// <param name="options">Options.</param>
		List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options);

		/// <summary>
		/// Prompts for a password and returns the text typed.
		/// </summary>
		string ValidatePassword (string title, string description);
        /// <summary>
        /// Checks what the user types against the given password.
        /// </summary>
        bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox);

        /// <summary>
        /// Cancel the returned token source to close the waiting dialog.
        /// </summary>
        CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true);

        /// <summary>
        /// Shows a data request dialog with one control per item and writes the answers back into
        /// the items when it is confirmed; true when confirmed. A width or height of 0 leaves the
        /// dialog its own size.
        /// </summary>
        bool RequestData(string title, int width, int height, params Utils.BaseRequestItem[] values);

        /// <summary>
        /// Asks where to save a file; returns the chosen path, or null when cancelled.
        /// </summary>
        string ShowSaveFile(string folderPath, string fileName, string ext);
	}

    public enum ViewMessageImage
    {
        Information,
        Warning,
        Critical,
        Question,
        /// <summary>The same image as Critical.</summary>
        Stop = Critical,
        // The names the POS screens (036) use for the same four images.
        Info = Information,
        INFO = Information,
        Success = Information,
        Ok = Information,
        Exclamation = Warning,
        warning = Warning,
        Alert = Warning,
        InvalidInformation = Warning,
        Error = Critical,
        ERROR = Critical,
        Erro = Critical,
        Ask = Question
    }

    /// <summary>
    /// Change kind passed from providers to subscribers. Values start at 1, so 0 matches no member.
    /// </summary>

	/// <summary>
	/// The value 2 is unused, so the numbering has a gap between OKCancel and YesNoCancel.
	/// </summary>
	public enum MessageButton{
		OK = 0,
		Ok = OK,
		OKCancel = 1,
		YesNoCancel = 3,
		YesNo = 4
	}

	/// <summary>
	/// Several names share one value, e.g. Error, Hand and Stop are all 16. Converting a value back
	/// to text therefore yields just one of the aliases.
	/// </summary>
	public enum MessageImage{
		None = 0,
		Error = 16, // 0x00000010
		Hand = 16, // 0x00000010
		Stop = 16, // 0x00000010
		Question = 32, // 0x00000020
		Exclamation = 48, // 0x00000030
		Warning = 48, // 0x00000030
		Information = 64, // 0x00000040
		Asterisk = 64, // 0x00000040,
		ERROR = Error,
		WARNING = Warning,
		Info = Information,
		Alert = Exclamation,
		Approved = Information,
		Notice = Information,
		STOP = Stop,
		Success = Information
	}
	/// <summary>
	/// Values 3 to 5 are unused, so Yes is 6 and No is 7.
	/// </summary>
	public enum MessageResult{
		/// <summary>Not answered yet: the POS's message windows wait while the result is this.</summary>
		NoResponse = -1,
		None = 0,
		OK = 1,
		Ok = OK,
		Cancel = 2,
		Yes = 6,
		No = 7,
	}

	

}
