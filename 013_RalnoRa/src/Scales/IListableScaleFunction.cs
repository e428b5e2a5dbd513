/*
 * Adds a Name and a Description to a scale function.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Interfaces;

namespace RalnoRa.Scales
{
    public interface IListableScaleFunction : IScaleFunction
    {
        string Name { get; }

        string Description { get; }
    }
}
