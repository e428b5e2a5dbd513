/*
 * Prints a text message on receipt printers through the CupponPrinter template engine, and
 * prepares message text by removing a logo token and rewriting the euro sign. PrintCuppon either
 * uses one printer chosen by id in GC mode, or every configured printer whose FunctionParameter
 * matches the document type, falling back to a printer with an empty FunctionParameter. Both paths
 * pass the message as the Value of a MessageLine, which the template reads as [$Value].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.CupponPrinting;
using RalnoRa.Data;
using RalnoRa.Entities;


namespace RalnoRa.Utils
{
    public static class TpaMachinePrinter
    {
        /// <summary>
        /// When SolroMex.IsGC is set, this prints only to the printer with id dokPrinterId.
        /// Otherwise documentTypeId picks the printers and dokPrinterId is not used.
        /// </summary>
        public static void PrintCuppon(int dokPrinterId, string message, int documentTypeId)
        {
            if (SolroMex.IsGC)
            {
                // Print all the documents to the defined printer;
                CupponPrinter printer = new CupponPrinter(new DokPrinterProvider(Db.CurrentDatabase.Clone()).Get(dokPrinterId));

                // CANCUT starts TRUE and is set FALSE for printer type G and for driver id 3.
                // Driver id 3 then feeds blank lines and issues its own PAPERCUT. The last block
                // feeds and cuts only while CANCUT is still TRUE.
                printer.Print("<<TPAVAR=[$Value]>>\r\n" +
                              "<<SET=[$CANCUT],TRUE>>\r\n" +
                              "<<IF=[$PRINTERTYPE]|EQ|G>>\r\n" +
                              "<<SET=[$CANCUT],FALSE>>\r\n" +
                              "<<ENDIF>>\r\n" +
                              "<<IF=[$PRINTERDRIVERID]|EQ|3>>\r\n" +
                              "<<SET=[$CANCUT],FALSE>>\r\n\r\n\r\n\r\n\r\n\r\n" +
                              "<<PAPERCUT>>\r\n<<!\r\n" +
                              "<<ENDIF>>\r\n<<!\r\n" +
                              "<<IF=[$CANCUT]|EQ|TRUE>>\r\n\r\n\r\n\r\n\r\n<<PAPERCUT>>\r\n<<!\r\n" +
                              "<<ENDIF>>\r\n<<!", new MessageLine { Value = message });
                return;
            }
            CupponPrinter cuppoPrinter;
            List<XConfigDocumentsPrintersBE> printers = new List<XConfigDocumentsPrintersBE>();

            // A zero or negative documentTypeId skips the filter and leaves the list empty.
            // Matching compares FunctionParameter with the id as text, so 5 matches only "5".
            if (documentTypeId > 0)
            {
                printers = GlobalVars.GlobalListPrintersFCONTA.Where(o => o.FunctionParameter == documentTypeId.ToString()).ToList();
            }

            // && binds before ||, so this means "no typed match, or type 0"; printers is never
            // null here. If no printer has an empty FunctionParameter either, the list stays empty
            // and nothing prints.
            if (printers != null && printers.Count == 0 || documentTypeId == 0)
            {
                XConfigDocumentsPrintersBE printer = GlobalVars.GlobalListPrintersFCONTA.FirstOrDefault(o => o.FunctionParameter == "");
                if (printer != null)
                {
                    printers.Add(printer);
                }
            }

            foreach (XConfigDocumentsPrintersBE printer in printers)
            {
                cuppoPrinter = new CupponPrinter(printer);

                // Uses the same cutting template as the GC path, with bold font switched on first.
                // Each selected printer gets its own copy.
                cuppoPrinter.Print("<<FONTBOLD=TRUE>>\r\n" +
                              "<<TPAVAR=[$Value]>>\r\n" +
                              "<<SET=[$CANCUT],TRUE>>\r\n" +
                              "<<IF=[$PRINTERTYPE]|EQ|G>>\r\n" +
                              "<<SET=[$CANCUT],FALSE>>\r\n" +
                              "<<ENDIF>>\r\n" +
                              "<<IF=[$PRINTERDRIVERID]|EQ|3>>\r\n" +
                              "<<SET=[$CANCUT],FALSE>>\r\n\r\n\r\n\r\n\r\n\r\n" +
                              "<<PAPERCUT>>\r\n<<!\r\n" +
                              "<<ENDIF>>\r\n<<!\r\n" +
                              "<<IF=[$CANCUT]|EQ|TRUE>>\r\n\r\n\r\n\r\n\r\n<<PAPERCUT>>\r\n<<!\r\n" +
                              "<<ENDIF>>\r\n<<!", new MessageLine { Value = message });

            }
        }

        public static string ReplaceTPASpecialChars(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                message = message.Replace("@@logo_CTLS@@", "");
                // Only the first € decides which spaces go: the nearest space before it is removed
                // even if it is not adjacent, then one more space just before that. Every € then
                // becomes EUR.
                if (message.Contains("€"))
                {
                    int position = message.IndexOf("€");
                    bool bFound = false;
                    // The scan stops above index 0, so a space at the very start can only be
                    // removed by the second check. For example, "10,00 €" loses the space at index
                    // 5 and becomes "10,00EUR".
                    for (; position > 0; position--)
                    {
                        if (message[position].ToString().Equals(" "))
                        {
                            message = message.Remove(position, 1);
                            bFound = true;
                            break;
                        }
                    }

                    // When nothing was found, position is now -1, which is why the index check
                    // sits inside bFound. For example, "1  €" drops both spaces and gives "1EUR".
                    position--;
                    if (bFound)
                    {
                        if (message[position].ToString().Equals(" "))
                        {
                            message = message.Remove(position, 1);
                            
                        }
                    }
                    message = message.Replace("€", "EUR");
                }
            }
            return message;
        }
    }
}
