/*
 * Builds and filters lists of tables (boards) through a shared instance. CreateListAllBoards makes
 * one FREE entry for each number from 1 up to a maximum. LoadListOpenBoards and LoadListFreeBoards
 * split the boards by status, using GlobalVars.GlobalListBoardsBD and GlobalListAllBoards, and
 * keep only boards the given employee and this terminal are allowed to use. Most methods log
 * exceptions and return null instead of throwing. The load methods also return null for an empty
 * result, so callers must check for null. GetColorStatus maps a status to a style name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace XRest
{
    /// <summary>
    /// Operator tables
    /// </summary>
    public class TablesBO
    {
        #region Attributes

        private static TablesBO _instance;

        /// <summary>
        /// Get instance
        /// </summary>
        public static TablesBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new TablesBO();
            }
            return _instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create list all tables
        /// </summary>
        public List<SaleZoneAreaObjectBE> CreateListAllBoards()
        {
            try
            {
                // Starts at the default upper bound and is replaced by the largest FinalValue
                // among the zone ranges when any exist; for example, zones ending at 20 and 45
                // give boards 1 to 45.
                int max = GlobalVars.GlobalMaxBoardNumber;
                if (GlobalVars.GlobalListBoardZone != null && GlobalVars.GlobalListBoardZone.Count > 0) max = GlobalVars.GlobalListBoardZone.Max(t => t.FinalValue);
                var list = new List<SaleZoneAreaObjectBE>();
                SaleZoneAreaObjectBE board;
                // Ids start at 1; if max is zero or negative the loop never runs and an empty
                // list, not null, is returned.
                for (int i = 1; i <= max; i++)
                {
                    board = new SaleZoneAreaObjectBE();
                    board.Id = i;
                    board.Description = i.ToString();
                    board.Status = (int)BoardStatus.FREE;
                    board.Total = 0;
                    list.Add(board);
                }
                return list;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// InitializeAllButtons
        /// </summary>
        public void InitializeAllButtons()
        {
            // The count is the product of two values from the view scaling helpers; every slot is
            // filled with a placeholder FREE button so the list holds exactly that many entries.
            int size = ViewUtils.scaleHeight(7) * ViewUtils.scale(10);
            MainWindow.GlobalListBoardButtons = new List<ButtonBoardWT>(size);
            for (int i = 0; i < size; i++)
            {
                MainWindow.GlobalListBoardButtons.Add(new ButtonBoardWT(0, 0, BoardStatus.FREE, "", DateTime.MinValue, DateTime.MaxValue, 0));
            }
        }

        /// <summary>
        /// Load list open boards
        /// </summary>
        /// <param name="user">User</param>
        public List<SaleZoneAreaObjectBE> LoadListOpenBoards(UserBE user)
        {
            try
            {
                // Both OPEN and ACTION count as occupied; each board must also pass the employee
                // zone check and the terminal check.
                var item = GlobalVars.GlobalListBoardsBD.FindAll(m => m.Status == (int)BoardStatus.OPEN || m.Status == (int)BoardStatus.ACTION).Where(o => Function.ValidateZoneBoardEmployee(user, o.Id) && Function.ValidateZoneBoardTerminal(o.Id)).ToList();
                item.Sort((x, y) => x.Id.CompareTo(y.Id));
                // An empty result is returned as null, not as an empty list.
                return item.Count > 0 ? item : null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Load list free boards
        /// </summary>
        public List<SaleZoneAreaObjectBE> LoadListFreeBoards(UserBE user)
        {
            try
            {
                var item = new List<SaleZoneAreaObjectBE>();
                // With a null user nothing is added, so the method returns null.
                if (user != null)
                {
                    var all = GlobalVars.GlobalListAllBoards;
                    var open = GlobalVars.GlobalListBoardsBD.FindAll(m => m.Status == (int)BoardStatus.OPEN || m.Status == (int)BoardStatus.ACTION);
                    foreach (var board in all)
                    {
                        // A board counts as free when no OPEN or ACTION board shares its Id,
                        // whatever its own Status field says.
                        var openBoard = open.Find(o => o.Id == board.Id);
                        if (openBoard == null)
                        {
                            item.Add(board);
                        }
                    }
                    item = item.Where(o => Function.ValidateZoneBoardEmployee(user, o.Id) && Function.ValidateZoneBoardTerminal(o.Id)).ToList();
                    item.Sort((x, y) => x.Id.CompareTo(y.Id));
                }
                return item.Count > 0 ? item : null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Load list Employee boards
        /// </summary>
        public List<SaleZoneAreaObjectBE> LoadListEmployeeBoards()
        {
            try
            {
                return SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObject(GlobalVars.GlobalEmployeeNumber);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Get color
        /// </summary>
        public String GetColorStatus(int color)
        {
            // Any status other than FREE, OPEN or ACTION falls through to "ready".
            if (color == (int)BoardStatus.FREE) return "unused";
            if (color == (int)BoardStatus.OPEN) return "occupied";
            if (color == (int)BoardStatus.ACTION) return "action";
            return "ready";
        }

        /// <summary>
        /// Get color
        /// </summary>
        public String GetColorStatus(BoardStatus status)
        {
            // Same mapping as the int overload, for callers that hold the enum value.
            if (status == BoardStatus.FREE) return "unused";
            if (status == BoardStatus.OPEN) return "occupied";
            if (status == BoardStatus.ACTION) return "action";
            return "ready";
        }

        #endregion
    }
}
