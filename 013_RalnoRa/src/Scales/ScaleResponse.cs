using System;

namespace RalnoRa.Scales
{
    /// <summary>
    /// What a scale function or the scales helper process hands back: the data as text (JSON for
    /// objects) and the type it holds, so the caller knows how to read it.
    /// </summary>
    public class ScaleResponse
    {
        public string Data { get; set; }

        public Type DataType { get; set; }
    }
}
