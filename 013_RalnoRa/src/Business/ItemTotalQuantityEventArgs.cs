using System;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Class that groups the information necessary to determine the correct value to be set in the Sales Document Detail Quantity and VolumeCount fields depending on changes made after a requested operation by the end user. 
    /// </summary>
    public class ItemTotalQuantityEventArgs : EventArgs
    {
        #region Private Members
        /// <summary>
        /// Not readonly because Detail has an internal setter, so only code in this assembly can
        /// swap the detail.
        /// </summary>
        private SalesDocumentDetail _detail;
        /// <summary>
        /// Fixed at construction and exposed read-only through ChangedField.
        /// </summary>
        private readonly ChangedFields _changedField;
        #endregion

        #region SetterGetter
        /// <summary>
        /// Flag that indicates if the communication requested was properly.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Quantity value that goes to the Quantity field of the Sales Document Detail.
        /// </summary>
        public decimal TotalQuantity { get; set; }

        /// <summary>
        /// Volume Count value that goes to the VolumeCount field of the Sales Document Detail.
        /// </summary>
        public decimal VolumeCount { get; set; }

        /// <summary>
        /// Information received about which field has been updated by the user after having a Sales Document Detail with Sub Quantity.
        /// </summary>
        public ChangedFields ChangedField
        {
            get
            {
                return _changedField;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor that gives to this class the current Sales Document Detail and the information of which field has been updated.
        /// </summary>
        /// <param name="detail">Sales Document Detail.</param>
        /// <param name="changedField">Information of which field has been updated by the user.</param>
        public ItemTotalQuantityEventArgs(SalesDocumentDetail detail, ChangedFields changedField)
        {
            _detail = detail;
            _changedField = changedField;
        }

        /// <summary>The calculator opened on a line, no field edited yet.</summary>
        public ItemTotalQuantityEventArgs(SalesDocumentDetail detail) : this(detail, ChangedFields.Indiferent)
        {
        }
        #endregion
        /// <summary>
        /// The receiver reads the line here and answers through TotalQuantity, VolumeCount and
        /// Handled.
        /// </summary>
        public SalesDocumentDetail Detail
        {
            get
            {
                return _detail;
            }
            internal set
            {
                _detail = value;
            }
        }
        #region SubClasses
        /// <summary>
        /// Enum that contains the opcions of which field has been updated by the user.
        /// </summary>
        public enum ChangedFields
        {
            /// <summary>
            /// Indiferent is the enum's zero value, so a default ChangedFields reads as Indiferent.
            /// </summary>
            Indiferent,
            QuantityField,
            VolumeCountField,
            /// <summary>The total quantity (the Quantity field) was edited.</summary>
            TotalQuantity = QuantityField
        }
        #endregion
    }
}
