/*
 * Loads the stored payment account through a config provider and picks a working copy: the loaded
 * instance itself, a new payment named after the user, or a clone of the unloaded instance when it
 * still holds a token. Passwords are then cleared on whichever copy was chosen, and Token and
 * UserId read and write straight through that copy.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.SIBS
{
    public class SIBSBusinessModel
    {
        /// <summary>
        /// Field initializers run before this body, so _originalSibs and _userName already exist
        /// when cp.Get fills the instance.
        /// </summary>
        public SIBSBusinessModel()
        {
            var cp = new ConfigProvider();
            if (cp.Get(_originalSibs))
            {
                _sibs = _originalSibs;
            }
            else
            {
                if (string.IsNullOrEmpty(_originalSibs.Token))
                {
                    _sibs = new SIBSPayment
                    {
                        Name = _userName
                    };
                }
                else
                {
                    // Cloning keeps the token while making the working copy a different reference,
                    // so HasAccount stays false on this path.
                    _sibs = (SIBSPayment) _originalSibs.Clone();
                }
            }
            // Clearing runs on every path; when the account was loaded, both fields point to one
            // object, so the stored instance loses its passwords too.
            _sibs.Password = null;
            _sibs.MainPassword = null;
        }

        /// <summary>
        /// True when the stored account was loaded, in which case the working copy is that instance.
        /// </summary>
        public bool HasAccount => ReferenceEquals(_sibs, _originalSibs);
        public bool UserIsLogged => !String.IsNullOrEmpty(_sibs.Token);

        public string Token
        {
            get => _sibs.Token;
            private set => _sibs.Token = value;
        }
        
        public string UserId
        {
            get => _sibs.RowKey;
            private set => _sibs.RowKey = value;
        }

        public SIBSPayment SIBS => _sibs;

        private readonly SIBSPayment _sibs;
        private readonly string _userName = SolroMex.Number;
        private readonly SIBSPayment _originalSibs = new SIBSPayment();
    }

}
