/*
 * Operations for import and export: import, export, save data, or create an empty layout.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum ImportExportOperation
    {
        Import,
        Export,
        SaveData,
        CreateEmptyLayout,
    }
}
