/*
 * Writes the MovementOfGoods section of a SAF-T PT XML export through the shared XmlWriter, one
 * StockMovement element per transport document header in _movementOfGoodsList. For each header it
 * writes the status, hash, dates, entity, ship-to and ship-from addresses and times, then its
 * lines from _movementOfGoodsBodysList, matched on document type, series and number, and last the
 * document totals. Tax regions come from a query built once that joins the global tax, tax group
 * and region lists. The method relies on fields of the partial class being filled first: the
 * header and body lists, the relation list, the series and serial-number dictionaries,
 * countrysDictionary and _saftVersion. It also reports progress after each movement through
 * _saftExportationProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using System.Xml;
using System.Text.RegularExpressions;
using RalnoRa.Utils;
using System.Data;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Business.Exportation
{
    public partial class SaftExportationManager
    {
        #region MOVEMENTOFGOODS

        /// <summary>
        /// Writes the MovementOfGoods element and all its children, or nothing at all when there
        /// are no transport documents. A null header list throws instead of producing an empty
        /// section.
        /// </summary>
        private void MovementOfGoods()
        {
            try
            {
                // A null list means the transport documents were never loaded, so it is an error.
                // An empty list only means there is nothing to export, and the method returns
                // before opening any element.
                if (_movementOfGoodsList == null)
                {
                    throw new Exception("Erro ao importar Documentos de Transporte.");
                }
                if (_movementOfGoodsList.Count == 0)
                {
                    return;
                }

                XmlWriter.WriteStartElement("MovementOfGoods");
                    // NumberOfMovementLines counts every body row, deleted ones included, while
                    // TotalQuantityIssued below sums only rows not marked Deleted.
                    XmlWriter.WriteElementString("NumberOfMovementLines", _movementOfGoodsBodysList.Count.ToString());
                    // The sum is formatted with the current culture, so the comma is replaced to
                    // keep a dot as the decimal separator in the XML whatever the machine locale.
                    // The same replacement is used for every number written below.
                    XmlWriter.WriteElementString("TotalQuantityIssued", _movementOfGoodsBodysList.Where(x => !x.Deleted)
                                                                                                 .Sum(quantity => quantity.Quantity)
                                                                                                 .ToString()
                                                                                                 .Replace(",", "."));

                //GET TAXES TABLE STRUCTURE.
                
                    List<Object> allowedRegions = new List<Object>() {"MA","AC"};

                    // Each "from ... in gj" after a group join keeps only the matching pairs, so
                    // this works as an inner join: a tax with no tax group is dropped, and a tax
                    // with several groups gives one pair per group.
                    var listtaxes = from taxEntry in GlobalVars.GlobalListTaxes
                                    join taxGroup in GlobalVars.GlobalListTaxesGroups
                                    on taxEntry.Id equals taxGroup.TaxId into gj
                                    from taxGroup in gj
                                    select new { taxEntry = taxEntry, taxGroup = taxGroup };

                    // Pairs whose group has no matching region are dropped in the same way. The
                    // region key becomes the tax country region: "PT" is kept as is, "MA" and "AC"
                    // become "PT-MA" and "PT-AC", and any other key, or an empty one, falls back
                    // to the configured TaxCountryRegion. Distinct compares the anonymous objects
                    // by value. The query is not materialized, so it runs again on each
                    // FirstOrDefault lookup per line.
                    var listFinalTax = (from a in listtaxes
                                       join taxRegion in GlobalVars.GlobalListRegions
                                       on a.taxGroup.RegionId equals taxRegion.Id into gj
                                       from taxRegion in gj
                                       select new { Tax= a.taxEntry.Tax, TaxType =a.taxEntry.TaxType,
                                           TaxCode = a.taxEntry.TaxCode,Description = a.taxEntry.Description,
                                           XConfigRegionBEKeyId = !string.IsNullOrEmpty(taxRegion.KeyId) ? (taxRegion.KeyId.Equals("PT") ? taxRegion.KeyId : (allowedRegions.Contains(taxRegion.KeyId) ? "PT-" + taxRegion.KeyId : GlobalVars.GlobalXConfigBE.TaxCountryRegion)) : GlobalVars.GlobalXConfigBE.TaxCountryRegion }).Distinct();

                    #region Lines

                    int lineCounter = 0;
                    foreach (DocumentHeaderBE stockMovement in _movementOfGoodsList)
                    {
                        lineCounter++;

                        // Each header becomes one StockMovement element, which stays open until
                        // after DocumentTotals. DocumentNumber is built as "<DocumentKeyId>
                        // <SerieId>/<Number>", for example "GT A/12".
                        XmlWriter.WriteStartElement("StockMovement");
                        XmlWriter.WriteElementString("DocumentNumber", stockMovement.DocumentKeyId + " " + stockMovement.SerieId + "/" + stockMovement.Number);

                        #region More Write Region :)
                        //ATCUD mandatory field
                        if (_saftVersion == SaftPTVersion.Version_1_04)
                        {
                            // ATCUD is written only for version 1.04, and always with the fixed
                            // value "0".
                            XmlWriter.WriteElementString("ATCUD", "0");
                        }
                       
                        XmlWriter.WriteStartElement("DocumentStatus");
                        // Versions 1.03 and 1.04 take the status code stored on the header. Older
                        // versions derive it from the Deleted flag: "N" when not deleted, "A" when
                        // deleted.
                        if (_saftVersion == SaftPTVersion.Version_1_03 || _saftVersion == SaftPTVersion.Version_1_04)
                        {
                            XmlWriter.WriteElementString("MovementStatus", stockMovement.InvoiceStatus);
                        }
                        else
                        {
                            XmlWriter.WriteElementString("MovementStatus", (stockMovement.Deleted == false ? "N" : "A"));
                        }
                        XmlWriter.WriteElementString("MovementStatusDate", stockMovement.CloseDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        if (!string.IsNullOrEmpty(stockMovement.StatusReason))
                        {
                            // The reason is cut to its first 50 characters, and the user id used
                            // as SourceID to its first 30.
                            XmlWriter.WriteElementString("Reason", stockMovement.StatusReason.Length >= 50 ? stockMovement.StatusReason.Substring(0, 50) : stockMovement.StatusReason);
                        }
                        XmlWriter.WriteElementString("SourceID", stockMovement.CloseUserId.ToString().Length < 30 ? stockMovement.CloseUserId.ToString() : stockMovement.CloseUserId.ToString().Substring(0, 30));
                        XmlWriter.WriteElementString("SourceBilling", stockMovement.SourceBilling.ToString());

                        // Closes DocumentStatus. Hash must follow it as a sibling inside
                        // StockMovement.
                        XmlWriter.WriteEndElement();

                        #endregion

                        XmlWriter.WriteElementString("Hash", stockMovement.SignatureHashPT);
                        // HashControl depends on SourceBilling. For "I" it is the series
                        // certification number, a dot and the signature version, so the series
                        // must be a key of _documentSeriesDictionary or the lookup throws. For "M"
                        // with a DocReference it is the version, a dash and the Expression of the
                        // external key parsed from that reference. In every other case it is the
                        // version alone.
                        if (stockMovement.SourceBilling.Equals("I"))
                        {
                            XmlWriter.WriteElementString("HashControl", _documentSeriesDictionary[stockMovement.SerieId].CertificationNumber + "." + stockMovement.SignatureVersionPT.ToString());
                        }
                        else if (!string.IsNullOrEmpty(stockMovement.DocReference) && stockMovement.SourceBilling.Equals("M"))
                        {
                            var ExternalDocument = new ExternalDocumentPrimaryKey();
                            ExternalDocument.ConcatenatedString = stockMovement.DocReference;
                            XmlWriter.WriteElementString("HashControl", stockMovement.SignatureVersionPT + "-" + ExternalDocument.Expression);
                        }
                        else
                        {
                            XmlWriter.WriteElementString("HashControl", stockMovement.SignatureVersionPT.ToString());
                        }

                        // Period is the month number of CreationDate with no leading zero, for
                        // example a March document gives "3".
                        XmlWriter.WriteElementString("Period", stockMovement.CreationDate.Month.ToString());
                        XmlWriter.WriteElementString("MovementDate", stockMovement.CreationDate.Date.ToString("yyyy-MM-dd"));

                        #region MOVEMENT TYPE
                        //Tipologia do documento
                        switch (stockMovement.InvoiceType)
                        {
                            // NGT and GTF both map to GT. GRF, GAF, GCF and GDF drop their
                            // trailing F. Any other invoice type is written unchanged.
                            case "NGT":
                                XmlWriter.WriteElementString("MovementType", "GT");
                                break;
                            case "GTF":
                                XmlWriter.WriteElementString("MovementType", "GT");
                                break;
                            case "GRF":
                                XmlWriter.WriteElementString("MovementType", "GR");
                                break;
                            case "GAF":
                                XmlWriter.WriteElementString("MovementType", "GA");
                                break;
                            case "GCF":
                                XmlWriter.WriteElementString("MovementType", "GC");
                                break;
                            case "GDF":
                                XmlWriter.WriteElementString("MovementType", "GD");
                                break;
                            default:
                                XmlWriter.WriteElementString("MovementType", stockMovement.InvoiceType);
                                break;
                        }
                        #endregion

                        XmlWriter.WriteElementString("SystemEntryDate", stockMovement.OsDate.ToString("yyyy-MM-ddTHH:mm:ss"));

                        // The entity id is "<Vat>.<KeyId>.<AddressId>". Only when it reaches 30
                        // characters is it cut to 30 and upper-cased, so a shorter id keeps its
                        // original casing. The same rule applies to suppliers and customers.
                        if (stockMovement.EntityIsSupplier())
                        {
                            XmlWriter.WriteElementString("SupplierID", (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId).Length >= 30
                                ? (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId).Substring(0, 30).ToUpper()
                                : (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId));
                        }
                        else
                        {
                            XmlWriter.WriteElementString("CustomerID", (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId).Length >= 30
                                ? (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId).Substring(0, 30).ToUpper()
                                : (stockMovement.EntityVat + "." + stockMovement.EntityKeyId + "." + stockMovement.EntityAddressId));
                        }

                        // This second SourceID sits directly under StockMovement and holds the
                        // creating user, not the closing user written inside DocumentStatus. It is
                        // cut to 30 characters.
                        XmlWriter.WriteElementString("SourceID", (stockMovement.CreationUserId.ToString().Length < 30
                             ? stockMovement.CreationUserId.ToString()
                                 : stockMovement.CreationUserId.ToString().Substring(0, 30)));

                        // EACCode is written only when the whole code parses as an Int32. The
                        // parsed value is not used; the original string is written.
                        if (!string.IsNullOrEmpty(stockMovement.EACCode) && int.TryParse(stockMovement.EACCode, out Int32 EACCode))
                        {
                            XmlWriter.WriteElementString("EACCode", stockMovement.EACCode);
                        }

                        if (!string.IsNullOrEmpty(stockMovement.EmissionReason))
                        {
                            XmlWriter.WriteElementString("MovementComments", stockMovement.EmissionReason);
                        }

                        // ShipTo is filled from the unload place. Its DeliveryDate is the date
                        // part of UnloadPlaceDate.
                        XmlWriter.WriteStartElement("ShipTo");
                        XmlWriter.WriteElementString("DeliveryDate", stockMovement.UnloadPlaceDate.ToString("yyyy-MM-dd"));
                        
                        XmlWriter.WriteStartElement("Address");
                        
                        var arrayUnloadCountryInfo = new String[] { };
                        if (!string.IsNullOrEmpty(stockMovement.UnloadPlaceDescription))
                        {
                            // UnloadPlaceDescription is expected as "detail;city;postal
                            // code;country", for example "Rua X 1;Lisboa;1000;PT". With no
                            // description the array stays empty and the fallback branch is used.
                            arrayUnloadCountryInfo = stockMovement.UnloadPlaceDescription.Split(';');
                        }

                        // we now that between the separator there are 4 wildcards 
                        // meaning the address components and the gg countrycode
                        if (arrayUnloadCountryInfo.Length >= 4)
                        {
                            // The address detail is trimmed and cut to 100 characters, and the
                            // city to 50. A blank part becomes "Desconhecido".
                            XmlWriter.WriteElementString("AddressDetail", (!string.IsNullOrEmpty(arrayUnloadCountryInfo[0].Trim())) ? (arrayUnloadCountryInfo[0].Trim().Length >= 100 ? arrayUnloadCountryInfo[0].Trim().Substring(0, 100) : arrayUnloadCountryInfo[0].Trim()) : "Desconhecido");
                            XmlWriter.WriteElementString("City", (!string.IsNullOrEmpty(arrayUnloadCountryInfo[1].Trim())) ? (arrayUnloadCountryInfo[1].Trim().Length >= 50 ? arrayUnloadCountryInfo[1].Trim().Substring(0, 50) : arrayUnloadCountryInfo[1].Trim()) : "Desconhecido");
                            // testar codigo postal
                            if (string.IsNullOrEmpty(arrayUnloadCountryInfo[2]))
                            { 
                            XmlWriter.WriteElementString("PostalCode", "Desconhecido"); 
                            }
                            else if (arrayUnloadCountryInfo[2].Length == 8 && Regex.IsMatch(arrayUnloadCountryInfo[2], @"\b\d{4}-\d{3}\b") && (arrayUnloadCountryInfo[3] == "PT"))
                            {
                                XmlWriter.WriteElementString("PostalCode", arrayUnloadCountryInfo[2].ToString());
                            }
                            else if (arrayUnloadCountryInfo[2].Length == 4 && Regex.IsMatch(arrayUnloadCountryInfo[2], @"^[0-9]{4}") && (arrayUnloadCountryInfo[3] == "PT"))
                            {
                                XmlWriter.WriteElementString("PostalCode", arrayUnloadCountryInfo[2] + "-000");
                            }
                            else if ((arrayUnloadCountryInfo[3] != "PT" && !string.IsNullOrEmpty(arrayUnloadCountryInfo[3])))
                            {
                                XmlWriter.WriteElementString("PostalCode", arrayUnloadCountryInfo[2].ToString());
                            }
                            else
                            {
                                XmlWriter.WriteElementString("PostalCode", "Desconhecido");
                            }
                            string country = "PT";
                            // The raw fourth part is written as Country only when it is a key of
                            // countrysDictionary. Any unknown or empty code becomes "PT". The
                            // value returned through the out variable is not written.
                            if (countrysDictionary.TryGetValue(arrayUnloadCountryInfo[3], out country))
                            {
                                XmlWriter.WriteElementString("Country", arrayUnloadCountryInfo[3].ToString());
                            }
                            else
                            {
                                XmlWriter.WriteElementString("Country", "PT");
                            }
                        }
                        else
                        {

                            // With fewer than four parts, the whole trimmed description, cut to
                            // 100 characters, serves as the address detail, and city, postal code
                            // and country get their defaults.
                            if (!string.IsNullOrEmpty(stockMovement.UnloadPlaceDescription))
                            {
                                // The trimmed text is cut to 100 characters.
                                XmlWriter.WriteElementString("AddressDetail", stockMovement.UnloadPlaceDescription.Trim().Length >= 100 ? stockMovement.UnloadPlaceDescription.Trim().Substring(0, 100) : stockMovement.UnloadPlaceDescription.Trim());
                            }
                            else
                            {
                                XmlWriter.WriteElementString("AddressDetail", "Desconhecido");
                            }
                            XmlWriter.WriteElementString("City", "Desconhecido");
                            XmlWriter.WriteElementString("PostalCode", "Desconhecido");
                            XmlWriter.WriteElementString("Country", "PT");

                        }
                        // The first WriteEndElement closes Address and the second closes ShipTo.
                        XmlWriter.WriteEndElement();
                        XmlWriter.WriteEndElement();


                        // ShipFrom is built from the load place in the same way as ShipTo. It adds
                        // an optional DeliveryID from CarrierDescription, cut to 30 characters.
                        XmlWriter.WriteStartElement("ShipFrom");
                        if (!string.IsNullOrEmpty(stockMovement.CarrierDescription))
                        {
                            XmlWriter.WriteElementString("DeliveryID", stockMovement.CarrierDescription.Length >= 30 ? 
                                stockMovement.CarrierDescription.Substring(0, 30) : stockMovement.CarrierDescription);
                        }
                        XmlWriter.WriteElementString("DeliveryDate", stockMovement.LoadPlaceDate.ToString("yyyy-MM-dd"));

                        XmlWriter.WriteStartElement("Address");
                      

                        var arrayLoadCountryInfo = new String[] { };
                        if (!string.IsNullOrEmpty(stockMovement.LoadPlaceDescription))
                        {
                            arrayLoadCountryInfo = stockMovement.LoadPlaceDescription.Split(';');
                        }

                        // we now that between the separator there are 4 wildcards 
                        // meaning the address components and the gg countrycode
                        if (arrayLoadCountryInfo.Length >= 4)
                        {
                            XmlWriter.WriteElementString("AddressDetail", (!string.IsNullOrEmpty(arrayLoadCountryInfo[0].Trim())) ? (arrayLoadCountryInfo[0].Trim().Length >= 100 ? arrayLoadCountryInfo[0].Trim().Substring(0, 100) : arrayLoadCountryInfo[0].Trim()) : "Desconhecido");
                            XmlWriter.WriteElementString("City", (!string.IsNullOrEmpty(arrayLoadCountryInfo[1].Trim())) ? (arrayLoadCountryInfo[1].Trim().Length >= 50 ? arrayLoadCountryInfo[1].Trim().Substring(0, 50) : arrayLoadCountryInfo[1].Trim()) : "Desconhecido");
                            // testar codigo postal
                            if (string.IsNullOrEmpty(arrayLoadCountryInfo[2]))
                            {
                                XmlWriter.WriteElementString("PostalCode", "Desconhecido");
                            }
                            else if (arrayLoadCountryInfo[2].Length == 8 && Regex.IsMatch(arrayLoadCountryInfo[2], @"[0-9]{4}-[0-9]{3}"))
                            {
                                XmlWriter.WriteElementString("PostalCode", arrayLoadCountryInfo[2]);
                            }
                            else if (arrayLoadCountryInfo[2].Length == 4 && Regex.IsMatch(arrayLoadCountryInfo[2], @"[0-9]{4}"))
                            {
                                XmlWriter.WriteElementString("PostalCode", arrayLoadCountryInfo[2] + "-000");
                            }
                            else
                            {
                                XmlWriter.WriteElementString("PostalCode", "Desconhecido");
                            }

                            string country = "PT";
                            if (countrysDictionary.TryGetValue(arrayLoadCountryInfo[3], out country))
                            {
                                XmlWriter.WriteElementString("Country", arrayLoadCountryInfo[3].ToString());
                            }
                            else
                            {
                                XmlWriter.WriteElementString("Country", "PT");
                            }

                        }
                        else
                        {

                            if (!string.IsNullOrEmpty(stockMovement.LoadPlaceDescription))
                            {
                                XmlWriter.WriteElementString("AddressDetail", stockMovement.LoadPlaceDescription.Trim().Length >= 100 ? stockMovement.LoadPlaceDescription.Trim().Substring(0, 100) : stockMovement.LoadPlaceDescription.Trim());
                            }
                            else
                            {
                                XmlWriter.WriteElementString("AddressDetail", "Desconhecido");
                            }
                            XmlWriter.WriteElementString("City", "Desconhecido");
                            XmlWriter.WriteElementString("PostalCode", "Desconhecido");
                            XmlWriter.WriteElementString("Country", "PT");

                        }
                        // Closes Address, then ShipFrom.
                        XmlWriter.WriteEndElement();
                        XmlWriter.WriteEndElement();

                        // The end time comes from the unload date and the start time from the load
                        // date. Both include the time of day.
                        XmlWriter.WriteElementString("MovementEndTime", stockMovement.UnloadPlaceDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        XmlWriter.WriteElementString("MovementStartTime", stockMovement.LoadPlaceDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        //MANDATORY 1.04
                        if (!string.IsNullOrEmpty(stockMovement.ATDocCodeId))
                        {
                            // ATDocCodeID is written only when present, with surrounding
                            // whitespace trimmed.
                            XmlWriter.WriteElementString("ATDocCodeID", stockMovement.ATDocCodeId.Trim());
                        }
                       
                        
                        // Both filters select by document type, series and number. The results are
                        // stored in class fields that are replaced for each header, so they hold
                        // only the current movement's relations and lines.
                        _documentRelationLocalList= _documentRelationList.Where(r => r.DocumentTypeId == stockMovement.DocumentTypeId &&
                                                                                                    r.SerieId == stockMovement.SerieId &&
                                                                                                    r.Number == stockMovement.Number).ToList();
                        lineMovementlist = _movementOfGoodsBodysList.Where(l => l.Number == stockMovement.Number && l.DocumentTypeId == stockMovement.DocumentTypeId && l.SerieId == stockMovement.SerieId).ToList();
                        // Line numbers restart at 1 for each movement and count only the lines
                        // written for it.
                        int _lineInvoiceNumber = 1;
                        foreach (DocumentBodyBE _line in lineMovementlist)
                        {
                            XmlWriter.WriteStartElement("Line");
                            XmlWriter.WriteElementString("LineNumber", _lineInvoiceNumber.ToString());
                            // A line with its own OriginatingON gets one OrderReferences element
                            // from it. Otherwise every relation of the header is written on this
                            // line. A document with two related orders and three lines therefore
                            // gives two references on each of the three lines.
                            if (!string.IsNullOrEmpty(_line.OriginatingON))
                            {
                                XmlWriter.WriteStartElement("OrderReferences");
                                XmlWriter.WriteElementString("OriginatingON", _line.OriginatingON);
                                XmlWriter.WriteElementString("OrderDate", _line.OrderDate.ToString("yyyy-MM-dd"));
                                XmlWriter.WriteEndElement();
                            }
                            else
                            {
                                if (_documentRelationLocalList != null)
                                {
                                    foreach (DocumentsRelationsBE docRelatLoc in _documentRelationLocalList)
                                    {
                                        XmlWriter.WriteStartElement("OrderReferences");
                                        // The related reference uses the same "<KeyId>
                                        // <SerieId>/<Number>" form as DocumentNumber.
                                        XmlWriter.WriteElementString("OriginatingON", docRelatLoc.RelatedKeyId.ToString() + " " + docRelatLoc.RelatedSerieId.ToString() + "/" + docRelatLoc.RelatedNumber.ToString());
                                        XmlWriter.WriteElementString("OrderDate", docRelatLoc.RelatedCreationDate.ToString("yyyy-MM-dd"));
                                        XmlWriter.WriteEndElement();

                                    }
                                }
                            }
                            // ProductCode is always upper-cased and cut to 30 characters. The
                            // description is cut to 200 characters here and to 60 for Description
                            // below, and the unit of measure is cut to 20.
                            XmlWriter.WriteElementString("ProductCode", _line.ItemKeyId.Length >= 30 ? _line.ItemKeyId.Substring(0, 30).ToUpper() : _line.ItemKeyId.ToUpper());
                            XmlWriter.WriteElementString("ProductDescription", _line.ItemDescription.Length >= 200 ? _line.ItemDescription.Substring(0, 200) : _line.ItemDescription);
                            // The quantity is written as an absolute value with three decimals, so
                            // a return quantity of -2 appears as "2.000".
                            XmlWriter.WriteElementString("Quantity", Math.Abs(_line.Quantity).ToString("0.000").Replace(",", "."));
                            XmlWriter.WriteElementString("UnitOfMeasure", _line.UnitOfMeasure.Length >= 20 ? _line.UnitOfMeasure.Substring(0, 20) : _line.UnitOfMeasure);
                            // if we had divide by 0? instead of quantity 1 we divide by 1.
                            XmlWriter.WriteElementString("UnitPrice", (_line.TotalNetAmount / ((_line.Quantity == 0) ? 1 : Math.Abs(_line.Quantity))  / _line.CurrencyRate).ToString("0.000000").Replace(",", "."));
                            XmlWriter.WriteElementString("Description", _line.ItemDescription.Length >= 60 ? _line.ItemDescription.Substring(0, 60) : _line.ItemDescription);

                            #region ItemSerialNumber
                            // Serial numbers are exported only for version 1.04 and only for lines
                            // whose Guid has an entry in _itemSerialnumbersDictionary. The list is
                            // also stored on the line object.
                            if (_saftVersion == SaftPTVersion.Version_1_04 && _itemSerialnumbersDictionary.ContainsKey(_line.Guid))
                            {
                                _line.ListItemSerialNumber = _itemSerialnumbersDictionary[_line.Guid];
                                XmlWriter.WriteStartElement("ProductSerialNumber");
                                //Mandatory --> se String.isnullorEmpty = "Desconhecido"
                                foreach (ItemSerialNumber itemSerial in _line.ListItemSerialNumber)
                                {
                                    // Each serial item gives one to three SerialNumber elements.
                                    // The first identifier is always written, as "Desconhecido"
                                    // when empty, and the second and third only when present.
                                    XmlWriter.WriteElementString("SerialNumber", (!string.IsNullOrEmpty(itemSerial.Identifier1) ? itemSerial.Identifier1 : "Desconhecido"));
                                    if (!string.IsNullOrEmpty(itemSerial.Identifier2))
                                    {
                                        XmlWriter.WriteElementString("SerialNumber", itemSerial.Identifier2);
                                    }
                                    if (!string.IsNullOrEmpty(itemSerial.Identifier3))
                                    {
                                        XmlWriter.WriteElementString("SerialNumber", itemSerial.Identifier3);
                                    }
                                }

                                XmlWriter.WriteEndElement();
                            }
                            #endregion
                           
                            // CreditAmount is the line net amount converted with the line's own
                            // currency rate, with six decimals.
                            XmlWriter.WriteElementString("CreditAmount", (_line.TotalNetAmount / _line.CurrencyRate).ToString("0.000000").Replace(",", "."));

                            XmlWriter.WriteStartElement("Tax");

                            // A line without a tax type or tax code stops the whole export. The
                            // message names the tax id and the line id.
                            if (string.IsNullOrEmpty(_line.TaxType) || string.IsNullOrEmpty(_line.TaxCode))
                            {
                                throw new Exception("Verifique se existe ou se esta correctamente configurada a taxa com ID " + _line.TaxId + " relativo á linha do documento com ID " + _line.Id);
                            }
                            XmlWriter.WriteElementString("TaxType", _line.TaxType);
                            // The region is looked up by tax code, type and rate together. When
                            // nothing matches, or the match has an empty region, the configured
                            // TaxCountryRegion is written.
                            var taxCountryRegion = listFinalTax.FirstOrDefault(x => x.TaxCode == _line.TaxCode && x.TaxType == _line.TaxType && x.Tax == _line.TaxValue)?.XConfigRegionBEKeyId;

                            XmlWriter.WriteElementString("TaxCountryRegion", (string.IsNullOrEmpty(taxCountryRegion) ? GlobalVars.GlobalXConfigBE.TaxCountryRegion : taxCountryRegion));
                            XmlWriter.WriteElementString("TaxCode", _line.TaxCode);
                            
                            XmlWriter.WriteElementString("TaxPercentage", _line.TaxValue.ToString("0.00").Replace(",", "."));
                            XmlWriter.WriteEndElement();

                            #region isenções

                            //TAX EXCEMPTION RULE MANDATORY
                            RalnoRa.Entities.XConfigTaxesBE tax;
                            // Zero-rate lines must carry an exemption reason. The tax is found by
                            // id in the global list, and SingleOrDefault throws if more than one
                            // tax has that id.
                            if (_line.TaxValue == 0)
                                {
                                tax = GlobalVars.GlobalListTaxes.SingleOrDefault(t => t.Id == _line.TaxId);
                                string desciptiontax = tax.DocumentDescription;
                                if (!string.IsNullOrEmpty(desciptiontax))
                                    {
                                    // The reason is the tax's document description, trimmed and
                                    // cut to 60 characters. An empty description throws below and
                                    // stops the export.
                                    XmlWriter.WriteElementString("TaxExemptionReason", desciptiontax.Trim().Length >= 60 ? desciptiontax.Trim().Substring(0, 60) : desciptiontax.Trim());

                                    // Version 1.04 also requires the exemption code. A zero-rate
                                    // tax without ExemptionKeyId throws.
                                    if (_saftVersion == SaftPTVersion.Version_1_04)
                                        {
                                        if (!string.IsNullOrEmpty(tax.ExemptionKeyId))
                                            {
                                            XmlWriter.WriteElementString("TaxExemptionCode", tax.ExemptionKeyId);
                                            }
                                        else
                                            {
                                            throw new Exception("Para a taxa " + tax.Description + " é obrigatório o código do motivo de isenção.");
                                            }
                                        }
                                    
                                    }
                                else
                                    {
                                    throw new Exception("Para a taxa " + tax.Description + " é obrigatório o motivo de isenção.");
                                    }

                                }

                            #endregion

                            // SettlementAmount is written only for positive discounts and uses the
                            // header currency rate. When prices include tax, the tax is removed
                            // first: for example, a discount of 12.30 at 23% gives 12.30 / 1.23 =
                            // 10.000 with rate 1.
                            if (_line.TotalDiscounts > 0)
                            {
                                if (!stockMovement.HasTaxIncludedPrices)
                                {
                                    XmlWriter.WriteElementString("SettlementAmount", (_line.TotalDiscounts / stockMovement.CurrencyRate).ToString("0.000").Replace(",", "."));
                                }
                                else
                                {
                                    XmlWriter.WriteElementString("SettlementAmount", (_line.TotalDiscounts / (1 + (_line.TaxValue / 100)) / stockMovement.CurrencyRate).ToString("0.000").Replace(",", "."));
                                }
                            }


                            // Closes the Line element and advances the per-document line number.
                            XmlWriter.WriteEndElement();
                            _lineInvoiceNumber++;
                        }

                        XmlWriter.WriteStartElement("DocumentTotals");
                        // Totals are divided by the header currency rate and rounded to two
                        // decimals with midpoint away from zero, so 10.005 becomes 10.01.
                        XmlWriter.WriteElementString("TaxPayable", Math.Round(stockMovement.TotalTaxAmount / stockMovement.CurrencyRate, 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
                        XmlWriter.WriteElementString("NetTotal", Math.Round(stockMovement.TotalNetAmount / stockMovement.CurrencyRate, 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
                        XmlWriter.WriteElementString("GrossTotal", Math.Round(stockMovement.Total / stockMovement.CurrencyRate, 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
                        // For a currency other than EUR, a Currency block adds the code, the
                        // unconverted Total as CurrencyAmount and the exchange rate with three
                        // decimals.
                        if (stockMovement.OriginalCurrency.KeyId != "EUR")
                        {
                            XmlWriter.WriteStartElement("Currency");
                            XmlWriter.WriteElementString("CurrencyCode", stockMovement.OriginalCurrencyKeyId);
                            XmlWriter.WriteElementString("CurrencyAmount", stockMovement.Total.ToString("0.00").Replace(",", "."));
                            XmlWriter.WriteElementString("ExchangeRate", stockMovement.CurrencyRate.ToString("0.000").Replace(",", "."));
                            XmlWriter.WriteEndElement();
                        }
                        // Closes DocumentTotals.
                        XmlWriter.WriteEndElement();


                    // Closes StockMovement. Progress then advances by one step per exported
                    // movement and is reported through the callback.
                    XmlWriter.WriteEndElement();
                    progressStatus = "Exporting MovementOfGoods";
                    currentProgress++;
                    _saftExportationProgress(currentProgress, progressStatus);
                    }
                    #endregion

                // Closes the MovementOfGoods element opened before the loop.
                XmlWriter.WriteEndElement();
            }
            catch (Exception e)
            {


                // Every exception, including the validation errors above, reaches the caller.
                // Elements already opened on the writer are not closed.
                throw e;
            }
        }
        #endregion
    }
}
