/*
 * Declares resetting a scale by Guid, returning a non-generic FunctionResponse.
 */
using RalnoRa.Entities;
using System;

namespace RalnoRa.Scales
{
    public interface IScaleResetDriver
    {
        FunctionResponse Reset(Guid scaleGuid);
    }
}
