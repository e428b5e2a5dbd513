/*
 * Decides whether an employee's new clock movement may be recorded by reading only that employee's
 * latest EmployeeChecking row, on top of the generic CRUD repository. An out movement needs an
 * earlier movement whose type is not 2. Any other movement is refused only when the latest type is
 * 1.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Repository
{
    public class EmployeeCheckingRepository : GenericRepository<EmployeeCheckingBE, int>, IEmployeeCheckingRepository
    {
        public EmployeeCheckingRepository() : this(Db.CurrentDatabase.Connection())
        { }

        public EmployeeCheckingRepository(ISqlDA da) : base(da)
        { }

        public bool ValidateEmployeeMovement(int employeeNumber, EmployeMovementType movement)
        {
            // The row with the highest Id counts as the latest movement, and only its MovementType
            // is read below.
            var validationQuery = @"SELECT
   DATE(Date) AS Date,
  Hours, 
   EmployeeId, 
   MovementType 
 FROM EmployeeChecking WHERE EmployeeId = " + employeeNumber.ToString() + " ORDER BY Id DESC LIMIT 1; ";
            var response = InternalSqlDA.GetDataTable(validationQuery);

            // An out movement with no earlier row has nothing to close, so it is refused.
            if (movement == EmployeMovementType.OutMovement)
            {
                if (response == null) return false;
                if (response.Rows.Count == 0) return false;
                if (Convert.ToInt32(response.Rows[0]["MovementType"]) == 2) return false;

                return true;
            }

            // With no history, any movement that is not an out movement is allowed.
            if (response == null) return true;
            if (response.Rows.Count == 0) return true;
            if (Convert.ToInt32(response.Rows[0]["MovementType"]) == 1) return false;

            return true;
        }
    }
}
