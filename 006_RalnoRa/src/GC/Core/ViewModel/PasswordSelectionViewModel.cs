using System;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The back office's password dialog (022 PasswordSelectionView; the password protected business
    /// accounts of the ledger, budget and fixed expenses screens): with passwords in the request the
    /// password given is checked against them (or, in change mode, the current one is checked and a
    /// new one chosen); with none a new one is chosen, typed twice. A new password goes back as its
    /// SHA1 hash in HashedNewPassword, as the POS's password dialog gives it.
    /// </summary>
    public class PasswordSelectionViewModel : ViewModelBase
    {
        private readonly PasswordSelectionEventArgs _request;

        public event EventHandler<PasswordSelectionEventArgs> RequestDialogResult;
        public event EventHandler RequestFocusButtonBox;

        public PasswordSelectionViewModel(PasswordSelectionEventArgs request)
        {
            _request = request;
        }

        /// <summary>A password is set and is to be replaced (the current one is asked first).</summary>
        public bool IsChangeMode { get; set; }

        public bool IsVerifyMode => _request.HashedCorrectPassword.Count > 0 && !IsChangeMode;

        public bool IsNewInputMode => _request.HashedCorrectPassword.Count == 0;

        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }

        public void SubmitPassword()
        {
            string error = null;
            if (!IsNewInputMode && !_request.HashedCorrectPassword.Any(hash => Hash.CheckHash(CurrentPassword ?? string.Empty, hash, Hash.HashType.SHA1)))
                error = Language.Translate(15037);
            else if (IsNewInputMode && (NewPassword ?? string.Empty) != (ConfirmPassword ?? string.Empty))
                error = Language.Translate(15036);
            else if (!IsVerifyMode && string.IsNullOrEmpty(NewPassword))
                error = Language.Translate(2451);
            if (error != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, string.Empty, error);
                RequestFocusButtonBox?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (!IsVerifyMode)
                _request.HashedNewPassword = Hash.GetHash(NewPassword, Hash.HashType.SHA1);
            _request.Result = true;
            RequestDialogResult?.Invoke(this, _request);
        }

        #region ViewModelBase

        public override Type ModelType => typeof(PasswordSelectionEventArgs);

        public override string Title => string.Empty;

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _request;

        #endregion
    }
}
