/*
 * Works out, for each day-close block, whether it is enabled for this terminal. Call Load before
 * GetStatus, since GetStatus reads only the dictionary that Load fills. When the close-day
 * send-email setting is on, every block is enabled and no printers are read. Otherwise the
 * terminal's day-close printers come from two global lists. Each printer's report maps to a
 * document type, and that type's region expressions decide which blocks are on.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Business
{
    public class DayCloseBlockStatus
    {
        private readonly Dictionary<DayCloseBlocks, bool> _dayCloseBlockState = new Dictionary<DayCloseBlocks, bool>();

        public void Load(DbUniversal dbContext = null)
        {
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            if (GlobalVars.GlobalXConfigBE.CloseDaySendEmail)
            {
                foreach (object enumValue in Enum.GetValues(typeof(DayCloseBlocks)))
                {
                    _dayCloseBlockState[(DayCloseBlocks)enumValue] = true;
                }
                return;
            }

            List<XConfigDocumentsPrintersBE> allDayClosePrinters = new List<XConfigDocumentsPrintersBE>();
            LoadAllDayClosePrinters(allDayClosePrinters);
            PrinterFixedBO printerBO = new PrinterFixedBO(dbContext);
            foreach (XConfigDocumentsPrintersBE printer in allDayClosePrinters)
            {
                // Reports are looked up by their lowercased name, and a report with no dictionary
                // entry adds no state.
                string report = printer.Report.ToLower();
                if (GlobalVars.GlobalDictDok.TryGetValue(report, out string dokTipoDocName))
                {
                    List<DokRegionBE> dokRegionsList = printerBO.GetRegionList(dokTipoDocName);
                    LoadStatusFromDokRegions(dokRegionsList);
                }
            }
        }

        private void LoadStatusFromDokRegions(List<DokRegionBE> dokRegions)
        {
            DokBlockManager<DayCloseBlocks> dokBlockManager = new DokBlockManager<DayCloseBlocks>();
            foreach(DokRegionBE dokRegion in dokRegions)
            {
                (DayCloseBlocks dayCloseBlock, bool newStatus) = dokBlockManager.GetEnumFromRegionExpression(dokRegion.ResultLine);

                // A true status sticks and a false one can be replaced. For example, false from
                // one report and then true from another gives true, while true followed by false
                // stays true.
                if (!_dayCloseBlockState.ContainsKey(dayCloseBlock))    // still not initialized
                    _dayCloseBlockState[dayCloseBlock] = newStatus;
                else if (!_dayCloseBlockState[dayCloseBlock])
                    _dayCloseBlockState[dayCloseBlock] = newStatus;
            }
        }

        private static void LoadAllDayClosePrinters(List<XConfigDocumentsPrintersBE> allDayClosePrinters)
        {
            if (GlobalVars.GlobalListPrintersFDIA != null)
                allDayClosePrinters.AddRange(GlobalVars.GlobalListPrintersFDIA.Where(p => p.TerminalId == IniFile.Terminal));

            if (GlobalVars.GlobalListPrintersCDIA != null)
                allDayClosePrinters.AddRange(GlobalVars.GlobalListPrintersCDIA.Where(p => p.TerminalId == IniFile.Terminal));
        }

        public bool GetStatus(DayCloseBlocks blocks)
        {
            // A block that no region mentioned reads as false.
            return _dayCloseBlockState.TryGetValue(blocks, out bool value) && value;
        }
    }
}
