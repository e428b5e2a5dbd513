/*
 * Declares reading a scale's weight, identified by Guid, as a string result.
 */
using RalnoRa.Entities;
using System;

namespace RalnoRa.Scales
{
    public interface IScaleReadWeightDriver
    {
        FunctionResponse<string> ReadWeight(Guid scaleGuid);
    }
}
