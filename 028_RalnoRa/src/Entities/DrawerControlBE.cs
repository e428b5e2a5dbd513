/*
 * Holds one DrawerControl row: a user at a terminal, with SessionDate and OsDate.
 */
using System;

namespace RalnoRa.Entities
{
	public class DrawerControlBE
	{
		public DrawerControlBE()
		{
		}

        public int Id{ get; set; }
        public int UserId{ get; set; }
        public int TerminalId{ get; set; }
        public DateTime SessionDate{ get; set; }
        public DateTime OsDate { get; set; }
	}
}
