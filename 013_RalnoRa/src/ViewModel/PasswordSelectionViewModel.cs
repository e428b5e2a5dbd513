using System;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Choosing a password (PasswordSelectionView): the current one first when there is one, then
    /// the new one twice, with the rules of the user's password change.
    /// </summary>
    public class PasswordSelectionViewModel : BindableBase
    {
        /// <summary>The response the view closes with (Gtk's Ok and Cancel).</summary>
        public class DestroyWindowEventArgs : EventArgs
        {
            public const int Ok = -5;
            public const int Cancel = -6;

            public DestroyWindowEventArgs(int responseType)
            {
                ResponseType = responseType;
            }

            public int ResponseType { get; }
        }

        private readonly PasswordSelectionEventArgs _request;

        public event EventHandler<DestroyWindowEventArgs> DestroyWindowEvent;

        public PasswordSelectionViewModel(PasswordSelectionEventArgs request)
        {
            _request = request;
            SubmitPasswordCommand = new DelegateCommand<CommandParameter>(nameof(SubmitPasswordCommand), _ => SubmitPassword());
        }

        public ICommand<CommandParameter> SubmitPasswordCommand { get; }

        public string PasswordOld { get; set; }

        public string Password { get; set; }

        public string PasswordConfirmation { get; set; }

        /// <summary>The current password is asked only when there is one.</summary>
        public bool PasswordOldSensitive => _request.HashedCorrectPassword.Count > 0;

        public void RaiseProperties()
        {
            RaisePropertyChanged(nameof(PasswordOld));
            RaisePropertyChanged(nameof(Password));
            RaisePropertyChanged(nameof(PasswordConfirmation));
            RaisePropertyChanged(nameof(PasswordOldSensitive));
        }

        /// <summary>
        /// Checks the entries (the new password twice the same, the current one right, the new one
        /// different and not empty); when they pass, the new hash goes to the request and the view closes.
        /// </summary>
        public bool SubmitPassword()
        {
            string error = null;
            if ((Password ?? string.Empty) != (PasswordConfirmation ?? string.Empty))
                error = Language.Translate(15036);
            else if (PasswordOldSensitive && !_request.HashedCorrectPassword.Any(hash => Hash.CheckHash(PasswordOld ?? string.Empty, hash, Hash.HashType.SHA1)))
                error = Language.Translate(15037);
            else if (PasswordOldSensitive && PasswordOld == Password)
                error = Language.Translate(15038);
            else if (string.IsNullOrEmpty(Password))
                error = Language.Translate(2451);

            if (error != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, string.Empty, error);
                return false;
            }

            _request.HashedNewPassword = Hash.GetHash(Password, Hash.HashType.SHA1);
            _request.Result = true;
            DestroyWindowEvent?.Invoke(this, new DestroyWindowEventArgs(DestroyWindowEventArgs.Ok));
            return true;
        }
    }
}
