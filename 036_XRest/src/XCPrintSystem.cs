/*
 * Sends the point-of-sale documents (kitchen orders, bills, receipts, cash and report listings,
 * vouchers and payment slips) to the printers configured for each print function in GlobalVars.
 * Most public methods read a printer list, return early when it is null or empty, and build one
 * XCPrinter per entry. They load its PrintingVars with name/value pairs for the .dok template and
 * then call the matching XCPrinter print method. Most of this printing runs on
 * PrintJobQueueService, and FCONTA, SCONTA, TEF and PIX block through MessagePumpParallelWaiter
 * and rethrow job errors. Kitchen rows are split into twenty per-printer tables by
 * FilterDocumentBodyDataTableKitchenPrinters, and billing printers pass through
 * FilterTotalPrinters' table, employee and delivery priority rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Gtk;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Pix;
using RalnoRa.Entities.Brazil.Tef;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.License;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.MobilePrinter;
using RalnoRa.Scales;
using RalnoRa.Utils;
using GlobalVars = RalnoRa.Utils.GlobalVars;

namespace XRest
{
    public static partial class XCPrintSystem
    {
        public static void AddDatatable(DataTable dataTable)
        {
        }

        /// <summary>
        /// Prints one stored printer order on the calling thread, with no job queue. The printer
        /// record comes from the in-memory MainWindow.InstalledPrinters cache when an entry has the
        /// order's PrinterId, and otherwise from the database through PrinterManagerProvider for
        /// the current IniFile.ConfigID. The steps run in a fixed order: test, print, delete the
        /// stored order, dispose. If Print throws, the delete and dispose do not run, so the order
        /// record stays in the database.
        /// </summary>
        public static void Print(
            DbUniversal currentDb,
            PrinterOrderBE printerOrder)
        {
            PrinterManagerProvider printerManagerProvider = new PrinterManagerProvider(currentDb);
            PrinterOrderProvider printerOrderProvider = new PrinterOrderProvider(currentDb);

            // The null-coalescing fallback queries the database only when the cache has no match.
            // If neither source finds the printer, installedPrinter is null and the constructor
            // call below throws NullReferenceException.
            PrinterManagerBE installedPrinter = MainWindow.InstalledPrinters.FirstOrDefault(o => o.Id == printerOrder.PrinterId)
                ?? printerManagerProvider.Get(printerOrder.PrinterId, IniFile.ConfigID);

            XCPrinter printer = new XCPrinter(
                currentDb,
                printerOrder.TerminalId,
                printerOrder.PrinterId,
                installedPrinter.Driver,
                installedPrinter.DriverId,
                installedPrinter.Port,
                "",
                MobilePrintingModule.None);

            // The return value of TestPrinter is not used here. Print runs whether the test passes
            // or fails, unlike the test-then-force pattern used by the other methods in this
            // class.
            printer.TestPrinter();
            printer.Print(printerOrder);
            // The order is removed only after Print returns without throwing, so it cannot be lost
            // before it has reached the printer.
            printerOrderProvider.Delete(printerOrder);
            printer.Dispose();
        }
        /// <summary>
        /// Prints free text synchronously through a printer manager record. The record's
        /// ReportConfiguration is passed as the report, together with the DbContexts.PrinterOrder
        /// connection. Only APPNAME is added as a template variable, and the TestPrinter result
        /// does not decide whether Print is called.
        /// </summary>
        public static void Print(PrinterManagerBE printerManager, string textToPrint)
        {
            XCPrinter XP = new XCPrinter(DbContexts.PrinterOrder, printerManager.Terminal, printerManager.Id, printerManager.Driver, printerManager.DriverId, printerManager.Port, printerManager.ReportConfiguration, MobilePrintingModule.None);
            XP.TestPrinter();
            XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
            XP.Print(textToPrint);
            XP.Dispose();
        }

        /// <summary>
        /// Delivery entry point for kitchen orders. It forwards the customer to PrintFunctionENVIA
        /// so the ENTITY* template variables are filled in, and passes no DeliveryPrintBE.
        /// </summary>
        public static void PrintFunctionENVIA_DELIVERY(int currentTerminalId, DataTable dtTmpDocumentsBodys, SaleZoneAreaObjectBE card, int orderUserId, Entity customer)
        {
            PrintFunctionENVIA(currentTerminalId, dtTmpDocumentsBodys, card, orderUserId, customer, null);
        }

        /// <summary>
        /// Prints a table-transfer slip on the kitchen (ENVIA) printers that the filter gives at
        /// least one row. Each chosen printer receives the full, unsplit dtTmpDocumentsBodys with
        /// the transfer_order.dok template. The per-printer buckets are only used to decide which
        /// printers take part. Printing happens later on the job queue, so the method returns
        /// before anything is printed, and queue failures are only logged.
        /// </summary>
        public static void PrintFunctionTRANSFER(int currentTerminalId, DataTable dtTmpDocumentsBodys, int orderUserId, int sourceBoard)
        {
            // Keeps the list reference read now. The queued lambda uses this same list even if the
            // global is later assigned a new list.
            List<XConfigDocumentsPrintersBE> mGlobalListPrintersENVIA = GlobalVars.GlobalListPrintersENVIA;

            // Nothing is printed when no ENVIA printers are configured or when the licensed
            // product is Dining or Imago.
            if (mGlobalListPrintersENVIA == null || mGlobalListPrintersENVIA.Count == 0 ||
                SolroMex.XDProduct == XDProducts.Dining || SolroMex.XDProduct == XDProducts.Imago)
            {
                return;
            }
            if (dtTmpDocumentsBodys.Rows.Count == 0)
                return;

            // One bucket per printer slot. A printer with PrinterId n uses index n - 1, so the
            // layout expects PrinterId values from 1 to 20.
            DataTable[] dtTemp = new DataTable[20];

            for (int i = 0; i < 20; i++)
            {
                // Clone copies only the columns, so every bucket starts empty with the same schema
                // that the filter imports rows into.
                dtTemp[i] = dtTmpDocumentsBodys.Clone();
            }
            dtTemp = FilterDocumentBodyDataTableKitchenPrinters(dtTmpDocumentsBodys, mGlobalListPrintersENVIA, dtTemp);

            // The lambda runs later on the print queue thread. Any exception that escapes it is
            // passed to LogPrintJobError and written to the log, with no message to the user.
            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                for (int i = 0; i < mGlobalListPrintersENVIA.Count; i++)
                {
                    // Printers whose bucket received no rows are skipped, so a transfer slip goes
                    // only to printers that would have printed at least one of the items.
                    if (dtTemp[mGlobalListPrintersENVIA[i].PrinterId - 1].Rows.Count > 0)
                    {
                        XCPrinter XP = new XCPrinter(mGlobalListPrintersENVIA[i]);
                        // An XCOM port skips only this printer, with continue. Several other
                        // methods in this class use return here, which ends the whole job.
                        if (XP.PrinterPort.Trim() != string.Empty && XP.PrinterPort.ToUpper().StartsWith("XCOM")) continue;
                        XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersENVIA[i].PrinterDriver));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersENVIA[i].PrinterDriverId.ToString()));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERID", mGlobalListPrintersENVIA[i].PrinterId.ToString()));

                        try
                        {
                            // Standard three-way outcome used throughout the class. If TestPrinter
                            // succeeds, the print runs with the force flag false. If the test
                            // fails but the printer has PrintToPrinter set, the print runs with
                            // the flag true. Otherwise the main window is asked to show a printer
                            // error.
                            if (XP.TestPrinter())
                            {
                                XP.PrintFunctionTRANSFER(dtTmpDocumentsBodys, "transfer_order.dok", orderUserId, false, sourceBoard);
                            }
                            else if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionTRANSFER(dtTmpDocumentsBodys, "transfer_order.dok", orderUserId, true, sourceBoard);
                            }
                            else
                            {
                                // The job runs on a queue thread, and GTK widgets may only be
                                // touched from the main loop, so the state change is marshalled
                                // through Application.Invoke.
                                Application.Invoke(delegate
                                {
                                    MainWindow.SetPrinterStateToError("");
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            // After logging, a printer with PrintToPrinter gets one more forced
                            // attempt. That retry is not inside a try block, so an exception from
                            // it leaves the lambda, ends the remaining printers and goes to
                            // LogPrintJobError.
                            Log.Write(exc);
                            //show error message
                            if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionTRANSFER(dtTmpDocumentsBodys, "transfer_order.dok", orderUserId, true, sourceBoard);
                            }
                            else
                            {
                                Application.Invoke(delegate
                                {
                                    MainWindow.SetPrinterStateToError(exc.Message);
                                });
                            }
                        }
                        XP.Dispose();
                    }
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Overload without a customer. It forwards a null Entity, so the ENTITY* variables are not
        /// added and the delivery printer data, if any, is passed through.
        /// </summary>
        public static void PrintFunctionENVIA(int currentTerminalId, DataTable dtTmpDocumentsBodys, SaleZoneAreaObjectBE card, int orderUserId, RalnoRa.Entities.DeliveryPrintBE deliveryPrinter = null)
        {
            PrintFunctionENVIA(currentTerminalId, dtTmpDocumentsBodys, card, orderUserId, null, deliveryPrinter);
        }

        /// <summary>
        /// Prints kitchen order slips. It first rewrites the rows so that every countable item has
        /// quantity 1 (or -1 for cancellations). It then sorts the rows into per-printer buckets,
        /// reads table consumption figures for the prepaid card variables, and queues one print per
        /// printer with rows. The caller's DataTable is emptied by this method. Reprints pass
        /// isReprint through to XCPrinter unchanged.
        /// </summary>
        public static void PrintFunctionENVIA(int currentTerminalId, DataTable dtTmpDocumentsBodys, SaleZoneAreaObjectBE card, int orderUserId, Entity customer, DeliveryPrintBE deliveryPrinter = null, bool isReprint = false)
        {
            List<XConfigDocumentsPrintersBE> mGlobalListPrintersENVIA = GlobalVars.GlobalListPrintersENVIA;

            if (mGlobalListPrintersENVIA == null || mGlobalListPrintersENVIA.Count == 0 || SolroMex.XDProduct == XDProducts.Dining || SolroMex.XDProduct == XDProducts.Imago)
            {
                return;
            }

            if (dtTmpDocumentsBodys.Rows.Count == 0)
                return;

            // dtAux collects the rewritten rows and has the same columns as the input. It replaces
            // the input table once the loop ends.
            DataTable dtAux = dtTmpDocumentsBodys.Clone();

            decimal newQty = 0;
            decimal retailPrice = 0;
            bool isReverse = false;

            for (int i = 0; i < dtTmpDocumentsBodys.Rows.Count; i++)
            {
                // The per-row values are reset at the start of each row, so a value parsed for one
                // row cannot carry over into the next.
                newQty = new decimal();
                retailPrice = new decimal();
                isReverse = false;

                int itemType;
                // A missing or non-numeric ItemType leaves itemType at 0, which is not the
                // advancement type, so such a row continues through the rules below.
                int.TryParse(dtTmpDocumentsBodys.Rows[i]["ItemType"].ToString(), out itemType);

                // Advancement rows are dropped entirely and never reach a kitchen printer.
                if (itemType == (int)ItemType.ItemAdvancement)
                    continue;

                // Items marked GroupOnKitchen keep their original quantity and total and are
                // copied as a single row, without being split into units.
                if (DbUtil.GetBoolean(dtTmpDocumentsBodys.Rows[i]["GroupOnKitchen"]))
                {
                    dtAux.ImportRow(dtTmpDocumentsBodys.Rows[i]);
                    continue;
                }

                // A NewQuantity that cannot be parsed is copied through unchanged and not split.
                if (!StringUtils.TryGetDecimal(dtTmpDocumentsBodys.Rows[i]["NewQuantity"].ToString(), out newQty))
                {
                    dtAux.ImportRow(dtTmpDocumentsBodys.Rows[i]);
                    continue;
                }

                // A quantity that rounds to zero at eight decimals is copied unchanged, which also
                // keeps the loop below from producing no rows for it.
                if (Math.Round(newQty, 8) == 0)
                {
                    dtAux.ImportRow(dtTmpDocumentsBodys.Rows[i]);
                    continue;
                }

                // The sign is recorded and the quantity made positive, so one loop handles both
                // additions and cancellations. The sign is restored on every emitted row.
                if (newQty < 0) isReverse = true; else isReverse = false;
                // If RetailPrice cannot be parsed, retailPrice stays 0 and every emitted NewTotal
                // becomes 0.
                StringUtils.TryGetDecimal(dtTmpDocumentsBodys.Rows[i]["RetailPrice"].ToString(), out retailPrice);
                newQty = Math.Abs(newQty);


                // One row is emitted per whole unit. Example: NewQuantity -2.5 with RetailPrice 3
                // gives two rows of NewQuantity -1 and NewTotal -3. The remaining 0.5 is handled
                // below.
                while (newQty >= 1)
                {
                    dtAux.ImportRow(dtTmpDocumentsBodys.Rows[i]);
                    dtAux.Rows[dtAux.Rows.Count - 1]["NewQuantity"] = isReverse ? (decimal)-1 : (decimal)1;
                    newQty -= 1;

                    //Update Total
                    dtAux.Rows[dtAux.Rows.Count - 1]["NewTotal"] = (isReverse ? (decimal)-1 : (decimal)1) * retailPrice;
                }

                // The fractional remainder becomes one last row. Rounding to eight places ignores
                // tiny decimal residue, so 3 units give exactly three rows and no extra row.
                if (Math.Round(newQty, 8) > 0)
                {
                    dtAux.ImportRow(dtTmpDocumentsBodys.Rows[i]);
                    // For a cancellation, newQty - 2 * newQty is just -newQty. Continuing the
                    // example, the remainder row gets NewQuantity -0.5 and NewTotal -0.5 * 3 =
                    // -1.5.
                    dtAux.Rows[dtAux.Rows.Count - 1]["NewQuantity"] = isReverse ? (newQty) - (2 * newQty) : newQty;
                    dtAux.Rows[dtAux.Rows.Count - 1]["NewTotal"] = isReverse ? (newQty - 2 * newQty) * retailPrice : newQty * retailPrice;
                }
            }

            // Clear empties the DataTable object that the caller passed in. The next line then
            // points only the local parameter at the copy, so the caller ends up holding an empty
            // table.
            dtTmpDocumentsBodys.Clear();
            dtTmpDocumentsBodys = dtAux.Copy();

            // Same twenty-slot layout as in PrintFunctionTRANSFER. Slot PrinterId - 1 receives the
            // rewritten rows that the filter assigns to that printer.
            DataTable[] dtTemp = new DataTable[20];

            for (int i = 0; i < 20; i++)
            {
                dtTemp[i] = dtTmpDocumentsBodys.Clone();
            }
            dtTemp = FilterDocumentBodyDataTableKitchenPrinters(dtTmpDocumentsBodys, mGlobalListPrintersENVIA, dtTemp);

            #region Data do Cartão Pré-pago

            bool isPrepaidCard = false;
            decimal minimumConsumption = 0;
            decimal maximumConsumption = 0;
            decimal difference = 0;
            decimal remainingConsumption = 0;
            decimal totalConsumption = 0;
            decimal discoCheckingAccount = 0;

            // Consumption figures are read only when the terminal uses unlimited table numbers and
            // a card was given. Otherwise all of them stay 0 and ISPREPAID is "0". Example: Total
            // 30, MinConsumption 20, MaxConsumption 50 gives EXCEEDEDCONSUMPTION 10.00 and
            // REMAININGCONSUMPTION 20.00.
            if (IniFile.TerminalConfiguration.UnlimitedNumberTables && card != null)
            {
                try
                {
                    totalConsumption = card.Total;
                    // Uses the shared TableManager instance. PrintFunctionFCONTA builds its own
                    // TableManager on DbContexts.PrinterOrder for the same lookup.
                    var currentSeriesDiscount = RalnoRa.Business.TableManager.GetInstance().GetSeriesDiscountForTable(card.Id);
                    if (currentSeriesDiscount != null)
                    {
                        minimumConsumption = currentSeriesDiscount.MinConsumption;
                        maximumConsumption = currentSeriesDiscount.MaxConsumption;
                        // The difference can be negative when the table is below the minimum. For
                        // example, Total 15 against a minimum of 20 prints -5.00.
                        difference = card.Total - currentSeriesDiscount.MinConsumption;
                        remainingConsumption = currentSeriesDiscount.MaxConsumption - card.Total;

                        if (currentSeriesDiscount.PrepaidCards)
                        {
                            // The prepaid balance is read only when the series discount is set up
                            // for prepaid cards. isPrepaidCard is set after the balance call, so a
                            // failing balance lookup leaves the flag false.
                            discoCheckingAccount = new CheckingAccountCardsBO(DbContexts.PrinterOrder).GetBalance(card.Id);
                            isPrepaidCard = true;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any failure in the lookup is only logged. The values already assigned stay
                    // in place and printing goes on.
                    Log.Write(exc);
                }
            }

            #endregion

            #region PrintVars

            // These consumption variables are built once and appended to every printer's
            // variables. The values are formatted with "0.00", for example 7.5 becomes "7.50",
            // using the current culture's decimal separator.
            List<PrinterVars> printVarsList = new List<PrinterVars>();
            printVarsList.Add(new PrinterVars("MINIMUMCONSUMPTION", minimumConsumption.ToString("0.00")));
            printVarsList.Add(new PrinterVars("MAXIMUMCONSUMPTION", maximumConsumption.ToString("0.00")));
            printVarsList.Add(new PrinterVars("EXCEEDEDCONSUMPTION", difference.ToString("0.00")));
            printVarsList.Add(new PrinterVars("REMAININGCONSUMPTION", remainingConsumption.ToString("0.00")));
            printVarsList.Add(new PrinterVars("CURRENTCONSUMPTION", totalConsumption.ToString("0.00")));
            printVarsList.Add(new PrinterVars("PREPAIDBALANCE", discoCheckingAccount.ToString("0.00")));
            // Convert.ToInt32 of the flag gives "1" for a prepaid card and "0" otherwise.
            printVarsList.Add(new PrinterVars("ISPREPAID", Convert.ToInt32(isPrepaidCard).ToString()));

            #endregion
            PrintJobQueueService.Instance.EnqueueTask(() =>
            {

                XCPrinter XP;

                for (int i = 0; i < mGlobalListPrintersENVIA.Count; i++)
                {
                    // Only printers whose bucket has rows get a slip.
                    if (dtTemp[mGlobalListPrintersENVIA[i].PrinterId - 1].Rows.Count > 0)
                    {
                        XP = new XCPrinter(mGlobalListPrintersENVIA[i]);
                        // An XCOM port skips just this printer, with continue.
                        if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) continue;
                        XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersENVIA[i].PrinterDriver));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersENVIA[i].PrinterDriverId.ToString()));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERID", mGlobalListPrintersENVIA[i].PrinterId.ToString()));
                        // Records the terminal this process runs on (IniFile.Terminal). That can
                        // differ from currentTerminalId, which comes from the order rows.
                        XP.PrintingVars.Add(new PrinterVars("PRINTJOBBEGUNONTERMINAL", IniFile.Terminal.ToString()));

                        // Customer details are added only when a customer was supplied, as on
                        // delivery slips.
                        if (customer != null)
                        {
                            XP.PrintingVars.Add(new PrinterVars("ENTITYKEYID", customer.KeyId));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYNAME", customer.Name));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYVAT", customer.Vat));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYCONTACTNAME", customer.ContactName));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYCONTACTPHONE", customer.ContactPhone));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYCONTACTEMAIL", customer.ContactEmail));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYPHONE1", customer.Phone1));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYPHONE2", customer.Phone2));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYPHONE3", customer.Phone3));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYPHONE4", customer.Phone4));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYMOBILEPHONE1", customer.MobilePhone1));
                            XP.PrintingVars.Add(new PrinterVars("ENTITYMOBILEPHONE2", customer.MobilePhone2));
                        }

                        // Table variables come from the card. Without a card only NUMBERPERSONS is
                        // set, to "1".
                        if (card != null)
                        {
                            XP.PrintingVars.Add(new PrinterVars("TABLENAME", card.Description));
                            XP.PrintingVars.Add(new PrinterVars("NUMBERPERSONS", card.NumberPersons.ToString()));
                            XP.PrintingVars.Add(new PrinterVars("TABLENUMBER1", card.SaleZoneAreaObjectId1.ToString()));
                            XP.PrintingVars.Add(new PrinterVars("TABLENUMBER2", card.SaleZoneAreaObjectId2.ToString()));

                            //Strings Translate
                            if (GlobalVars.GlobalTranslateConfigLangBE != null)
                            {
                                XP.PrintingVars.Add(new PrinterVars("TABLETRANSLATE", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase));
                                XP.PrintingVars.Add(new PrinterVars("TABLETRANSLATE1", GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase));
                                XP.PrintingVars.Add(new PrinterVars("TABLETRANSLATE2", GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase));
                            }

                            // A null RequestObs becomes an empty OBS, so the template always gets
                            // this variable when there is a card.
                            XP.PrintingVars.Add(new PrinterVars("OBS", card.RequestObs ?? string.Empty));

                            // Builds TABLEIDWITHDESCRIPTION. With Id 12 and Description "Terrace"
                            // it prints "(12) Terrace". A description that already contains "12",
                            // such as "Table 12", is printed as it is. An empty description, a
                            // description equal to "12", or any delivery slip prints just "12".
                            // The test is a plain substring check, so Id 1 with "Table 12" also
                            // keeps the description as it is.
                            if (!string.IsNullOrEmpty(card.Description) && card.Description != card.Id.ToString() && deliveryPrinter == null)
                            {
                                if (card.Description.Contains(card.Id.ToString()))
                                {
                                    XP.PrintingVars.Add(new PrinterVars("TABLEIDWITHDESCRIPTION", card.Description));
                                }
                                else
                                {
                                    XP.PrintingVars.Add(new PrinterVars("TABLEIDWITHDESCRIPTION", $"({card.Id}) {card.Description}"));
                                }
                            }
                            else
                            {
                                XP.PrintingVars.Add(new PrinterVars("TABLEIDWITHDESCRIPTION", card.Id.ToString()));
                            }
                        }
                        else
                        {
                            XP.PrintingVars.Add(new PrinterVars("NUMBERPERSONS", "1"));
                        }

                        // The shared consumption variables are added after the per-printer ones.
                        XP.PrintingVars.AddRange(printVarsList);

                        // Printing and error handling are done by HandlePrinterOperationENVIA,
                        // which receives this printer's index i into both the printer list and the
                        // bucket array.
                        HandlePrinterOperationENVIA(currentTerminalId, card, orderUserId, customer, deliveryPrinter, isReprint, mGlobalListPrintersENVIA, XP, dtTemp, i);

                        XP.Dispose();
                    }
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Runs the test-then-force print for one kitchen printer. It passes only that printer's
        /// bucket, dtTemp[PrinterId - 1], together with the printer's own Report template. On an
        /// exception with no forced path, the error message is shown through the main window on the
        /// GTK thread.
        /// </summary>
        private static void HandlePrinterOperationENVIA(
            int currentTerminalId, 
            SaleZoneAreaObjectBE card, 
            int orderUserId, 
            Entity customer,
            DeliveryPrintBE deliveryPrinter, 
            bool isReprint, 
            List<XConfigDocumentsPrintersBE> mGlobalListPrintersENVIA, 
            XCPrinter XP, 
            DataTable[] dtTemp, 
            int i)
        {
            try
            {
                if (XP.TestPrinter())
                {
                    // The boolean passed before isReprint is the force flag. It is false after a
                    // successful test and true for the PrintToPrinter fallbacks.
                    XP.PrintFunctionENVIA(currentTerminalId, dtTemp[mGlobalListPrintersENVIA[i].PrinterId - 1], mGlobalListPrintersENVIA[i].Report, card, customer, orderUserId, deliveryPrinter, false, isReprint);
                }
                else if (XP.PrintToPrinter)
                {
                    XP.PrintFunctionENVIA(currentTerminalId, dtTemp[mGlobalListPrintersENVIA[i].PrinterId - 1], mGlobalListPrintersENVIA[i].Report, card, customer, orderUserId, deliveryPrinter, true, isReprint);
                }
                else
                {
                    Application.Invoke(delegate
                    {
                        MainWindow.SetPrinterStateToError("");
                    });
                }
            }
            catch (Exception exc)
            {
                // The forced retry in this catch is not guarded. If it throws, the exception
                // leaves this method and ends the queued loop for the remaining printers.
                Log.Write(exc);
                //show error message
                if (XP.PrintToPrinter)
                {
                    XP.PrintFunctionENVIA(currentTerminalId, dtTemp[mGlobalListPrintersENVIA[i].PrinterId - 1], mGlobalListPrintersENVIA[i].Report, card, customer, orderUserId, deliveryPrinter, true, isReprint);
                }
                else
                {
                    Application.Invoke(delegate
                   {
                       MainWindow.SetPrinterStateToError(exc.Message);
                   });
                }
            }
        }

        /// <summary>
        /// Sorts document rows into per-printer tables. For each row and each ENVIA printer, it
        /// decides whether the printer takes the row, then imports the row into dtTemp[PrinterId -
        /// 1]. A printer takes the row when its PrinterN flag is set, or when LocalPrinting is set
        /// and the printer belongs to this terminal, unless an XT or XU exclusion flag or the
        /// terminal's kitchen flag for that printer is set. Modifier rows that follow an item go
        /// wherever that item went. The array passed in is filled and returned.
        /// </summary>
        private static DataTable[] FilterDocumentBodyDataTableKitchenPrinters(DataTable dtTmpDocumentsBodys, List<XConfigDocumentsPrintersBE> mGlobalListPrintersENVIA, DataTable[] dtTemp)
        {
            if (dtTmpDocumentsBodys != null)
            {
                // Each array slot tells whether the latest non-modifier row was placed on that
                // printer. It is replaced at every non-modifier row, so a following modifier only
                // looks at its own parent.
                bool[] isSeeItem = null;//Esta variável vai saber se já adicionou em algum datatable esta linha, para linhas que apenas surtem efeito num printer!
                for (int i = 0; i < dtTmpDocumentsBodys.Rows.Count; i++)
                {
                    // ProductionPrinter must hold an integer string. A DBNull cell becomes "" and
                    // makes Convert.ToInt32 throw FormatException, which stops the whole filter.
                    int testProductionPrinter = Convert.ToInt32(dtTmpDocumentsBodys.Rows[i]["ProductionPrinter"].ToString());

                    bool followItem;
                    if (dtTmpDocumentsBodys.Rows[i]["ItemType"].ToString() == "3" || dtTmpDocumentsBodys.Rows[i]["ItemType"].ToString() == "8") //Modifier or CompoundModifier
                    {
                        // For modifier rows, FollowItem decides whether the row follows its
                        // parent's placement through the last clause of the condition below.
                        followItem = DbUtil.GetBoolean(dtTmpDocumentsBodys.Rows[i]["FollowItem"]);
                    }
                    else
                    {
                        followItem = false;
                        isSeeItem = new bool[mGlobalListPrintersENVIA.Count];
                    }

                    // Covers a first row that is a modifier. The array is created empty, so such a
                    // row can follow nothing.
                    if (isSeeItem == null)
                        isSeeItem = new bool[mGlobalListPrintersENVIA.Count];

                    for (int y = 0; y < mGlobalListPrintersENVIA.Count; y++)
                    {
                        bool localPrinter = false;
                        // Column names are built from the PrinterId, for example Printer3,
                        // XTPrinter3 and XUPrinter3. MapEnviaDatatableToPrint fills these columns
                        // in lower case. The DataRow lookup by name ignores case when column names
                        // are unique, so both spellings reach the same column.
                        string currentPrinter = "Printer" + mGlobalListPrintersENVIA[y].PrinterId.ToString();
                        string printerXT = "XTPrinter" + mGlobalListPrintersENVIA[y].PrinterId.ToString();
                        string printerXU = "XUPrinter" + mGlobalListPrintersENVIA[y].PrinterId.ToString();
                        int ptIndex = mGlobalListPrintersENVIA[y].PrinterId - 1;
                        // localMachine is true when the printer's terminal is the one this process
                        // runs on. Only then can LocalPrinting send the row to it.
                        bool localMachine = mGlobalListPrintersENVIA[y].TerminalId == IniFile.Terminal;

                        // A ProductionPrinter of 0 or less means the row is not tied to one
                        // production printer. A positive value ties it to the printer with that
                        // id.
                        if (testProductionPrinter <= 0 || testProductionPrinter == mGlobalListPrintersENVIA[y].PrinterId)
                        {
                            localPrinter = true;
                        }

                        if (!localPrinter)
                        {
                            // For a row tied to another printer, this printer still counts when
                            // some other row (a different CurrentId) is tied to it or untied.
                            // Example for row CurrentId 7 and printer 3: "CurrentId <> 7 and
                            // (ProductionPrinter = 3 or ProductionPrinter = 0)".
                            DataView watch = new DataView(dtTmpDocumentsBodys);
                            watch.RowFilter = string.Format("CurrentId <> {0} and (ProductionPrinter = {1} or ProductionPrinter = 0)",
                                                            dtTmpDocumentsBodys.Rows[i]["CurrentId"].ToString(),
                                                            mGlobalListPrintersENVIA[y].PrinterId.ToString());
                            if (watch != null && watch.Count > 0)
                            {
                                localPrinter = true;
                            }
                        }

                        if (localPrinter)
                        {
                            // Reads the terminal's XPrinter flag by PrinterId directly, not
                            // PrinterId - 1, for ids 1 through 20. It is false when TerminalMisc
                            // is null or the id is outside that range. When the flag is true, only
                            // the modifier-follow clause can place a row on that printer.
                            bool kitchenLocalFunction = IniFile.TerminalConfiguration.TerminalMisc != null && mGlobalListPrintersENVIA[y].PrinterId >= 1 && mGlobalListPrintersENVIA[y].PrinterId <= 20 ? IniFile.TerminalConfiguration.TerminalMisc.XPrinter[mGlobalListPrintersENVIA[y].PrinterId] : false;
                            // The row is accepted by any of three clauses: the item's own printer
                            // flag without XT, XU or kitchen exclusion; local printing on this
                            // terminal with the same exclusions; or a following modifier whose
                            // parent was already placed on printer y.
                            if ((StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i][currentPrinter].ToString()) &&
                                !StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i][printerXT].ToString()) &&
                                !StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i][printerXU].ToString()) &&
                                !kitchenLocalFunction) ||
                                (StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i]["LocalPrinting"].ToString()) &
                                localMachine &&
                                !kitchenLocalFunction &&
                                !StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i][printerXT].ToString()) &&
                                !StringUtils.StringToBool(dtTmpDocumentsBodys.Rows[i][printerXU].ToString())) ||
                                (followItem && isSeeItem[y] == true))
                            {
                                // Only parent rows mark the slot, so several modifiers in a row
                                // all follow the same parent instead of each other.
                                dtTemp[ptIndex].ImportRow(dtTmpDocumentsBodys.Rows[i]);
                                if (!followItem)
                                    isSeeItem[y] = true;
                            }
                        }
                    }
                }
            }

            // Returns the same array object it received, now holding the imported rows.
            return dtTemp;
        }

        /// <summary>
        /// Adds a virtual image-export printer to a billing printer list. ToList copies the list
        /// first, so the shared global list is never changed, and the ref parameter points the
        /// caller's variable at the new list. The entry uses PrinterId -1, the OSPRINTER driver,
        /// the ImageOSPrinter port and PrintExportHelper.Report. FilterTotalPrinters recognises it
        /// by that port and always keeps it.
        /// </summary>
        private static void AddExportPrinter(int currentTerminalId, ref List<XConfigDocumentsPrintersBE> list)
        {
            if (list == null)
                list = new List<XConfigDocumentsPrintersBE>();
            else
                list = list.ToList();

            XConfigDocumentsPrintersBE printerBE = new XConfigDocumentsPrintersBE
            {
                PrinterId = -1,
                PrinterDriverId = 1,
                TerminalId = currentTerminalId,
                Report = PrintExportHelper.Report,
                NumberCopiesHolder = 1,
                PrinterDriver = "OSPRINTER",
                PrinterPort = "ImageOSPrinter"
            };

            list.Add(printerBE);
        }

        /// <summary>
        /// Prints a bill or invoice on the printers chosen for its document type, and blocks the
        /// calling thread until the queued job ends. It picks printers, adds mobile-device and
        /// export entries, and filters them by board, employee and delivery priority. It then
        /// gathers balances and loyalty points and prints each printer with a full set of template
        /// variables. Per-printer failures are collected and rethrown as one exception afterwards.
        /// A queue failure is rethrown as well. isSegVia marks a second copy, which changes the
        /// printer choice and can stop the loop early.
        /// </summary>
        public static void PrintFunctionFCONTA(int currentTerminalId,
                                               DocumentHeaderBE document,
                                               List<DocumentBodyBE> bodys,
                                               decimal delivered,
                                               decimal exchange,
                                               string dataTable,
                                               string obs,
                                               bool docDeleted,
                                               string headerTable,
                                               XConfigDocumentsSeriesBE xconfigDocumentSerie,
                                               XConfigDocumentsTypesBE xconfigDocumentType,
                                               SaleZoneAreaObjectBE szao,
                                               UserBE user,
                                               Entity entity,
                                               UserBE deliveryUser = null,
                                               DeliveryPrintBE deliveryPrinter = null,
                                               bool isSegVia = false,
                                               List<BusinessAccountLedgerBE> directCashierProducts = null)
        {
            if (bodys != null)
            {
                // When bodys is null, the printers' own code is expected to read the lines; the
                // ITPrinterEpson path below loads them from the DocumentsBodys table.
                bodys = RalnoRa.Utils.Extensions.ToCuponPrintBodyList(bodys, document);
            }

            decimal discoCheckingAccount = 0;
            bool isPrepaidCard = false;

            // Printers whose FunctionParameter equals the document type id are tried first. If
            // none match, or if this is a second copy and more than one printer matches, the
            // printers with no FunctionParameter are used. If that list is empty too, the whole
            // FCONTA list is used. Example: two printers set to type 5 and isSegVia true falls
            // back to the generic printers.
            List<XConfigDocumentsPrintersBE> mListPrinters = GlobalVars.GlobalListPrintersFCONTA.Where(o => o.FunctionParameter == document.DocumentTypeId.ToString()).ToList();

            if (mListPrinters.Count == 0 || isSegVia && mListPrinters.Count > 1)
            {
                mListPrinters = GlobalVars.GlobalListPrintersFCONTA.Where(o => string.IsNullOrEmpty(o.FunctionParameter)).ToList();
            }

            if (mListPrinters.Count == 0)
            {
                mListPrinters = GlobalVars.GlobalListPrintersFCONTA;
            }

            // With image export switched on, the virtual image printer is appended, and
            // FilterTotalPrinters keeps it.
            if (PrintExportHelper.ExportImg)
            {
                AddExportPrinter(currentTerminalId, ref mListPrinters);
            }

            // May replace or extend the list with mobile-device entries. The returned job id must
            // be removed from OSPrinterMobileJobsQueue once printing ends, both on the early
            // return below and at the end of the job.
            int printJobId = MobilePrintJobHandlePrintersConfiguration(
                PrintJobDocumentType.Billing, 
                document.SaleZoneAreaObjectId, 
                currentTerminalId, 
                ref mListPrinters);

            if (mListPrinters == null || mListPrinters.Count == 0)
            {
                OSPrinterMobileJobsQueue.Remove(printJobId);
                return;
            }

            // Without a board object a minimal one is created holding only the document's board
            // id, so the board lookups below still have an id.
            if (szao == null)
            {
                szao = new SaleZoneAreaObjectBE();
                szao.Id = document.SaleZoneAreaObjectId;
            }

            // Copies the board's FConta and SConta printer ids from the cached board
            // configuration, which FilterTotalPrinters relies on through boardFContaPrinterId.
            PopulateTablePrintersConfig(ref szao);

            string externalReference = string.Empty;
            // For a document with a reference, a valid external key from source M or D replaces
            // the caller's obs with a translated label plus the key expression. Any other
            // reference fills EXTERNALREFERENCE instead. Replacing obs also means the "OFFER"
            // check further down sees the new text.
            if (!string.IsNullOrEmpty(document.DocReference))
            {
                if (document.ExternalDocumentPrimaryKey.IsValid &&
                    (document.ExternalDocumentPrimaryKey.SourceBilling.Equals("M") ||
                     document.ExternalDocumentPrimaryKey.SourceBilling.Equals("D")))
                {
                    obs = Localization.Language.Translate(10550) + "-" + document.ExternalDocumentPrimaryKey.Expression;
                }
                else
                {
                    externalReference = document.ExternalDocumentPrimaryKey.DocumentIdentifier;
                }
            }

            FunctionResponse functionResponse = new FunctionResponse(true);
            bool hasPrinted = false;
            // configuredCopies counts the printer entries before filtering. It feeds the copy
            // description and is the second-copy stop limit.
            int configuredCopies = mListPrinters.Count;

            // Delivery printer settings exist only for board numbers above GlobalDeliveryBoard;
            // for others this is null and deliveryFContaPrinterId becomes 0.
            RalnoRa.Entities.DeliveryPrinterConfig deliveryBoardPrinterFConta = GetDeliveryPrinterConfig(szao.Id);

            var userFContaPrinterId = user?.FContaPrinterId ?? 0;
            var boardFContaPrinterId = szao?.FContaPrinterId ?? 0;
            var deliveryFContaPrinterId = deliveryBoardPrinterFConta?.FContaPrinterId ?? 0;

            // Returns ready-made XCPrinter objects. Each one is disposed by the using block inside
            // the job, so the list cannot be reused after this call.
            List<XCPrinter> printerList =
                FilterTotalPrinters(
                    mListPrinters,
                    userFContaPrinterId,
                    boardFContaPrinterId,
                    deliveryFContaPrinterId,
                    document.SaleZoneAreaObjectId,
                    PrintJobDocumentType.Billing
                );

            var salesDocumentProvider = new SalesDocumentProvider(DbContexts.PrinterOrder);

            int printersProcessed = 0;

            // Prepaid balance lookup, limited to unlimited-table terminals. A failure is logged
            // and leaves CARDBALANCE at 0.00 and ISPREPAID at 0.
            if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
            {
                try
                {
                    var currentSeriesDiscount = new RalnoRa.Business.TableManager(DbContexts.PrinterOrder).GetSeriesDiscountForTable(szao.Id);

                    if (currentSeriesDiscount != null && currentSeriesDiscount.PrepaidCards)
                    {
                        discoCheckingAccount = new CheckingAccountCardsBO(DbContexts.PrinterOrder).GetBalance(szao.Id);
                        isPrepaidCard = true;
                    }
                }
                catch (Exception exc)
                {
                    Log.Write(exc);
                }
            }

            decimal pointsTotal = 0;

            // Points come from the active loyalty processor's balance when the entity carries
            // BalanceData. Otherwise they come from the points ledger at the document's creation
            // date, but only when a point system is configured and the document earned or used
            // points. In every other case POINTSTOTAL prints 0.
            if ((RalnoRa.Loyalty_Processor.LoyaltyProcessor.Current?.Active ?? false) && entity?.BalanceData != null)
            {
                pointsTotal = entity.BalanceData.LoyaltyPointsBalance;
            }
            else if (new RalnoRa.Business.PointSystemManager().HasPointsConfig() && document.Points != 0)
            {
                pointsTotal = new EntityPointsLedgerProvider(DbContexts.PrinterOrder).GetEntityPoints(entity, document.CreationDate);
            }

            // The customer balance is recalculated only for a real customer (KeyId other than "0")
            // on a document from an earlier session day. Same-day documents use entity.Balance
            // instead.
            decimal entityBalanceOnSessionDate = 0;
            if (entity != null && !entity.KeyId.Equals("0") &&
                document.CreationDate.Date != GlobalVars.GlobalXConfigBE.SessionDate.Date)
            {
                entityBalanceOnSessionDate = new CheckingAccountCustomerProvider(DbContexts.PrinterOrder).GetCustomerBalance(entity.KeyId, document.CreationDate);
            }

            // Updated by the job's completion callback. It ends up unsuccessful when an exception
            // escapes the lambda.
            FunctionResponse queueResponse = new FunctionResponse(true);

            // WaitFor blocks until the queued job has finished while still pumping messages, so
            // Application.Invoke calls from the job can run meanwhile. hasPrinted,
            // printersProcessed and bodys are captured and changed inside the lambda.
            MessagePumpParallelWaiter.WaitFor(PrintJobQueueService.Instance
                .EnqueueTask(() =>
                {
                    foreach (var printer in printerList)
                    {
                        // For a second copy the job ends once as many printers have been counted
                        // as were configured. Like the XCOM return below, this return also skips
                        // the OSPrinterMobileJobsQueue.Remove at the end of the lambda.
                        if (isSegVia && hasPrinted && printersProcessed == configuredCopies) return;
                        try
                        {
                            // An XCOM port ends the whole job here, so printers after it in the
                            // list are not printed.
                            if (printer.PrinterPort.Trim() != "" && printer.PrinterPort.ToUpper().StartsWith("XCOM"))
                                return;

                            // Printers with this driver string bypass the template path. With no
                            // lines supplied, the lines are loaded from the database and printed
                            // as a non-fiscal document. Otherwise FT and FS invoices print as
                            // fiscal documents with the delivered amount, NC prints as a credit
                            // document, and anything else prints as non-fiscal. Loaded lines are
                            // stored in the captured bodys, so later printers reuse them.
                            if (printer.PrinterDriver.Equals("EPSONFIT"))
                            {
                                ITPrinterEpson itPrinterEpson = new ITPrinterEpson(printer.PrinterPort);
                                if (bodys == null)
                                {
                                    var dbBodys = salesDocumentProvider.GetAllDocumentBodyOf(document.DocumentTypeId, document.SerieId, document.Number, "DocumentsBodys");
                                    bodys = dbBodys.ToCuponPrintBodyList(document);
                                    itPrinterEpson.PrintNonFiscalDocument(document, bodys);
                                }
                                else
                                {
                                    if (document.InvoiceType == "FT" || document.InvoiceType == "FS")
                                    {
                                        itPrinterEpson.PrintFiscalDocument(document, bodys, delivered);
                                    }
                                    else if (document.InvoiceType == "NC")
                                        itPrinterEpson.PrintCreditDocument(document, bodys);
                                    else
                                        itPrinterEpson.PrintNonFiscalDocument(document, bodys);
                                }

                                continue;
                            }

                            //Tpa
                            var tpaPrinterVar = new PrinterVars("TPAVAR", "");
                            // TPAVAR carries the terminal payment receipt only when exactly one
                            // payment has TPA details. With none, or two or more, it stays empty.
                            if (document.InvoicePaymentDetailsList != null &&
                                document.InvoicePaymentDetailsList.Count > 0)
                            {
                                var paymentWithTpa = document.InvoicePaymentDetailsList
                                    .Where(o => o.TPAPaymentDetail != null).ToList();
                                if (paymentWithTpa != null && paymentWithTpa.Count == 1)
                                {
                                    tpaPrinterVar.VarValue = paymentWithTpa[0].TPAPaymentDetail.CustomerReceipt;
                                }
                            }
                            printer.PrintingVars.Add(tpaPrinterVar);
                            //Tpa End

                            //card
                            printer.PrintingVars.Add(new PrinterVars("CARDBALANCE", discoCheckingAccount.ToString("0.00")));
                            printer.PrintingVars.Add(new PrinterVars("ISPREPAID", isPrepaidCard ? "1" : "0"));
                            //card end

                            printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", printer.PrinterDriver));
                            printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", printer.PrinterDriverId.ToString()));

                            // DELIVERED shows the amount handed over only for the NU payment
                            // mechanism or when the document gave change. Otherwise it prints
                            // 0.00.
                            if (document.PaymentTypeEntity != null && (document.PaymentTypeEntity.PaymentMechanism.Equals("NU") || document.Change > 0))
                            {
                                printer.PrintingVars.Add(new PrinterVars("DELIVERED", delivered.ToString("0.00")));
                            }
                            else
                            {
                                printer.PrintingVars.Add(new PrinterVars("DELIVERED", "0.00"));
                            }

                            printer.PrintingVars.Add(new PrinterVars("EXCHANGE", exchange.ToString("0.00")));
                            // EXCHANGEWITHOUTTIP removes the tip from the change. For example,
                            // exchange 5.00 with a 2.00 tip prints 3.00.
                            printer.PrintingVars.Add(new PrinterVars("EXCHANGEWITHOUTTIP", (exchange - document.TipValue).ToString("0.00")));
                            printer.PrintingVars.Add(new PrinterVars("TIPVALUE", document.TipValue.ToString("0.00")));

                            // When the document requires its legal expression, a translated line
                            // is appended to OBS after a newline.
                            printer.PrintingVars.Add(new PrinterVars("OBS", document.PrintLegalExpression() ? $"{obs}\n{Localization.Language.Translate(20037)}" : obs));
                            printer.PrintingVars.Add(new PrinterVars("EXTERNALREFERENCE", externalReference));

                            printer.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                            printer.PrintingVars.Add(new PrinterVars("TABLENAME", szao.Description));
                            printer.PrintingVars.Add(new PrinterVars("TABLENUMBER", szao.Id.ToString()));
                            printer.PrintingVars.Add(new PrinterVars("TABLENUMBER2", szao.SaleZoneAreaObjectId1.ToString()));
                            printer.PrintingVars.Add(new PrinterVars("TABLENUMBER3", szao.SaleZoneAreaObjectId2.ToString()));

                            // Translate provincias
                            if (GlobalVars.GlobalTranslateConfigLangBE != null)
                            {
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase));
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE1", GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase));
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE2", GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase));
                            }

                            // Looks up the employee who opened the table. A missing employee
                            // prints id "0" and an empty name.
                            var boardInitialUser =
                                GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == szao.InitialUser);
                            if (boardInitialUser != null)
                            {
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERID", boardInitialUser.Id.ToString()));
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERNAME", boardInitialUser.Name));
                            }
                            else
                            {
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERID", "0"));
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERNAME", string.Empty));
                            }

                            // Time on the table is measured from the board's login until now. The
                            // "hh" format keeps only the hour part of the TimeSpan, so 1 h 05 min
                            // prints "01:05" and 26 h prints "02:00". It prints nothing unless
                            // ShowTableTime is 1.
                            var boardTime = DateTime.Now.Subtract(szao.LoginDate);
                            printer.PrintingVars.Add(new PrinterVars("LOGINDATETIME", DateUtils.FormatDate(szao.LoginDate)));
                            printer.PrintingVars.Add(new PrinterVars("LOGOUTDATETIME", DateUtils.FormatDate(Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE))));
                            printer.PrintingVars.Add(new PrinterVars("TIMEONTABLE", IniFile.TerminalConfiguration.ShowTableTime == 1 ? boardTime.ToString("hh\\:mm") : string.Empty));

                            // "0.##" drops trailing zeros, so 12.50 points print "12.5" and 12
                            // prints "12".
                            printer.PrintingVars.Add(new PrinterVars("POINTSDOCUMENT", document.Points.ToString("0.##")));
                            printer.PrintingVars.Add(new PrinterVars("POINTSTOTAL", pointsTotal.ToString("0.##")));

                            // ENTITYBALANCE is added only for a real customer. Anonymous sales
                            // (KeyId "0") or a null entity leave the variable out entirely.
                            if (entity != null && !entity.KeyId.Equals("0"))
                            {
                                if (document.CreationDate.Date != GlobalVars.GlobalXConfigBE.SessionDate.Date)
                                {
                                    printer.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", entityBalanceOnSessionDate.ToString("0.00")));
                                }
                                else
                                {
                                    printer.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", entity.Balance.ToString("0.00")));
                                }
                            }

                            // The printer is counted before it is tested, so a printer that then
                            // fails still counts toward the second-copy limit.
                            hasPrinted = true;
                            printersProcessed++;

                            // The using block disposes this printer when the iteration ends,
                            // whichever branch runs.
                            using (printer)
                            {
                                try
                                {
                                    if (printer.TestPrinter())
                                    {
                                        // Obs equal to "OFFER" prints the INVOICE2.DOK template
                                        // with an empty copy description. It neither increases nor
                                        // saves the copy count.
                                        if (obs == "OFFER")
                                        {
                                            printer.PrintFunctionFCONTA(document, bodys, "INVOICE2.DOK", dataTable, docDeleted, xconfigDocumentSerie, xconfigDocumentType, entity, user, deliveryUser, deliveryPrinter, "", true);
                                        }
                                        else
                                        {
                                            // The copy count goes up before printing, so the
                                            // description names this copy, and it is then written
                                            // back to headerTable. Example: two configured
                                            // printers starting from 0 copies print copy 1 and
                                            // then copy 2.
                                            document.NumberCopies += 1;
                                            printer.PrintFunctionFCONTA(document, bodys, printer.PrinterMap, dataTable, docDeleted, xconfigDocumentSerie, xconfigDocumentType, entity, user, deliveryUser, deliveryPrinter, Function.GetPrinterCopyDescription(configuredCopies, document.NumberCopies), directCashierProducts: directCashierProducts);
                                            new DocumentHeaderProvider(DbContexts.PrinterOrder).UpdateNumberCopies(document, headerTable);
                                        }
                                    }
                                    else if (printer.PrintToPrinter)
                                    {
                                        // The forced path prints the current copy number but
                                        // neither increases it nor saves it.
                                        printer.PrintFunctionFCONTA(document, bodys, printer.PrinterMap, dataTable, docDeleted, xconfigDocumentSerie, xconfigDocumentType, entity, user, deliveryUser, deliveryPrinter, Function.GetPrinterCopyDescription(configuredCopies, document.NumberCopies), directCashierProducts: directCashierProducts, forcePrintSpoolerTrue: true);
                                    }
                                    else
                                    {
                                        Application.Invoke(delegate
                                        {
                                            MainWindow.SetPrinterStateToError("");
                                        });
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // An exception from the forced retry inside this catch goes to
                                    // the outer catch, where it is recorded and the loop moves on
                                    // to the next printer.
                                    Log.Write(exc);
                                    if (printer.PrintToPrinter)
                                    {
                                        printer.PrintFunctionFCONTA(document, bodys, printer.PrinterMap, dataTable, docDeleted, xconfigDocumentSerie, xconfigDocumentType, entity, user, deliveryUser, deliveryPrinter, Function.GetPrinterCopyDescription(configuredCopies, document.NumberCopies), directCashierProducts: directCashierProducts, forcePrintSpoolerTrue: true);
                                    }
                                    else
                                    {
                                        Application.Invoke(delegate
                                        {
                                            MainWindow.SetPrinterStateToError(exc.Message);
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Errors are collected instead of thrown, so the remaining printers
                            // are still tried. The combined message is thrown after WaitFor
                            // returns.
                            Log.Write(exc);
                            functionResponse.AppendError(exc.ToString());
                        }
                    }
                    OSPrinterMobileJobsQueue.Remove(printJobId);
                }, resp => queueResponse = resp));

            // Per-printer errors are raised first, and only then a failure of the queue job
            // itself.
            if (!functionResponse.Success)
                throw new Exception(functionResponse.GetErrorMessage());

            if (queueResponse != null && !queueResponse.Success)
            {
                Log.Write("PrintFunctionFCONTA: error printing.");
                throw new Exception(queueResponse.GetErrorMessage());
            }
        }

        /// <summary>
        /// Applies a pending mobile-device print job to a printer list and returns that job's id.
        /// If the mobile terminal module is not licensed, the id is returned with the list
        /// unchanged. If there is no job configuration, it returns 0. If the setup is None, the id
        /// is returned with the list unchanged. Otherwise Redirect replaces all printers and any
        /// other setup adds to them: one virtual entry per requested copy, with PrinterId -1, the
        /// mobile network port marker, the job's layout and the device data. Example: Redirect with
        /// Copies 2 leaves exactly two mobile entries.
        /// </summary>
        private static int MobilePrintJobHandlePrintersConfiguration(
            PrintJobDocumentType printJobDocumentType, 
            int saleZoneAreaObjectId, 
            int currentTerminalId, 
            ref List<XConfigDocumentsPrintersBE> list)
        {
            MobileDevicePrintJobConfiguration printConfig = 
                OSPrinterMobileJobsQueue.Get(printJobDocumentType, saleZoneAreaObjectId, out int printJobId);

            if (!SolroMex.IsModuleActive(LicenseModules.TerminalMobile))
            {
                return printJobId;
            }

            if (printConfig == null)
            {
                return 0;
            }

            if (printConfig.PrintSetupCurrent == PrintJobSetup.None)
            {
                return printJobId;
            }

            if (list == null)
            {
                list = new List<XConfigDocumentsPrintersBE>();
            }
            else
            {
                // The list is copied before it is changed, because callers pass shared GlobalVars
                // lists by ref.
                list = new List<XConfigDocumentsPrintersBE>(list);
            }

            if (printConfig.PrintSetupCurrent == PrintJobSetup.Redirect)
            {
                list.Clear();
            }
            
            // The copy count is 1-based. Copies of 0 or less adds no entries, so Redirect can
            // leave the list empty, and then the caller removes the job and prints nothing.
            for (int idx = 1; idx <= printConfig.Copies; idx++)
            {
                XConfigDocumentsPrintersBE printerConfig = new XConfigDocumentsPrintersBE
                {
                    PrinterId = -1,
                    PrinterDriverId = 1,
                    TerminalId = currentTerminalId,
                    Report = printConfig.Layout,
                    NumberCopiesHolder = 1,
                    PrinterDriver = "OSPRINTER",
                    PrinterPort = "@!@MobileNetworkPrinter»",
                    MobileDeviceData = printConfig.DeviceData
                };

                list.Add(printerConfig);
            }

            return printJobId;
        }

        /// <summary>
        /// Final check in FilterTotalPrinters on whether a printer is kept, based on the flags
        /// gathered so far. Once the delivery, board or employee printer has been found, every
        /// other id is rejected. Board-range ids (2000000 and above) need a board match, and
        /// employee-range ids (10000 to 1999999) need an employee match. Negative ids need a mobile
        /// or delivery match. Example: after board printer 2000005 is found, printer 3 returns
        /// false.
        /// </summary>
        private static bool IsTotalPrinterValidToContinue(bool tablePrinterFound, bool employeePrinterFound, bool deliveryPrinterFound, bool isMobilePrinter, int userPrinterId, int boardPrinterId, int deliveryPrinterId, int printerId)
        {
            if (deliveryPrinterFound && printerId != deliveryPrinterId)
            {
                return false;
            }

            if (tablePrinterFound && printerId != boardPrinterId)
            {
                return false;
            }

            if (employeePrinterFound && printerId != userPrinterId)
            {
                return false;
            }

            // Board-specific printers are kept only through a board match, never as general
            // printers.
            if (!tablePrinterFound && printerId >= 2000000)
            {
                return false;
            }

            // Employee-specific printers are kept only through an employee match.
            if (!employeePrinterFound && printerId >= 10000 
                && printerId < 2000000)
            {
                return false;
            }

            // Virtual entries with negative ids, such as the mobile entries, pass only while the
            // mobile flag is set or a delivery printer was found.
            if (!isMobilePrinter && !deliveryPrinterFound && printerId < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the XCPrinter objects for a bill from the candidate list. If the delivery printer
        /// id is in the list, only that printer is kept. Otherwise ConfigPriority decides whether
        /// the board's or the employee's printer wins, and general printers fill in when neither
        /// applies. Image-export entries are always kept, and mobile entries get the printing
        /// module of their job. The flags carry over from one entry to the next, so list order
        /// matters. A general printer listed before the employee's printer is kept, while one
        /// listed after it is dropped.
        /// </summary>
        private static List<XCPrinter> FilterTotalPrinters(List<XConfigDocumentsPrintersBE> listPrinters, int userPrinterId, int boardPrinterId, int deliveryPrinterId, int saleZoneAreaObjectId, PrintJobDocumentType printDocumentType)
        {
            //#thresholds: PrinterId greater or equal than 2000000 is a table printer
            //#thresholds: PrinterId greater or equal than 10000 and less than 2000000 is a user printer
            //#thresholds: PrinterId > 0


            List<XCPrinter> list = new List<XCPrinter>();
            bool tableFcontaPrinterFound = false;
            bool userFcontaPrinterFound = false;
            bool deliveryFcontaPrinterFound = false;
            bool mobilePrinterFound = false;

            foreach (var printer in listPrinters)
            {
                // Mobile entries are the virtual ones added by
                // MobilePrintJobHandlePrintersConfiguration: id -1 together with its port marker.
                bool isMobilePrinter = (printer.PrinterId == -1 && 
                    printer.PrinterPort == "@!@MobileNetworkPrinter»");

                bool isImageOsPrinter = printer.PrinterPort.Equals("ImageOSPrinter", StringComparison.InvariantCultureIgnoreCase);

                // A mobile entry clears the other flags and sets the mobile flag, which lets its
                // negative id pass the validity check.
                if (isMobilePrinter)
                {
                    tableFcontaPrinterFound = false;
                    userFcontaPrinterFound = false;
                    deliveryFcontaPrinterFound = false;
                    mobilePrinterFound = true;
                }
                else
                {
                    // Image-export entries are added without the validity check, and the flags are
                    // cleared for the entries that follow.
                    if (isImageOsPrinter)
                    {
                        tableFcontaPrinterFound = false;
                        userFcontaPrinterFound = false;
                        deliveryFcontaPrinterFound = false;
                        list.Add(new XCPrinter(printer));
                        continue;
                    }

                    mobilePrinterFound = false;
                    // Delivery has the highest priority: when its printer is in the list, every
                    // other entry is skipped. The check also matches an entry whose id equals
                    // deliveryPrinterId when that id is 0 because no delivery printer is set up.
                    if (listPrinters.Exists(p => p.PrinterId == deliveryPrinterId))
                    {
                        if (printer.PrinterId != deliveryPrinterId)
                        {
                            continue;
                        }

                        deliveryFcontaPrinterFound = true;
                    }
                    else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.TableEmployeeTerminal)
                    {
                        if (printer.PrinterId == boardPrinterId)
                        {
                            tableFcontaPrinterFound = true;
                        }
                        else
                        {
                            if (listPrinters.Exists(o => o.PrinterId == boardPrinterId))
                            {
                                continue;
                            }
                        }

                        if (!tableFcontaPrinterFound)
                        {
                            if (printer.PrinterId == userPrinterId)
                            {
                                userFcontaPrinterFound = true;
                            }
                        }
                    }
                    else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.EmployeeTableTerminal)
                    {
                        if (printer.PrinterId == userPrinterId)
                        {
                            userFcontaPrinterFound = true;
                        }
                        else
                        {
                            if (listPrinters.Exists(o => o.PrinterId == userPrinterId))
                            {
                                continue;
                            }
                        }

                        if (!userFcontaPrinterFound)
                        {
                            if (printer.PrinterId == boardPrinterId)
                            {
                                tableFcontaPrinterFound = true;
                            }
                        }
                    }
                }

                if (IsTotalPrinterValidToContinue(
                    tableFcontaPrinterFound, 
                    userFcontaPrinterFound, 
                    deliveryFcontaPrinterFound, 
                    mobilePrinterFound, 
                    userPrinterId, 
                    boardPrinterId, 
                    deliveryPrinterId, 
                    printer.PrinterId))
                {
                    if (isMobilePrinter)
                    {
                        var printingModule = MobilePrintingModule.None;
                        // The module comes from the pending mobile job of the matching document
                        // type. Other document types use MobilePrintingModule.None.
                        switch (printDocumentType)
                        {
                            case PrintJobDocumentType.Billing:
                                printingModule = OSPrinterMobileJobsQueue.GetBillingJob(saleZoneAreaObjectId).PrintingModule;
                                break;
                            case PrintJobDocumentType.SubBilling:
                                printingModule = OSPrinterMobileJobsQueue.GetSubTotalJob(saleZoneAreaObjectId).PrintingModule;
                                break;
                            default:
                                break;
                        }

                        list.Add(new XCPrinter(
                            DbContexts.PrinterOrder,
                            printer.TerminalId,
                            printer.PrinterId,
                            printer.PrinterDriver,
                            printer.PrinterDriverId,
                            printer.PrinterPort,
                            printer.Report,
                            printingModule));
                    }
                    else
                    {
                        // Non-mobile printers are built from their configuration entry, which
                        // carries their own report and port.
                        list.Add(new XCPrinter(printer));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns delivery printer settings for delivery boards, which are numbered above
        /// GlobalDeliveryBoard, and null for ordinary boards. The lookup is keyed by this
        /// terminal's number. Example: with GlobalDeliveryBoard 1000, board 1005 is looked up and
        /// board 20 returns null.
        /// </summary>
        private static DeliveryPrinterConfig GetDeliveryPrinterConfig(int boardNumber)
        {
            if (boardNumber <= GlobalVars.GlobalDeliveryBoard)
                return null;

            DeliveryPrinterConfig deliveryPrinter = new DeliveryPrinterConfig();
            deliveryPrinter.SecondaryId = IniFile.Terminal.ToString();
            var configProvider = new ConfigProvider(DbContexts.PrinterOrder);

            // ConfigProvider.Get fills the object in place and reports whether a stored
            // configuration was found. If it reports false, the half-filled object is discarded.
            if (!configProvider.Get(deliveryPrinter))
                return null;

            return deliveryPrinter;
        }

        /// <summary>
        /// Prints a SubBilling document on the SCONTA printers and blocks until the queued job
        /// ends, using the same mobile-job handling and FilterTotalPrinters rules as
        /// PrintFunctionFCONTA. There is no filter by document type and no copy counter.
        /// listTables, when given, replaces TABLENUMBER and leaves out TIMEONTABLE. Per-printer
        /// errors are collected and rethrown after the wait, as are job failures.
        /// </summary>
        public static void PrintFunctionSCONTA(int currentTerminalId,
                                               DocumentHeaderBE document,
                                               List<DocumentBodyBE> bodys,
                                               XConfigDocumentsSeriesBE xconfigDocumentsSerie,
                                               XConfigDocumentsTypesBE xconfigDocumentType,
                                               SaleZoneAreaObjectBE szao,
                                               UserBE user,
                                               DeliveryPrintBE deliveryPrinter = null,
                                               List<DocumentBodyBE> listNonFiscalAdvanceItems = null, string listTables = null)
        {
            // A local copy of the reference is taken so that the ref call can swap in a modified
            // list without changing the global.
            var printers = GlobalVars.GlobalListPrintersSCONTA;
            int printJobId = MobilePrintJobHandlePrintersConfiguration(
                PrintJobDocumentType.SubBilling, 
                document.SaleZoneAreaObjectId, 
                currentTerminalId, 
                ref printers);

            if (printers == null || printers.Count == 0)
            {
                OSPrinterMobileJobsQueue.Remove(printJobId);
                return;
            }

            if (bodys != null)
            {
                bodys = RalnoRa.Utils.Extensions.ToCuponPrintBodyList(bodys, document);
            }
            // szao must not be null here: PopulateTablePrintersConfig returns early on null, and
            // szao.Id is read on the next lines.
            PopulateTablePrintersConfig(ref szao);

            FunctionResponse functionResponse = new FunctionResponse(true);
            RalnoRa.Entities.DeliveryPrinterConfig deliveryBoardPrinterSconta = GetDeliveryPrinterConfig(szao.Id);

            var userSContaPrinterId = user?.SContaPrinterId ?? 0;
            var boardSContaPrinterId = szao?.SContaPrinterId ?? 0;
            var deliverySContaPrinterId = deliveryBoardPrinterSconta?.SContaPrinterId ?? 0;

            List<XCPrinter> printerList =
                FilterTotalPrinters(
                    printers,
                    userSContaPrinterId,
                    boardSContaPrinterId,
                    deliverySContaPrinterId,
                    document.SaleZoneAreaObjectId,
                    PrintJobDocumentType.SubBilling
                );

            FunctionResponse queueResponse = new FunctionResponse(true);

            MessagePumpParallelWaiter.WaitFor(PrintJobQueueService.Instance
                .EnqueueTask(() =>
                {
                    foreach (var printer in printerList)
                    {
                        try
                        {
                            // An XCOM port ends the whole job, including the final mobile-job
                            // removal.
                            if (printer.PrinterPort.Trim() != "" && printer.PrinterPort.ToUpper().StartsWith("XCOM"))
                                return;

                            printer.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                            printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", printer.PrinterDriver));
                            printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", printer.PrinterDriverId.ToString()));
                            printer.PrintingVars.Add(new PrinterVars("TABLENAME", szao.Description));
                            if (string.IsNullOrEmpty(listTables))
                                printer.PrintingVars.Add(new PrinterVars("TABLENUMBER", szao.Id.ToString()));
                            else
                                printer.PrintingVars.Add(new PrinterVars("TABLENUMBER", listTables));
                            printer.PrintingVars.Add(new PrinterVars("TABLENUMBER2", szao.SaleZoneAreaObjectId1.ToString()));
                            printer.PrintingVars.Add(new PrinterVars("TABLENUMBER3", szao.SaleZoneAreaObjectId2.ToString()));
                            var boardInitialUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == szao.InitialUser);
                            if (boardInitialUser != null)
                            {
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERID", boardInitialUser.Id.ToString()));
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERNAME", boardInitialUser.Name));
                            }
                            else
                            {
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERID", "0"));
                                printer.PrintingVars.Add(new PrinterVars("INITIALUSERNAME", string.Empty));
                            }

                            var boardTime = DateTime.Now.Subtract(szao.LoginDate);
                            // Here the dates use a fixed "yyyy-MM-dd HH:mm:ss" format, while
                            // PrintFunctionFCONTA uses DateUtils.FormatDate.
                            printer.PrintingVars.Add(new PrinterVars("LOGINDATETIME", szao.LoginDate.ToString("yyyy-MM-dd HH:mm:ss")));
                            printer.PrintingVars.Add(new PrinterVars("LOGOUTDATETIME", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm:ss")));
                            // The time on the table is left out when several tables are printed
                            // together, because one board's login time would not fit them all.
                            if (string.IsNullOrEmpty(listTables))
                                printer.PrintingVars.Add(new PrinterVars("TIMEONTABLE", IniFile.TerminalConfiguration.ShowTableTime == 1 ? boardTime.ToString("hh\\:mm") : string.Empty));

                            //Strings Translate
                            if (GlobalVars.GlobalTranslateConfigLangBE != null)
                            {
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase));
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE1", GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase));
                                printer.PrintingVars.Add(new PrinterVars("TABLETRANSLATE2", GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase));
                            }

                            // The balance belongs to the customer linked to the board through the
                            // cached entity dictionary. An unknown key prints 0.00. Documents from
                            // an earlier session day read the balance at the document's creation
                            // date.
                            if (GlobalVars.GlobalDictionaryEntities.TryGetValue(szao.CustomerKeyId, out Entity entity))
                            {
                                if (document.CreationDate.Date != GlobalVars.GlobalXConfigBE.SessionDate.Date)
                                {
                                    printer.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", new CheckingAccountCustomerProvider(DbContexts.PrinterOrder).GetCustomerBalance(entity.KeyId, document.CreationDate).ToString("0.00")));
                                }
                                else
                                {
                                    printer.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", entity.Balance.ToString("0.00")));
                                }
                            }
                            else
                            {
                                printer.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", "0.00"));
                            }

                            // Here the ITPrinterEpson path always prints a non-fiscal document.
                            // Lines are loaded from DocumentsBodys when none were supplied, and
                            // the loaded list is kept for later printers.
                            if (printer.PrinterDriver.Equals("EPSONFIT"))
                            {
                                ITPrinterEpson itPrinterEpson = new ITPrinterEpson(printer.PrinterPort);

                                if (bodys == null)
                                {
                                    var dbBodys = new SalesDocumentProvider(DbContexts.PrinterOrder).GetAllDocumentBodyOf(document.DocumentTypeId, document.SerieId, document.Number, "DocumentsBodys");
                                    bodys = dbBodys.ToCuponPrintBodyList(document);
                                    itPrinterEpson.PrintNonFiscalDocument(document, bodys);
                                }
                                else
                                {
                                    itPrinterEpson.PrintNonFiscalDocument(document, bodys);
                                }

                                continue;
                            }

                            using (printer)
                            {
                                try
                                {
                                    if (printer.TestPrinter())
                                    {
                                        printer.PrintFunctionSCONTA(currentTerminalId, document, bodys, xconfigDocumentsSerie, xconfigDocumentType, printer.PrinterMap, deliveryPrinter, listNonFiscalAdvanceItems);
                                    }
                                    else if (printer.PrintToPrinter)
                                    {
                                        printer.PrintFunctionSCONTA(currentTerminalId, document, bodys, xconfigDocumentsSerie, xconfigDocumentType, printer.PrinterMap, deliveryPrinter, listNonFiscalAdvanceItems, true);
                                    }
                                    else
                                    {
                                        Application.Invoke(delegate
                                        {
                                            MainWindow.SetPrinterStateToError("");
                                        });
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Write(exc);

                                    if (printer.PrintToPrinter)
                                    {
                                        printer.PrintFunctionSCONTA(currentTerminalId, document, bodys, xconfigDocumentsSerie, xconfigDocumentType, printer.PrinterMap, deliveryPrinter, listNonFiscalAdvanceItems, true);
                                    }
                                    else
                                    {
                                        Application.Invoke(delegate
                                        {
                                            MainWindow.SetPrinterStateToError(exc.Message);
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Write(exc);
                            functionResponse.AppendError(exc.ToString());
                        }
                    }
                    OSPrinterMobileJobsQueue.Remove(printJobId);
                }, resp => queueResponse = resp));

            if (!functionResponse.Success)
                throw new Exception(functionResponse.GetErrorMessage());

            if (queueResponse != null && !queueResponse.Success)
            {
                Log.Write("PrintFunctionSCONTA: error printing.");
                throw new Exception(queueResponse.GetErrorMessage());
            }
        }

        /// <summary>
        /// Prints a receipt on the RECEIPT printers and returns before printing happens, because
        /// the job is only queued. Errors that escape the job set the printer error state on the
        /// main window. Printers are chosen by FunctionParameter equal to the document type id,
        /// then by an empty FunctionParameter. Each printer adds one copy to the receipt's
        /// NumberCopies for COPYINFO and COPYNUMBER.
        /// </summary>
        public static void PrintFunctionRECEIPT(int terminal,
                                                ReceiptHeaderBE currentReceipt,
                                                List<ReceiptPaymentDetailBE> receiptPaymentDetailList,
                                                string obs,
                                                XConfigDocumentsTypesBE currentDocumentType,
                                                decimal balance,
                                                XConfigDocumentsSeriesBE currentDocumentseries,
                                                Entity customer)
        {
            List<XConfigDocumentsPrintersBE> mListPrinters = GlobalVars.GlobalListPrintersRECEIPT.Where(o => o.FunctionParameter == currentReceipt.DocumentTypeId.ToString()).ToList();

            if (mListPrinters != null)
            {
                if (mListPrinters.Count == 0)
                {
                    // This fallback matches only an empty string, not null, unlike the
                    // IsNullOrEmpty test in PrintFunctionFCONTA.
                    mListPrinters = GlobalVars.GlobalListPrintersRECEIPT.Where(o => o.FunctionParameter == "").ToList();
                }
            }
            else
            {
                mListPrinters = GlobalVars.GlobalListPrintersRECEIPT;
            }

            if ((mListPrinters?.Count ?? 0) == 0)
            {
                return;
            }

            RalnoRa.PosDevices.PrintJobQueueService.Instance.EnqueueTask(() =>
                {
                    XCPrinter XP = null;
                    for (int i = 0; i < mListPrinters.Count; i++)
                    {
                        XP = new XCPrinter(mListPrinters[i]);
                        // An XCOM port ends the job, so later printers print nothing.
                        if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;

                        //Tpa
                        var tpaPrinterVar = new PrinterVars("TPAVAR", "");
                        if (currentReceipt.ReceiptPaymentDetailList != null && currentReceipt.ReceiptPaymentDetailList.Count > 0)
                        {
                            var paymentWithTpa = currentReceipt.ReceiptPaymentDetailList.Where(o => o.TPAPaymentDetail != null).ToList();
                            if (paymentWithTpa != null && paymentWithTpa.Count == 1)
                            {
                                tpaPrinterVar.VarValue = paymentWithTpa[0].TPAPaymentDetail.CustomerReceipt;
                            }
                        }
                        XP.PrintingVars.Add(tpaPrinterVar);

                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mListPrinters[i].PrinterDriver));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mListPrinters[i].PrinterDriverId.ToString()));
                        XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                        XP.PrintingVars.Add(new PrinterVars("OBS", obs));
                        XP.PrintingVars.Add(new PrinterVars("ENTITYBALANCE", balance.ToString("0.00")));

                        // The shared receipt object's counter goes up once per printer, and this
                        // method does not save it. Example: two printers starting from 0 print
                        // copies 1 and 2 of 2.
                        currentReceipt.NumberCopies += 1;
                        XP.PrintingVars.Add(new PrinterVars("COPYINFO", Function.GetPrinterCopyDescription(mListPrinters.Count, currentReceipt.NumberCopies)));
                        XP.PrintingVars.Add(new PrinterVars("COPYNUMBER", currentReceipt.NumberCopies.ToString()));

                        try
                        {
                            if (XP.TestPrinter())
                            {
                                XP.PrintFunctionRECEIPT(terminal, currentReceipt, receiptPaymentDetailList, mListPrinters[i].Report, currentDocumentType, currentDocumentseries, customer);
                            }
                            else if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionRECEIPT(terminal, currentReceipt, receiptPaymentDetailList, mListPrinters[i].Report, currentDocumentType, currentDocumentseries, customer, true);
                            }
                            else
                            {
                                Application.Invoke(delegate
                                {
                                    MainWindow.SetPrinterStateToError("");
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            // Without PrintToPrinter, an exception here is only logged. The
                            // printer error state is not set, unlike the kitchen and billing
                            // paths.
                            Log.Write(exc);
                            //show error message
                            if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionRECEIPT(terminal, currentReceipt, receiptPaymentDetailList, mListPrinters[i].Report, currentDocumentType, currentDocumentseries, customer, true);
                            }
                        }
                        XP.Dispose();
                    }
                }, SetPrinterStateToError);
        }

        /// <summary>
        /// Prints a day-close listing on the FDIA printers, on the calling thread, without the job
        /// queue. For printers with the ITPrinterEpson driver string, only docType "FDIA" (compared
        /// trimmed and upper-case) triggers PrintZ, and any other docType prints nothing on them.
        /// All other printers get the template listing with the totals passed in.
        /// </summary>
        public static void PrintFunctionFDIA(List<DataTable> dataTableList,
                                             int currentTerminalId,
                                             string closeDate,
                                             string taloes,
                                             string first,
                                             string last,
                                             decimal total,
                                             string docType,
                                             string firstHour,
                                             string lastHour,
                                             decimal totalCashier,
                                             decimal totalDebit,
                                             decimal totalCredit,
                                             decimal totalServices,
                                             decimal totalWithoutServices,
                                             XConfigBE xconfig,
                                             int totalPersons,
                                             string title, decimal totalOpen)
        {
            var mGlobalListPrintersFDIA = GlobalVars.GlobalListPrintersFDIA;

            if (mGlobalListPrintersFDIA != null)
            {
                if (mGlobalListPrintersFDIA.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            XCPrinter XP = null;
            for (int i = 0; i < mGlobalListPrintersFDIA.Count; i++)
            {
                XP = new XCPrinter(mGlobalListPrintersFDIA[i]);
                // An XCOM port returns from the method, so later printers are not reached.
                if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;

                // Verifica se é Epson
                if (mGlobalListPrintersFDIA[i].PrinterDriver.Equals("EPSONFIT"))
                {
                    if (docType.ToUpper().Trim() == "FDIA")
                    {
                        ITPrinterEpson itp = new ITPrinterEpson(XP.PrinterPort);
                        itp.PrintZ();
                    }
                }
                else
                {
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersFDIA[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersFDIA[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionFDIA(dataTableList, currentTerminalId, closeDate, taloes, first, last, total, docType, mGlobalListPrintersFDIA[i].Report, firstHour, lastHour, totalCashier, totalDebit, totalCredit, totalServices, totalWithoutServices, xconfig, totalPersons, title, totalOpen);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionFDIA(dataTableList, currentTerminalId, closeDate, taloes, first, last, total, docType, mGlobalListPrintersFDIA[i].Report, firstHour, lastHour, totalCashier, totalDebit, totalCredit, totalServices, totalWithoutServices, xconfig, totalPersons, title, totalOpen, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionFDIA(dataTableList, currentTerminalId, closeDate, taloes, first, last, total, docType, mGlobalListPrintersFDIA[i].Report, firstHour, lastHour, totalCashier, totalDebit, totalCredit, totalServices, totalWithoutServices, xconfig, totalPersons, title, totalOpen, true);
                        }
                    }

                    XP.Dispose();
                }
            }
        }

        /// <summary>
        /// Queues a listing of open tables on the MABERTAS printers. The method returns before
        /// printing, and job failures are only logged.
        /// </summary>
        public static void PrintFunctionMABERTAS(int currentTerminalId, string date, DataTable dtMesas, decimal totalTables)
        {
            var mGlobalListPrintersMABERTAS = GlobalVars.GlobalListPrintersMABERTAS;

            if (mGlobalListPrintersMABERTAS != null)
            {
                if (mGlobalListPrintersMABERTAS.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;
                for (int i = 0; i < mGlobalListPrintersMABERTAS.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersMABERTAS[i]);
                    // An XCOM port ends the queued job for the remaining printers.
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersMABERTAS[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersMABERTAS[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionMABERTAS(currentTerminalId, date, dtMesas, mGlobalListPrintersMABERTAS[i].Report, totalTables);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionMABERTAS(currentTerminalId, date, dtMesas, mGlobalListPrintersMABERTAS[i].Report, totalTables, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionMABERTAS(currentTerminalId, date, dtMesas, mGlobalListPrintersMABERTAS[i].Report, totalTables, true);
                        }
                    }
                    XP.Dispose();
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Queues a cash movement slip on the CAIXA printers. There is no XCOM port check here, so
        /// every configured printer is tried. Job failures are only logged.
        /// </summary>
        public static void PrintFunctionCAIXA(BusinessAccountLedgerBE cashierMovement)
        {
            var mGlobalListPrintersCAIXA = GlobalVars.GlobalListPrintersCAIXA;

            if (mGlobalListPrintersCAIXA == null || mGlobalListPrintersCAIXA.Count == 0)
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersCAIXA.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersCAIXA[i]);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersCAIXA[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersCAIXA[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionCAIXA(cashierMovement, mGlobalListPrintersCAIXA[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCAIXA(cashierMovement, mGlobalListPrintersCAIXA[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCAIXA(cashierMovement, mGlobalListPrintersCAIXA[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Queues the cash-close slip on the CAIXAFECHO printers. The force flag is the fifth
        /// argument of XCPrinter.PrintFunctionCAIXAFECHO, placed between openingDateTime and
        /// session. Errors that escape the job set the printer error state.
        /// </summary>
        public static void PrintFunctionCAIXAFECHO(BusinessAccountLedgerBE cashierMovement,
                                                   decimal declarationValue,
                                                   string openingDateTime,
                                                   CashierAccountSession session,
                                                   string title)
        {
            var mGlobalListPrintersCAIXAFECHO = GlobalVars.GlobalListPrintersCAIXAFECHO;

            if (mGlobalListPrintersCAIXAFECHO == null || mGlobalListPrintersCAIXAFECHO.Count == 0)
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersCAIXAFECHO.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersCAIXAFECHO[i]);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersCAIXAFECHO[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersCAIXAFECHO[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionCAIXAFECHO(cashierMovement, declarationValue, mGlobalListPrintersCAIXAFECHO[i].Report, openingDateTime, false, session, title);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCAIXAFECHO(cashierMovement, declarationValue, mGlobalListPrintersCAIXAFECHO[i].Report, openingDateTime, true, session, title);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCAIXAFECHO(cashierMovement, declarationValue, mGlobalListPrintersCAIXAFECHO[i].Report, openingDateTime, true, session, title);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the accounting listing on the CONTABILIDADE printers, passing all the tables and
        /// the totals array unchanged. The call lists _dateERange before viewMode, the reverse of
        /// this method's own parameter order. An XCOM port ends the job.
        /// </summary>
        public static void PrintFunctionCONTABILIDADE(int currentTerminalId,
                                                      DataTable invoice,
                                                      DataTable invoiceResume,
                                                      DataTable invoiceResumeByFamily,
                                                      DataTable dtInvoiceSerie,
                                                      DataTable resume,
                                                      string[] _totals,
                                                      string _dateSRange,
                                                      string viewMode,
                                                      string _dateERange)
        {
            var mGlobalListPrintersCONTABILIDADE = GlobalVars.GlobalListPrintersCONTABILIDADE;

            if (mGlobalListPrintersCONTABILIDADE != null)
            {
                if (mGlobalListPrintersCONTABILIDADE.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;
                for (int i = 0; i < mGlobalListPrintersCONTABILIDADE.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersCONTABILIDADE[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;

                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersCONTABILIDADE[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersCONTABILIDADE[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionCONTABILIDADE(currentTerminalId, invoice, invoiceResume, invoiceResumeByFamily, dtInvoiceSerie, resume, _totals, _dateSRange, _dateERange, viewMode, mGlobalListPrintersCONTABILIDADE[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCONTABILIDADE(currentTerminalId, invoice, invoiceResume, invoiceResumeByFamily, dtInvoiceSerie, resume, _totals, _dateSRange, _dateERange, viewMode, mGlobalListPrintersCONTABILIDADE[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCONTABILIDADE(currentTerminalId, invoice, invoiceResume, invoiceResumeByFamily, dtInvoiceSerie, resume, _totals, _dateSRange, _dateERange, viewMode, mGlobalListPrintersCONTABILIDADE[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Shortest overload: the column totals table is an empty clone of the data table, and the
        /// table number is 0.
        /// </summary>
        public static void PrintFunctionREPORTS(int currentTerminalId, string XReport, DataTable tmpDataTabel, string reportName, string ActionDate)
        {
            PrintFunctionREPORTS(currentTerminalId, XReport, tmpDataTabel, tmpDataTabel.Clone(), reportName, ActionDate, 0);
        }

        /// <summary>
        /// Wraps the table number as the TABLENUMBER variable. With an empty dok file name, each
        /// printer's configured Report is used.
        /// </summary>
        public static void PrintFunctionREPORTS(int currentTerminalId, string XReport, DataTable tmpDataTabel, DataTable totalOfColumns, string reportName, string ActionDate, int tableNumber)
        {
            PrintFunctionREPORTS(currentTerminalId, XReport, tmpDataTabel, totalOfColumns, reportName, ActionDate, new Dictionary<string, string> { { "TABLENUMBER", tableNumber.ToString() } }, string.Empty);
        }

        /// <summary>
        /// Queues a generic report on the REPORTS printers. A non-empty dokFileName overrides every
        /// printer's own Report. Each entry in repVars becomes a template variable after the
        /// standard ones. An XCOM port skips only that printer.
        /// </summary>
        public static void PrintFunctionREPORTS(int currentTerminalId, string XReport, DataTable tmpDataTabel, DataTable totalOfColumns, string reportName, string ActionDate, Dictionary<string, string> repVars, string dokFileName)
        {
            var mGlobalListPrintersREPORTS = GlobalVars.GlobalListPrintersREPORTS;

            if (mGlobalListPrintersREPORTS != null)
            {
                if (mGlobalListPrintersREPORTS.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                string dokFile = "";
                for (int i = 0; i < mGlobalListPrintersREPORTS.Count; i++)
                {
                    if (string.IsNullOrEmpty(dokFileName))
                        dokFile = mGlobalListPrintersREPORTS[i].Report;
                    else
                        dokFile = dokFileName;
                    XP = new XCPrinter(mGlobalListPrintersREPORTS[i], dokFile);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) continue;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersREPORTS[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersREPORTS[i].PrinterDriverId.ToString()));
                    foreach (var varItem in repVars)
                        XP.PrintingVars.Add(new PrinterVars(varItem.Key, varItem.Value));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionREPORTS(currentTerminalId, XReport, tmpDataTabel, totalOfColumns, reportName, ActionDate, dokFile);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionREPORTS(currentTerminalId, XReport, tmpDataTabel, totalOfColumns, reportName, ActionDate, dokFile, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionREPORTS(currentTerminalId, XReport, tmpDataTabel, totalOfColumns, reportName, ActionDate, dokFile, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the item listing on the ITEMS printers with each printer's Report. There is no
        /// XCOM port check, and escaping errors set the printer error state.
        /// </summary>
        public static void PintItems(int terminal, DataTable dtItems)
        {
            var mGlobalListPrintersITEMS = GlobalVars.GlobalListPrintersITEMS;

            if (mGlobalListPrintersITEMS != null)
            {
                if (mGlobalListPrintersITEMS.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersITEMS.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersITEMS[i]);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersITEMS[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersITEMS[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionITEMS(terminal, dtItems, mGlobalListPrintersITEMS[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionITEMS(terminal, dtItems, mGlobalListPrintersITEMS[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionITEMS(terminal, dtItems, mGlobalListPrintersITEMS[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues a checking-account receipt on the RECIBO printers, passing the customer VAT
        /// number and user name to XCPrinter. There is no XCOM port check.
        /// </summary>
        public static void PrintCheckingAccount(int terminal, CheckingAccountCustomersBE checkingAccountCustomer, string customerVat, string userName)
        {
            var mGlobalListPrintersRECIBO = GlobalVars.GlobalListPrintersRECIBO;

            if (mGlobalListPrintersRECIBO != null)
            {
                if (mGlobalListPrintersRECIBO.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersRECIBO.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersRECIBO[i]);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersRECIBO[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersRECIBO[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionCheckingAccount(terminal, checkingAccountCustomer, customerVat, userName, mGlobalListPrintersRECIBO[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCheckingAccount(terminal, checkingAccountCustomer, customerVat, userName, mGlobalListPrintersRECIBO[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionCheckingAccount(terminal, checkingAccountCustomer, customerVat, userName, mGlobalListPrintersRECIBO[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues a customer account statement on the EXTRATO printers, adding VIEWMODE as a
        /// template variable. Select(x =&gt; x).ToList() makes a private copy of the global list,
        /// so later changes to that list do not affect the queued job.
        /// </summary>
        public static void PrintFunctionEXTRATO(int terminal, DataTable ClientCAMoviments, Entity ClienInfo, decimal totalCredit, decimal totalDebit, decimal balance, int viewMode)
        {
            var mGlobalListPrintersEXTRATO = GlobalVars.GlobalListPrintersEXTRATO.Select(x => x).ToList();

            if (mGlobalListPrintersEXTRATO != null)
            {
                if (mGlobalListPrintersEXTRATO.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersEXTRATO.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersEXTRATO[i]);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersEXTRATO[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersEXTRATO[i].PrinterDriverId.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("VIEWMODE", viewMode.ToString()));

                    try
                    {

                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionEXTRATO(terminal, ClientCAMoviments, ClienInfo, totalCredit, totalDebit, balance, mGlobalListPrintersEXTRATO[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionEXTRATO(terminal, ClientCAMoviments, ClienInfo, totalCredit, totalDebit, balance, mGlobalListPrintersEXTRATO[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionEXTRATO(terminal, ClientCAMoviments, ClienInfo, totalCredit, totalDebit, balance, mGlobalListPrintersEXTRATO[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues an analytic extract on the FCONTA printers that have no FunctionParameter. The
        /// report argument serves both as the printer's template and as the report passed to the
        /// print call.
        /// </summary>
        public static void PrintFunction_ANALYTIC_EXTRACT(Entity entity, DataTable movements, string report)
        {
            List<XConfigDocumentsPrintersBE> mListPrinters = GlobalVars.GlobalListPrintersFCONTA.Where(x => string.IsNullOrEmpty(x.FunctionParameter)).ToList();

            if (mListPrinters != null)
            {
                if (mListPrinters.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mListPrinters.Count; i++)
                {
                    XP = new XCPrinter(mListPrinters[i], report);
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunction_ANALYTIC_EXTRACT(entity, movements, report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunction_ANALYTIC_EXTRACT(entity, movements, report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunction_ANALYTIC_EXTRACT(entity, movements, report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the series discount listing on the SERIESDISCOUNT printers. An XCOM port ends the
        /// job.
        /// </summary>
        public static void PrintFunctionSERIESDISCOUNT(int currentTerminalId, DataTable datatable)
        {
            var mGlobalListPrintersSERIESDISCOUNT = GlobalVars.GlobalListPrintersSERIESDISCOUNT;

            if (mGlobalListPrintersSERIESDISCOUNT != null)
            {
                if (mGlobalListPrintersSERIESDISCOUNT.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersSERIESDISCOUNT.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersSERIESDISCOUNT[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersSERIESDISCOUNT[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersSERIESDISCOUNT[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionSERIESDISCOUNT(currentTerminalId, datatable, mGlobalListPrintersSERIESDISCOUNT[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionSERIESDISCOUNT(currentTerminalId, datatable, mGlobalListPrintersSERIESDISCOUNT[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionSERIESDISCOUNT(currentTerminalId, datatable, mGlobalListPrintersSERIESDISCOUNT[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the profit listing on the PROFIT printers, passing ViewMode through. An XCOM port
        /// ends the job.
        /// </summary>
        public static void PrintFunctionPROFIT(int currentTerminalId, DataTable datatable, string ViewMode)
        {
            var mGlobalListPrintersPROFIT = GlobalVars.GlobalListPrintersPROFIT;

            if (mGlobalListPrintersPROFIT != null)
            {
                if (mGlobalListPrintersPROFIT.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersPROFIT.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersPROFIT[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersPROFIT[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersPROFIT[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionPROFIT(currentTerminalId, datatable, ViewMode, mGlobalListPrintersPROFIT[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionPROFIT(currentTerminalId, datatable, ViewMode, mGlobalListPrintersPROFIT[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionPROFIT(currentTerminalId, datatable, ViewMode, mGlobalListPrintersPROFIT[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the service tax listing on the SERVTAX printers with the tax total, grand total
        /// and action date. An XCOM port ends the job.
        /// </summary>
        public static void PrintFunctionSERVTAX(int currentTerminalId, DataTable datatable, decimal TotalTax, decimal Total, string ActionDate)
        {
            var mGlobalListPrintersSERTAX = GlobalVars.GlobalListPrintersSERVTAX;

            if (mGlobalListPrintersSERTAX != null)
            {
                if (mGlobalListPrintersSERTAX.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersSERTAX.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersSERTAX[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;

                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersSERTAX[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersSERTAX[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionSERVTAX(currentTerminalId, datatable, TotalTax, Total, ActionDate, mGlobalListPrintersSERTAX[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionSERVTAX(currentTerminalId, datatable, TotalTax, Total, ActionDate, mGlobalListPrintersSERTAX[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionSERVTAX(currentTerminalId, datatable, TotalTax, Total, ActionDate, mGlobalListPrintersSERTAX[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Queues the item barcode listing on the ITEMSBARCODES printers. An XCOM port ends the
        /// job.
        /// </summary>
        public static void PrintFunctionITEMBARCODES(int currentTerminalId, DataTable datatable)
        {
            var mGlobalListPrintersITEMSBARCODES = GlobalVars.GlobalListPrintersITEMSBARCODES;

            if (mGlobalListPrintersITEMSBARCODES != null)
            {
                if (mGlobalListPrintersITEMSBARCODES.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP;
                for (int i = 0; i < mGlobalListPrintersITEMSBARCODES.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersITEMSBARCODES[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersITEMSBARCODES[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersITEMSBARCODES[i].PrinterDriverId.ToString()));

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionITEMSBARCODES(currentTerminalId, datatable, mGlobalListPrintersITEMSBARCODES[i].Report);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionITEMSBARCODES(currentTerminalId, datatable, mGlobalListPrintersITEMSBARCODES[i].Report, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionITEMSBARCODES(currentTerminalId, datatable, mGlobalListPrintersITEMSBARCODES[i].Report, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Generic template printing used by several helpers in this class. A given printers list
        /// replaces the default FDIA printers. Extra data tables are attached to each printer, and
        /// extra variables come after the standard ones, in list order. The job is queued and
        /// failures are only logged. Each printer is handled in its own try block, so a failure on
        /// one does not stop the next. An XCOM port breaks out of the loop instead.
        /// </summary>
        public static void PrintFunctionPRINTDOK(int currentTerminalId, string dokName, List<XConfigDocumentsPrintersBE> printers = null, List<PrinterVars> varsList = null, DataTable[] dataTables = null)
        {
            List<XConfigDocumentsPrintersBE> list = GlobalVars.GlobalListPrintersFDIA;
            if (printers != null)
                list = printers;

            if (list == null || list.Count == 0)
            {
                return;
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;

                for (int i = 0; i < list.Count; i++)
                {
                    try
                    {
                        // The dokName becomes each printer's template, whatever Report the printer
                        // has configured.
                        XP = new XCPrinter(list[i], dokName);

                        // This check has no empty-port guard and uses break, so an XCOM printer
                        // stops every printer after it.
                        if (XP.PrinterPort.ToUpper().StartsWith("XCOM"))
                        {
                            break;
                        }

                        XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", list[i].PrinterDriver));
                        XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", list[i].PrinterDriverId.ToString()));

                        if (dataTables != null && dataTables.Length > 0)
                        {
                            for (int j = 0; j < dataTables.Length; j++)
                            {
                                XP.AddDatatable(dataTables[j]);
                            }
                        }

                        if (varsList != null)
                        {
                            for (int j = 0; j < varsList.Count; j++)
                            {
                                XP.PrintingVars.Add(varsList[j]);
                            }
                        }

                        try
                        {
                            if (XP.TestPrinter())
                            {
                                XP.PrintFunctionPRINTDOK(currentTerminalId, dokName);
                            }
                            else if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionPRINTDOK(currentTerminalId, dokName, true);
                            }
                            else
                            {
                                Application.Invoke(delegate
                                {
                                    MainWindow.SetPrinterStateToError("");
                                });
                            }

                        }
                        catch (Exception exc)
                        {
                            Log.Write(exc);
                            //show error message
                            if (XP.PrintToPrinter)
                            {
                                XP.PrintFunctionPRINTDOK(currentTerminalId, dokName, true);
                            }
                        }
                        finally
                        {
                            // Dispose runs in finally, so the printer is released even when the
                            // forced retry in the catch throws. That exception then reaches the
                            // outer catch.
                            XP.Dispose();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                    }
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Queues a clock-in or clock-out slip on the USERCHECK printers. The employee is looked up
        /// before queuing. SingleOrDefault throws InvalidOperationException if two employees share
        /// the id, and that exception reaches the caller, not the queue.
        /// </summary>
        public static void PrintFunctionUSERCHECK(int currentTerminalId, int currentUserId, DateTime sessionTime, EmployeMovementType movType)
        {
            var mGlobalListPrintersUSERCHECK = GlobalVars.GlobalListPrintersUSERCHECK;

            if (mGlobalListPrintersUSERCHECK != null)
            {
                if (mGlobalListPrintersUSERCHECK.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            UserBE currentUser = null;
            if (GlobalVars.GlobalListEmployee != null && GlobalVars.GlobalListEmployee.Count > 0)
            {
                currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == currentUserId);
            }

            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;
                for (int i = 0; i < mGlobalListPrintersUSERCHECK.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersUSERCHECK[i]);
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersUSERCHECK[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersUSERCHECK[i].PrinterDriverId.ToString()));

                    // Date and time parts are plain numbers without padding. At 14:05:09,
                    // CHECKHOUR is "14", CHECKMINUTE "5" and CHECKSECOND "9", while CHECKDATETIME
                    // keeps the padded "dd-MM-yyyy HH:mm:ss" form.
                    XP.PrintingVars.Add(new PrinterVars("CHECKDATETIME", sessionTime.ToString("dd-MM-yyyy HH:mm:ss")));
                    XP.PrintingVars.Add(new PrinterVars("CHECKDAY", sessionTime.Day.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CHECKMONTH", sessionTime.Month.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CHECKYEAR", sessionTime.Year.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CHECKHOUR", sessionTime.Hour.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CHECKMINUTE", sessionTime.Minute.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CHECKSECOND", sessionTime.Second.ToString()));

                    // Check-in and check-out get their translated labels. Any other movement gets
                    // an empty CHECKTYPE, while CHECKVALUE always carries the enum's number.
                    if (movType == EmployeMovementType.CheckedIn)
                        XP.PrintingVars.Add(new PrinterVars("CHECKTYPE", Localization.Language.Translate(10156)));
                    else if (movType == EmployeMovementType.CheckedOut)
                        XP.PrintingVars.Add(new PrinterVars("CHECKTYPE", Localization.Language.Translate(10157)));
                    else
                        XP.PrintingVars.Add(new PrinterVars("CHECKTYPE", ""));

                    XP.PrintingVars.Add(new PrinterVars("CHECKVALUE", Convert.ToInt32(movType).ToString()));

                    // Without a matching employee, the CHECKUSER* variables are left out entirely.
                    if (currentUser != null)
                    {
                        XP.PrintingVars.Add(new PrinterVars("CHECKUSERID", currentUser.Id.ToString()));
                        XP.PrintingVars.Add(new PrinterVars("CHECKUSERNAME", currentUser.Name));
                    }

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionUSERCHECK(currentTerminalId);
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionUSERCHECK(currentTerminalId, true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                        //show error message
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionUSERCHECK(currentTerminalId, true);
                        }
                    }
                    XP.Dispose();
                }
            }, SetPrinterStateToError);
        }

        /// <summary>
        /// Turns a points discount document into template variables by reflection and prints
        /// points_discount.dok on the FCONTA printers that have no FunctionParameter, narrowed by
        /// FilterPrintersForFConta. The document's, its entity's and its item's public properties
        /// become variables named as they are, with the prefix ENTITY, and with the prefix ITEM.
        /// Any exception, such as a null Entity or Currency, is logged, and nothing prints.
        /// </summary>
        public static void PrintDiscountPoints(PointsDiscountDocument document)
        {
            try
            {
                if (document != null)
                {
                    List<PrinterVars> printVarsList = new List<PrinterVars>();

                    printVarsList.Add(new PrinterVars("CURRENCYKEYID", document.Currency.KeyId));
                    printVarsList.Add(new PrinterVars("CURRENCYSYMBOL", document.Currency.Symbol));
                    printVarsList.Add(new PrinterVars("CURRENCYSYMBOLPOSITION", document.Currency.SymbolPosition.ToString()));

                    printVarsList.Add(new PrinterVars("DESCRIPTION", document.TypeEntity.Description));
                    printVarsList.Add(new PrinterVars("DOCUMENTID", document.TypeEntity.KeyId + " " + document.Series + "/" + document.Number));

                    // Properties are read in the order reflection returns them. A name that occurs
                    // twice adds two variables with the same name.
                    PropertyInfo[] documentProps = document.GetType().GetProperties();
                    Entity entity = document.Entity;
                    PropertyInfo[] entityProps = entity.GetType().GetProperties();

                    foreach (PropertyInfo prop in documentProps)
                    {
                        object value = null;
                        try
                        {
                            // A getter that throws is ignored, so that property gives no variable.
                            value = prop.GetValue(document, null);
                        }
                        catch (Exception exc) { }
                        if (value != null && prop.Name != null)
                        {
                            // Decimals keep at least two and at most eight decimals: 3.5 gives
                            // "3.50" and 1.234567891 gives "1.23456789". Document DateTime
                            // properties give a date variable plus a NameHOUR variable with the
                            // time.
                            if (value.GetType().Equals(typeof(decimal)))
                                printVarsList.Add(new PrinterVars(prop.Name, string.Format("{0:0.00######}", value)));
                            else if (value.GetType().Equals(typeof(DateTime)))
                            {
                                printVarsList.Add(new PrinterVars(prop.Name + "HOUR", string.Format("{0:HH:mm:ss}", value)));
                                printVarsList.Add(new PrinterVars(prop.Name, string.Format("{0:yyyy-MM-dd}", value)));
                            }
                            else
                                printVarsList.Add(new PrinterVars(prop.Name, value.ToString()));
                        }
                    }
                    foreach (PropertyInfo prop in entityProps)
                    {
                        object value = null;
                        try
                        {
                            value = prop.GetValue(entity, null);
                        }
                        catch (Exception exc) { }
                        if (value != null && prop.Name != null)
                        {
                            if (value.GetType().Equals(typeof(decimal)))
                                printVarsList.Add(new PrinterVars("ENTITY" + prop.Name, string.Format("{0:0.00######}", value)));
                            else if (value.GetType().Equals(typeof(DateTime)))
                                printVarsList.Add(new PrinterVars("ENTITY" + prop.Name, string.Format("{0:yyyy-MM-dd}", value)));
                            else
                                printVarsList.Add(new PrinterVars("ENTITY" + prop.Name, value.ToString()));
                        }
                    }

                    if (document.Item != null)
                    {
                        ItemBE itemBE = document.Item;
                        PropertyInfo[] itemBEProps = itemBE.GetType().GetProperties();
                        foreach (PropertyInfo prop in itemBEProps)
                        {
                            object value = null;
                            try
                            {
                                value = prop.GetValue(itemBE, null);
                            }
                            catch (Exception exc) { }
                            if (value != null && prop.Name != null)
                            {
                                if (value.GetType().Equals(typeof(decimal)))
                                    printVarsList.Add(new PrinterVars("ITEM" + prop.Name, string.Format("{0:0.00######}", value)));
                                else if (value.GetType().Equals(typeof(DateTime)))
                                    printVarsList.Add(new PrinterVars("ITEM" + prop.Name, string.Format("{0:yyyy-MM-dd}", value)));
                                else
                                    printVarsList.Add(new PrinterVars("ITEM" + prop.Name, value.ToString()));
                            }
                        }
                    }

                    // Goes through PrintFunctionPRINTDOK, so printing is queued and this method
                    // returns before the slip is printed.
                    PrintFunctionPRINTDOK(IniFile.Terminal, "points_discount.dok",
                        FilterPrintersForFConta(GlobalVars.GlobalListPrintersFCONTA.Where(x => string.IsNullOrEmpty(x.FunctionParameter))), printVarsList);
                }
            }
            catch (Exception exc) { Log.Write(exc); }
        }

        /// <summary>
        /// Prints a voucher by reflecting all its public properties into variables and queuing
        /// voucher.dok. Printers are the FCONTA entries without FunctionParameter, chosen by board
        /// and user through FilterPrintersForFConta. Single throws unless exactly one currency
        /// matches the voucher's CurrencyId. Any exception is logged, and nothing prints.
        /// </summary>
        public static void PrintVoucher(Voucher voucher, SaleZoneAreaObjectBE szao = null, UserBE user = null)
        {
            try
            {
                if (voucher != null)
                {
                    List<PrinterVars> printVarsList = new List<PrinterVars>();

                    DocumentCurrencyBE currency = GlobalVars.GlobalCurrencyList.Single(x => x.Id == voucher.CurrencyId);

                    printVarsList.Add(new PrinterVars("CURRENCYKEYID", currency.KeyId));
                    printVarsList.Add(new PrinterVars("CURRENCYSYMBOL", currency.Symbol));
                    printVarsList.Add(new PrinterVars("CURRENCYSYMBOLPOSITION", currency.SymbolPosition.ToString()));

                    foreach (PropertyInfo prop in voucher.GetType().GetProperties())
                    {
                        object value = null;
                        try
                        {
                            value = prop.GetValue(voucher, null);
                        }
                        catch (Exception exc) { }
                        if (value != null && prop.Name != null)
                        {
                            // Same decimal format as the points slip, for example 10 gives
                            // "10.00". DateTime values give only "yyyy-MM-dd", with no time
                            // variable.
                            if (value.GetType().Equals(typeof(decimal)))
                                printVarsList.Add(new PrinterVars(prop.Name, string.Format("{0:0.00######}", value)));
                            else if (value.GetType().Equals(typeof(DateTime)))
                                printVarsList.Add(new PrinterVars(prop.Name, string.Format("{0:yyyy-MM-dd}", value)));
                            else
                                printVarsList.Add(new PrinterVars(prop.Name, value.ToString()));
                        }
                    }

                    PrintFunctionPRINTDOK(IniFile.Terminal, "voucher.dok",
                        FilterPrintersForFConta(GlobalVars.GlobalListPrintersFCONTA.Where(x => string.IsNullOrEmpty(x.FunctionParameter)), szao, user), printVarsList);
                }
            }
            catch (Exception exc) { Log.Write(exc); }
        }

        /// <summary>
        /// Prints an entity observation slip, entityobs.dok, on every FCONTA printer, without board
        /// or user filtering. The entity's and the employee's properties are added as ENTITY* and
        /// EMPLOYEE* variables using plain ToString, so decimals and dates are not formatted. Null
        /// values and throwing getters are skipped.
        /// </summary>
        public static void PrintOBS(int userId, Entity entity, string obs)
        {
            List<PrinterVars> printVarsList = new List<PrinterVars>();

            if (entity != null)
            {
                PropertyInfo[] props = entity.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    try
                    {
                        object value = prop.GetValue(entity, null);
                        if (value != null)
                            printVarsList.Add(new PrinterVars("ENTITY" + prop.Name, value.ToString()));
                    }
                    catch { }
                }
            }

            // An unknown user id simply leaves out the EMPLOYEE* variables.
            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == userId);
            if (user != null)
            {
                PropertyInfo[] props = user.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    try
                    {
                        object value = prop.GetValue(user, null);
                        if (value != null)
                            printVarsList.Add(new PrinterVars("EMPLOYEE" + prop.Name, value.ToString()));
                    }
                    catch { }
                }
            }
            printVarsList.Add(new PrinterVars("OBSERVATION", obs));

            PrintFunctionPRINTDOK(IniFile.Terminal, "entityobs.dok", GlobalVars.GlobalListPrintersFCONTA, printVarsList);
        }

        /// <summary>
        /// Refreshes a board object's printer routing from the cached board configuration for the
        /// same id. The SConta and FConta printer ids copied here are what the billing methods pass
        /// to FilterTotalPrinters. A null board or a missing cache entry leaves the object as it
        /// was.
        /// </summary>
        public static void PopulateTablePrintersConfig(ref SaleZoneAreaObjectBE szao)
        {
            if (szao == null)
                return;

            int boardId = szao.Id;
            if (GlobalVars.GlobalListBoardsConfig != null)
            {
                var savedSzao = GlobalVars.GlobalListBoardsConfig.FirstOrDefault(o => o.Id == boardId);
                if (savedSzao != null)
                {
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    szao.XPrinter1 = savedSzao.XPrinter1;
                    // These two ids decide which board-specific printer the SCONTA and FCONTA
                    // paths keep.
                    szao.SContaPrinterId = savedSzao.SContaPrinterId;
                    szao.FContaPrinterId = savedSzao.FContaPrinterId;
                }
            }
        }

        /// <summary>
        /// Prints a production check on every FCONTA printer, using production_check.dok with the
        /// checked lines attached as a data table. An empty list returns without printing. Any
        /// exception, such as a null user, is only logged.
        /// </summary>
        public static void PrintItemCheck(UserBE currentUser, List<DocumentBodyBE> checkList, int boardNumber)
        {
            try
            {
                DataTable dtBodyItems = checkList.ToDataTable(); //Generic extension

                if (dtBodyItems.Rows.Count <= 0)
                {
                    return;
                }

                List<PrinterVars> printVarsList = new List<PrinterVars>();
                printVarsList.Add(new PrinterVars("EMPLOYEEID", currentUser.Id.ToString()));
                printVarsList.Add(new PrinterVars("EMPLOYEENAME", currentUser.Name));
                printVarsList.Add(new PrinterVars("USERNAME", currentUser.Name));
                printVarsList.Add(new PrinterVars("TABLENUMBER", boardNumber.ToString()));
                // The translation variables are always defined, as empty strings when there is no
                // translation configuration, so the template never meets an undefined name.
                if (GlobalVars.GlobalTranslateConfigLangBE != null)
                {
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE", GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase));
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE1", GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase));
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE2", GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase));
                }
                else
                {
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE", string.Empty));
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE1", string.Empty));
                    printVarsList.Add(new PrinterVars("TABLETRANSLATE2", string.Empty));
                }

                PrintFunctionPRINTDOK(
                    IniFile.Terminal,
                    "production_check.dok",
                    GlobalVars.GlobalListPrintersFCONTA,
                    printVarsList,
                    new DataTable[] { dtBodyItems });
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Queues a test page on a printer described by its raw settings, independent of the
        /// configured print functions. If the printer test fails, the thrown exception reaches
        /// DisplayPrintJobError, which shows a message box and logs. On success a translated
        /// confirmation is shown on the GTK thread. currentTerminalId is only passed to the print
        /// call.
        /// </summary>
        public static void PrintTestPage(
            int currentTerminalId,
            int terminalId,
            int printerId,
            string driver,
            int driverId,
            string port)
        {
            PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter xCPrinter = new XCPrinter(
                    DbContexts.PrinterOrder,
                    terminalId,
                    printerId,
                    driver,
                    driverId,
                    port,
                    "printtest.dok")
                {
                    PrintingVars = {
                        new("APPNAME", Constant.ApplicationName),
                        new("PRINTERDRIVER", driver),
                        new("PRINTERDRIVERID", printerId.ToString()),
                        new("TERMINALHOST", terminalId.ToString()),
                        new("PRINTERPORT", port)
                    }
                };

                // Unlike the other paths there is no forced fallback here: a failed test always
                // aborts with an exception.
                if (!xCPrinter.TestPrinter())
                {
                    throw new Exception("Não foi possível testar a impressora");
                }

                xCPrinter.PrintFunctionPRINTDOK(currentTerminalId, "printtest.dok");
                xCPrinter.Dispose();

                Application.Invoke(delegate
                {
                    try
                    {
                        MessageDispatcher.Show(Localization.Language.Translate(38544), Constant.ApplicationName);
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                    }
                });
            }, DisplayPrintJobError);
        }


        /// <summary>
        /// Reprints an existing document as a second copy. The header is searched for in the live,
        /// the cancelled and then the manual document tables, and the matching body and header
        /// tables are remembered. Type data, document relations and payment details are filled in
        /// before printing. Print system type 1 uses a stored report. Other types go through
        /// PrintFunctionFCONTA with isSegVia, and voucher documents also reprint the voucher.
        /// Errors are logged and rethrown.
        /// </summary>
        public static void PrintDocumentSecondInvoice(int documentTypeId, int serieId, int number)
        {
            var docHeadersProvider = new DocumentHeaderProvider(DbContexts.PrinterOrder);

            DocumentHeaderBE documentHeader = docHeadersProvider.Get(number, serieId, documentTypeId, "DocumentsHeaders");
            string documentBodyTable = "DocumentsBodys";
            string documentHeaderTable = "DocumentsHeaders";

            bool fcontaCancel = false;

            if (documentHeader == null)
            {
                // A header found among the cancelled documents is printed as a cancellation, using
                // the cancelled bodies table.
                documentHeader = docHeadersProvider.Get(number, serieId, documentTypeId, "DocHeadersCanceled");
                if (documentHeader != null)
                {
                    fcontaCancel = true;
                    documentBodyTable = "DocBodysCanceled";
                    documentHeaderTable = "DocHeadersCanceled";
                }
            }
            if (documentHeader == null)
            {
                documentHeader = docHeadersProvider.Get(number, serieId, documentTypeId, "DocHeadersManual");
                if (documentHeader != null)
                {
                    documentBodyTable = "DocBodysManual";
                    documentHeaderTable = "DocHeadersManual";
                }
            }

            // A document missing from all three tables throws a translated error before anything
            // is printed.
            if (documentHeader == null)
                throw new Exception(Localization.Language.Translate(43128));

            try
            {
                XConfigDocumentsSeriesBE xconfigDocumentSerie = new DocumentSeriesProvider(DbContexts.PrinterOrder).Get(documentHeader.SerieId);

                // The default note is a translated label. Stock-movement and procurement series
                // with a valid external key use the key expression instead, and a deleted document
                // overrides both with another translated label.
                string _obs = Localization.Language.Translate(10551);
                if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.InventoryMoviments || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.ProcurementProcesses)
                {
                    if (documentHeader.ExternalDocumentPrimaryKey.IsValid)
                        _obs = Localization.Language.Translate(10550) + "-" + documentHeader.ExternalDocumentPrimaryKey.Expression;
                }

                if (documentHeader.Deleted)
                {
                    _obs = Localization.Language.Translate(5040);
                }

                XConfigDocumentsTypesBE xconfigDocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == documentHeader.DocumentTypeId);
                if (xconfigDocumentType == null)
                    throw new Exception(Localization.Language.Translate(5014));

                // The type's description, key and invoice type are copied onto the header.
                // InvoiceType also decides the ITPrinterEpson branch in PrintFunctionFCONTA and
                // the voucher check below.
                documentHeader.DocumentTypeDescriptionHolder = xconfigDocumentType.Description;
                documentHeader.DocumentKeyId = xconfigDocumentType.KeyId;
                documentHeader.InvoiceType = xconfigDocumentType.InvoiceType;

                DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider(DbContexts.PrinterOrder);
                var documentReferenceList = documentReferenceProvider.GetAllForDocument(documentHeader.Guid);
                if (documentReferenceList != null && documentReferenceList.Count > 0)
                {
                    documentHeader.RelationDocumentsList = new List<DocumentsRelationsBE>();
                    foreach (var reference in documentReferenceList)
                    {
                        var relation = new DocumentsRelationsBE();
                        relation.RelatedDocumentTypeId = reference.OriginDocIdentifier.TypeEntity.Id;
                        relation.RelatedSerieId = reference.OriginDocIdentifier.Series;
                        relation.RelatedNumber = reference.OriginDocIdentifier.Number;
                        relation.RelatedKeyId = reference.OriginDocIdentifier.TypeEntity.KeyId;
                        relation.RelatedCreationDate = reference.OriginDocIdentifier.CreationDate;

                        relation.DocumentTypeId = reference.DestinationDocIdentifier.TypeEntity.Id;
                        relation.SerieId = reference.DestinationDocIdentifier.Series;
                        relation.Number = reference.DestinationDocIdentifier.Number;

                        // Each originating document is added only once, identified by type, series
                        // and number, even when it has several references.
                        if (!documentHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId
                                    && x.RelatedSerieId == relation.RelatedSerieId
                                    && x.RelatedNumber == relation.RelatedNumber))
                        {
                            documentHeader.RelationDocumentsList.Add(relation);
                        }
                    }
                }
                else
                {
                    // Without document references, relations are read from the relations table by
                    // this document's number, series and type.
                    documentHeader.RelationDocumentsList =
                        new DocumentsRelationsProvider(DbContexts.PrinterOrder)
                        .GetAllForDocument(documentHeader.Number, documentHeader.SerieId, documentHeader.DocumentTypeId);
                }

                // Payment details are reloaded so that the TPAVAR variable in PrintFunctionFCONTA
                // can find a terminal payment receipt.
                documentHeader.InvoicePaymentDetailsList = new RalnoRa.Business.DocumentHeaderBO(DbContexts.PrinterOrder)
                    .SelectInvoicePaymentDetailsHeaderList(documentHeader.Number, documentHeader.SerieId, documentHeader.DocumentTypeId);

                // Type 1 documents print through a stored report keyed "FCONTA,<type
                // key>,<terminal>". A missing key throws a translated error that the following
                // catch only logs, so the caller sees no failure.
                if (xconfigDocumentType.PrintSystemType == 1)
                {
                    try
                    {
                        if (GlobalVars.GlobalDicReportsBE.ContainsKey("FCONTA," + xconfigDocumentType.KeyId + "," + IniFile.Terminal))
                        {
                            SyvoVansUtil.Print(GlobalVars.GlobalDicReportsBE["FCONTA," + xconfigDocumentType.KeyId + "," + IniFile.Terminal],
                                documentHeader, new SalesDocumentProvider(DbContexts.PrinterOrder).GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, documentBodyTable), xconfigDocumentType, xconfigDocumentSerie, false);
                        }
                        else
                        {
                            throw new Exception(Localization.Language.Translate(42464));
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                    }
                }
                else
                {
                    var szao = new SaleZoneAreaObjectBO(DbContexts.PrinterOrder).DbSelect(documentHeader.SaleZoneAreaObjectId);
                    UserBE user = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);

                    // Bodies are passed as null so that each printer path loads them itself. The
                    // delivered amount is rebuilt as PaidAmount + Change, for example 20.00 paid
                    // with 5.00 change gives 25.00.
                    PrintFunctionFCONTA(
                        IniFile.Terminal,
                        documentHeader,
                        null,
                        documentHeader.PaidAmount + documentHeader.Change,
                        documentHeader.Change,
                        documentBodyTable,
                        _obs,
                        fcontaCancel,
                        documentHeaderTable,
                        xconfigDocumentSerie,
                        xconfigDocumentType,
                        szao,
                        user,
                        GlobalVars.GlobalListEntity.Find(x => x.KeyId == documentHeader.EntityKeyId),
                        isSegVia: true);

                    // Voucher documents also reprint the voucher slip, with the same board and
                    // user routing.
                    if (documentHeader.InvoiceType.Equals("VCH"))
                    {
                        Voucher voucher = new VoucherProvider(DbContexts.PrinterOrder).Get(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number);

                        PrintVoucher(voucher, szao, user);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Queues a scale ticket listing on the FDIA printers with scale_tickets.dok, attaching the
        /// tickets as a data table and their sum as TOTAL. A null or empty ticket list, or no
        /// printers, prints nothing. The ticket objects themselves are changed: Total and ScaleName
        /// are written onto them.
        /// </summary>
        public static void PrintFunctionScaleTickets(List<ScaleTicket> listTickets)
        {
            if (listTickets == null || listTickets.Count <= 0)
            {
                return;
            }

            List<XConfigDocumentsPrintersBE> mGlobalListPrintersFDIA = GlobalVars.GlobalListPrintersFDIA;

            if (mGlobalListPrintersFDIA != null)
            {
                if (mGlobalListPrintersFDIA.Count == 0)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            RalnoRa.PosDevices.PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;
                for (int i = 0; i < mGlobalListPrintersFDIA.Count; i++)
                {
                    XP = new XCPrinter(mGlobalListPrintersFDIA[i], "scale_tickets.dok");
                    if (XP.PrinterPort.Trim() != "" && XP.PrinterPort.ToUpper().StartsWith("XCOM")) return;

                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", mGlobalListPrintersFDIA[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", mGlobalListPrintersFDIA[i].PrinterDriverId.ToString()));

                    decimal total = 0;
                    List<ScaleTicket> tickets = new List<ScaleTicket>();
                    // A new Guid cannot match any scale, so the first ticket always looks up its
                    // scale. The lookup is then skipped while consecutive tickets share a scale.
                    // First throws if a ticket's scale is not configured.
                    Guid lastScaleGuid = Guid.NewGuid();
                    foreach (ScaleTicket ticket in listTickets)
                    {
                        // Ticket totals are accumulated only on the first printer pass.
                        if (i == 0)
                        foreach (var detail in ticket.Details)
                        {
                            // Total is added to, not assigned, so each ticket's Total must start
                            // from the value excluding these details. Example with 2 decimal
                            // places: price 2.99 × weight 0.347 = 1.03753, which rounds to 1.04.
                            ticket.Total += Math.Round(detail.Price * detail.Weight, GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                        }

                        if (ticket.Id.ScaleGuid != lastScaleGuid)
                        {
                            ScaleDriverConfig scale = GenericScaleManager.Scales.First(x => x.ScaleGuid == ticket.Id.ScaleGuid);
                            ticket.ScaleName = scale.ScaleName;
                            lastScaleGuid = ticket.Id.ScaleGuid;
                        }
                        tickets.Add(ticket);
                    }

                    // Every printer pass sums the same ticket objects, so all printers print the
                    // same TOTAL.
                    total = tickets.Sum(o => o.Total);
                    XP.PrintingVars.Add(new PrinterVars("TOTAL", total.ToString("0.00")));

                    DataTable dataTable = tickets.ToDataTable();
                    XP.AddDatatable(dataTable);

                    try
                    {
                        if (XP.TestPrinter())
                        {
                            XP.PrintFunctionPRINTDOK(IniFile.Terminal, "scale_tickets.dok");
                        }
                        else if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionPRINTDOK(IniFile.Terminal, "scale_tickets.dok", true);
                        }
                        else
                        {
                            Application.Invoke(delegate
                            {
                                MainWindow.SetPrinterStateToError("");
                            });
                        }

                    }
                    catch (Exception exc)
                    {
                        RalnoRa.Utils.Log.Write(exc);
                        if (XP.PrintToPrinter)
                        {
                            XP.PrintFunctionPRINTDOK(IniFile.Terminal, "scale_tickets.dok", true);
                        }
                    }
                    XP.Dispose();
                }
            }, LogPrintJobError);
        }

        /// <summary>
        /// Prints a TEF card payment slip on the FCONTA printers without FunctionParameter,
        /// narrowed by FilterPrintersForFConta, and blocks until the queued job ends. item2 holds
        /// the slip text and item1 its coupon type. An empty text prints nothing. A job failure is
        /// logged and rethrown to the caller.
        /// </summary>
        public static void PrintFunctionTEF((string item1, string item2) coupon, TefOperation tefOperation)
        {
            if (string.IsNullOrEmpty(coupon.item2))
            {
                return;
            }

            List<XConfigDocumentsPrintersBE> fContaPrinters = FilterPrintersForFConta(GlobalVars.GlobalListPrintersFCONTA.Where(x => string.IsNullOrEmpty(x.FunctionParameter)));
            if (fContaPrinters is null || fContaPrinters.Count <= 0)
            {
                return;
            }

            RalnoRa.Entities.FunctionResponse queueResponse = new RalnoRa.Entities.FunctionResponse(true);

            MessagePumpParallelWaiter.WaitFor(RalnoRa.PosDevices.PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                foreach (var printer in fContaPrinters)
                {
                    XCPrinter xCPrinter = new XCPrinter(printer, "comprovativo_tef.dok");
                    // An XCOM port ends the job, so later printers print nothing.
                    if (PrinterPortStartsWithXCOM(printer.PrinterPort))
                    {
                        return;
                    }

                    xCPrinter.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    xCPrinter.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", printer.PrinterDriver));
                    xCPrinter.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", printer.PrinterDriverId.ToString()));
                    xCPrinter.PrintingVars.Add(new PrinterVars("TEFDATA", coupon.item2));
                    xCPrinter.PrintingVars.Add(new PrinterVars("COUPONTYPE", coupon.item1));

                    // Both cancellation operations add a fixed TEFOPERATION label. Other
                    // operations leave the variable undefined.
                    if (tefOperation is TefOperation.CancellationTicketBalance or TefOperation.CancellationDirectTicket)
                    {
                        xCPrinter.PrintingVars.Add(new PrinterVars("TEFOPERATION", "Cancelamento"));
                    }

                    if (xCPrinter.TestPrinter())
                    {
                        xCPrinter.PrintFunctionPRINTDOK(IniFile.Terminal, "comprovativo_tef.dok");
                    }
                    else if (xCPrinter.PrintToPrinter)
                    {
                        xCPrinter.PrintFunctionPRINTDOK(IniFile.Terminal, "comprovativo_tef.dok", true);
                    }
                    else
                    {
                        Application.Invoke(delegate
                        {
                            MainWindow.SetPrinterStateToError("");
                        });
                    }

                    xCPrinter.Dispose();
                }
            }, resp => queueResponse = resp));

            if (queueResponse != null && !queueResponse.Success)
            {
                Log.Write("PrintFunctionTEF: error printing.");
                throw new Exception(queueResponse.GetErrorMessage());
            }
        }

        /// <summary>
        /// Prints a Pix payment receipt, receipt_pix.dok, on the filtered FCONTA printers and
        /// blocks until the job ends. Variables come from the document header, the Pix transaction,
        /// the current user and the cashier account of the session. Job failures are logged and
        /// rethrown.
        /// </summary>
        public static void PrintFunctionPIX(DocumentHeaderBE docHeader, PixTransactionBE pixTransaction, CashierAccountSession cashierAccountSession)
        {
            List<XConfigDocumentsPrintersBE> fContaPrinters = FilterPrintersForFConta(GlobalVars.GlobalListPrintersFCONTA.Where(x => string.IsNullOrEmpty(x.FunctionParameter)));
            if (fContaPrinters == null || fContaPrinters.Count <= 0)
            {
                return;
            }

            // If no business account matches the session, cashier is null and cashier.Name throws
            // inside the job. The exception then comes back to the caller as a failed queue
            // response.
            BusinessAccount cashier = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == cashierAccountSession.CashierAccountId);

            RalnoRa.Entities.FunctionResponse queueResponse = new RalnoRa.Entities.FunctionResponse(true);

            MessagePumpParallelWaiter.WaitFor(RalnoRa.PosDevices.PrintJobQueueService.Instance.EnqueueTask(() =>
            {
                XCPrinter XP = null;
                for (int i = 0; i < fContaPrinters.Count; i++)
                {
                    XP = new XCPrinter(fContaPrinters[i], "receipt_pix.dok");
                    XP.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", fContaPrinters[i].PrinterDriver));
                    XP.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", fContaPrinters[i].PrinterDriverId.ToString()));
                    // "N2" uses the current culture with group separators. Under en-US, 1234.5
                    // prints "1,234.50".
                    XP.PrintingVars.Add(new PrinterVars("TOTAL", docHeader.PaidAmount.ToString("N2")));
                    // A null transaction makes the null-conditional chain produce null, so
                    // PIXENDTOENDID gets a null value.
                    XP.PrintingVars.Add(new PrinterVars("PIXENDTOENDID", pixTransaction?.EndToEndId.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("DATE", docHeader.OsDate.ToString("dd/MM/yyyy H:mm:ss")));
                    XP.PrintingVars.Add(new PrinterVars("USER", SystemSettings.CurrentUser.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("TERMINAL", docHeader.Terminal.ToString()));
                    XP.PrintingVars.Add(new PrinterVars("CASHIER", cashier.Name));
                    XP.PrintingVars.Add(new PrinterVars("SESSION", cashierAccountSession.Id.ToString()));

                    if (XP.TestPrinter())
                    {
                        XP.PrintFunctionPRINTDOK(IniFile.Terminal, "receipt_pix.dok");
                    }
                    else if (XP.PrintToPrinter)
                    {
                        XP.PrintFunctionPRINTDOK(IniFile.Terminal, "receipt_pix.dok", true);
                    }
                    else
                    {
                        Application.Invoke(delegate
                        {
                            MainWindow.SetPrinterStateToError("");
                        });
                    }

                    XP.Dispose();
                }
            }, resp => queueResponse = resp));

            if (queueResponse != null && !queueResponse.Success)
            {
                Log.Write("PrintFunctionFCONTA: error printing.");
                throw new Exception(queueResponse.GetErrorMessage());
            }
        }

        /// <summary>
        /// Narrows a printer list to one tier of printers for slips printed after a payment. With
        /// TableEmployeeTerminal priority the board's printer is tried first, then the user's. With
        /// EmployeeTableTerminal the user's printer is tried before the board's. The first tier
        /// that matches any printer is returned alone. Otherwise all printers with ids below 10000
        /// are returned. A null user falls back to the current employee.
        /// </summary>
        private static List<XConfigDocumentsPrintersBE> FilterPrintersForFConta(IEnumerable<XConfigDocumentsPrintersBE> list, SaleZoneAreaObjectBE szao = null, UserBE user = null)
        {
            if (user == null)
                user = GlobalVars.GlobalListEmployee.Find(x => x.Id == GlobalVars.GlobalEmployeeNumber);

            List<XConfigDocumentsPrintersBE> printerList = new List<XConfigDocumentsPrintersBE>();

            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.TableEmployeeTerminal)
            {
                if (szao != null)
                {
                    // Example: board FContaPrinterId 2000003 present in the list returns only that
                    // printer, even if the user has their own printer.
                    printerList.AddRange(list.Where(o => o.PrinterId == szao.FContaPrinterId));
                    if (printerList.Count > 0)
                        return printerList;
                }
            }

            if (user != null)
            {
                printerList.AddRange(list.Where(o => o.PrinterId == user.FContaPrinterId));
                if (printerList.Count > 0)
                    return printerList;
            }

            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.EmployeeTableTerminal)
            {
                if (szao != null)
                {
                    printerList.AddRange(list.Where(o => o.PrinterId == szao.FContaPrinterId));
                    if (printerList.Count > 0)
                        return printerList;
                }
            }

            // The final fallback keeps only general printers, dropping user-range ids and anything
            // higher. Negative ids count as below 10000, so they are kept too.
            printerList.AddRange(list.Where(o => o.PrinterId < 10000));
            return printerList;
        }

        /// <summary>
        /// True only for a port that is not blank and starts with XCOM in any letter case.
        /// </summary>
        private static bool PrinterPortStartsWithXCOM(string printerPort)
        {
            return !string.IsNullOrEmpty(printerPort?.Trim()) && printerPort.ToUpper().StartsWith("XCOM");
        }

        /// <summary>
        /// Turns order body entities into the row layout that PrintFunctionENVIA and
        /// FilterDocumentBodyDataTableKitchenPrinters read. The table structure comes from
        /// DocumentBodyProvider.ENVIA, and one row is appended per body whose item is known and is
        /// not an advancement. Item printer flags come from the cached item, XT flags from the
        /// configuration of the first body's board, and XU flags from the user. The deleted column
        /// is set to the cancellation flag. Exceptions are logged and rethrown.
        /// </summary>
        private static DataTable MapEnviaDatatableToPrint(DbUniversal dbContext, List<DocumentBodyBE> docBodys,
            UserBE user, bool isCancelation)
        {
            try
            {
                // Only the first body's board is looked up, so all bodies are expected to belong
                // to the same board. An empty list throws ArgumentOutOfRangeException here.
                SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfigBolBE = GlobalVars.GlobalListBoardsConfig
                    .Find(o => o.Id == docBodys[0].SaleZoneAreaObjectId);

                DataTable dtTmpDocumentsBodys = new DocumentBodyProvider(dbContext)
                    .ENVIA(-1, 1, null, ref GlobalVars.GlobalXConfigBE, 1);

                foreach (var body in docBodys)
                {
                    ItemBE itemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);
                    // Bodies whose item is not in the cached item list are skipped without notice,
                    // just like advancement items.
                    if (itemBE != null && itemBE.ItemType != (int)ItemType.ItemAdvancement)
                    {
                        DataRow dr = dtTmpDocumentsBodys.NewRow();

                        dr["CurrentId"] = body.Id;
                        dr["newId"] = body.Id;
                        dr["Session"] = body.Session;
                        dr["shift"] = body.Shift;
                        dr["salezoneareaobjectid"] = body.SaleZoneAreaObjectId;
                        dr["serieid"] = body.SerieId;
                        dr["terminal"] = body.Terminal;
                        dr["numdoccx"] = body.NumDocCX;
                        dr["number"] = body.Number;
                        dr["ordernumber"] = body.OrderNumber;
                        dr["sessiondate"] = body.SessionDate;
                        dr["creationuserid"] = body.CreationUserId;
                        dr["creationdate"] = body.CreationDate;
                        dr["sortnumber"] = body.SortNumber;
                        dr["sortlevel"] = body.SortLevel;
                        dr["entitykeyid"] = body.EntityKeyId;
                        dr["itemkeyid"] = body.ItemKeyId;
                        dr["itemgroupid"] = body.ItemGroupId;
                        dr["itemdescription"] = body.ItemDescription;
                        dr["itemtype"] = body.ItemType;
                        dr["quantity"] = body.Quantity;
                        dr["retailprice"] = body.RetailPrice;
                        dr["taxid"] = body.TaxId;
                        dr["taxvalue"] = body.TaxValue;
                        dr["secondtaxid"] = body.SecondTaxId;
                        dr["secondtaxvalue"] = body.SecondTaxValue;
                        dr["discount"] = body.Discount;
                        dr["discountvalue"] = body.DiscountValue;
                        dr["newtotalincome"] = body.TotalIncome;
                        dr["newtotaltaxes"] = body.TotalTaxes;
                        dr["newtotaldiscounts"] = body.TotalDiscounts;
                        dr["newtotal"] = body.Total;
                        // NewQuantity starts equal to Quantity. PrintFunctionENVIA later splits it
                        // into unit rows.
                        dr["newquantity"] = body.Quantity;
                        dr["servicetaxvalue"] = body.ServiceTaxValue;
                        dr["servicetaxuserid"] = body.ServiceTaxUserId;
                        dr["currencyid"] = body.CurrencyId;
                        dr["currencyrate"] = body.CurrencyRate;
                        dr["paymenttype"] = body.PaymentType;
                        dr["newdeleted"] = body.Deleted;
                        dr["bar"] = body.Bar;
                        dr["reasonscancellation"] = body.ReasonsCancellation;
                        dr["observation"] = body.Observation;
                        dr["commission"] = body.Commission;
                        dr["isoffer"] = body.IsOffer;
                        dr["sortkey"] = body.SortKey;
                        dr["guid"] = body.Guid;
                        dr["taxpointdate"] = body.TaxPointDate;
                        dr["itemunitholder"] = body.ItemUnitHolder;
                        dr["itemunitdescriptionholder"] = body.ItemUnitDescriptionHolder;
                        dr["grouponorders"] = itemBE.GroupOnOrders;
                        dr["localprinting"] = itemBE.LocalPrinting;
                        dr["grouponkitchen"] = itemBE.GroupOnKitchen;
                        dr["productionprinter"] = itemBE.ProductionPrinter;
                        dr["shortname1"] = itemBE.ShortName1;
                        dr["shortname2"] = itemBE.ShortName2;
                        dr["shortname3"] = itemBE.ShortName3;
                        dr["shortname4"] = itemBE.ShortName4;
                        dr["shortname5"] = itemBE.ShortName5;
                        dr["printer1"] = itemBE.Printer1;
                        dr["printer2"] = itemBE.Printer2;
                        dr["printer3"] = itemBE.Printer3;
                        dr["printer4"] = itemBE.Printer4;
                        dr["printer5"] = itemBE.Printer5;
                        dr["printer6"] = itemBE.Printer6;
                        dr["printer7"] = itemBE.Printer7;
                        dr["printer8"] = itemBE.Printer8;
                        dr["printer9"] = itemBE.Printer9;
                        dr["printer10"] = itemBE.Printer10;
                        dr["printer11"] = itemBE.Printer11;
                        dr["printer12"] = itemBE.Printer12;
                        dr["printer13"] = itemBE.Printer13;
                        dr["printer14"] = itemBE.Printer14;
                        dr["printer15"] = itemBE.Printer15;
                        dr["printer16"] = itemBE.Printer16;
                        dr["printer17"] = itemBE.Printer17;
                        dr["printer18"] = itemBE.Printer18;
                        dr["printer19"] = itemBE.Printer19;
                        dr["printer20"] = itemBE.Printer20;
                        // A board with no cached configuration gets false for every XT flag, so
                        // nothing is excluded by table.
                        dr["xtprinter1"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter1;
                        dr["xtprinter2"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter2;
                        dr["xtprinter3"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter3;
                        dr["xtprinter4"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter4;
                        dr["xtprinter5"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter5;
                        dr["xtprinter6"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter6;
                        dr["xtprinter7"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter7;
                        dr["xtprinter8"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter8;
                        dr["xtprinter9"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter9;
                        dr["xtprinter10"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter10;
                        dr["xtprinter11"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter11;
                        dr["xtprinter12"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter12;
                        dr["xtprinter13"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter13;
                        dr["xtprinter14"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter14;
                        dr["xtprinter15"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter15;
                        dr["xtprinter16"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter16;
                        dr["xtprinter17"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter17;
                        dr["xtprinter18"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter18;
                        dr["xtprinter19"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter19;
                        dr["xtprinter20"] = saleZoneAreaObjectConfigBolBE != null && saleZoneAreaObjectConfigBolBE.XPrinter20;
                        // A null user gets false for every XU flag, so nothing is excluded by
                        // employee.
                        dr["xuprinter1"] = user != null && user.XPrinter1;
                        dr["xuprinter2"] = user != null && user.XPrinter2;
                        dr["xuprinter3"] = user != null && user.XPrinter3;
                        dr["xuprinter4"] = user != null && user.XPrinter4;
                        dr["xuprinter5"] = user != null && user.XPrinter5;
                        dr["xuprinter6"] = user != null && user.XPrinter6;
                        dr["xuprinter7"] = user != null && user.XPrinter7;
                        dr["xuprinter8"] = user != null && user.XPrinter8;
                        dr["xuprinter9"] = user != null && user.XPrinter9;
                        dr["xuprinter10"] = user != null && user.XPrinter10;
                        dr["xuprinter11"] = user != null && user.XPrinter11;
                        dr["xuprinter12"] = user != null && user.XPrinter12;
                        dr["xuprinter13"] = user != null && user.XPrinter13;
                        dr["xuprinter14"] = user != null && user.XPrinter14;
                        dr["xuprinter15"] = user != null && user.XPrinter15;
                        dr["xuprinter16"] = user != null && user.XPrinter16;
                        dr["xuprinter17"] = user != null && user.XPrinter17;
                        dr["xuprinter18"] = user != null && user.XPrinter18;
                        dr["xuprinter19"] = user != null && user.XPrinter19;
                        dr["xuprinter20"] = user != null && user.XPrinter20;
                        dr["deleted"] = isCancelation;
                        dtTmpDocumentsBodys.Rows.Add(dr);
                    }
                }

                return dtTmpDocumentsBodys;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
        }

        /// <summary>
        /// Prints new or cancelled kitchen order lines. Cancellation only marks the mapped rows as
        /// deleted; it does not change the quantities.
        /// </summary>
        public static void PrintKitchenOrder(List<DocumentBodyBE> docBodys, bool isCancelation, DbUniversal dbContext = null)
        {
            PrintKitchenOrderInternal(docBodys, isCancelation, false, dbContext);
        }

        /// <summary>
        /// Reprints lines as they were: no cancellation flag, and isReprint passed down to
        /// XCPrinter.
        /// </summary>
        public static void ReprintKitchenOrder(List<DocumentBodyBE> docBodys, DbUniversal dbContext = null)
        {
            PrintKitchenOrderInternal(docBodys, false, true, dbContext);
        }

        /// <summary>
        /// Shared kitchen path. Terminal, user and board come from the first body, and the user
        /// falls back to the current employee. On delivery boards the delivery details are
        /// attached. Rows are then handed to PrintFunctionENVIA, which queues the printing.
        /// Exceptions are logged and not rethrown, so callers never see kitchen printing failures.
        /// </summary>
        private static void PrintKitchenOrderInternal(List<DocumentBodyBE> docBodys, bool isCancelation, bool isReprint, DbUniversal dbContext = null)
        {
            try
            {
                if (dbContext == null)
                {
                    dbContext = DbContexts.PrinterOrder;
                }

                DocumentBodyBE documentBody = docBodys.FirstOrDefault();
                // An empty list returns before any lookup, which also keeps
                // MapEnviaDatatableToPrint from indexing an empty list.
                if (documentBody == null)
                {
                    return;
                }

                DeliveryProvider deliveryProvider = new DeliveryProvider(dbContext);

                int terminal = documentBody.Terminal;

                UserBE user = GlobalVars.GlobalListEmployee.Find(o => o.Id == documentBody.CreationUserId) ??
                              GlobalVars.GlobalCurrentEmployee;

                SaleZoneAreaObjectBE displaySzao =
                    GlobalVars.GlobalListBoardsBD.Find(o => o.Id == documentBody.SaleZoneAreaObjectId);

                DataTable dtTmpDocumentsBodys = MapEnviaDatatableToPrint(dbContext, docBodys, user, isCancelation);
                // When every body was skipped (unknown items or advancements), nothing is printed.
                if (dtTmpDocumentsBodys.Rows.Count <= 0)
                {
                    return;
                }

                DeliveryPrintBE deliveryPrinter = null;
                // On delivery boards the slip carries the customer address. A customer missing
                // from the cache gets the ticket's own address text, without its details.
                if (documentBody.SaleZoneAreaObjectId > GlobalVars.GlobalDeliveryBoard)
                {
                    DeliveryStatusBE deliveryStatus = deliveryProvider.GetByBoardNumber(documentBody.SaleZoneAreaObjectId);
                    if (deliveryStatus != null)
                    {
                        EntityAddress deliveryAddress = GlobalVars.GlobalListEntity
                            .Find(x => x.KeyId == deliveryStatus.CustomerKeyId)
                            ?.AllAddressList
                            .Find(x => x.Id == deliveryStatus.CustomerAddressId);

                        // deliveryAddress is null when the customer is not cached or the address
                        // id is not found, and FromDeliveryStatus receives that null.
                        deliveryPrinter = DeliveryPrintBE.FromDeliveryStatus(deliveryStatus, deliveryAddress);
                    }
                }

                // No Entity is passed, so kitchen slips never carry the ENTITY* customer variables
                // through this path.
                PrintFunctionENVIA(terminal, dtTmpDocumentsBodys, displaySzao, user.Id, null, deliveryPrinter, isReprint);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Prints a table-transfer slip for the given bodies via PrintFunctionTRANSFER, using this
        /// terminal's number. Unlike the kitchen path, exceptions are logged and rethrown. An empty
        /// list makes documentBody null, and reading its CreationUserId throws
        /// NullReferenceException.
        /// </summary>
        public static void PrintTransferCoupon(List<DocumentBodyBE> docBodys, int sourceBoard, DbUniversal dbContext = null)
        {
            try
            {
                if (dbContext == null)
                {
                    dbContext = DbContexts.PrinterOrder;
                }

                DocumentBodyBE documentBody = docBodys.FirstOrDefault();

                UserBE user = GlobalVars.GlobalListEmployee.Find(o => o.Id == documentBody.CreationUserId) ??
                              GlobalVars.GlobalCurrentEmployee;

                DataTable dtTmpDocumentsBodys = MapEnviaDatatableToPrint(dbContext, docBodys, user, isCancelation: false);
                // MapEnviaDatatableToPrint returns a table or throws, so this check only guards
                // against a null result. An empty table is rejected later by
                // PrintFunctionTRANSFER's row count check.
                if (dtTmpDocumentsBodys == null)
                {
                    return;
                }

                PrintFunctionTRANSFER(IniFile.Terminal, dtTmpDocumentsBodys, user.Id, sourceBoard);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
        }

        /// <summary>
        /// Error callback for queued jobs that should show a printer fault. It shows the failed
        /// response's message in the main window's printer state, on the GTK thread. Failures
        /// inside the UI call are logged.
        /// </summary>
        private static void SetPrinterStateToError(FunctionResponse response)
        {
            Application.Invoke(delegate
            {
                try
                {
                    MainWindow.SetPrinterStateToError(response.GetErrorMessage());
                }
                catch (Exception exc)
                {
                    Log.Write(exc);
                }
            });
        }

        /// <summary>
        /// Error callback for jobs started by the user, such as test pages. It shows a message box
        /// with a translated header and the response's error message, on the GTK thread, then also
        /// writes the error to the log.
        /// </summary>
        private static void DisplayPrintJobError(FunctionResponse response)
        {
            Application.Invoke(delegate
            {
                try
                {
                    MessageDispatcher.Show(
                        Localization.Language.Translate(2011) + "\n" + response.GetErrorMessage(),
                        Constant.ApplicationName);
                }
                catch (Exception exc)
                {
                    Log.Write(exc);
                }
            });

            LogPrintJobError(response);
        }

        /// <summary>
        /// Error callback for background jobs. It only writes the translated header and the error
        /// message to the log, with no user-facing output.
        /// </summary>
        private static void LogPrintJobError(FunctionResponse response)
        {
            Log.Write(
                Localization.Language.Translate(2011) + 
                "\n" + 
                response.GetErrorMessage());
        }
    }
}
