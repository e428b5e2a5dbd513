using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A connection of an X64 handheld: the device, the salesman using it and whether he is logged.
    /// </summary>
    public class X64ConnectionBE
    {
        public int Id { get; set; }
        public int IDX64 { get; set; }
        public int IDSalesMan { get; set; }
        public string Name { get; set; }
        public bool IsLogged { get; set; }

        /// <summary>The handhelds screen's name of IsLogged.</summary>
        public bool Logged => IsLogged;
    }
}
