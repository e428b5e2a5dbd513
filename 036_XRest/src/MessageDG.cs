/*
 * Gives the rest of the program one static entry point for showing GTK message dialogs. Each Show
 * method creates a fresh MessageController, passes along the parent window, title and text, and
 * casts whatever the controller returns to the nested MessageResponse enum. The read-only
 * properties instead read password and card-lock settings from the shared object returned by
 * MessageController.GetInstance(), not from the per-call controllers. A public static counter
 * backs IsAnyVisibleMessage and is only read in this class.
 */
using System.Web;
using Gtk;

namespace XRest
{
  public static class MessageDG
  {
    /// <summary>
    /// Public and writable by any caller, so what it counts depends entirely on whoever updates it.
    /// </summary>
    public static int MessageCounter;
    /// <summary>
    /// Only a positive count reports a visible message, so zero and any negative value both read as
    /// none.
    /// </summary>
    public static bool IsAnyVisibleMessage { get { return MessageCounter > 0; } }

    /// <value>The password holder.</value>

    public static string PasswordHolder
    {
      get
      {
        // Read through GetInstance rather than a new MessageController, so it reflects the shared
        // controller's state and not the throwaway controllers the Show methods create.
        return MessageController.GetInstance().PasswordHolder;
      }
    }

    /// <value>The lock open cards.</value>

    public static bool LockOpenCards
    {
      get
      {
        // Comes from the same shared instance as PasswordHolder, so both always reflect one
        // controller's settings.
        return MessageController.GetInstance().LockOpenCards;
      }
    }


    /// <value>The lock open cards customers.</value>

    public static bool LockOpenCardsCustomers
    {
      get
      {
        // Also read from the shared instance, separately from LockOpenCards, so the two flags can
        // differ.
        return MessageController.GetInstance().LockOpenCardsCustomers;
      }
    }

    public static MessageResponse ShowInfo(Window parentWindow, string title, string message)
    {
      // A new controller on each call, so no dialog state carries over between calls made through
      // this class.
      MessageController _MessageController = new MessageController();
      // The controller's result is cast directly with no mapping, so it must use the same values
      // as MessageResponse; for example, 1 becomes Ok and 4 becomes Retry.
      return (MessageResponse)_MessageController.ShowInfo(parentWindow, title, message);
    }

    public static MessageResponse ShowInfoNonBlocking(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      // This has the same shape as ShowInfo, and any difference in blocking comes from the
      // controller's method rather than from this wrapper.
      return (MessageResponse)_MessageController.ShowInfoNonBlocking(parentWindow, title, message);
    }

    public static void ShowError(string title, string message)
    {
      // Passes a null parent window and discards the response, for callers that have no window and
      // need no answer.
      ShowError(null, title, message);
    }

    public static MessageResponse ShowError(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowError(parentWindow, title, message);
    }

    public static MessageResponse ShowErrorNonBlocking(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowErrorNonBlocking(parentWindow, title, message);
    }

    public static MessageResponse ShowExclamation(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowExclamation(parentWindow, title, message);
    }

    public static MessageResponse ShowUnexistentBarcode(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowUnexistentBarcode(parentWindow, title, message);
    }

    public static MessageResponse ShowExclamationNonBlocking(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowExclamationNonBlocking(parentWindow, title, message);
    }

    public static MessageResponse ShowSuccess(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowSuccess(parentWindow, title, message);
    }

    public static MessageResponse ShowPasswordInput(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowPasswordInput(parentWindow, title, message);
    }

    public static MessageResponse ShowQuestionYesNo(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowQuestionYesNo(parentWindow, title, message);
    }

    public static MessageResponse ShowQuestionYesNoCancel(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowQuestionYesNoCancel(parentWindow, title, message);
    }

    public static MessageResponse ShowQuestionYesNoWithConfirmation(Window parentWindow, string title, string message, string confirmationString, bool showExtraOptions)
    {
      MessageController _MessageController = new MessageController();
      // confirmationString and showExtraOptions are passed through unchanged, and this wrapper
      // adds no checks of its own.
      return (MessageResponse)_MessageController.ShowQuestionYesNoWithConfirmation(parentWindow, title, message, confirmationString, showExtraOptions);
    }

    public static MessageResponse ShowFDIAMessage(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowFDIAMessage(parentWindow, title, message);
    }

    public static MessageResponse ShowQuestionRetryCancel(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowQuestionRetryCancel(parentWindow, title, message);
    }

    public static MessageResponse ShowQuestionRetryOk(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowQuestionRetryOk(parentWindow, title, message);
    }

    public static MessageResponse ShowDetailedMessage(Window parentWindow, string title, string message)
    {
      MessageController _MessageController = new MessageController();
      return (MessageResponse)_MessageController.ShowDetailedMessage(parentWindow, title, message);
    }

    /// <summary>
    /// Members take the implicit values 0 to 5 in declaration order, and NoResponse is 0, which is
    /// also the enum's default value, so an unset response reads as NoResponse. Reordering the
    /// members would change what every cast result above means.
    /// </summary>
    public enum MessageResponse
    {
      NoResponse,
      Ok,
      Yes,
      No,
      Retry,
      Cancel
    }
  }
}
