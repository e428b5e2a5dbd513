/*
 * Wraps xGatDLL calls as one-shot operations on a single scale. Every operation that talks to the
 * scale first runs Init to register the configured IP and open a socket, then makes one gateway
 * call addressed by the pair (_dest, _nDest), then closes the sockets. Reads fill a fixed-size
 * byte buffer and decode it as ASCII. They either return that raw string or parse it into an
 * entity. Writes join each entity's message text with Environment.NewLine into one ASCII payload
 * and send it with the register range found in the list. Nothing stays open between calls, and an
 * int result of 0 is treated as success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalnoRa.Entities;

namespace RalnoRa.Scales
{
    public class MaximaManager
    {
        /// <summary>
        /// Supplies the IP, gateway type, timeout, initial section and the DeleteReadTickets flag.
        /// It is null after the parameterless constructor, in which case Init returns -1 and no
        /// read or write call is made.
        /// </summary>
        private ScaleConfiguration _scaleConfig;
        /// <summary>
        /// Fixed first argument of every read and write gateway call, paired with _nDest; nothing
        /// in this class changes it.
        /// </summary>
        private int _dest = 83;
        /// <summary>
        /// Second address argument of the gateway calls. The configuring constructor sets it from
        /// InitialSection, and Init also uses it for the table entry when the gateway is not PC.
        /// </summary>
        private int _nDest = 0;

        /// <summary>
        /// Leaves _scaleConfig null, so every operation fails at Init with -1.
        /// </summary>
        public MaximaManager()
        {

        }

        /// <summary>
        /// A null scaleConfig throws NullReferenceException here, because InitialSection is read
        /// immediately.
        /// </summary>
        public MaximaManager(ScaleConfiguration scaleConfig)
        { 
            _scaleConfig = scaleConfig;
            _nDest = _scaleConfig.InitialSection;
        }

        /// <summary>
        /// Returns -1 without a configuration; otherwise it returns the code from registering the
        /// IP entry. When registration returns 0, the settimeouts code is overwritten by the
        /// opensocket code, so only opensocket decides whether callers go on.
        /// </summary>
        public int Init()
        {
            int returnValue = -1;

            if (_scaleConfig != null)
            {
                // A PC gateway registers the entry with the fixed arguments 100, 100, 2. Any other
                // gateway uses 1, the configured section and 1, so its entry follows _nDest.
                if (_scaleConfig.Gateway == RalnoRa.Utils.Gateway.PC)
                {
                    returnValue = xGatDLL.AddIPRelTableEntry(100, 100, 2, _scaleConfig.IP);
                }
                else
                {
                    returnValue = xGatDLL.AddIPRelTableEntry(1, _nDest, 1, _scaleConfig.IP);
                }

                if (returnValue == 0)
                {
                    returnValue = xGatDLL.settimeouts(_scaleConfig.Timeout, 2, -1, 2);
                    returnValue = xGatDLL.opensocket(_scaleConfig.IP, 2003, 2003, 10);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a non-null, unparsed MaximaHeader when Init or car fails, and returnValue tells
        /// which code came back. It returns null only when car returned 0 but Parse rejected the
        /// 210 bytes decoded as ASCII.
        /// </summary>
        public MaximaHeader GetHeader(out int returnValue)
        {
            MaximaHeader header = new MaximaHeader();
            returnValue = 0;

            returnValue = Init();

            if (returnValue == 0)
            {
                byte[] buffEspera = new byte[210];
                returnValue = xGatDLL.car(_dest, _nDest, 0, 5, buffEspera);

                if (returnValue == 0)
                {
                    if (!header.Parse(System.Text.Encoding.ASCII.GetString(buffEspera)))
                    {
                        header = null;
                    }
                }

                // Runs whenever Init succeeded, including after a failed read, so the socket
                // opened by Init is closed on both paths.
                xGatDLL.closesockets();
            }

            return header;
        }

        /// <summary>
        /// Follows the same flow as GetHeader, using fimr with argument 3 instead of car with 5. An
        /// empty object comes back on a gateway error, and null comes back on a parse failure.
        /// </summary>
        public MaximaAdvertising GetAdvertising(out int returnValue)
        {
            MaximaAdvertising advertising = new MaximaAdvertising();
            returnValue = 0;

            returnValue = Init();

            if (returnValue == 0)
            {
                byte[] buffEspera = new byte[210];
                returnValue = xGatDLL.fimr(_dest, _nDest, 0, 3, buffEspera);

                if (returnValue == 0)
                {
                    if (!advertising.Parse(System.Text.Encoding.ASCII.GetString(buffEspera)))
                    {
                        advertising = null;
                    }
                }

                xGatDLL.closesockets();
            }

            return advertising;
        }

        /// <summary>
        /// Sends header.GetMessage() as ASCII through caw. A null header throws only after Init has
        /// opened the socket, and closesockets is then not reached.
        /// </summary>
        public int SetHeader(MaximaHeader header)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                returnValue = xGatDLL.caw(_dest, _nDest, 0, 5, Encoding.ASCII.GetBytes(header.GetMessage()));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Write counterpart of GetAdvertising, using fimw with the same 0 and 3 arguments.
        /// </summary>
        public int SetAdvertising(MaximaAdvertising advertising)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                returnValue = xGatDLL.fimw(_dest, _nDest, 0, 3, Encoding.ASCII.GetBytes(advertising.GetMessage()));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Sends one payload with a line per tax group, plus the range init..final. Both bounds
        /// start at 0 and only move outward, so init stays 0 unless a Number is negative, and final
        /// is the largest Number. For Numbers 2, 5 and 3 the call gets 0..5; an empty list sends
        /// 0..0 with an empty payload. A non-numeric Number throws FormatException after the socket
        /// is open.
        /// </summary>
        public int SetTaxGroups(List<MaximaTaxGroup> taxGroups)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < taxGroups.Count; i++)
                {
                    MaximaTaxGroup taxGroup = taxGroups[i];
                    int number = Convert.ToInt32(taxGroup.Number);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    // Every message, including the last, is followed by Environment.NewLine, so
                    // two groups give message1, newline, message2, newline.
                    allMessages = allMessages + taxGroup.GetMessage() + Environment.NewLine;
                }

                returnValue = xGatDLL.ivaw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the raw ASCII of registers 0..3, or an empty string on any gateway error.
        /// </summary>
        public string GetTaxGroups()
        {
            return GetTaxgroups(0, 3);
        }

        /// <summary>
        /// The buffer holds 22 bytes for each register up to finalReg. With the default 0..3 that
        /// is 88 bytes, and finalReg 0 gives 22 bytes.
        /// </summary>
        public string GetTaxgroups(int initialReg, int finalReg)
        {
            int returnValue = 0;
            string returnData = string.Empty;
            // A finalReg below -1 gives a negative size, which throws OverflowException before
            // Init runs.
            byte[] buffer = new byte[22 * (finalReg + 1)];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.ivar(_dest, _nDest, initialReg, finalReg, buffer);

                if (returnValue == 0)
                {
                    // The whole buffer is decoded, so any bytes left at zero come back as NUL
                    // characters at the end of the string.
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        /// <summary>
        /// Uses the same range and payload rules as SetTaxGroups, sent through cbw.
        /// </summary>
        public int SetBarcodes(List<MaximaBarcode> barcodes)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < barcodes.Count; i++)
                {
                    MaximaBarcode barcode = barcodes[i];
                    int number = Convert.ToInt32(barcode.Number);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    allMessages = allMessages + barcode.GetMessage() + Environment.NewLine;
                }

                returnValue = xGatDLL.cbw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 0..9, which gives a 320-byte buffer.
        /// </summary>
        public string GetBarcodes()
        {
            return GetBarcodes(0, 9);
        }

        public string GetBarcodes(int initialReg, int finalReg)
        {
            int returnValue = 0;
            string returnData = string.Empty;
            // Sized at 32 bytes per unit of finalReg alone, so 0..9 gives 320 bytes and a finalReg
            // of 0 gives an empty buffer.
            byte[] buffer = new byte[32 * finalReg];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.cbr(_dest, _nDest, initialReg, finalReg, buffer);

                if (returnValue == 0)
                {
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        /// <summary>
        /// Uses SetTaxGroups' range rules, but takes the range from each item's Key rather than a
        /// number, and sends through pldw.
        /// </summary>
        public int SetPLUKeys(List<MaximaPLUKey> plukeys)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < plukeys.Count; i++)
                {
                    MaximaPLUKey pluKey = plukeys[i];
                    int number = Convert.ToInt32(pluKey.Key);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    allMessages = allMessages + pluKey.GetMessage() + Environment.NewLine;
                }

                returnValue = xGatDLL.pldw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Always asks pldr for registers 0..64 into a 2048-byte buffer and takes no range. It
        /// returns the whole buffer as ASCII, or an empty string on error.
        /// </summary>
        public string GetPLUKeys()
        {
            int returnValue = 0;
            string returnData = string.Empty;
            byte[] buffer = new byte[2048];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.pldr(_dest, _nDest, 0, 64, buffer);

                if (returnValue == 0)
                {
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        /// <summary>
        /// Builds each line with GetMaximaString instead of GetMessage and otherwise keeps
        /// SetTaxGroups' range rules, sending through plw.
        /// </summary>
        public int SetPLUS(List<MaximaPLU> plus)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < plus.Count; i++)
                {
                    MaximaPLU plu = plus[i];
                    int number = Convert.ToInt32(plu.Number);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    allMessages = allMessages + plu.GetMaximaString() + Environment.NewLine;
                }

                returnValue = xGatDLL.plw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        public string GetPLUS(int initialReg, int finalReg)
        {
            int returnValue = 0;
            string returnData = string.Empty;
            // Holds 140 bytes per unit of finalReg, so 0..10 gives 1400 bytes; the trailing 0
            // passed to plr is fixed.
            byte[] buffer = new byte[140 * finalReg];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.plr(_dest, _nDest, initialReg, finalReg, buffer, 0);

                if (returnValue == 0)
                {
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        public int SetItemFamilies(List<MaximaFamily> families)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < families.Count; i++)
                {
                    MaximaFamily family = families[i];
                    int number = Convert.ToInt32(family.Number);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    allMessages = allMessages + family.GetMessage() + Environment.NewLine;
                }

                returnValue = xGatDLL.famw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 0..99, which gives 3960 bytes by the 40-bytes-per-finalReg rule below.
        /// </summary>
        public string GetItemFamilies()
        {
            return GetItemFamilies(0, 99);
        }

        public string GetItemFamilies(int initialReg, int finalReg)
        {
            int returnValue = 0;
            string returnData = string.Empty;
            byte[] buffer = new byte[40 * finalReg];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.famr(_dest, _nDest, initialReg, finalReg, buffer);

                if (returnValue == 0)
                {
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        /// <summary>
        /// Sends salesmen through vnw with the same payload and range rules as SetTaxGroups.
        /// </summary>
        public int SetSalesman(List<MaximaSalesman> salesmen)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                int init = 0;
                int final = 0;

                string allMessages = string.Empty;

                for (int i = 0; i < salesmen.Count; i++)
                {
                    MaximaSalesman salesman = salesmen[i];
                    int number = Convert.ToInt32(salesman.Number);

                    if (number < init)
                        init = number;
                    if (number > final)
                        final = number;

                    allMessages = allMessages + salesman.GetMessage() + Environment.NewLine;
                }

                returnValue = xGatDLL.vnw(_dest, _nDest, init, final, Encoding.ASCII.GetBytes(allMessages));

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads registers 0..26, which gives a 1040-byte buffer.
        /// </summary>
        public string GetSalesman()
        {
            return GetSalesman(0, 26);
        }

        public string GetSalesman(int initialReg, int finalReg)
        {
            int returnValue = 0;
            string returnData = string.Empty;
            byte[] buffer = new byte[40 * finalReg];

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.vnr(_dest, _nDest, initialReg, finalReg, buffer);

                if (returnValue == 0)
                {
                    returnData = System.Text.Encoding.ASCII.GetString(buffer);
                }

                xGatDLL.closesockets();
            }

            return returnData;
        }

        /// <summary>
        /// Builds one line per PLU from initialPlu up to but not including finalPlu. Each line is
        /// "S 00 ", the number padded to eight digits, and a space. For 3..5 the lines carry
        /// 00000003 and 00000004, while delplu still receives 5 as the upper bound. closesockets
        /// runs even when Init failed.
        /// </summary>
        public int DeletePLUS(int initialPlu, int finalPlu)
        {
            int returnValue = 0;

            returnValue = Init();
            if (returnValue == 0)
            {
                string allMessages = string.Empty;

                for (int plu = initialPlu; plu < finalPlu; plu++)
                {
                    allMessages = allMessages + "S 00 " + plu.ToString().PadLeft(8, '0') + " " + Environment.NewLine;
                }

                returnValue = xGatDLL.delplu(_dest, _nDest, initialPlu, finalPlu, Encoding.ASCII.GetBytes(allMessages));
            }

            xGatDLL.closesockets();

            return returnValue;
        }

        /// <summary>
        /// Walks the ticket store by operation number. The read at position n is a ticket header,
        /// and the next NumberOfOperations positions are its detail lines. A header at 0 with 2
        /// operations reads details at 1 and 2, and the next header is read at 3. A header that
        /// fails to parse is skipped one position at a time. Canceled details are dropped. The
        /// returned list is never null, even on error.
        /// </summary>
        public List<MaximaTicket> GetTickets(out int returnValue)
        {
            List<MaximaTicket> tickets = new List<MaximaTicket>();
            returnValue = 0;
            // The same 109 bytes are reused for every header and detail read.
            byte[] buffEspera = new byte[109];

            returnValue = Init();

            if (returnValue == 0)
            {
                int nOperationNumber = 0;

                do
                {
                    MaximaTicket ticket = new MaximaTicket();
                    returnValue = xGatDLL.totik(_dest, _nDest, nOperationNumber, nOperationNumber, buffEspera, 0);
                    // Parse is evaluated first, so it runs even when totik returned an error; a
                    // ticket is kept only when both conditions hold.
                    if (ticket.Header.Parse(System.Text.Encoding.ASCII.GetString(buffEspera)) && returnValue == 0)
                    {
                        for (int j = 1; j <= ticket.Header.NumberOfOperations; j++)
                        {
                            MaximaTicketDetail detail = new MaximaTicketDetail();

                            nOperationNumber++;
                            returnValue = xGatDLL.totik(_dest, _nDest, nOperationNumber, nOperationNumber, buffEspera, 0);
                            if (detail.Parse(System.Text.Encoding.ASCII.GetString(buffEspera)) && returnValue == 0)
                            {
                                if (!detail.Canceled)
                                    ticket.Details.Add(detail);
                            }
                        }

                        tickets.Add(ticket);
                    }

                    // Moves past the header, or past its last detail, to the next header position;
                    // the do-while then tests the code of the most recent totik call.
                    nOperationNumber++;

                } while (returnValue == 0);

                // Tickets read , Deselect read tickets
                if (returnValue == 8 && _scaleConfig.DeleteReadTickets)
                {
                    // Only code 8 leads here, and only when DeleteReadTickets is set. totik then
                    // runs once more on position 0 with last argument 1, and its code replaces the
                    // 8 the loop ended on.
                    returnValue = xGatDLL.totik(_dest, _nDest, 0, 0, buffEspera, 1);
                }

                xGatDLL.closesockets();
            }

            return tickets;
        }

        /// <summary>
        /// Calls clrgt with argument 7 and returns its code, or returns Init's code when the socket
        /// could not be opened.
        /// </summary>
        public int Reset()
        {
            int returnValue = 0;

            returnValue = Init();

            if (returnValue == 0)
            {
                returnValue = xGatDLL.clrgt(_dest, _nDest, 7);

                xGatDLL.closesockets();
            }

            return returnValue;
        }

        /// <summary>
        /// True when the gateway code of a call means success (0).
        /// </summary>
        public bool HandleResponse(int returnValue)
        {
            return returnValue == 0;
        }

        /// <summary>
        /// Reads 69 bytes through Displayr and parses them, with the same empty-or-null rules as
        /// GetHeader; TestConnection uses it only for the returned code.
        /// </summary>
        public MaximaDisplay ReadDisplay(out int returnValue)
        {
            MaximaDisplay display = new MaximaDisplay();
            returnValue = 0;

            returnValue = Init();

            if (returnValue == 0)
            {
                byte[] buffEspera = new byte[69];
                returnValue = xGatDLL.Displayr(_dest, _nDest, buffEspera);

                if (returnValue == 0)
                {
                    if (!display.Parse(System.Text.Encoding.ASCII.GetString(buffEspera)))
                    {
                        display = null;
                    }
                }

                xGatDLL.closesockets();
            }

            return display;
        }       
    }
}
