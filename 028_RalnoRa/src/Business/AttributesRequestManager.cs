/*
 * Decides whether a document needs batch or serial-number details to be requested, and checks that
 * those details are complete and unique. The two RequestRequired methods return false unless both
 * expedition licence modules are active. When no document type is passed, they resolve it from the
 * board and user. They then match each item's batch or serial movement against the document's
 * stock flow through CheckItemMovementType. The document-level method then runs Validate, which
 * chains the serial-number and batch checks, and reports a request as needed when that validation
 * fails. Items are looked up in the shared GlobalVars collections, and stored serials are checked
 * through an ItemSerialNumberProvider built on the injected context when one was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class AttributesRequestManager
    {
        /// <summary>
        /// Null when the parameterless constructor is used; ValidateItemSerialNumbers then creates
        /// its provider with the provider's parameterless constructor.
        /// </summary>
        private readonly DbUniversal _context;

        /// <summary>
        /// Leaves _context null, so serial-number existence checks go through a provider that was
        /// not given a context.
        /// </summary>
        public AttributesRequestManager()
        {
        }

        /// <summary>
        /// Reads the serial numbers through the given database context (the sale's own, inside its
        /// transaction) instead of the current database.
        /// </summary>
        public AttributesRequestManager(DbUniversal context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns true when the item, on its own, needs batch or serial details asked for at line
        /// level. Both licence modules must be active, the document type's BatchesRequest or
        /// SerialNumbersRequest must be Detail, and the item's batch type or serial type must move
        /// in the document's stock direction. Unlike AttributesDocumentRequestRequired, this method
        /// does not check the document's current content.
        /// </summary>
        public bool AttributesDetailRequestRequired(ItemBE item, int board, int user, XConfigDocumentsTypesBE documentType = null)
        {
            // Both checks must pass before anything else is looked at, so either module being off
            // disables batch requests and serial requests alike.
            if (SolroMex.IsModuleActive(License.LicenseModules.ItemSerialNumberExpedition) == false)
            {
                return false;
            }
            if (SolroMex.IsModuleActive(License.LicenseModules.ItemBatchExpedition) == false)
            {
                return false;
            }

            // A null document type is resolved from the board and user; if that still yields null,
            // the method returns false.
            if (documentType == null)
            {
                DocumentControllerBO docControlBO = new DocumentControllerBO();
                documentType = docControlBO.GetDocumentTypeObjectToApply(board, user);
            }
            if (documentType != null)
            {
                // Only the Detail mode counts here; a Mandatory setting alone makes this method
                // return false.
                if (documentType.BatchesRequest == ExtraInfoRequestType.Detail || documentType.SerialNumbersRequest == ExtraInfoRequestType.Detail)
                {
                    // The batch type is checked first; if its movement does not match, the serial
                    // type is still tried.
                    if (item.BatchType != null)
                    {
                        if (CheckItemMovementType(documentType, item.BatchType.MovementType) == true)
                        {
                            return true;
                        }
                    }
                    if (item.SerialNumberType != null)
                    {
                        if (CheckItemMovementType(documentType, item.SerialNumberType.MovementType) == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the document still lacks required batch or serial data, that is, when
        /// Validate fails. In Mandatory mode this test runs only once a body's item has a batch or
        /// serial type whose movement matches the document's stock flow, and the first such body
        /// decides the result for the whole list. If neither mode is Mandatory but
        /// SerialNumbersRequest is Detail, validation runs without any movement check. Every other
        /// case returns false.
        /// </summary>
        public bool AttributesDocumentRequestRequired(List<DocumentBodyBE> bodys, int board, int user, XConfigDocumentsTypesBE documentType)
        {
            if (SolroMex.IsModuleActive(License.LicenseModules.ItemSerialNumberExpedition) == false)
            {
                return false;
            }
            if (SolroMex.IsModuleActive(License.LicenseModules.ItemBatchExpedition) == false)
            {
                return false;
            }

            if (documentType == null)
            {
                DocumentControllerBO docControlBO = new DocumentControllerBO();
                documentType = docControlBO.GetDocumentTypeObjectToApply(board, user);
            }
            if (documentType != null)
            {
                if (documentType.BatchesRequest == ExtraInfoRequestType.Mandatory || documentType.SerialNumbersRequest == ExtraInfoRequestType.Mandatory)
                {
                    ItemBE item = null;
                    // Bodies whose ItemKeyId is not in GlobalDictionaryItems are skipped; if no
                    // body matches, the loop ends and the method returns false.
                    for (int i = 0; i < bodys.Count; i++)
                    {
                        if (GlobalVars.GlobalDictionaryItems.TryGetValue(bodys[i].ItemKeyId, out item) == true)
                        {
                            if (item.BatchType != null)
                            {
                                if (CheckItemMovementType(documentType, item.BatchType.MovementType) == true)                               
                                {
                                   // Inverted on purpose: a document that passes validation needs
                                   // no further request, so true here means details are missing or
                                   // invalid.
                                   return Validate(bodys, documentType) ? false : true;
                                }
                            }
                            if (item.SerialNumberType != null)
                            {
                                if (CheckItemMovementType(documentType, item.SerialNumberType.MovementType) == true)
                                {
                                    return Validate(bodys, documentType) ? false : true;
                                }
                            }
                        }
                    }
                }
                else if (documentType.SerialNumbersRequest == ExtraInfoRequestType.Detail)
                {
                     return Validate(bodys, documentType) ? false : true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tells whether a batch or serial movement type applies to the document's stock direction.
        /// Documents with no stock flow, or with StockBehaviour 1, never match. EntryAndExit
        /// matches any document that has a flow; otherwise the directions must agree. For example,
        /// StockFlow ingoing with Entry gives true, while ingoing with Exit falls through to false.
        /// </summary>
        private bool CheckItemMovementType(XConfigDocumentsTypesBE documentType, ItemMovementType movType)
        {
            if(documentType.StockFlow == (int)StockFlow.none)
            {
                return false;  
            }
            if(documentType.StockBehaviour == 1)
            {
                return false;
            }
            if(movType == ItemMovementType.EntryAndExit)
            {
                return true;
            }
            if(documentType.StockFlow == (int)StockFlow.ingoing && movType == ItemMovementType.Entry)
            {
                return true;
            }
            if (documentType.StockFlow == (int)StockFlow.outgoing && movType == ItemMovementType.Exit)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// The serial checks run first, and the batch checks run only if they pass, because
        /// &amp;&amp; short-circuits; the error details from both are discarded.
        /// </summary>
        private bool Validate(List<DocumentBodyBE> bodys, XConfigDocumentsTypesBE documentType)
        {
            return ValidateItemSerialNumbers(bodys,documentType) && ValidateItemBatch(bodys, documentType); 
        }

        /// <summary>
        /// Verify if all item body have serial number associated and don't repete same serial number in others document body.
        /// Verify if serial number already exists in systems
        /// </summary>
        private bool ValidateItemSerialNumbers(List<DocumentBodyBE> bodys, XConfigDocumentsTypesBE documentType)
        {
            Tuple<string, string> errors;
            return ValidateItemSerialNumbers(bodys,documentType, out errors);
        }


        /// <summary>
        /// Checks every body whose item has a serial type and stops at the first problem, returning
        /// false with bodyErrors set to a key and a translated message. The key is the body Guid, a
        /// dot, the serial's index, an underscore and the identifier number: for body G, its third
        /// serial and identifier 2, the key is "G.2_2". Each serial must have its required
        /// identifiers filled and must not clash with serials held for other bodies, with stored
        /// serials if it is new, or with another serial in this document. A serial-typed body whose
        /// ListItemSerialNumber is null fails with bodyErrors left null.
        /// </summary>
        public bool ValidateItemSerialNumbers(List<DocumentBodyBE> bodys, XConfigDocumentsTypesBE documentType, out Tuple<string,string> bodyErrors)
        {
            bodyErrors = null;

            // With serial requests set to None every document passes, whatever its items.
            if (documentType.SerialNumbersRequest == ExtraInfoRequestType.None)
            {
                return true;
            }

            // Uses the injected context when one is present, so existence checks read through the
            // same context as the caller.
            ItemSerialNumberProvider provider = _context == null ? new ItemSerialNumberProvider() : new ItemSerialNumberProvider(_context);
            for (int i = 0; i < bodys.Count; i++)
            {
                ItemBE item = null;
                // Bodies whose item is unknown or has no serial type are not checked at all.
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(bodys[i].ItemKeyId, out item) == true && item.SerialNumberType != null)
                {
                    
                    if (bodys[i].ListItemSerialNumber != null)
                    {
                        for (int j = 0; j < bodys[i].ListItemSerialNumber.Count; j++)
                        {
                            // Identifier1 is always required; Identifier2 and Identifier3 are
                            // required only when the serial's type says it uses them.
                            if (string.IsNullOrEmpty(bodys[i].ListItemSerialNumber[j].Identifier1))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "1", Language.Translate(39682));
                                return false;
                            }
                            if(bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier2 && string.IsNullOrEmpty(bodys[i].ListItemSerialNumber[j].Identifier2))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "2", Language.Translate(39682));
                                return false;
                            }
                            if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier3 && string.IsNullOrEmpty(bodys[i].ListItemSerialNumber[j].Identifier3))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "3", Language.Translate(39682));
                                return false;
                            }
                            // Compares against serials already held for other bodies; the entry
                            // keyed by this body's own Guid is skipped so that a body does not
                            // clash with itself. These comparisons ignore case.
                            foreach (KeyValuePair<Guid, List<ItemSerialNumber>> serial in GlobalVars.GlobalDictionaryItemSerialNumbers)
                            {
                                if (serial.Key == bodys[i].Guid)
                                {
                                    continue;
                                }
                                foreach (ItemSerialNumber s in serial.Value)
                                {
                                    if (s.SerialNumberType.Id == bodys[i].ListItemSerialNumber[j].SerialNumberType.Id)
                                    {
                                        // When the type marks the identifier as global, a clash
                                        // needs both the same item and the same value; otherwise
                                        // the same value on any item of this serial type is a
                                        // clash.
                                        if (bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier1IsGlobal == true)
                                        {
                                            if (s.ItemKeyId == bodys[i].ListItemSerialNumber[j].ItemKeyId && s.Identifier1.Equals(bodys[i].ListItemSerialNumber[j].Identifier1, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "1", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (s.Identifier1.Equals(bodys[i].ListItemSerialNumber[j].Identifier1, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "1", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                    }

                                    // Identifiers 2 and 3 are compared only when the serial type
                                    // uses them and the stored serial has the same type Id.
                                    if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier2 && s.SerialNumberType.Id == bodys[i].ListItemSerialNumber[j].SerialNumberType.Id)
                                    {
                                        if (bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier2IsGlobal == true)
                                        {
                                            if (s.ItemKeyId == bodys[i].ListItemSerialNumber[j].ItemKeyId && s.Identifier2.Equals(bodys[i].ListItemSerialNumber[j].Identifier2, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "2", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (s.Identifier2.Equals(bodys[i].ListItemSerialNumber[j].Identifier2, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "2", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                    }

                                    if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier3 && s.SerialNumberType.Id == bodys[i].ListItemSerialNumber[j].SerialNumberType.Id)
                                    {
                                        if (bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier3IsGlobal == true)
                                        {
                                            if (s.ItemKeyId == bodys[i].ListItemSerialNumber[j].ItemKeyId && s.Identifier3.Equals(bodys[i].ListItemSerialNumber[j].Identifier3, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "3", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (s.Identifier3.Equals(bodys[i].ListItemSerialNumber[j].Identifier3, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "3", Language.Translate(39680));
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }



                            // Only serials flagged IsNew are looked up through the provider, so
                            // serials that are already stored are not reported against themselves.
                            // The second argument is the number of the identifier being checked.
                            if (bodys[i].ListItemSerialNumber[j].IsNew == true && provider.VerifyIfExist(bodys[i].ListItemSerialNumber[j].Identifier1, 1, bodys[i].ItemKeyId, bodys[i].ListItemSerialNumber[j].SerialNumberType.Id, bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier1IsGlobal))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "1", Language.Translate(39680));
                                return false;
                            }
                            if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier2 && bodys[i].ListItemSerialNumber[j].IsNew == true && provider.VerifyIfExist(bodys[i].ListItemSerialNumber[j].Identifier2, 2, bodys[i].ItemKeyId, bodys[i].ListItemSerialNumber[j].SerialNumberType.Id, bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier1IsGlobal))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "2", Language.Translate(39680));
                                return false;
                            }
                            if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier3 && bodys[i].ListItemSerialNumber[j].IsNew == true && provider.VerifyIfExist(bodys[i].ListItemSerialNumber[j].Identifier3, 3, bodys[i].ItemKeyId, bodys[i].ListItemSerialNumber[j].SerialNumberType.Id, bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier1IsGlobal))
                            {
                                bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + j + "_" + "3", Language.Translate(39680));
                                return false;
                            }

                            //verificações de identificadores repetidos no actual documento
                            try
                            {
                                // Collects every other serial in this document, across all bodies,
                                // whose identifier equals the current one. Unlike the dictionary
                                // check above, these comparisons are case-sensitive and skip empty
                                // identifiers.
                                List<Tuple<string, int, int>> codesRepetidos = new List<Tuple<string, int, int>>();
                                bodys.Where(x => x.ListItemSerialNumber != null).Select(x => x.ListItemSerialNumber).ToList().ForEach(o => 
                                {
                                    // Position of the serial inside its own body's list; it
                                    // restarts for each body and becomes the index in the error
                                    // key.
                                    int serialNumberBodyIndex = -1;
                                    foreach (ItemSerialNumber serial in o)
                                    {
                                        serialNumberBodyIndex++;
                                        // The serial being validated is found by Guid and skipped,
                                        // so it is not counted as its own repeat.
                                        if (serial.Guid == bodys[i].ListItemSerialNumber[j].Guid)
                                        {
                                            continue;
                                        }

                                        if (string.IsNullOrEmpty(serial.Identifier1) == false && bodys[i].ListItemSerialNumber[j].SerialNumberType.Id == serial.SerialNumberType.Id)
                                        {
                                            if(bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier1IsGlobal == true)
                                            {
                                                if(serial.ItemKeyId == bodys[i].ListItemSerialNumber[j].ItemKeyId && serial.Identifier1.Equals(bodys[i].ListItemSerialNumber[j].Identifier1))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier1, serialNumberBodyIndex, 1));
                                                }
                                            }
                                            else
                                            {
                                                if (serial.Identifier1.Equals(bodys[i].ListItemSerialNumber[j].Identifier1))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier1, serialNumberBodyIndex, 1));
                                                }
                                            }
                                        }

                                        if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier2 && string.IsNullOrEmpty(serial.Identifier2) == false && bodys[i].ListItemSerialNumber[j].SerialNumberType.Id == serial.SerialNumberType.Id)
                                        {
                                            if (bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier2IsGlobal == true)
                                            {
                                                if (serial.ItemKeyId == bodys[i].ListItemSerialNumber[j].ItemKeyId && serial.Identifier2.Equals(bodys[i].ListItemSerialNumber[j].Identifier2))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier2, serialNumberBodyIndex, 2));
                                                }
                                            }
                                            else
                                            {
                                                if (serial.Identifier2.Equals(bodys[i].ListItemSerialNumber[j].Identifier2))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier2, serialNumberBodyIndex, 2));
                                                }
                                            }
                                        }

                                        if (bodys[i].ListItemSerialNumber[j].SerialNumberType.UseIdentifier3 && string.IsNullOrEmpty(serial.Identifier3) == false && bodys[i].ListItemSerialNumber[j].SerialNumberType.Id == serial.SerialNumberType.Id)
                                        {
                                            if(bodys[i].ListItemSerialNumber[j].SerialNumberType.Identifier3IsGlobal == true)
                                            {
                                                if(serial.ItemKeyId ==  bodys[i].ListItemSerialNumber[j].ItemKeyId && serial.Identifier3.Equals(bodys[i].ListItemSerialNumber[j].Identifier3))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier3, serialNumberBodyIndex, 3));
                                                }
                                            }
                                            else
                                            {
                                                if (serial.Identifier3.Equals(bodys[i].ListItemSerialNumber[j].Identifier3))
                                                {
                                                    codesRepetidos.Add(new Tuple<string, int, int>(serial.Identifier3, serialNumberBodyIndex, 3));
                                                }
                                            }
                                        }
                                    }
                                });

                                // Only the first repeat found is reported; its index is joined
                                // with the current body's Guid even when the repeat sits in
                                // another body's list.
                                if (codesRepetidos.Count > 0)
                                {
                                    bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString() + "." + codesRepetidos[0].Item2 + "_" + codesRepetidos[0].Item3, Language.Translate(39676));
                                    return false;
                                }
                            }
                            catch(Exception ex)
                            {
                                // Any exception during the repeat scan is written to the console
                                // and the scan's result is dropped, so validation moves on to the
                                // next serial.
                                Console.WriteLine(ex);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Runs the same checks as the overload below and discards the error details.
        /// </summary>
        public bool ValidateItemBatch(List<DocumentBodyBE> bodys, XConfigDocumentsTypesBE documentType)
        {

            Tuple<string, string> errors;
            return ValidateItemBatch(bodys, documentType, out errors);
        }
        /// <summary>
        /// Rules:
        /// The item with batch type need to be associated with one batch
        /// </summary>
        public bool ValidateItemBatch(List<DocumentBodyBE> bodys, XConfigDocumentsTypesBE documentType, out Tuple<string,string> bodyErrors)
        {
            // Every body whose item has a batch type must carry an ItemBatch with both KeyId and
            // ItemKeyId filled. The first failure returns false with the body Guid alone as the
            // error key, with no serial index. Unknown items and items without a batch type pass,
            // and a BatchesRequest of None passes everything.
            bodyErrors = null;

            if(documentType.BatchesRequest == ExtraInfoRequestType.None)
            {
                return true;
            }


            ItemBE item = null;
            for (int i = 0; i < bodys.Count; i++)
            {
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(bodys[i].ItemKeyId, out item) == true && item.BatchType != null)
                {
                    if (bodys[i].ItemBatch == null)
                    {
                        bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString(), Language.Translate(39682));
                        return false;
                    }
                    if(string.IsNullOrEmpty(bodys[i].ItemBatch.KeyId))
                    {
                        bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString(), Language.Translate(39682));
                        return false;
                    }
                    if (string.IsNullOrEmpty(bodys[i].ItemBatch.ItemKeyId))
                    {
                        // Unlike the other errors, this message is a fixed string that is not
                        // translated.
                        bodyErrors = new Tuple<string, string>(bodys[i].Guid.ToString(), "Empty Item KeyId");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when any body whose item has attributes carries no attribute values, or a
        /// different number of them than the item defines. For example, an item with 3 attributes
        /// and a body with 2 fails. Items are found by a linear search of GlobalListItemBE; bodies
        /// whose item is not found pass, and an empty list returns true.
        /// </summary>
        public bool ValidateAttributes(List<DocumentBodyBE> bodys)
        {
           foreach(DocumentBodyBE body in bodys)
            {
                ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == body.ItemKeyId);

                if(item != null && item.AttributeInfo.HasAttributes == true)
                {
                    if (body.AttributesInfo == null || body.AttributesInfo.Attributes == null || body.AttributesInfo.Attributes.Count == 0)
                    {
                        return false;
                    }
                    else if(item.AttributeInfo.Attributes.Count != body.AttributesInfo.Attributes.Count)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
