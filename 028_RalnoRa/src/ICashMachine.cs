using System;

namespace RalnoRa
{
    /// <summary>
    /// Cash machine device interface; results and failures arrive asynchronously through the
    /// events.
    /// </summary>
    public interface ICashMachine
    {
        event EventHandler<ResponseArgs> ResponseReceived;
        event EventHandler<ExceptionArgs> ExceptionLaunched;
        event EventHandler<CROperationArgs> CashRegisterOperationReceived; 
        string RequestSaleWithValue(decimal value);
        string RequestPaymentWithValue(decimal value);
        void RequestCancellation();
    }
}
