using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// The radio base of the X64 order handhelds, driven through the RioCom library (Module1): its
    /// settings (dbconf/baseconf.xml), opening it, loading the items (PLU and name) into the
    /// handhelds and sending them messages. A base that cannot be opened sets errorFlag, and the
    /// screens then show it off.
    /// </summary>
    public class X64
    {
        /// <summary>Handhelds the base serves, numbered from 1.</summary>
        private const int LastTerminal = 99;

        public static bool errorFlag;

        /// <summary>Opens the radio base with the stored settings.</summary>
        public X64(Gtk.Window parent)
        {
            X64BaseConf conf = GetConfigBase(Constant.PathXml + "baseconf.xml");
            try
            {
                Module1.radio_set_baudrate(conf.Baudrate);
                errorFlag = Module1.radio_init(conf.ComPort, 1, LastTerminal, conf.Licence, 0) < 0;
            }
            catch (Exception ex)
            {
                // Without the radio library (or its device) the base stays off.
                Log.Write(ex);
                errorFlag = true;
            }
        }

        /// <summary>The stored settings, or the defaults (COM1 at 19200 baud) when none are stored.</summary>
        public static X64BaseConf GetConfigBase(string fileName)
        {
            if (!File.Exists(fileName))
                return new X64BaseConf(0, 1, string.Empty, true, 19200);
            using (var reader = new StreamReader(fileName))
                return (X64BaseConf)new XmlSerializer(typeof(X64BaseConf)).Deserialize(reader);
        }

        /// <summary>Stores the base's licence and connection (the payment option is kept).</summary>
        public static void SaveConfigBase(int licence, int comPort, string tcpip, bool useCom, int baudrate)
        {
            string fileName = Constant.PathXml + "baseconf.xml";
            var conf = new X64BaseConf(licence, comPort, tcpip, useCom, baudrate) { UsePayment = GetConfigBase(fileName).UsePayment };
            Directory.CreateDirectory(Constant.PathXml);
            using (var writer = new StreamWriter(fileName))
                new XmlSerializer(typeof(X64BaseConf)).Serialize(writer, conf);
        }

        /// <summary>Loads every item with a PLU (number and name) into the base's item table.</summary>
        public void DownloadPLUs()
        {
            var items = GlobalVars.GlobalListItemBE.Where(i => i.PLU > 0).ToList();
            foreach (var item in items)
                Module1.radio_set_entry(item.PLU, item.Description);
            if (items.Count > 0)
                Module1.radio_upload_entry(items.Min(i => i.PLU), items.Max(i => i.PLU));
        }

        /// <summary>Makes the handheld load the item table.</summary>
        public void AutoDownloadPLUs(int terminal)
        {
            Module1.radio_message_upload_plus(terminal);
        }

        /// <summary>Makes the handheld clear its items and load the item table again.</summary>
        public void AutoDownloadClearPLUs(int terminal)
        {
            Module1.radio_message_clear_upload_plus(terminal);
        }

        public void SendMessage(int terminal, string message)
        {
            Module1.radio_send_message(terminal, message);
        }

        public void SendBigMessage(int terminal, string message)
        {
            Module1.radio_send_big_message(terminal, message);
        }
    }
}
