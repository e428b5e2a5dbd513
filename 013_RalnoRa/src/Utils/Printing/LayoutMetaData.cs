/*
 * Plain data holder that pairs a layout's Id and Name with a content Type.
 */
using System;

namespace RalnoRa.Utils.Printing
{
    public class LayoutMetaData
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Type ContentType { get; set; }
    }
}
