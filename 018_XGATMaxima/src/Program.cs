/*
 * Runs one scale operation per process. args[0] is decoded to a JSON string holding a request file
 * path, and that file holds an encoded JSON ScaleMessage whose ScaleFunction.Id picks one handler.
 * Each handler stores a fresh ScaleResponse in the static field and builds a MaximaManager from
 * the message's configuration. It deserializes any Parameters entries into entities, then records
 * the manager's code and, for reads, the serialized result. Main then overwrites the same request
 * file with the encoded JSON response and writes True to standard output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Business.Maxima;
using RalnoRa.Utils;
using MaximaManager = RalnoRa.Scales.MaximaManager;

namespace XGATMaxima
{
    class Program
    {
        /// <summary>
        /// Set in Main before dispatch; every handler reads the configuration and parameters from
        /// it.
        /// </summary>
        private static ScaleMessage _scalesMessage;
        /// <summary>
        /// Written by one handler or by Main's error paths. It stays null when the Id matches no
        /// case, and then JsonConvert writes the text null into the file.
        /// </summary>
        private static ScaleResponse _scaleResponse;

        static void Main(string[] args)
        {
            string filePath = "";

            try
            {
                // An empty args array throws here; the catch turns that into -2, but filePath is
                // still empty, so no response is written.
                if (args[0] != null)
                {                    
                    // args[0] must decode to a JSON string literal, quotes included, rather than
                    // to a bare path, because it is passed through DeserializeObject<string>.
                    filePath = JsonConvert.DeserializeObject<string>(args[0].FromBase64());

                    // The response later overwrites this same path, so request and response share
                    // one file.
                    string file64 = File.ReadAllText(filePath);
                    _scalesMessage = JsonConvert.DeserializeObject<ScaleMessage>(file64.FromBase64());
                    if (_scalesMessage != null)
                    {
                        switch (_scalesMessage.ScaleFunction.Id)
                        {
                            case RalnoRa.Utils.ScaleFunctionId.TestConnection:
                                TestConnection();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.LoadHeaders:
                                LoadHeaders();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.LoadAdvertising:
                                LoadAdvertising();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveHeaders:
                                SaveHeaders();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveAdvertising:
                                SaveAdvertising();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SavePLU:
                                SavePLU();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveFamilies:
                                SaveFamilies();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SavePLUKey:
                                SavePLUKeys();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveTaxGroup:
                                SaveTaxGroups();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveBarcode:
                                SaveBarcodes();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.SaveSalesman:
                                SaveSalesman();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.ReadTickets:
                                ReadTickets();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.Reset:
                                Reset();
                                break;
                            case RalnoRa.Utils.ScaleFunctionId.ReadFromDisplay:
                                ReadFromDisplay();
                                break;
                        }
                    }
                    else
                    {
                        // -2 is the code used for every failure detected before or around
                        // dispatch.
                        _scaleResponse = new ScaleResponse();
                        _scaleResponse.ReturnValue = -2;
                    }
                }
                else
                {
                    _scaleResponse = new ScaleResponse();
                    _scaleResponse.ReturnValue = -2;
                }
            }
            catch (Exception ex)
            {
                
                // Keeps only the exception message, in a fixed-name file in the temp folder,
                // replacing its earlier content.
                System.IO.File.WriteAllText(Path.Combine(Path.GetTempPath(), "CommunicationRubyMaxima.txt"), ex.Message);
                _scaleResponse = new ScaleResponse();
                _scaleResponse.ReturnValue = -2;
            }

            // If args[0] failed to decode, filePath is empty and the process ends with no output
            // and no file. Any failure after the path is known still writes a response carrying
            // -2.
            if(!string.IsNullOrEmpty(filePath))
            {
                System.IO.File.WriteAllText(filePath, JsonConvert.SerializeObject(_scaleResponse).ToBase64());
                Console.Write("True");    
            }
        }

        /// <summary>
        /// Uses ReadDisplay only for its code and discards the display, so ReturnValue is 0 only
        /// when Init and Displayr both returned 0.
        /// </summary>
        private static void TestConnection()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                int returnValue = 0;
                MaximaDisplay display = maximaManager.ReadDisplay(out returnValue);
                _scaleResponse.ReturnValue = returnValue;
            }
            catch (Exception)
            {
                // The response exists before anything here can throw, so this assignment reaches a
                // real object; the exception text itself is not kept.
                _scaleResponse.ReturnMessage = "Error on connection.";
            }
        }

        /// <summary>
        /// ReturnData stays unset when GetHeader returned null after a parse failure. An unparsed
        /// header from a gateway error is still serialized, alongside the nonzero ReturnValue.
        /// </summary>
        private static void LoadHeaders()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                int returnValue = 0;
                MaximaHeader header = maximaManager.GetHeader(out returnValue);
                _scaleResponse.ReturnValue = returnValue;
                if (header != null)
                    _scaleResponse.ReturnData = JsonConvert.SerializeObject(header);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Follows the LoadHeaders pattern for the advertising block.
        /// </summary>
        private static void LoadAdvertising()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                int returnValue = 0;
                MaximaAdvertising advertising = maximaManager.GetAdvertising(out returnValue);
                _scaleResponse.ReturnValue = returnValue;
                if (advertising != null)
                    _scaleResponse.ReturnData = JsonConvert.SerializeObject(advertising);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        private static void SaveHeaders()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                // Only the first parameter is used; an empty Parameters list throws before
                // SetHeader runs, and the message lands in ReturnMessage.
                MaximaHeader header = JsonConvert.DeserializeObject<MaximaHeader>(_scalesMessage.ScaleFunction.Parameters[0]);
                    
                _scaleResponse.ReturnValue = maximaManager.SetHeader(header);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        private static void SaveAdvertising()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                MaximaAdvertising advertising = JsonConvert.DeserializeObject<MaximaAdvertising>(_scalesMessage.ScaleFunction.Parameters[0]);

                _scaleResponse.ReturnValue = maximaManager.SetAdvertising(advertising);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Each Parameters entry is one JSON-encoded MaximaPLU, and the full list goes to SetPLUS
        /// so all of them share one gateway call and one range.
        /// </summary>
        private static void SavePLU()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaPLU> plus = new List<MaximaPLU>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count;i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaPLU plu = JsonConvert.DeserializeObject<MaximaPLU>(item);
                    plus.Add(plu);
                }

                _scaleResponse.ReturnValue = maximaManager.SetPLUS(plus); // Save         
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Same deserialize-then-send pattern as SavePLU, with the range taken from the family
        /// numbers.
        /// </summary>
        private static void SaveFamilies()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaFamily> families = new List<MaximaFamily>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count; i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaFamily family = JsonConvert.DeserializeObject<MaximaFamily>(item);
                    families.Add(family);
                }

                _scaleResponse.ReturnValue = maximaManager.SetItemFamilies(families); // Save     

            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Drops keys of 0 or below and shifts the rest down by one before sending, so caller key 1
        /// is stored as 0 and key 12 as 11. A non-numeric Key throws FormatException and aborts the
        /// whole save.
        /// </summary>
        private static void SavePLUKeys()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaPLUKey> plukeys = new List<MaximaPLUKey>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count; i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaPLUKey plukey = JsonConvert.DeserializeObject<MaximaPLUKey>(item);

                    int key = Convert.ToInt32(plukey.Key);
                    if (key > 0)
                    {
                        key--;
                        plukey.Key = key.ToString();
                        plukeys.Add(plukey);
                    }
                }

                _scaleResponse.ReturnValue = maximaManager.SetPLUKeys(plukeys); // Save     

            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Same deserialize-then-send pattern, one JSON MaximaTaxGroup per parameter.
        /// </summary>
        private static void SaveTaxGroups()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaTaxGroup> taxGroups = new List<MaximaTaxGroup>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count; i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaTaxGroup taxGroup = JsonConvert.DeserializeObject<MaximaTaxGroup>(item);
                    taxGroups.Add(taxGroup);
                }

                _scaleResponse.ReturnValue = maximaManager.SetTaxGroups(taxGroups); // Save         
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Same pattern for barcodes; the whole list goes out in one cbw payload.
        /// </summary>
        private static void SaveBarcodes()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaBarcode> barcodes = new List<MaximaBarcode>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count; i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaBarcode barcode = JsonConvert.DeserializeObject<MaximaBarcode>(item);
                    barcodes.Add(barcode);
                }

                _scaleResponse.ReturnValue = maximaManager.SetBarcodes(barcodes); // Save        
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Same pattern for salesmen, sent in one vnw payload.
        /// </summary>
        private static void SaveSalesman()
        {
            try
            {

                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                List<MaximaSalesman> salesmen = new List<MaximaSalesman>();

                for (int i = 0; i < _scalesMessage.ScaleFunction.Parameters.Count; i++)
                {
                    string item = _scalesMessage.ScaleFunction.Parameters[i];
                    MaximaSalesman salesman = JsonConvert.DeserializeObject<MaximaSalesman>(item);
                    salesmen.Add(salesman);

                }

                _scaleResponse.ReturnValue = maximaManager.SetSalesman(salesmen); // Save     
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// GetTickets never returns null, so ReturnData is always set, at least to an empty JSON
        /// array. ReturnValue is the last gateway code: 8 when the read loop ended on it with no
        /// clear, or the clear call's code when DeleteReadTickets is set.
        /// </summary>
        private static void ReadTickets()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);
               
                int returnValue = 0;
                List<MaximaTicket> tickets = maximaManager.GetTickets(out returnValue);
                _scaleResponse.ReturnValue = returnValue;
                if (tickets != null)
                    _scaleResponse.ReturnData = JsonConvert.SerializeObject(tickets);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Stores the manager's Reset code directly, with no data.
        /// </summary>
        private static void Reset()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                _scaleResponse.ReturnValue = maximaManager.Reset();
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Unlike TestConnection, this serializes the parsed display into ReturnData whenever
        /// parsing succeeded.
        /// </summary>
        private static void ReadFromDisplay()
        {
            try
            {
                _scaleResponse = new ScaleResponse();
                MaximaManager maximaManager = new MaximaManager(_scalesMessage.ScalesConfiguration);

                int returnValue = 0;
                MaximaDisplay display = maximaManager.ReadDisplay(out returnValue);
                _scaleResponse.ReturnValue = returnValue;
                if (display != null)
                    _scaleResponse.ReturnData = JsonConvert.SerializeObject(display);
            }
            catch (Exception ex)
            {
                _scaleResponse.ReturnMessage = "Exception: " + ex.Message;
            }
        }
    }
}
