/*
 * Keeps the in-memory room and table layout for the table screen and syncs it with stored sale
 * data. The constructor loads rooms from the XML file, copies descriptions, totals, dates and
 * users from GlobalVars.GlobalListBoardsBD, falls back to a single default room on any exception,
 * reads each table's status from the database and builds the shared window. Later calls refresh
 * availability or details from SaleZoneAreaObjectBO and then ask the window to redraw. A table
 * whose Number is -1 is identified by its room's TableStartNumber plus its position, e.g. start
 * 100 and position 2 give 102.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class RVCControllerBO
    {
        /// <summary>The _rooms.</summary>
        private List<RVCRoomBE> _rooms;
        /// <summary>The _front window.</summary>
        private static RVCMainWindowUI _frontWindow;
        
        #region Singletons

        /// <summary>
        /// The window sits in a static field, so every controller shares it and each newly
        /// constructed controller replaces the one returned here.
        /// </summary>
        public static RVCMainWindowUI FrontWindowInstance { get { return _frontWindow; } }

        #endregion
        #region Setters and Getters

        /// <summary>The _timer.</summary>
        public System.Timers.Timer _timerRefresh;

        /// <summary>
        /// Exposes the same timer as the public _timerRefresh field; ShowFrontWindowController
        /// creates it on first use, so it is null until then.
        /// </summary>
        public System.Timers.Timer TimerRefresh
        {
            get { return _timerRefresh; }
            set { _timerRefresh = value; }
        }

        #endregion

        /// <summary>Initializes a new instance of the <see cref="RVCControllerBO" /> class.</summary>
        /// <param name="context">The context.</param>
        public RVCControllerBO(MainWindow context)
        {
            try
            {
                // Rooms come from the file that saveRoomsInXml writes; any exception here or in
                // the merge below is caught and replaces the whole layout with defaultRooms.
                _rooms = Serialize.DeserializeFromXML<List<RVCRoomBE>>(Constant.PathXml + Constant.XmlFileArrayOfRooms);

                // Without the global board list the tables keep whatever descriptions and totals
                // the XML held.
                if (GlobalVars.GlobalListBoardsBD != null)
                {
                    if (_rooms != null)
                    {
                        for (int r = 0; r < _rooms.Count; r++)
                        {
                            for (int t = 0; t < _rooms[r].Tables.Count; t++)
                            {
                                // SingleOrDefault throws when two boards share an Id, which sends
                                // the constructor to the default-room fallback.
                                var sale = GlobalVars.GlobalListBoardsBD.SingleOrDefault(x => x.Id == _rooms[r].Tables[t].Number);
                                if (sale != null)
                                {
                                    _rooms[r].Tables[t].Description = sale.Description;

                                    _rooms[r].Tables[t].Total = sale.Total;
                                   _rooms[r].Tables[t].LoginDate = sale.LoginDate;
                                   _rooms[r].Tables[t].LogoutDate = sale.LogoutDate;
                                   _rooms[r].Tables[t].InitialUser = sale.InitialUser;
                                }
                                else
                                {
                                    // A table with no matching board gets an empty description but
                                    // keeps its other stored values.
                                    _rooms[r].Tables[t].Description = "";
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
                _rooms = this.defaultRooms();
            }

            // Availability is read from the database only after the layout is settled, so it
            // applies to the fallback layout too.
            this.SetAvailability();

            // The window receives this controller and the same list object held in _rooms.
            _frontWindow = new RVCMainWindowUI(context, _rooms, this);

            _frontWindow.SetPosition(Gtk.WindowPosition.Center);
            // Built hidden; ShowFrontWindowController shows it once table data has been loaded.
            _frontWindow.Hide();
        }

        /// <summary>The set available.</summary>
        public void SetAvailability()
        {
            // Queries the database once per table. Status 1 maps to OCCUPPIED, 3 to CONSULT, and
            // 0, 2, any other code or a missing record to OPEN.
            foreach (RVCRoomBE room in _rooms)
            {
                for (int i = 0; i < room.Tables.Count; i++)
                {
                    // se for mesa livre
                    if (room.Tables[i].Number == -1)
                    {
                        // Free tables are looked up by their derived number, TableStartNumber plus
                        // position.
                        var sale = SaleZoneAreaObjectBO.GetInstance().DbSelect(room.TableStartNumber + i);
                        if (sale != null)
                        {
                            switch (sale.Status)
                            {
                                case 1:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED;
                                    break;
                                case 0:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                                case 2:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                                case 3:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.CONSULT;
                                    break;
                                default:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                            }

                        }
                        else
                        {
                            room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                        }
                    }
                    else
                    {
                        // Numbered tables are looked up by their own Number, with the same status
                        // mapping as above.
                        var sale = SaleZoneAreaObjectBO.GetInstance().DbSelect(room.Tables[i].Number);
                        if (sale != null)
                        {
                            switch (sale.Status)
                            {
                                case 1:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED;
                                    break;
                                case 0:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                                case 2:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                                case 3:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.CONSULT;
                                    break;
                                default:
                                    room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                                    break;
                            }

                        }
                        else
                        {
                            room.Tables[i].Availability = RVCRoomBE.Table.AvailabilityEnum.OPEN;
                        }
                    }
                }
            }
        }

        /// <summary>The default rooms.</summary>
        /// <returns>The List of RVCRoomBE.</returns>
        public List<RVCRoomBE> defaultRooms()
        {
            // Replaces _rooms as well as returning it, so the caller's assignment and the field
            // refer to one list.
            _rooms = new List<RVCRoomBE>();

            // The first argument is the list count, 0 at this point, and the room starts with
            // empty table and object lists.
            RVCRoomBE esplanada = new RVCRoomBE(_rooms.Count, Language.Translate(14387), new List<RVCRoomBE.Table>(), new List<RVCRoomBE.Object>(), Constant.PathRVCImages + "room/geral_esplanada.png", 0);
            _rooms.Add(esplanada);

            return _rooms;
        }

        /// <summary>The update board.</summary>
        /// <param name="boardNumber">The board number.</param>
        /// <param name="availability">The availability.</param>
        public void UpdateBoard(int boardNumber, RVCRoomBE.Table.AvailabilityEnum availability)
        {

            // Changes only the in-memory table; nothing is written to the database or the XML
            // file, and the window redraw then picks up the new state.
            this.SetAvailability(boardNumber, availability);
            _frontWindow.ReSetAvailability();

        }
        /// <summary>The set available.</summary>
        /// <param name="tableNumber">The table number.</param>
        /// <param name="availability">The availability.</param>
        public void SetAvailability(int tableNumber, RVCRoomBE.Table.AvailabilityEnum availability)
        {
            // Every matching table in every room is updated, so tables sharing a number across
            // rooms all change.
            foreach (RVCRoomBE room in _rooms)
            {
                for (int i = 0; i < room.Tables.Count; i++)
                {
                    // se for mesa livre
                    if (room.Tables[i].Number == -1)
                    {
                        // E.g. with TableStartNumber 10, the free table at position 3 answers to
                        // tableNumber 13.
                        if ((i + room.TableStartNumber) == tableNumber)
                        {
                            room.Tables[i].Availability = availability;
                        }
                    }
                    else
                    {
                        if (room.Tables[i].Number == tableNumber)
                        {
                            room.Tables[i].Availability = availability;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set description
        /// </summary>
        /// <param name="tableNumber">The table number</param>
        /// <param name="description">The new description</param>
        public void SetDescription(int tableNumber, string description)
        {
            // Uses the same matching rule as SetAvailability(int, AvailabilityEnum).
            foreach (RVCRoomBE room in _rooms)
            {
                for (int i = 0; i < room.Tables.Count; i++)
                {
                    // se for mesa livre
                    if (room.Tables[i].Number == -1)
                    {
                        if ((i + room.TableStartNumber) == tableNumber)
                        {
                            room.Tables[i].Description = description;
                        }
                    }
                    else
                    {
                        if (room.Tables[i].Number == tableNumber)
                        {
                            room.Tables[i].Description = description;
                        }
                    }
                }
            }

            // The window is refreshed for this number even when no table matched.
            _frontWindow.RefreshDescription(tableNumber);
        }

        /// <summary>The reset all boards status.</summary>
        public void ResetAllBoardStatus()
        {
            // Re-reads every stored board and re-derives availability only; descriptions, totals,
            // dates and users are left as they are, unlike in ShowFrontWindowController.
            System.Data.DataTable dt = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectDataTable();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int boardNumber = int.Parse(dt.Rows[i]["Id"].ToString());
                    // int.Parse throws on a null or non-numeric Id or Status, leaving earlier rows
                    // applied and skipping the redraw below.
                    int boardStatus = int.Parse(dt.Rows[i]["Status"].ToString()); // 0 - Livre; 1 - Ocupada; 2 - Liquidado; 3 - Saldada

                    RVCRoomBE.Table.AvailabilityEnum avalabilityTable;
                    // Here any status other than 0, 1 or 2 becomes CONSULT, whereas the
                    // parameterless SetAvailability maps unknown codes to OPEN.
                    if (boardStatus == 2 || boardStatus == 0) { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.OPEN; } else if (boardStatus == 1) { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED; } else { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.CONSULT; }

                    // Each row scans all tables in all rooms, so the work grows with rows times
                    // tables.
                    foreach (RVCRoomBE room in _rooms)
                    {
                        for (int i2 = 0; i2 < room.Tables.Count; i2++)
                        {
                            // se for mesa livre
                            if (room.Tables[i2].Number == -1)
                            {
                                if ((i2 + room.TableStartNumber) == boardNumber)
                                {
                                    room.Tables[i2].Availability = avalabilityTable;
                                }
                            }
                            else
                            {
                                if (room.Tables[i2].Number == boardNumber)
                                {
                                    room.Tables[i2].Availability = avalabilityTable;
                                }
                            }
                        }
                    }
                }

                // The redraw happens only when the query returned a table.
                _frontWindow.ReSetAvailability();
            }
        }

        /// <summary>The show front window controller.</summary>
        /// <param name="parameter">The parameter.</param>
        public void ShowFrontWindowController(String parameter)
        {
            // parameter is a 1-based room index: "2" shows the room at index 1; zero, out-of-range
            // or non-numeric values leave the current room shown.
            if (!string.IsNullOrEmpty(parameter))
            {
                int index = 0;
                if (int.TryParse(parameter, out index))
                {
                    if (index > 0 && index <= _rooms.Count)
                    {
                        _frontWindow.ShowRoom(index - 1);
                    }
                }
            }
            // Set just before the timer check below, so a newly created timer is started at once.
            GlobalVars.GlobalAutoUpdateTables = true;
            // Atualização Automática
            if (_timerRefresh == null)
            {
                // Created only on the first call; its Elapsed handler captures this first
                // parameter, so every later tick re-shows that room even if later calls passed
                // another one.
                _timerRefresh = new System.Timers.Timer();
                // Nine seconds between refreshes; System.Timers.Timer repeats by default, so the
                // refresh keeps running until the timer is disabled.
                _timerRefresh.Interval = 9000;
                _timerRefresh.Elapsed += delegate (object sender, System.Timers.ElapsedEventArgs e)
                {
                    // Elapsed is raised on a thread-pool thread, so the refresh is posted to the
                    // GTK main loop before it touches the window.
                    Gtk.Application.Invoke(delegate
                    {
                        this.ShowFrontWindowController(parameter);
                    });
                };

                if (GlobalVars.GlobalAutoUpdateTables)
                {
                    _timerRefresh.Start();
                }

            }
            else
            {
                // Later calls re-enable the existing timer, resuming it if it had been disabled.
                if (_timerRefresh != null) { _timerRefresh.Enabled = true; }
            }


            // Unlike ResetAllBoardStatus, each row here also refreshes the description, total,
            // login and logout dates and initial user.
            System.Data.DataTable dt = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectDataTable();
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int boardNumber = int.Parse(dt.Rows[i]["Id"].ToString());
                    int boardStatus = int.Parse(dt.Rows[i]["Status"].ToString()); // 0 - Livre; 1 - Ocupada; 2 - Liquidado; 3 - Saldada
                    string boardDescription = dt.Rows[i]["description"].ToString();
                    decimal boardTotal = 0;
                    // Null columns keep their defaults: total 0, both dates DateTime's default
                    // value and initial user 0.
                    if (!dt.Rows[i].IsNull("total"))
                    {
                        boardTotal = StringUtils.StringToDecimal(dt.Rows[i]["total"].ToString());
                    }

                    DateTime boardLoginDate = new DateTime();
                    if (!dt.Rows[i].IsNull("logindate"))
                    {
                        boardLoginDate = Convert.ToDateTime(dt.Rows[i]["logindate"].ToString());
                    }

                    DateTime boardLogoutDate = new DateTime();
                    if (!dt.Rows[i].IsNull("logoutdate"))
                    {
                        boardLogoutDate = Convert.ToDateTime(dt.Rows[i]["logoutdate"].ToString());
                    }

                    int boardInitialUser = 0;
                    if (!dt.Rows[i].IsNull("initialuser"))
                    {
                        boardInitialUser = Convert.ToInt32(dt.Rows[i]["initialuser"].ToString());
                    }

                    RVCRoomBE.Table.AvailabilityEnum avalabilityTable;
                    // Same status mapping as ResetAllBoardStatus: 0 or 2 open, 1 occupied,
                    // anything else consult.
                    if (boardStatus == 2 || boardStatus == 0) { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.OPEN; } else if (boardStatus == 1) { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.OCCUPPIED; } else { avalabilityTable = RVCRoomBE.Table.AvailabilityEnum.CONSULT; }

                    foreach (RVCRoomBE room in _rooms)
                    {
                        for (int i2 = 0; i2 < room.Tables.Count; i2++)
                        {
                            // se for mesa livre
                            if (room.Tables[i2].Number == -1)
                            {
                                if ((i2 + room.TableStartNumber) == boardNumber)
                                {
                                    room.Tables[i2].Availability = avalabilityTable;
                                    room.Tables[i2].Description = boardDescription;
                                    room.Tables[i2].Total = boardTotal;
                                    room.Tables[i2].LoginDate = boardLoginDate;
                                    room.Tables[i2].LogoutDate = boardLogoutDate;
                                    room.Tables[i2].InitialUser = boardInitialUser;
                                }
                            }
                            else
                            {
                                if (room.Tables[i2].Number == boardNumber)
                                {
                                    room.Tables[i2].Availability = avalabilityTable;
                                    room.Tables[i2].Description = boardDescription;
                                    room.Tables[i2].Total = boardTotal;
                                    room.Tables[i2].LoginDate = boardLoginDate;
                                    room.Tables[i2].LogoutDate = boardLogoutDate;
                                    room.Tables[i2].InitialUser = boardInitialUser;
                                }
                            }
                        }
                    }
                }
                // The window is shown only when the query returned a table; a null result leaves
                // it as it was.
                _frontWindow.ReSetAvailability();
                _frontWindow.Show();
            }
        }

        /// <summary>The close front window controller.</summary>
        public void CloseFrontWindowController()
        {
            // Destroys the window that all controllers share through the static field.
            _frontWindow.Destroy();
        }

        /// <summary>The save room.</summary>
        /// <param name="room">The room.</param>
        /// <param name="roomIndex">The room index.</param>
        public void saveRoom(RVCRoomBE room, int roomIndex)
        {
            // Replaces the room in memory only; saveRoomsInXml must be called to persist it, and
            // an index outside the list throws ArgumentOutOfRangeException.
            _rooms[roomIndex] = room;
        }

        /// <summary>The add room.</summary>
        /// <param name="room">The room.</param>
        public void addRoom(RVCRoomBE room)
        {
            // Appends in memory; the new room's 1-based index for ShowFrontWindowController equals
            // the new count.
            _rooms.Add(room);
        }

        /// <summary>The delete room.</summary>
        /// <param name="roomIndex">The room index.</param>
        public void deleteRoom(int roomIndex)
        {
            // Removing shifts every later room down one index, which changes the numbers
            // ShowFrontWindowController accepts for them.
            _rooms.RemoveAt(roomIndex);
        }

        /// <summary>The save rooms in xml.</summary>
        public void saveRoomsInXml()
        {
            // Writes the whole current list to the same file the constructor reads, overwriting
            // the saved layout.
            Serialize.SerializeToXML<List<RVCRoomBE>>(Constant.PathXml + Constant.XmlFileArrayOfRooms, this._rooms);
        }

        /// <summary>The get table number.</summary>
        /// <returns>The System.Int32.</returns>
        public int GetTableNumber()
        {
            // Answered from the window's state rather than from _rooms.
            return _frontWindow.GetTableNumber();
        }
    }
}
