/*
 * Picks a document series id by walking a chain of candidate sources and accepting a candidate
 * only if it is found and active in the global series list. Select tries the globally selected
 * series, then the terminal's per-document-type default, then the table and user defaults in the
 * order set by ConfigPriority, then the terminal default, and finally the literal 1.
 * SelectForOrders skips the global selection and always tries the table before the user.
 * SelectEntity turns the chosen id into the matching entity.
 */
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;

namespace RalnoRa.Business
{
    /// <summary>
    /// Selects a document serie by a certain priority
    /// </summary>
    public static class DocumentSeriesSelector
    {
        /// <summary>
        /// Returns null when the chosen id, including the fallback 1, is absent from the global
        /// series list.
        /// </summary>
        public static XConfigDocumentsSeriesBE SelectEntity(int documentTypeId = default, UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            var selectedId = Select(documentTypeId, user, table);

            return GlobalVars.GlobalListXConfigDocumentsSeries
                             .FirstOrDefault(s => s.Id == selectedId);
        }

        public static int Select(int documentTypeId = default, UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            // A positive, active global selection overrides every other source, including any
            // passed user or table.
            if (GlobalVars.GlobalSelectedSerieId > 0 && IsActive(GlobalVars.GlobalSelectedSerieId))
            {
                return GlobalVars.GlobalSelectedSerieId;
            }

            var docDefaults = TerminalConfiguration.DicDocDefaultsConfig;
            // With the default documentTypeId of 0, only a dictionary entry keyed 0 can match. A
            // SerieId of 0 in the entry is skipped.
            if (docDefaults.ContainsKey(documentTypeId) && docDefaults[documentTypeId].SerieId != 0 && IsActive(docDefaults[documentTypeId].SerieId))
            {
                return TerminalConfiguration.DicDocDefaultsConfig[documentTypeId].SerieId;
            }

            // For any ConfigPriority value other than the two handled cases, table and user
            // defaults are skipped entirely.
            switch (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority)
            {
                case ConfigPriorities.TableEmployeeTerminal:
                    if (table != null && table.DefaultSerieId > 0 && IsActive(table.DefaultSerieId))
                    {
                        return table.DefaultSerieId;
                    }

                    if (user != null && user.DefaultSerieId > 0 && IsActive(user.DefaultSerieId))
                    {
                        return user.DefaultSerieId;
                    }

                    break;

                case ConfigPriorities.EmployeeTableTerminal:
                    if (user != null && user.DefaultSerieId > 0 && IsActive(user.DefaultSerieId))
                    {
                        return user.DefaultSerieId;
                    }

                    if (table != null && table.DefaultSerieId > 0 && IsActive(table.DefaultSerieId))
                    {
                        return table.DefaultSerieId;
                    }

                    break;
            }

            // The fallback 1 is not checked with IsActive. For example, an inactive terminal
            // default of 5 yields 1.
            return TerminalConfiguration.DefaultSerieId > 0 && IsActive(TerminalConfiguration.DefaultSerieId) ? TerminalConfiguration.DefaultSerieId : 1;
        }

        /// <summary>
        /// Same chain as Select minus the global selection, with the table always ahead of the user
        /// regardless of ConfigPriority.
        /// </summary>
        public static int SelectForOrders(int documentTypeId = default, UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            var docDefaults = TerminalConfiguration.DicDocDefaultsConfig;

            if (docDefaults.ContainsKey(documentTypeId) && docDefaults[documentTypeId].SerieId != 0 && IsActive(docDefaults[documentTypeId].SerieId))
            {
                return TerminalConfiguration.DicDocDefaultsConfig[documentTypeId].SerieId;
            }

            if (table != null && table.DefaultSerieId > 0 && IsActive(table.DefaultSerieId))
            {
                return table.DefaultSerieId;
            }

            if (user != null && user.DefaultSerieId > 0 && IsActive(user.DefaultSerieId))
            {
                return user.DefaultSerieId;
            }

            return TerminalConfiguration.DefaultSerieId > 0 && IsActive(TerminalConfiguration.DefaultSerieId) ? TerminalConfiguration.DefaultSerieId : 1;
        }

        /// <summary>
        /// An id not found in the list gives null, which `?? true` turns into inactive. So unknown
        /// ids are rejected just like inactive ones.
        /// </summary>
        private static bool IsActive(int documentSeriesId)
        {
            var documentSerie = GlobalVars.GlobalListXConfigDocumentsSeries
                            .FirstOrDefault(s => s.Id == documentSeriesId);

            return !(documentSerie?.Inactive ?? true);
        }
    }
}
