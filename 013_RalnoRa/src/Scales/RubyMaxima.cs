/*
 * Scale driver exposed through MEF under the id "RubyMaxima", which reads tickets, reads the
 * weight and resets Ruby Maxima scales. InitDriver must run first: it fills a per-scale
 * ScaleConfiguration cache from the config provider for every scale registered with this driver
 * id, and it builds the list of scale functions. Every other entry point looks up that cache by
 * scale Guid and returns an unsuccessful or empty result for unknown scales. Config hands a copy
 * of the settings to a global request hook, and it persists and caches the result only when the
 * hook reports it handled them. ParseBarcode decodes ticket ids from barcode positions.
 * ReadAllTickets, ReadWeight and Reset each build a fresh MaximaManager from the cached settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using static RalnoRa.Utils.Localization;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Scales
{
    [Export(typeof(IScaleDriver))]
    [ExportMetadata("DriverId", "RubyMaxima")]
    [ExportMetadata("DriverName", "Ruby Maxima")]
    public class RubyMaxima : IScaleDriver, IScaleReadWeightDriver, IScaleResetDriver
    {
        /// <summary>
        /// Persists GenericScaleSettings rows. It is shared by Config when saving and by
        /// LoadScalesSettings when loading.
        /// </summary>
        ConfigProvider _configProvider = new ConfigProvider();
        /// <summary>
        /// Stays null until FillScaleFunctions runs during InitDriver.
        /// </summary>
        List<IScaleFunction> _scaleFunctions;
        /// <summary>
        /// Cache of parsed settings per scale Guid. LoadScalesSettings replaces it wholesale, and
        /// Config adds or overwrites single entries.
        /// </summary>
        Dictionary<Guid, ScaleConfiguration> _scalesSettings = new Dictionary<Guid, ScaleConfiguration>();

        #region public fields
        public string Description { get { return Language.Translate(45631) + ", Ruby Maxima"; } }
        public bool UseExternalExecution { get { return true; } }
        public List<IScaleFunction> ScaleFunctions { get { return _scaleFunctions; } }
        public Dictionary<Guid, ScaleConfiguration> ScalesSettings { get { return _scalesSettings; } }
        #endregion

        #region constructor
        public RubyMaxima() { }
        #endregion

        #region public methods
        /// <summary>
        /// Configuration
        /// </summary>
        public FunctionResponse Config(Guid scaleGuid)
        {
            //definimos respuesta
            FunctionResponse response = new FunctionResponse();

            //cargamos configuración
            ScaleConfiguration settings = new ScaleConfiguration();

            // The serialize/deserialize round trip gives the hook a separate object. Edits made by
            // a handler that does not set Handled therefore never reach the cached entry.
            if (_scalesSettings.ContainsKey(scaleGuid))
            {
                string data = _scalesSettings[scaleGuid].Serialize();
                settings.Deserialize(data);
            }

            //creamos el objeto genérico de settings
            GenericScaleSettings gSettings = new GenericScaleSettings();
            gSettings.IdDriver = "RubyMaxima";
            gSettings.ScaleGuid = scaleGuid;

            //ejecutamos GlobalVars.OnRubyMaximaConfigRequest pasando los settings que ya tenemos
            RubyMaximaConfigEventArgs e = new RubyMaximaConfigEventArgs()
            {
                Settings = settings,
                GenericScaleSettings = gSettings
            };
            // After this call returns, e.Handled and e.Settings carry the handler's answer. If
            // nothing sets Handled, nothing is saved and Success is false.
            GlobalVars.OnRubyMaximaConfigRequest(this, e);

            // The handler may replace Settings with another object. Whatever it leaves there is
            // serialized into gSettings.Data, saved, and becomes the cached entry.
            if (e.Handled)
            {
                //modificamos settings
                settings = e.Settings;

                //serializamos settings a gSettings.Data
                gSettings.Data = settings.Serialize();

                //guardamos gSettings en la BBDD
                _configProvider.Save(gSettings);

                //guardamos en los settings de la clase
                if (_scalesSettings.ContainsKey(scaleGuid))
                {
                    _scalesSettings[scaleGuid] = settings;
                }
                else
                {
                    _scalesSettings.Add(scaleGuid, settings);
                }
            }

            response.Success = e.Handled;

            return response;
        }

        /// <summary>
        /// Parsea el código de barras obtenido y obtiene los datos del ticket.
        /// </summary>
        public FunctionResponse<ScaleTicketId> ParseBarcode(Guid scaleGuid, string barcode)
        {
            //definimos respuesta
            FunctionResponse<ScaleTicketId> response = new FunctionResponse<ScaleTicketId>();
            response.Success = false;

            ScaleTicketId ticketId = new ScaleTicketId();

            //cargamos configuración

            ScaleConfiguration settings = new ScaleConfiguration();

            // Scales that are not in the cache get Success false with no ResponseData.
            if (_scalesSettings.ContainsKey(scaleGuid))
            {
                settings = _scalesSettings[scaleGuid];
            }
            else
            {
                return response;
            }


            // Only barcodes that begin with "299" and are longer than 12 characters are decoded.
            // Any other barcode returns Success false.
            if (barcode.StartsWith("299") && barcode.Length > 12)
            {
                char startSceneA = 'A';
                char startSceneB = 'B';
                char startSceneE = 'E';
                int beginPos;
                int endPos;

                //cargamos datos generales del ticket

                ticketId.ScaleGuid = scaleGuid;
                // These defaults survive when the format has no matching letter: Terminal stays
                // -1, and Section and TicketNumber stay 0.
                ticketId.Terminal = -1;
                ticketId.Section = 0;
                ticketId.TicketNumber = 0;

                // IniFile.TerminalConfiguration has to be loaded before this runs, because IdShop
                // is read from it.
                ticketId.IdShop = IniFile.TerminalConfiguration.IdShop;

                //rellenamos terminal
                string barcodeFormat = settings.BarcodeFormat;
                // Each field covers the span from the first to the last occurrence of its letter
                // in BarcodeFormat, including any characters in between. For example, with format
                // "299AABBBEEEEC" and barcode "2990112345678", 'A' covers positions 3–4 and gives
                // "01", so Terminal is 1. 'B' covers positions 5–7 and gives Section 123. 'E'
                // covers positions 8–11 and gives TicketNumber 4567.
                beginPos = barcodeFormat.IndexOf(startSceneA);
                endPos = barcodeFormat.LastIndexOf(startSceneA);
                if (beginPos > -1 && endPos > -1)
                {
                    ticketId.Terminal = Convert.ToInt32(barcode.Substring(beginPos, endPos - beginPos + 1));
                }


                //rellenamos sección (departamento)
                beginPos = barcodeFormat.IndexOf(startSceneB);
                endPos = barcodeFormat.LastIndexOf(startSceneB);
                if (beginPos > -1 && endPos > -1)
                {
                    ticketId.Section = Convert.ToInt32(barcode.Substring(beginPos, endPos - beginPos + 1));
                }


                //rellenamos ticketNumber
                beginPos = barcodeFormat.IndexOf(startSceneE);
                endPos = barcodeFormat.LastIndexOf(startSceneE);
                if (beginPos > -1 && endPos > -1)
                {
                    ticketId.TicketNumber = Convert.ToInt32(barcode.Substring(beginPos, endPos - beginPos + 1));
                }

                response.ResponseData = ticketId;
                response.Success = true;
            }

            return response;
        }

        /// <summary>
        /// Lee todos los tickets de la balanza
        /// </summary>
        public List<ScaleTicket> ReadAllTickets(Guid scaleGuid)
        {
            // Returns an empty list for unknown scales. When an exception occurs, it is logged and
            // the tickets already converted before it are still returned.
            List<ScaleTicket> tickets = new List<ScaleTicket>();

            ScaleConfiguration settings = new ScaleConfiguration();

            if (_scalesSettings.ContainsKey(scaleGuid))
            {
                settings = _scalesSettings[scaleGuid];
            }
            else
            {
                return tickets;
            }

            try
            {
                MaximaManager manager = new MaximaManager(settings);

                List<MaximaTicket> maximaTickets = new List<MaximaTicket>();

                int status = 0;

                maximaTickets = manager.GetTickets(out status);

                // Each MaximaTicket becomes a new ScaleTicket with fresh Guids, Processed set to
                // false and Terminal 0. Its details are copied over field by field.
                if (maximaTickets != null && maximaTickets.Count > 0)
                {
                    ScaleTicket ticket = new ScaleTicket();
                    ScaleTicketDetail detail = new ScaleTicketDetail();

                    foreach (MaximaTicket maximaTicket in maximaTickets)
                    {
                        ticket = new ScaleTicket();
                        ticket.Guid = Guid.NewGuid();
                        ticket.Processed = false;
                        ticket.Id = new ScaleTicketId();
                        ticket.Id.Type = maximaTicket.Header.Destiny;
                        ticket.Id.ScaleGuid = scaleGuid;
                        ticket.Id.Terminal = 0;
                        ticket.Id.Section = maximaTicket.Header.Section;
                        ticket.Id.IdShop = IniFile.TerminalConfiguration.IdShop;
                        ticket.Id.TicketNumber = maximaTicket.Header.CorrelativeNumber;
                        // The header salesman value is shifted by one, so 0 becomes 1.
                        ticket.SalesmanId = maximaTicket.Header.Salesman + 1;

                        //fecha/hora
                        string auxDateTime = maximaTicket.Header.Hour.ToString("00")
                             + maximaTicket.Header.Minutes.ToString("00")
                             + maximaTicket.Header.Day.ToString("00")
                             + maximaTicket.Header.Month.ToString("00")
                             + maximaTicket.Header.Year.ToString("00");

                        ticket.IssueDate = DateTime.ParseExact(auxDateTime, "HHmmddMMyy", CultureInfo.InvariantCulture);

                        ticket.Details = new List<ScaleTicketDetail>();

                        foreach (MaximaTicketDetail maximaTicketDetail in maximaTicket.Details)
                        {
                            detail = new ScaleTicketDetail();
                            detail.Guid = Guid.NewGuid();

                            detail.Plu = maximaTicketDetail.Plu;
                            detail.Price = maximaTicketDetail.Price;
                            detail.Weight = maximaTicketDetail.Weight;

                            ticket.Details.Add(detail);
                        }

                        tickets.Add(ticket);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }

            return tickets;
        }

        public void InitDriver()
        {
            // The settings cache is loaded before the functions list is filled. Both are rebuilt
            // on every call.
            LoadScalesSettings();
            FillScaleFunctions();
        }
        #endregion

        #region public methods IScaleReadWeightDriver
        public FunctionResponse<String> ReadWeight(Guid scaleGuid)
        {
            FunctionResponse<String> response = new FunctionResponse<String>();
            response.Success = false;

            ScaleConfiguration settings = new ScaleConfiguration();

            // Unknown scales return Success false. A null display reading also leaves Success
            // false, and exceptions are logged rather than reported in the response.
            if (_scalesSettings.ContainsKey(scaleGuid))
            {
                settings = _scalesSettings[scaleGuid];
            }
            else
            {
                return response;
            }

            try
            {
                MaximaManager manager = new MaximaManager(settings);

                int status = 0;

                MaximaDisplay maximaDisplay = manager.ReadDisplay(out status);

                if (maximaDisplay != null)
                {
                    response.ResponseData = maximaDisplay.Weight.ToString();
                    response.Success = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }

            return response;
        }
        #endregion

        #region public methods IScaleResetDriver
        public FunctionResponse Reset(Guid scaleGuid)
        {
            FunctionResponse response = new FunctionResponse();
            response.Success = false;

            ScaleConfiguration settings = new ScaleConfiguration();

            // Unlike the other entry points, Reset reports failures through AppendError. An
            // unknown scale gets a translated message, and a thrown exception gets its own
            // message.
            if (ScalesSettings != null && ScalesSettings.ContainsKey(scaleGuid))
            {
                settings = ScalesSettings[scaleGuid];
            }
            else
            {
                response.AppendError(Language.Translate(45627));//Datos de báscula incorrectos 
                return response;
            }

            // The manager is constructed outside the try block, so exceptions from its constructor
            // propagate to the caller instead of becoming response errors.
            MaximaManager manager = new MaximaManager(settings);
            int status = 0;
            try
            {
                status = manager.Reset();
            }
            catch (Exception ex)
            {
                response.AppendError(ex.Message);
                return response;
            }

            // The status code returned by Reset is interpreted by HandleResponse, and its verdict
            // becomes the response's Success.
            if (manager.HandleResponse(status))
            {
                response.Success = true;
            }
            else
            {
                response.Success = false;
            }

            return response;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Carga los datos de configuración para cada balanza (en la BBDD)
        /// </summary>
        private void LoadScalesSettings()
        {
            // The cache is rebuilt from scratch on every call. Scales whose stored configuration
            // Get cannot find are left out, so the other methods treat them as unknown.
            _scalesSettings = new Dictionary<Guid, ScaleConfiguration>();

            //cargamos todas las balanzas de este Driver

            GenericScaleSettings gSettings;

            ScaleConfiguration settings = new ScaleConfiguration();

            // Only entries whose IdDriver is "RubyMaxima" are loaded. The same ScaleGuid
            // registered twice would make Add throw.
            foreach (ScaleDriverConfig scaleDriverSettings in GenericScaleManager.Scales)
            {
                if (scaleDriverSettings.IdDriver == "RubyMaxima")
                {
                    gSettings = new GenericScaleSettings();
                    gSettings.IdDriver = "RubyMaxima";
                    gSettings.ScaleGuid = scaleDriverSettings.ScaleGuid;

                    // When Get returns true, gSettings.Data is read back and deserialized into a
                    // new ScaleConfiguration for that scale.
                    if (_configProvider.Get(gSettings))
                    {
                        settings = new ScaleConfiguration();

                        settings.Deserialize(gSettings.Data);

                        _scalesSettings.Add(scaleDriverSettings.ScaleGuid, settings);
                    }
                }
            }
        }

        private void FillScaleFunctions()
        {
            // Five functions are registered in a fixed order, and the list is recreated on each
            // call.
            _scaleFunctions = new List<IScaleFunction>();

            MaximaTestConnectionFunction testConnectionFunction = new MaximaTestConnectionFunction();
            _scaleFunctions.Add(testConnectionFunction);

            MaximaCommunicateAllFunction communicateAllFunction = new MaximaCommunicateAllFunction();
            _scaleFunctions.Add(communicateAllFunction);

            MaximaGetHeaderAndFooterFunction getHeaderAndFooterFunction = new MaximaGetHeaderAndFooterFunction();
            _scaleFunctions.Add(getHeaderAndFooterFunction);

            MaximaGetAdvertisingFunction getAdvertisingFunction = new MaximaGetAdvertisingFunction();
            _scaleFunctions.Add(getAdvertisingFunction);

            MaximaCommunicateFunction communicateFunction = new MaximaCommunicateFunction();
            _scaleFunctions.Add(communicateFunction);
        }
        #endregion
    }

    #region RubyMaximaConfigEventArgs

    /// <summary>
    /// Carries the settings in both directions between Config and the request hook. The handler
    /// sets Handled and may replace Settings.
    /// </summary>
    public class RubyMaximaConfigEventArgs : EventArgs
    {
        private ScaleConfiguration _settings;
        private GenericScaleSettings _genericSettings;

        #region constructor

        /// <summary>
        /// Null arguments leave the matching field null. Config itself uses the parameterless form
        /// and sets the values through the property setters.
        /// </summary>
        public RubyMaximaConfigEventArgs(ScaleConfiguration settings = null, GenericScaleSettings genericSettings = null)
        {
            if (settings != null)
            {
                _settings = settings;
            }

            if (genericSettings != null)
            {
                _genericSettings = genericSettings;
            }
        }

        #endregion

        #region public properties

        public ScaleConfiguration Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public GenericScaleSettings GenericScaleSettings
        {
            get { return _genericSettings; }
            set { _genericSettings = value; }
        }

        public Boolean Handled { get; set; }

        #endregion
    }
    #endregion
}
