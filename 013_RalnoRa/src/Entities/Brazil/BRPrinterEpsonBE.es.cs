/*
 * Carries one printer command's name, states, error message and return as plain strings.
 */
namespace RalnoRa.Entities.Brazil
{
    public class BRPrinterEpsonBE
    {
            /// <summary>
            /// Starts all five properties as empty strings, not null, so callers can read them
            /// before assignment.
            /// </summary>
            public BRPrinterEpsonBE()
            {
                CommandName = string.Empty;
                PrinterState = string.Empty;
                FiscalState = string.Empty;
                ErrorMessage = string.Empty;
                CommandReturn = string.Empty;
            }

            public string CommandName { get; set; }
            public string PrinterState { get; set; }
            public string FiscalState { get; set; }
            public string ErrorMessage { get; set; }
            public string CommandReturn { get; set; }     
    }
}
