using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Event data for a direct-debit request; Handled lets a subscriber signal that it has dealt
    /// with the request.
    /// </summary>
    public class CustomerDirectDebitRequestEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CustomerDirectDebitRequestEventArgs class
        /// </summary>
        public CustomerDirectDebitRequestEventArgs()
        {
            		
        } 
        #endregion

        #region Properties
        ///<summary>
        ///Gets or sets Handled
        ///</summary>
        public bool Handled
        {
            get;
            set;
        }

        ///<summary>
        ///Gets or sets DirectDebits
        ///</summary>
        public List<CustomerDirectDebit> DirectDebits
        {
            get;
            set;
        }

        ///<summary>
        ///Gets or sets Customer
        ///</summary>
        public Entity Customer
        {
            get;
            set;
        }

        ///<summary>
        ///Gets or sets DirectDebitId
        ///</summary>
        public String DirectDebitId
        {
            get;
            set;
        }
        #endregion
    }
}
