using System.Collections.Generic;
using Enterprise.Tests.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's password dialog (PasswordSelectionViewModel, as the ledger of a password
    /// protected business account asks it): a wrong password is refused and the right one closes the
    /// dialog; with no password set, a new one typed twice the same is given back hashed.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PasswordSelectionJobTests
    {
        [Fact]
        public void TheAccountPasswordIsCheckedAndANewOneIsGivenBackHashed()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using var database = new SalesDatabase();
                var request = new PasswordSelectionEventArgs(new List<string> { Hash.GetHash("1234", Hash.HashType.SHA1) });
                var dialog = new PasswordSelectionViewModel(request);
                bool closed = false;
                dialog.RequestDialogResult += (sender, e) => closed = true;
                Assert.True(dialog.IsVerifyMode);
                dialog.CurrentPassword = "4321";
                dialog.SubmitPassword();
                Assert.False(closed);
                dialog.CurrentPassword = "1234";
                dialog.SubmitPassword();
                Assert.True(closed && request.Result);

                var choose = new PasswordSelectionEventArgs();
                var newPassword = new PasswordSelectionViewModel(choose) { NewPassword = "abc", ConfirmPassword = "abd" };
                Assert.True(newPassword.IsNewInputMode);
                newPassword.SubmitPassword();
                Assert.Null(choose.HashedNewPassword);
                newPassword.ConfirmPassword = "abc";
                newPassword.SubmitPassword();
                Assert.True(Hash.CheckHash("abc", choose.HashedNewPassword, Hash.HashType.SHA1));
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
