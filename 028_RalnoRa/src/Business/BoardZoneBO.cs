/*
 * Manages board zones, which are numbered ranges of boards. It passes create, read, update and
 * delete calls to Db, and it answers lookups from the cached GlobalVars.GlobalListBoardZone rather
 * than from the database. A board number belongs to a zone when it lies between InitialValue and
 * FinalValue inclusive, and each lookup takes the first zone in list order that matches.
 * SaveBoardsZones replaces the stored zones as a whole, and CreateDefaultBoardZones builds the
 * starting set for the licensed program. GetNexDeliveryFreeTable is the one method here that
 * queries board status directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Data;

using RalnoRa.Utils;
using System.Data.Common;

namespace RalnoRa.Business
{
    public class BoardZoneBO
    {
        #region Constants

        #endregion

        #region Variáveis internas

        /// <summary>
        /// Shared instance handed out by GetInstance. It is created on the first request and reused
        /// afterwards.
        /// </summary>
        private static BoardZoneBO _instance;

        /// <summary>
        /// Zone exposed through Salezone. It is null after the parameterless constructor.
        /// </summary>
        private BoardZoneBE _boardZone;

        #endregion

        #region Construtores
        /// <summary>
        /// Construtor para BoardZoneBO
        /// </summary>
        public BoardZoneBO()
        {

        }

        /// <summary>
        /// Construtor e preencimento de dados para BoardZoneBO
        /// </summary>
        /// <param name="boardZone">Zona de venda</param>
        public BoardZoneBO(SaleZoneBE boardZone)
        {
            _boardZone = new BoardZoneBE();
        }

        /// <returns>Devolve a Instancia da classe</returns>
        public static BoardZoneBO GetInstance()
        {
            // Creates the shared instance on the first call, so every later call returns the same
            // object.
            if (_instance == null)
            {
                _instance = new BoardZoneBO();
            }
            return _instance;
        }

        #endregion

        #region Propriedades

        public BoardZoneBE Salezone
        {
            get { return _boardZone; }
            set { _boardZone = value; }
        }

        #endregion

        #region Métodos da base de dados 
        /// <summary>
        /// Faz a inserção dos dados na BD
        /// </summary>
        /// <returns>Número de linhas afetadas</returns>
        public int DbInsert(BoardZoneBE boardZone)
        {
            return Db.BoardZoneInsert(boardZone);
        }

        /// <summary>
        /// Faz a atualização de dados na BD
        /// </summary>
        /// <returns>Número de linhas afetadas</returns>
        public int DbUpdate(BoardZoneBE boardZone)
        {
            return Db.BoardZoneUpdate(boardZone);
        }

        /// <summary>
        /// Faz Eliminação dos dados na BD
        /// </summary>
        /// <returns>Número de linhas afetadas</returns>
        public int DbDelete(BoardZoneBE boardZone)
        {
            return Db.BoardZoneDelete(boardZone);
        }

        /// <summary>
        /// Carrega um item para ser ALTERADO
        /// </summary>
        public BoardZoneBE DbSelect(int boardZoneId)
        {
            return Db.BoardZoneSelect(boardZoneId);
        }

        public List<BoardZoneBE> BoardZoneSelectAll()
        {
            return Db.BoardZoneSelectAll();
        }

        #endregion

        #region globais
        /// <summary>
        /// Returns the ItemPrice of the first zone whose inclusive range holds boardNumber, or 0
        /// when no zone does. With the three default zones, board 50 falls in 41 to 110 and gets
        /// that zone's price of 1, while board 141 matches nothing and gets 0.
        /// </summary>
        public static int GetBoardItemPrice(int boardNumber)
        {
            for (int i = 0; i < GlobalVars.GlobalListBoardZone.Count; i++)
            {
                if (boardNumber >= GlobalVars.GlobalListBoardZone[i].InitialValue &&
                    boardNumber <= GlobalVars.GlobalListBoardZone[i].FinalValue)
                {
                    return GlobalVars.GlobalListBoardZone[i].ItemPrice;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null whenever a precondition fails: the board number must be positive, the item
        /// must carry a positive AlternativeTaxId, the client country code must be 351, and the
        /// first zone holding the board must have UseAlternativeTax set. Only then is the tax with
        /// that Id looked up in GlobalVars.GlobalListTaxes, and that lookup can still yield null.
        /// </summary>
        public XConfigTaxesBE GetItemAlternativeTax(int boardNumber, ItemBE item)
        {
            if (boardNumber <= 0) { return null; }
            if (item == null || item.AlternativeTaxId <= 0) { return null; }
            if (SolroMex.ClientCountryCode != 351) { return null; }
            var boardZone = GlobalVars.GlobalListBoardZone.FirstOrDefault(o => boardNumber >= o.InitialValue && boardNumber <= o.FinalValue);
            if (boardZone == null || !boardZone.UseAlternativeTax) { return null; }

            return GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == item.AlternativeTaxId);

        }
        #endregion globals

        public BoardZoneBE GetZoneEntity(int boardNumber)
        {
            // Unlike the price and tax lookups, this skips zones with Id 1 or lower, so a board
            // covered only by such a zone returns null.
            var boardZone = GlobalVars.GlobalListBoardZone.Find(l => (boardNumber >= l.InitialValue && boardNumber <= l.FinalValue) && l.Id > 1);

            return boardZone;
        }

        /// <summary>
        /// Guarda alterações introduzidas nas entidades, na base de dados (elimina tudo)
        /// </summary>
        /// <param name="boardZones"></param>
        public void SaveBoardsZones(List<BoardZoneBE> boardZones)
        {
            try
            {
                // Replaces every stored zone: all rows are deleted first, then each entry is
                // inserted. An exception is logged and rethrown; a failure part way through leaves
                // just the zones inserted before it.
                Db.CurrentDatabase.ExecuteCommand("Delete from BoardZones;");
                // An empty list leaves the table empty after the delete.
                foreach (var zone in boardZones)
                {
                    DbInsert(zone);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Retorna a lista de zonas default
        /// </summary>
        public List<BoardZoneBE> CreateDefaultBoardZones()
        {
            // Board count for the single default zone: 140 unless the program is Restaurant (200)
            // or E_Pos (1).
            Int32 MaxTables = 140;

            if (SolroMex.XDProgram == License.XDProg.Restaurant)
            { MaxTables = 200; }
            else if (SolroMex.XDProgram == License.XDProg.E_Pos)
            { MaxTables = 1; }

            List<BoardZoneBE> boardZones = new List<BoardZoneBE>();

            BoardZoneBE zone = new BoardZoneBE();
            // Restaurant and E_Pos get one zone spanning 1 to MaxTables with a translated
            // description. Every other program gets three adjacent zones, 1–40, 41–110 and
            // 111–140, which together cover 140 boards.
            if (SolroMex.XDProgram == License.XDProg.E_Pos || SolroMex.XDProgram == License.XDProg.Restaurant) 
            {
                zone = new BoardZoneBE();
                zone.Terminal = 1;
                zone.Description = RalnoRa.Utils.Localization.Language.Translate(20333);
                zone.InitialValue = 1;
                zone.FinalValue = MaxTables;
                zone.ItemPrice = 1;
                zone.AuthorizedEmployees = "";
                zone.UseAlternativeTax = false;
                zone.AuthorizedTerminals = "";
                boardZones.Add(zone);
            }
            else
            {
                zone = new BoardZoneBE();
                zone.Terminal = 1;
                zone.Description = "Bar";
                zone.InitialValue = 1;
                zone.FinalValue = 40;
                zone.ItemPrice = 1;
                zone.AuthorizedEmployees = "";
                zone.AuthorizedTerminals = "";
                boardZones.Add(zone);

                zone = new BoardZoneBE();
                zone.Terminal = 1;
                zone.Description = "Sala";
                zone.InitialValue = 41;
                zone.FinalValue = 110;
                zone.ItemPrice = 1;
                zone.AuthorizedEmployees = "";
                zone.AuthorizedTerminals = "";
                boardZones.Add(zone);

                zone = new BoardZoneBE();
                zone.Terminal = 1;
                zone.Description = "Esplanada";
                zone.InitialValue = 111;
                zone.FinalValue = 140;
                zone.ItemPrice = 1;
                zone.AuthorizedEmployees = "";
                zone.UseAlternativeTax = false;
                zone.AuthorizedTerminals = "";
                boardZones.Add(zone);
            }
            return boardZones;
        }

        public List<SaleZoneAreaObjectBE> GetAllBoardsFromZone(BoardZoneBE zone)
        {
            List<SaleZoneAreaObjectBE> result = new List<SaleZoneAreaObjectBE>();
            SaleZoneAreaObjectBE global = null;

            // Yields one entry per number in the zone's inclusive range, in ascending order. A
            // zone with InitialValue above FinalValue gives an empty list.
            for (int i = zone.InitialValue; i <= zone.FinalValue; i++)
            {
                // SingleOrDefault throws if two cached boards share an Id. A number with no cached
                // board gets a placeholder whose description is the number itself.
                global = GlobalVars.GlobalListAllBoards.SingleOrDefault(o => o.Id == i);
                if (global == null)
                {
                    global = new SaleZoneAreaObjectBE();
                    global.Id = i;
                    global.Description = i.ToString();
                }

                result.Add(global);
            }

            return result;
        }

        /// <summary>
        /// Finds the lowest board number in the zone that the query below does not return, meaning
        /// one absent from xconfigsalezonesareaobjects or whose status equals one of the two
        /// excluded values. Returns InitialValue when no table comes back, 0 when every number in
        /// the range is returned, and 0 after logging any exception.
        /// </summary>
        public Int32 GetNexDeliveryFreeTable(BoardZoneBE zone)
        {
            try
            {
                string sqlCommand = @"select xconfigsalezonesareaobjects.Id as Id from xconfigsalezonesareaobjects
                                where xconfigsalezonesareaobjects.Id >= @p_initialValue and xconfigsalezonesareaobjects.Id <= @p_finalValue
                                and xconfigsalezonesareaobjects.status <> @p_neverOpened and xconfigsalezonesareaobjects.status <> @p_closed ";

                // Works on a clone of the current database object rather than on the shared one.
                DbUniversal db = Db.CurrentDatabase.Clone();
                DbParameter[] parameters =
                    {
                        db.CreateParameter("@p_initialValue", zone.InitialValue),
                        db.CreateParameter("@p_finalValue", zone.FinalValue),
                        db.CreateParameter("@p_neverOpened", 0),
                        db.CreateParameter("@p_closed", 2)
                    };

                DataTable dTable = db.GetDataTable(sqlCommand, parameters);

                if (dTable == null) { return zone.InitialValue; }

                Int32 nextNumber = 0;

                for (Int32 i = zone.InitialValue; i <= zone.FinalValue; i++)
                {
                    bool isUsed = true; //Em principio está logo a usar


                    // Each candidate is checked against every returned row, so the work grows with
                    // range size times row count. Rows with a null Id never match.
                    for (Int32 j = 0; j < dTable.Rows.Count; j++)
                    {
                        //dRows["Id"] - Id da mesa solicitada
                        if (!dTable.Rows[j].IsNull("Id") && Convert.ToInt32(dTable.Rows[j]["Id"]) == i)
                        {
                            isUsed = false;
                            break;
                        }
                    }

                    // Example: for a zone 1 to 5 where the query returns Ids 1, 2 and 4, numbers 1
                    // and 2 are skipped and 3 is returned.
                    if (isUsed == true)
                    {
                        nextNumber = i;
                        break;
                    }
                }

                return nextNumber;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return 0;
            }
        }
    
    } //classe 
}
