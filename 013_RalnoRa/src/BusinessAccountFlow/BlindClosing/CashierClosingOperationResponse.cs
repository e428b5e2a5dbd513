using System.Collections.Generic;
using RalnoRa.BusinessAccountFlow.Operation;

namespace RalnoRa.BusinessAccountFlow.BlindClosing
{
    /// <summary>
    /// Result of a cashier closing, which may also carry warnings (the closing went through, but the
    /// user is told something, such as a blind closing that did not match).
    /// </summary>
    public class CashierClosingOperationResponse : BusinessAccountFlowResponse
    {
        private readonly List<string> _warnings = new List<string>();

        public CashierClosingOperationResponse()
        {
        }

        public CashierClosingOperationResponse(bool success) : base(success)
        {
        }

        public bool ContainsWarnings
        {
            get { return _warnings.Count > 0; }
        }

        public void AppendWarning(string warning)
        {
            _warnings.Add(warning);
        }

        public string GetWarningMessage()
        {
            return string.Join("\n", _warnings);
        }
    }
}
