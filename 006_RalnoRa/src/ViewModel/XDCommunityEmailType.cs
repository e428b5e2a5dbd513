/*
 * Kinds of community e-mail: user creation (0) or password reset (1).
 */
namespace RalnoRa.ViewModel
{
    public enum XDCommunityEmailType
    {
        UserCreation = 0,
        ResetPassword = 1
    }
}
