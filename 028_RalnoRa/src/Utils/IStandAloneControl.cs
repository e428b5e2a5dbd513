namespace RalnoRa.Utils
{
    /// <summary>A control that shows itself as a dialog (the dialog factories of the back office).</summary>
    public interface IStandAloneControl
    {
        bool? ShowDialog(object info, out object result);
    }
}
