/*
 * Holds the scale setup: network and gateway settings, timeout, scale and seller counts, the
 * initial section, ticket header, footer and advertising text, and the list of sections. As an
 * IConfig it reports a fixed Id and an empty SecondaryId, and turns itself to and from JSON.
 * Deserialize parses into a separate instance first. Only if that works does it copy each value
 * into this object, so references to this instance stay valid. Nothing in this object changes on
 * failure.
 */
using System;
using RalnoRa.Utils;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RalnoRa.Entities
{
    public partial class ScaleConfiguration : IConfig
    {
        private Gateway                             _gateway;
        private String                              _ip;
        private String                              _ipMask;
        private int                                 _timeout;
        private int                                 _numberOfScales;
        private int                                 _numberOfSellers;
        private int                                 _initialSection;
        private bool                                _deleteReadTickets;
        private String                              _barcodeFormat;
        private String                              _ticketHeader1;
        private String                              _ticketHeader2;
        private String                              _ticketHeader3;
        private String                              _ticketHeader4;
        private String                              _ticketFooter1;
        private String                              _ticketFooter2;
        private String                              _advertisingLine1;
        private String                              _advertisingLine2;
        private String                              _advertisingLine3;
        private String                              _advertisingLine4;
        private bool                                _resetOnClose;
        /// <summary>
        /// The constructor creates this collection, so a new configuration starts with an empty,
        /// non-null section list.
        /// </summary>
        private ObservableCollection<ScaleSection>  _listSections;

        public ScaleConfiguration()
        {
            _listSections = new ObservableCollection<ScaleSection>();
        }

        public Gateway                  Gateway { get { return _gateway; } set { _gateway = value; } }
        public String                   IP { get { return _ip; } set { _ip = value; } }
        public String                   IPMask { get { return _ipMask; } set { _ipMask = value; } }
        public int                      Timeout { get { return _timeout; } set { _timeout = value; } }
        public int                      NumberOfScales { get { return _numberOfScales; } set { _numberOfScales = value; } }
        public int                      NumberOfSellers { get { return _numberOfSellers; } set { _numberOfSellers = value; } }
        public int                      InitialSection { get { return _initialSection; } set { _initialSection = value; } }
        public bool                     DeleteReadTickets { get { return _deleteReadTickets; } set { _deleteReadTickets = value; } }
        public String                   BarcodeFormat { get { return _barcodeFormat; } set { _barcodeFormat = value; } }
        public String                   TicketHeader1 { get { return _ticketHeader1; } set { _ticketHeader1 = value; } }
        public String                   TicketHeader2 { get { return _ticketHeader2; } set { _ticketHeader2 = value; } }
        public String                   TicketHeader3 { get { return _ticketHeader3; } set { _ticketHeader3 = value; } }
        public String                   TicketHeader4 { get { return _ticketHeader4; } set { _ticketHeader4 = value; } }
        public String                   TicketFooter1 { get { return _ticketFooter1; } set { _ticketFooter1 = value; } }
        public String                   TicketFooter2 { get { return _ticketFooter2; } set { _ticketFooter2 = value; } }
        public String                   AdvertisingLine1 { get { return _advertisingLine1; } set { _advertisingLine1 = value; } }
        public String                   AdvertisingLine2 { get { return _advertisingLine2; } set { _advertisingLine2 = value; } }
        public String                   AdvertisingLine3 { get { return _advertisingLine3; } set { _advertisingLine3 = value; } }
        public String                   AdvertisingLine4 { get { return _advertisingLine4; } set { _advertisingLine4 = value; } }
        public bool                     ResetOnClose { get { return _resetOnClose; } set { _resetOnClose = value; } }
        public ObservableCollection<ScaleSection>   ListSections { get { return _listSections; } set { _listSections = value; } }

        /// <summary>
        /// The Id is a constant, so every instance reports the same key. It is get-only and is
        /// skipped when JSON is read back.
        /// </summary>
        public String                   Id { get { return "ScalesConfiguration"; } }
        public String                   SecondaryId { get { return ""; } }

        public String                   Serialize()
        {
            // Inside an instance method this is never null, so the result is always the JSON of
            // the public properties. Json.NET also writes the get-only Id and SecondaryId.
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        public bool                     Deserialize(String objectString)
        {
            ScaleConfiguration  o;

            // Any exception from parsing, such as malformed JSON, is swallowed and reported as
            // false before any field is touched.
            try
            {
                o = JsonConvert.DeserializeObject<ScaleConfiguration>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            // JSON that parses to null, such as the text null, also returns false and leaves every
            // value unchanged.
            if (o != null)
            {
                // Values are copied one by one rather than swapping the object, so code already
                // holding this configuration sees the new settings.
                _gateway = o.Gateway;
                _ip = o.IP;
                _ipMask = o.IPMask;
                _timeout = o.Timeout;
                _numberOfScales = o.NumberOfScales;
                _numberOfSellers = o.NumberOfSellers;
                _initialSection = o.InitialSection;
                _deleteReadTickets = o.DeleteReadTickets;
                _barcodeFormat = o.BarcodeFormat;
                _ticketHeader1 = o.TicketHeader1;
                _ticketHeader2 = o.TicketHeader2;
                _ticketHeader3 = o.TicketHeader3;
                _ticketHeader4 = o.TicketHeader4;
                _ticketFooter1 = o.TicketFooter1;
                _ticketFooter2 = o.TicketFooter2;
                _advertisingLine1 = o.AdvertisingLine1;
                _advertisingLine2 = o.AdvertisingLine2;
                _advertisingLine3 = o.AdvertisingLine3;
                _advertisingLine4 = o.AdvertisingLine4;
                _resetOnClose = o.ResetOnClose;
                // The section collection is replaced by the parsed instance's collection, not
                // merged into it. Handlers attached to the old collection's change events will not
                // see the new list.
                _listSections = o.ListSections;
                return true;
            }

            return false;
        }
    }
}
