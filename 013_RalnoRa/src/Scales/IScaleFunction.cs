using RalnoRa.Entities;
using System;

namespace RalnoRa.Scales
{
    /// <summary>
    /// Contract for a scale operation. Execute receives the scale's Guid and returns its
    /// ScaleResponse inside a FunctionResponse.
    /// </summary>
    public interface IScaleFunction
    {
        /// <summary>
        /// Entry point that will be called by the application
        /// </summary>
        FunctionResponse<ScaleResponse> Execute(Guid scaleGuid);

        string Id { get; }

        string ExtraData { get; set; }
    }
}
