using System;
using System.Threading.Tasks;
using RalnoRa.Entities.XDSoba.Dto;
using RalnoRa.Utils;

namespace RalnoRa.Entities.XDSoba
{
    /// <summary>
    /// What the XDSoba (self-service ordering) hub asks of the point of sale: orders, transfers and
    /// voids on a table, and the bill of a table. The POS application implements it.
    /// </summary>
    public interface IXDSobaOperations
    {
        void InitializeSobaOperations(XDLogger logger);

        bool ProcessRequestSendToTableGeneric(IXDSobaRequestDto request, int virtualTerminalId);

        XDSobaBillResponseDto Bill(XDSobaBillRequestDto request, int virtualTerminalId, Func<XDEmailFileDto, Task> sendPDF);
    }
}
