/*
 * Pushes configuration tables from global application state to a scale and reads tickets and the
 * live display back from it. Each Send method serializes records to JSON strings, wraps the list
 * in a Scale* command, runs that command's Function through a new ScaleManager built from
 * GlobalVars.GlobalScaleConfiguration, and returns whatever HandleResponse reports. GetTicket
 * decodes a scanned barcode by the letter positions in the configured BarcodeFormat, looks the
 * ticket up in the database, and on a miss pulls tickets from the scale into the database and
 * looks again. ResetScales saves pending tickets, resets the scale and then clears the stored
 * tickets, in that order. All members read GlobalVars, so its configuration and lists must be
 * loaded first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Business.Maxima;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class ScaleUtils
    {
        /// <summary>
        /// Sends the four header lines and two footer lines from the scale configuration, with
        /// diacritics removed, as a single JSON record for the given section.
        /// </summary>
        public static Boolean SendTicketHeaderConfiguration(String sectionNumber)
        {
            List<String> body = new List<String>();
            var headers = new MaximaHeader();
            headers.Section = sectionNumber;
            headers.HeaderTopLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader1);
            headers.HeaderTopLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader2);
            headers.HeaderTopLine3 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader3);
            headers.HeaderTopLine4 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketHeader4);
            headers.HeaderBottomLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketFooter1);
            headers.HeaderBottomLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.TicketFooter2);
            // The body holds exactly one record; the command receives it as a one-element list.
            body.Add(JsonConvert.SerializeObject(headers));
            var manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            var periodic = new ScaleSaveTicketHeaders(body);
            var response = manager.Execute(periodic.Function);
            if (periodic.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only non-empty advertising lines are assigned. A null or empty configured line leaves
        /// that MaximaAdvertising property unassigned, so the serialized record carries whatever
        /// the property held on construction.
        /// </summary>
        public static Boolean SendAdvertisingConfiguration(String sectionNumber)
        {
            List<String> body = new List<String>();
            var headers = new MaximaAdvertising();
            headers.Section = sectionNumber;
            if (!String.IsNullOrEmpty(GlobalVars.GlobalScaleConfiguration.AdvertisingLine1))
                headers.AdvertisingLine1 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine1);
            if (!String.IsNullOrEmpty(GlobalVars.GlobalScaleConfiguration.AdvertisingLine2))
                headers.AdvertisingLine2 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine2);
            if (!String.IsNullOrEmpty(GlobalVars.GlobalScaleConfiguration.AdvertisingLine3))
                headers.AdvertisingLine3 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine3);
            if (!String.IsNullOrEmpty(GlobalVars.GlobalScaleConfiguration.AdvertisingLine4))
                headers.AdvertisingLine4 = Utils.RemoveDiacritics(GlobalVars.GlobalScaleConfiguration.AdvertisingLine4);
            body.Add(JsonConvert.SerializeObject(headers));
            var manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            var periodic = new ScaleSaveAdvertising(body);
            var response = manager.Execute(periodic.Function);
            if (periodic.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean SendBarcodeConfiguration(string sectionNumber)
        {
            var body = new List<String>();
            MaximaBarcode maximaBarcode = new MaximaBarcode();
            maximaBarcode.Section = sectionNumber;
            // Number is fixed at "00", so this always writes the same single barcode-format slot
            // for the section.
            maximaBarcode.Number = "00";
            // This is the same template string that GetTicket reads field positions from, so a
            // format sent here is also the format used to decode scanned tickets.
            maximaBarcode.Barcode = GlobalVars.GlobalScaleConfiguration.BarcodeFormat;
            body.Add(Newtonsoft.Json.JsonConvert.SerializeObject(maximaBarcode));
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveBarcodeFormat scaleSaveBarcodeFormat = new ScaleSaveBarcodeFormat(body);
            ScaleResponse response = manager.Execute(scaleSaveBarcodeFormat.Function);
            if (scaleSaveBarcodeFormat.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean SendTaxesTable(String sectionNumber)
        {
            var lstTaxes = new List<String>();
            foreach (var tax in GlobalVars.GlobalListTaxes)
            {
                MaximaTaxGroup groupTax = new MaximaTaxGroup();
                groupTax.Section = sectionNumber;
                groupTax.Number = tax.Id.ToString();
                // The tax value is multiplied by 100 and written with at least four digits. For
                // example, a Tax of 21 gives 2100 and "2100", while 0.21 gives 21 and "0021".
                // Values of 100 or more produce five or more digits.
                groupTax.Value = (100.0M * tax.Tax).ToString("0000");
                // Only the first three taxes, in GlobalListTaxes order, are added. Later taxes
                // still build a record, but it is not added to the list.
                if (lstTaxes.Count < 3) lstTaxes.Add(Newtonsoft.Json.JsonConvert.SerializeObject(groupTax));
            }
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveTaxGroup scaleSaveTaxGroup = new ScaleSaveTaxGroup(lstTaxes);
            ScaleResponse response = manager.Execute(scaleSaveTaxGroup.Function);
            if (scaleSaveTaxGroup.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean SendFamiliesTable(String sectionNumber)
        {
            // Despite its name, this list holds one family record per item group, numbered by the
            // group's Id.
            var lstTaxes = new List<String>();
            foreach (var item in GlobalVars.GlobalListItemGroups)
            {
                MaximaFamily family = new MaximaFamily();
                family.Section = sectionNumber;
                family.Number = item.Id.ToString();
                family.Name = Utils.RemoveDiacritics(item.Description);
                lstTaxes.Add(Newtonsoft.Json.JsonConvert.SerializeObject(family));
            }
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveFamilies scaleSaveFamilies = new ScaleSaveFamilies(lstTaxes);
            ScaleResponse response = manager.Execute(scaleSaveFamilies.Function);
            if (scaleSaveFamilies.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean SendSellersTable(String sectionNumber)
        {
            var lstSalesmans = new List<String>();
            // Always sends exactly 30 slots, numbered 0 to 29. Slot i holds the employee whose Id
            // is i + 1, so employee Id 1 goes to slot "0". Employees with an Id above 30 are never
            // sent.
            for (int i = 0; i <= 29; i++)
            {
                // If several employees share an Id, the first one in GlobalListEmployee wins.
                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(f => f.Id - 1 == i);
                if (user != null)
                {
                    MaximaSalesman salesman = new MaximaSalesman();
                    salesman.Section = sectionNumber;
                    salesman.Number = i.ToString();
                    salesman.Name = Utils.RemoveDiacritics(user.Name);
                    lstSalesmans.Add(Newtonsoft.Json.JsonConvert.SerializeObject(salesman));
                }
                else
                {
                    // A slot with no matching employee is still sent, with an empty name, so every
                    // one of the 30 numbers gets a record.
                    MaximaSalesman salesman = new MaximaSalesman();
                    salesman.Section = sectionNumber;
                    salesman.Number = i.ToString();
                    salesman.Name = "";
                    lstSalesmans.Add(Newtonsoft.Json.JsonConvert.SerializeObject(salesman));
                }
            }
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSaveSalesman scaleSaveSalesman = new ScaleSaveSalesman(lstSalesmans);
            ScaleResponse response = manager.Execute(scaleSaveSalesman.Function);
            if (scaleSaveSalesman.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one record per PLU number from 1 to selectedSection.PlusLimit. useOfferPrice is
        /// true only when the scale accepts the list and at least one existing item had a promo
        /// value above zero; otherwise it is false.
        /// </summary>
        public static Boolean SendItemsTable(ScaleSection selectedSection, out Boolean useOfferPrice)
        {
            var lstItems = new List<String>();
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
            Boolean hasOfferPrice = false;
            // If PlusLimit is zero or negative the loop never runs, and an empty list is still
            // sent to the scale.
            for (int i = 1; i <= selectedSection.PlusLimit; i++)
            {
                ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(f => f.PLU == i);
                if (item != null)
                {
                    // The item's primary tax is resolved from its Tax1 code and the configured
                    // region. Its Id becomes the tax reference in the PLU record.
                    var tax = taxCodeProvider.GetPrimaryTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    Boolean isPercentageValue;
                    // This calls the promo check in Scales.GenericScalesUtils, not the private
                    // VerifyItemPromo below. The returned value is passed on to ToMaximaPLU as
                    // offerPrice.
                    var offerPrice = Scales.GenericScalesUtils.VerifyItemPromo(Db.CurrentDatabase, item, out isPercentageValue);
                    // hasOfferPrice is set before the tax check, so an item that is skipped for
                    // lacking a tax can still make useOfferPrice true.
                    if (offerPrice > 0)
                    {
                        hasOfferPrice = true;
                    }
                    // An existing item without a primary tax gets no record at all. A PLU number
                    // with no item, by contrast, gets the blank record below.
                    if (tax != null)
                        lstItems.Add(Newtonsoft.Json.JsonConvert.SerializeObject(item.ToMaximaPLU(selectedSection.SectionNumber, selectedSection.UsedPrice, tax.Id, offerPrice)));
                }
                else
                {
                    // A PLU number with no matching item is sent as a blank record: an empty name,
                    // with only the section and number set.
                    MaximaPLU plu = new MaximaPLU();
                    plu.SectionDest = selectedSection.SectionNumber.ToString();
                    plu.Number = i.ToString();
                    plu.Name = "";
                    lstItems.Add(Newtonsoft.Json.JsonConvert.SerializeObject(plu));
                }
            }

            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSavePLU scaleSavePLU = new ScaleSavePLU(lstItems);
            ScaleResponse response = manager.Execute(scaleSavePLU.Function);
            if (scaleSavePLU.HandleResponse(response))
            {
                useOfferPrice = hasOfferPrice;
                return true;
            }
            else
            {
                useOfferPrice = false;
                return false;
            }
        }

        /// <summary>
        /// Asks the sales detail manager for a discount campaign valid today. If the campaign has a
        /// promo price above zero, that price is returned with isPercentageValue false, e.g. 3.50
        /// gives (3.50, false). Otherwise the promo percentage is returned with isPercentageValue
        /// true, e.g. 15 gives (15, true). With no campaign it returns 0 and isPercentageValue
        /// stays true. The special discount percentage is read but not used.
        /// </summary>
        private static Decimal VerifyItemPromo(ItemBE item, out Boolean isPercentageValue)
        {
            isPercentageValue = true;
            var manager = new SalesDocumentManager(Db.CurrentDatabase, EDocumentType.Sales);
            var localManager = manager.DetailManager;
            if (localManager.SetDiscountCampaign(DateTime.Now.Date, item, out Decimal promoPercentage, out Decimal promoPrice, out Decimal specialDiscountPercentage, false))
            {
                if (promoPrice > 0)
                {
                    isPercentageValue = false;
                    return promoPrice;
                }
                else
                    return promoPercentage;
            }
            else
                return 0.0M;
        }

        /// <summary>
        /// First fills 128 blank key records for keys 1 to 128. Each entry in the section's
        /// KeyboardKeys then replaces the record at index Key - 1, so key 5 replaces lstItems[4].
        /// The replacement is the serialized dictionary value itself, not a fresh MaximaPLUKey.
        /// </summary>
        public static Boolean SendTableKeysItem(ScaleSection selectedSection)
        {
            var lstItems = new List<String>();

            for (int i = 1; i <= 128; i++)
            {
                MaximaPLUKey key = new MaximaPLUKey();
                key.Section = selectedSection.SectionNumber.ToString();
                key.Key = i.ToString();
                key.Description = "";
                lstItems.Add(Newtonsoft.Json.JsonConvert.SerializeObject(key));
            }
            foreach (var item in selectedSection.KeyboardKeys)
            {
                if (lstItems.Count >= item.Key - 1)
                    lstItems[item.Key - 1] = Newtonsoft.Json.JsonConvert.SerializeObject(item.Value);
            }


            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleSavePLUKeys scaleSavePLU = new ScaleSavePLUKeys(lstItems);
            ScaleResponse response = manager.Execute(scaleSavePLU.Function);
            if (scaleSavePLU.HandleResponse(response))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static MaximaTicket GetTicket(String barcode)
        {
            // Only barcodes starting with "299" and longer than 12 characters are decoded, and
            // only when a scale configuration exists. Anything else returns null.
            if (GlobalVars.HasScaleConfiguration && barcode.StartsWith("299") && barcode.Length > 12)
            {
                Int32 begin, end;
                char charTerminal = 'A';
                char charSection = 'B';
                char charCorrelative = 'E';
                Int32 terminal = -1;
                Int32 section = -1;
                Int32 correlative = 0;
                // In BarcodeFormat, the letters 'A', 'B' and 'E' mark the terminal, section and
                // correlative fields. Each field is taken from the barcode from the first to the
                // last occurrence of its letter. For example, format "299AABBBEEEEC" with barcode
                // "2990100300425" gives "01", "003" and "0042", that is terminal 1, section 3 and
                // correlative 42. A letter absent from the format leaves its default: -1, -1 or 0.
                var barcodeFormat = GlobalVars.GlobalScaleConfiguration.BarcodeFormat;
                begin = barcodeFormat.IndexOf(charTerminal);
                end = barcodeFormat.LastIndexOf(charTerminal);
                if (begin > -1 && end > -1)
                {
                    // Convert.ToInt32 throws on a non-numeric slice. A format longer than the
                    // barcode makes Substring throw.
                    terminal = Convert.ToInt32(barcode.Substring(begin, (end - begin) + 1));
                }
                begin = barcodeFormat.IndexOf(charSection);
                end = barcodeFormat.LastIndexOf(charSection);
                if (begin > -1 && end > -1)
                {
                    section = Convert.ToInt32(barcode.Substring(begin, (end - begin) + 1));
                }
                begin = barcodeFormat.IndexOf(charCorrelative);
                end = barcodeFormat.LastIndexOf(charCorrelative);
                if (begin > -1 && end > -1)
                {
                    correlative = Convert.ToInt32(barcode.Substring(begin, (end - begin) + 1));
                }

                // On a database miss, tickets are read from the scale and saved, and the lookup
                // runs once more. If that read fails, control falls through to return null.
                var ticket = GetTicketFromDataBase(terminal, section, correlative);
                if (ticket == null)
                {
                    //Revisar tickets de escala
                    if (ReadTicketsFromScaleAndSave())
                    {
                        ticket = GetTicketFromDataBase(terminal, section, correlative);
                        return ticket;
                    }
                }
                else
                {
                    return ticket;
                }
            }
            return null;
        }
        /// <summary>
        /// Both branches call GetTicket with the section and ticket number. The terminal only
        /// decides which branch is taken, so a known terminal with an unknown section queries
        /// section -1. A ticket number of zero or less always yields null.
        /// </summary>
        private static MaximaTicket GetTicketFromDataBase(Int32 terminal, Int32 section, Int32 ticketNumber)
        {
            var provider = new ScaleTicketProvider();
            MaximaTicket ticket = null;
            if (terminal > -1 && ticketNumber > 0)
            {
                ticket = provider.GetTicket(section, ticketNumber);
            }
            else if (section > -1 && ticketNumber > 0)
            {
                ticket = provider.GetTicket(section, ticketNumber);
            }
            return ticket;
        }

        /// <summary>
        /// Searches an in-memory list by Header.Section and CorrelativeNumber, using the same
        /// branch conditions as GetTicketFromDataBase. A null or empty list returns null.
        /// </summary>
        private static MaximaTicket FindTicket(List<MaximaTicket> listTickets, Int32 terminal, Int32 section, Int32 ticketNumber)
        {
            MaximaTicket ticket = null;
            if (listTickets != null && listTickets.Count > 0)
            {
                if (terminal > -1 && ticketNumber > 0)
                    ticket = listTickets.FirstOrDefault(x => x.Header.Section == section && x.Header.CorrelativeNumber == ticketNumber);
                if (section > -1 && ticketNumber > 0)
                    ticket = listTickets.FirstOrDefault(x => x.Header.Section == section && x.Header.CorrelativeNumber == ticketNumber);
            }
            return ticket;
        }

        /// <summary>
        /// Returns true whenever the scale read succeeds, even if it returns no tickets. Only
        /// tickets that Exist reports as absent are saved, so reading the same tickets again does
        /// not store them twice.
        /// </summary>
        private static Boolean ReadTicketsFromScaleAndSave()
        {
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleReadTickets scaleReadTicket = new ScaleReadTickets();
            var response = manager.Execute(scaleReadTicket.Function);
            if (scaleReadTicket.HandleResponse(response))
            {
                // Saving goes through a provider on a clone of the current database; the lookups
                // elsewhere use a provider created without arguments.
                ScaleTicketProvider provider = new ScaleTicketProvider(Db.CurrentDatabase.Clone());
                var lstTickets = scaleReadTicket.ListTickets;
                if (lstTickets != null && lstTickets.Count > 0)
                {
                    foreach (var entity in lstTickets)
                    {
                        if (!provider.Exist(entity))
                        {
                            provider.Save(entity);
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Boolean ResetScales(out List<MaximaTicket> listTickets)
        {
            // listTickets is assigned before the try, so it is an empty list, never null, when a
            // failure occurs before the database query.
            listTickets = new List<MaximaTicket>();
            try
            {
                // Pending tickets are saved and the unprocessed ones collected before the reset.
                // If the read fails, listTickets stays empty but the reset still goes ahead.
                if (ReadTicketsFromScaleAndSave())
                {
                    listTickets = GetAllTicketsNotProcessedFromDataBase();
                }
                ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
                ScaleReset scaleReset = new ScaleReset();
                var response = manager.Execute(scaleReset.Function);
                if (scaleReset.HandleResponse(response))
                {
                    ScaleTicketProvider provider = new ScaleTicketProvider(Db.CurrentDatabase.Clone());
                    // Stored scale tickets are deleted only after the scale confirms the reset. A
                    // failed reset leaves them in the database.
                    provider.DeleteAll();
                    return true;
                }
                else
                {
                    // The failure message is logged only when a response object came back.
                    if(response != null) Log.Write(response.ReturnMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading, resetting or deleting is logged with this prefix,
                // and the method reports false.
                Log.Write("Maxima RESET - " + ex.Message);
                return false;
            }
        }

        private static List<MaximaTicket> GetAllTicketsNotProcessedFromDataBase()
        {
            var provider = new ScaleTicketProvider();
            var response = provider.GetAllTicketsNotProcessed();
            return response;
        }

        /// <summary>
        /// Returns the weight, price, import and PLU currently on the scale display as a new
        /// MaximaDisplay, or null if HandleResponse rejects the response.
        /// </summary>
        public static MaximaDisplay ReadDisplay()
        {
            ScaleManager manager = new ScaleManager(GlobalVars.GlobalScaleConfiguration);
            ScaleReadDisplay scaleReadTicket = new ScaleReadDisplay();
            var response = manager.Execute(scaleReadTicket.Function);
            if (scaleReadTicket.HandleResponse(response))
            {
                MaximaDisplay entity = new MaximaDisplay();
                entity.Weight = scaleReadTicket.Weight;
                entity.Price = scaleReadTicket.Price;
                entity.Import = scaleReadTicket.Import;
                entity.Plu = scaleReadTicket.Plu;
                return entity;
            }
            else
            {
                return null;
            }
        }
    }
}
