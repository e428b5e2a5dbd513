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
        Sucess = 5
    }
}
