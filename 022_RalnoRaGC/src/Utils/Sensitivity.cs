namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The sensitivity level of a field that is not sensitive (SensitiveData levels run from 1 to
    /// SensitiveData.MaxSensitiveLevel; 0 removes the field).
    /// </summary>
    public enum Sensitivity
    {
        Sensitivity_None = 0
    }
}
