/*
 * Extra configuration with an Id and a runtime ObjectType, stored as a string through Serialize
 * and Deserialize.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public interface IExtraConfigData
    {
        string Id { get; set; }
        
        Type ObjectType { get; }
        string Serialize();

        bool Deserialize(string objectString);
    }
}
