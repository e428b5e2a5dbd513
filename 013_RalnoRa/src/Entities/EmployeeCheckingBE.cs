/*
 * Maps one employee movement record to the EmployeeChecking table and tracks whether it was
 * edited. The constructor stores a hash of the tracked fields, and HasChanges compares it with a
 * fresh one. SyncStamp is set to the creation time and is not part of the hash, so changing it
 * never counts as an edit.
 */
using System;
using System.ComponentModel.DataAnnotations;
using RalnoRa.Utils;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalnoRa.Entities
{
    [Table("EmployeeChecking"), ClassTranslation(Identifier.Checkin)]
    public class EmployeeCheckingBE
    {
        #region constructors
        public EmployeeCheckingBE()
        {
            // The baseline is taken before any property is set, so it reflects the default values.
            // Setting properties afterwards makes HasChanges true unless every tracked field keeps
            // its default.
            _initialHashCode = ComputeStateHash();
            _syncStamp = DateTime.Now;
        }
        #endregion

        #region Vars
        private int _initialHashCode;
        private int _id;
        private DateTime _date;
        private int _employeeId;
        private EmployeMovementType _movimentType;
        private DateTime _syncStamp;
        private DateTime _hours = DateTime.MinValue;
        #endregion

        #region properties
        [Key]
        public int Id { get => _id; set => _id = value; }
        public DateTime Date { get => _date; set => _date = value; }
        [Obsolete("Use Date property for date and time.")]
        public DateTime Hours { get => _hours; set => _hours = value; }
        public int EmployeeId { get => _employeeId; set => _employeeId = value; }
        public EmployeMovementType MovementType { get => _movimentType; set => _movimentType = value; }
        public DateTime SyncStamp { get => _syncStamp; set => _syncStamp = value; }

        #endregion

        #region Public methods
        /// <summary>
        /// The copy carries the same baseline hash, so its HasChanges answers against the
        /// original's starting state.
        /// </summary>
        public EmployeeCheckingBE Clone()
        {
            return (EmployeeCheckingBE)MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
            { return true; }
            return false;
        }

        /// <summary>
        /// Changing only the id from 0 to 1 raises the result by 31^4 = 923521, because the id is
        /// multiplied by 31 four more times. The unchecked block keeps overflow wrapping even in a
        /// checked build.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _date.GetHashCode();
                hash = hash * 31 + _hours.GetHashCode();
                hash = hash * 31 + _employeeId;
                hash = hash * 31 + _movimentType.GetHashCode();
                return hash;
            }
        }
        #endregion
    }
}
