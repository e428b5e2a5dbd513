using System.Web;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// UserAlreadyExists is 0, so an unset status reads as that; Sucess is 5.
    /// </summary>
    public enum XDUserStatus
    {
        UserAlreadyExists = 0,
        ErrorCreatingUser = 1,
        ErrorResettingPassword = 2,
        ErrorDeletingUser = 3,
        ErrorSendingEmail = 4,
        Sucess = 5,
        /// <summary>The community users' e-mail was not sent (as ErrorSendingEmail).</summary>
        ErrorSending = ErrorSendingEmail,
        SentWithSuccess = 6,
        SentWithSuccessTest = 7,
        /// <summary>Sent, with errors for some of the users.</summary>
        SentWithError = 8,
        ErrorSendingTest = 9
    }
}
