/*
 * Overrides GenericPipe's pipe name and process name with the values for the generic scales
 * service.
 */
using RalnoRa.PosDevices;


namespace RalnoRa.Scales
{
    public class XDGenericScalesPipe : GenericPipe
    {
        public override string PipeName { get { return "XDGenericScalesService"; } }

        public override string ProcessName { get { return "RalnoRa.GenericScales"; } }
    }
}
