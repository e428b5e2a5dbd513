/*
 * Carries a user and a reset flag to handlers of a password-change request. Handlers can set
 * Handled and supply NewPassword, and only code in the same assembly can replace User.
 */
using System;
using RalnoRa.Entities;
using System.Security;

namespace RalnoRa.GC.Core.ViewModel
{
    public class RequestChangePasswordEventArgs : EventArgs
    {
        private UserBE _user;
        private bool _isReset;

        public RequestChangePasswordEventArgs(UserBE user, bool isReset)
        {
            _user = user;
            _isReset = isReset;
        }

        public bool Handled { get; set; }

        public bool IsReset
        { get { return _isReset; } }

        public UserBE User
        {
            get { return _user; }
            internal set { _user = value; }
        }

        public string NewPassword { get; set; }
    }
}
