/// <summary>
/// The end of an asynchronous transport-document submission (envioDocumentoTransporte), handed to
/// envioDocumentoTransporteCompletedEventHandler: the answer's parts, or the error or cancellation.
/// </summary>
public partial class envioDocumentoTransporteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private readonly object[] results;

    internal envioDocumentoTransporteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks>Throws the call's error, or on cancellation, instead of giving a result.</remarks>
    public object[] Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return this.results;
        }
    }
}
