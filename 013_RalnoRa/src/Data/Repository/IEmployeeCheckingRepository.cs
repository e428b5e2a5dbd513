using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Repository
{
    /// <summary>
    /// The employees' check-in and check-out records.
    /// </summary>
    public interface IEmployeeCheckingRepository : IRepository<EmployeeCheckingBE, int>
    {
        /// <summary>
        /// Whether the employee may make this movement after the last one recorded.
        /// </summary>
        bool ValidateEmployeeMovement(int employeeNumber, EmployeMovementType movement);
    }
}
