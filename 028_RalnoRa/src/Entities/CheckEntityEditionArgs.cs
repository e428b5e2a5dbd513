/*
 * Event data naming an entity by its Type and key object, plus a settable InEdition flag.
 */
using System;

namespace RalnoRa.Entities
{
    public class CheckEntityEditionArgs:EventArgs
    {
        public CheckEntityEditionArgs(){}

        public bool InEdition { get; set; }
        public Type EntityType { get; set; }
        public object EntityKeyId { get; set; }
    }
}
