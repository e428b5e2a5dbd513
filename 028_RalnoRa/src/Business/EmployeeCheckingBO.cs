/*
 * Passes employee check-in and check-out records through to the Db layer. It also checks that a
 * new in or out movement alternates with the employee's latest one, read straight from the
 * EmployeeChecking table.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class EmployeeCheckingBO
    {
        private EmployeeCheckingBE _employeeCheckin;

        public EmployeeCheckingBO()
        {
        }

        public EmployeeCheckingBO(EmployeeCheckingBE employeeCheckin)
        { 
            _employeeCheckin = employeeCheckin;
        }

        public EmployeeCheckingBE EmployeeChecking
        {
            get { return _employeeCheckin; }
            set { _employeeCheckin = value; }
        }

        #region Functions DB

        public int DbInsert( EmployeeCheckingBE employeeCheckin )
        {
            return Db.EmployeeCheckingInsert(employeeCheckin);
        }
        
        
        public int DbUpdate( EmployeeCheckingBE employeeCheckin )
        {
            return Db.EmployeeCheckingUpdate(employeeCheckin);
        }
        
        
        public int DbDelete( EmployeeCheckingBE employeeCheckin )
        {
            return Db.EmployeeCheckingDelete(employeeCheckin);
        }


        public EmployeeCheckingBE DbSelect( int employeeCheckinId )
        {
            return Db.EmployeeCheckingSelect(employeeCheckinId);
        }

        /// <summary>
        /// An out movement is valid only when a latest record exists and it is not an out. An in
        /// movement is valid when there is no record or the latest is not an in. Example: with the
        /// last row InMovement, OutMovement gives true and InMovement gives false.
        /// </summary>
        public Boolean ValidateEmployeeMovment(Int32 employeeNumber, EmployeMovementType movement)
        {
            // Id DESC LIMIT 1 takes the most recently inserted row as the latest movement,
            // whatever its Date and Hours.
            string sqlSelect = "SELECT " +
            "   DATE(Date) AS Date,  " +
            "   Hours,  " +
            "   EmployeeId,  " +
            "   MovementType " +
            "FROM EmployeeChecking " +
            "WHERE EmployeeId = " + employeeNumber.ToString() + " " +
            "ORDER BY Id DESC LIMIT 1; ";
            // A null table counts the same as an empty one in both branches below, refusing an out
            // and allowing an in.
            System.Data.DataTable result = Db.CurrentDatabase.GetDataTable(sqlSelect);
            if (movement == EmployeMovementType.OutMovement)
            {
                if (result == null)
                    return false;
                if (result.Rows.Count == 0)
                    return false;
                if (Convert.ToInt32(result.Rows[0]["MovementType"]) == (int)(EmployeMovementType.OutMovement))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (result == null)
                    return true;
                if (result.Rows.Count == 0)
                    return true;
                if (Convert.ToInt32(result.Rows[0]["MovementType"]) == (int)(EmployeMovementType.InMovement))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion
    }
}
