/*
 * Extendable object with an integer Id beside its custom values.
 */
using System;

namespace RalnoRa.Entities
{
    public class ExtraTableRecord : ExtendableObject
    {
        public ExtraTableRecord()
        {

        }

        public Int32 Id { get; set; }
    }
}
