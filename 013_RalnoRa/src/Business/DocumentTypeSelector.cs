/*
 * Picks a document type id by walking a chain of candidate sources, accepting a candidate only if
 * it is found and active in the global type list. Select tries the global selection, then the
 * table and user defaults in the order set by ConfigPriority, then the terminal default, and falls
 * back to 1. Unlike the series selector it has no per-document-type terminal step. SelectForOrders
 * ignores the global selection and always tries the table first.
 */
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;

namespace RalnoRa.Business
{
    /// <summary>
    /// Selects a document type by a certain priority
    /// </summary>
    public static class DocumentTypeSelector
    {
        /// <summary>
        /// Returns null when the chosen id, including the fallback 1, is missing from the global
        /// type list.
        /// </summary>
        public static XConfigDocumentsTypesBE SelectEntity(UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            var selectedId = Select(user, table);

            return GlobalVars.GlobalListXConfigDocumentsTypes
                             .FirstOrDefault(s => s.Id == selectedId);
        }

        public static int Select(UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            if (GlobalVars.GlobalSelectedDocumentTypeId > 0 && IsActive(GlobalVars.GlobalSelectedDocumentTypeId))
            {
                return GlobalVars.GlobalSelectedDocumentTypeId;
            }

            // Any ConfigPriority value besides these two skips table and user and goes straight to
            // the terminal default.
            switch (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority)
            {
                case ConfigPriorities.TableEmployeeTerminal:
                    if (table != null && table.DefaultDocumentTypeId > 0 && IsActive(table.DefaultDocumentTypeId))
                    {
                        return table.DefaultDocumentTypeId;
                    }

                    if (user != null && user.DefaultDocumentTypeId > 0 && IsActive(user.DefaultDocumentTypeId))
                    {
                        return user.DefaultDocumentTypeId;
                    }

                    break;

                case ConfigPriorities.EmployeeTableTerminal:
                    if (user != null && user.DefaultDocumentTypeId > 0 && IsActive(user.DefaultDocumentTypeId))
                    {
                        return user.DefaultDocumentTypeId;
                    }

                    if (table != null && table.DefaultDocumentTypeId > 0 && IsActive(table.DefaultDocumentTypeId))
                    {
                        return table.DefaultDocumentTypeId;
                    }

                    break;
            }

            // The last-resort 1 is returned without an active check.
            return TerminalConfiguration.DefaultDocumentTypeId > 0 && IsActive(TerminalConfiguration.DefaultDocumentTypeId) ? TerminalConfiguration.DefaultDocumentTypeId : 1;
        }

        /// <summary>
        /// Table always precedes user here, whatever ConfigPriority says.
        /// </summary>
        public static int SelectForOrders(UserBE user = null, SaleZoneAreaObjectBE table = null)
        {
            if (table != null && table.DefaultDocumentTypeId > 0 && IsActive(table.DefaultDocumentTypeId))
            {
                return table.DefaultDocumentTypeId;
            }

            if (user != null && user.DefaultDocumentTypeId > 0 && IsActive(user.DefaultDocumentTypeId))
            {
                return user.DefaultDocumentTypeId;
            }

            return TerminalConfiguration.DefaultDocumentTypeId > 0 && IsActive(TerminalConfiguration.DefaultDocumentTypeId) ? TerminalConfiguration.DefaultDocumentTypeId : 1;
        }

        /// <summary>
        /// An unknown id yields null, which counts as inactive through `?? true`.
        /// </summary>
        private static bool IsActive(int documentTypeId)
        {
            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes
                            .FirstOrDefault(s => s.Id == documentTypeId);

            return !(documentType?.Inactive ?? true);
        }
    }
}
