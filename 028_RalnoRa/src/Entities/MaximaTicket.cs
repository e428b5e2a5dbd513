/*
 * Groups a ticket header with its list of detail lines. The constructor creates both, so Header
 * and Details are never null unless a caller assigns null through the setters.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities
{
	public class MaximaTicket
	{
        #region Properties
        MaximaTicketHeader _header;
        public MaximaTicketHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        List<MaximaTicketDetail> _details;
        public List<MaximaTicketDetail> Details
        {
            get { return _details; }
            set { _details = value; }
        }
        #endregion

        public MaximaTicket()
        {
            this._header = new MaximaTicketHeader();
            this._details = new List<MaximaTicketDetail>();
        }
	}
}
