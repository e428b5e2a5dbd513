using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request for a password, raised by a view model for its view to answer: to check one of
    /// HashedCorrectPassword, or to choose a new one (given back in HashedNewPassword; the current
    /// one, when there is one, must be given first). Handled tells that the view answered, Result
    /// that the answer was right.
    /// </summary>
    public class PasswordSelectionEventArgs : EventArgs
    {
        public PasswordSelectionEventArgs(List<string> hashedCorrectPassword = null)
        {
            HashedCorrectPassword = hashedCorrectPassword ?? new List<string>();
        }

        /// <summary>SHA1 hashes of the passwords accepted; empty when none is set yet.</summary>
        public List<string> HashedCorrectPassword { get; }

        /// <summary>SHA1 hash of the password chosen.</summary>
        public string HashedNewPassword { get; set; }

        public bool Handled { get; set; }

        public bool Result { get; set; }
    }
}
