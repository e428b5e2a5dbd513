/*
 * Plain data holders and JSON-backed display settings. SalesSatBE and TakeAwayInfoBE carry sale
 * and take-away fields, MyColor holds 16-bit colour channels, and DisplaySettings supplies the
 * default caption, font, colour and image layout that two IConfig subclasses build on. The item
 * settings, item-group settings and ItemGroupExtraConfigData round-trip through Newtonsoft.Json.
 * Serialize writes the whole object. Deserialize parses the string into a temporary instance and
 * copies its fields onto this one, returning false instead of throwing when parsing fails or
 * yields null. MobileServerIdentifier converts to a ServerIdentifier through one static mapping.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SyncServer;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Utils;

namespace RalnoRa
{
        /// <summary>
        /// Carries one SAT sale record; Total is the stored amount and TotalStr is only a formatted
        /// view of it.
        /// </summary>
        public class SalesSatBE
        {
            public SalesSatBE() { }
            public Int32 Id { get; set; }
            public String AccessKey { get; set; }
            public DateTime SaleDate { get; set; }
            public Boolean Canceled { get; set; }
            public string CancellationData { get; set; }
            public decimal Total { get; set; }
            /// <summary>
            /// Always derived from Total with two decimals and a comma separator: under a culture
            /// that formats with a period, 12.5 gives "12.50" and then "12,50". The empty setter
            /// discards any assigned value.
            /// </summary>
            public String TotalStr { get => Total.ToString("0.00").Replace(".", ","); set { } }
            public string HeaderGuid { get; set; }
            public string CpfCnpj { get; set; }

        }
}
namespace RalnoRa
{
    /// <summary>
    /// Holds the customer name, phone and free-text note for a take-away order; all three start
    /// null.
    /// </summary>
    public class TakeAwayInfoBE
    {
        public TakeAwayInfoBE()
        {
        }

        public String Name { get; set; }
        public String Phone { get; set; }

        public String Observation { get; set; }
    }
}
namespace RalnoRa
{
    /// <summary>
    /// Colour with one unsigned 16-bit value per channel, so 0xffff is full intensity. Pixel is set
    /// only by the four-argument constructor and otherwise stays 0.
    /// </summary>
    public class MyColor
    {
        public ushort Red;
        public ushort Green;
        public ushort Blue;
        public uint Pixel;

        public MyColor()
        {
        }

        public MyColor(ushort red, ushort green, ushort blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public MyColor(ushort red, ushort green, ushort blue, uint pixel)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Pixel = pixel;
        }
    }

    /// <summary>
    /// Appearance of a button: caption, font, font colour and position, background, and image, with
    /// ButtonContentAlignment choosing where the text and the image sit.
    /// </summary>
    public class DisplaySettings
    {
        private string _text;
        private string _backgroudImagePath;
        private string _font;
        private ButtonContentAlignment _fontPosition;
        private MyColor _fontColor;

        private string _imagePath;
        private ButtonContentAlignment _imagePosition;

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public string BackgroudImagePath
        {
            get => _backgroudImagePath;
            set => _backgroudImagePath = value;
        }

        public string Font
        {
            get => _font;
            set => _font = value;
        }

        public MyColor FontColor
        {
            get => _fontColor;
            set => _fontColor = value;
        }

        public ButtonContentAlignment FontPosition
        {
            get => _fontPosition;
            set => _fontPosition = value;
        }

        public string ImagePath
        {
            get => _imagePath;
            set => _imagePath = value;
        }

        public ButtonContentAlignment ImagePosition
        {
            get => _imagePosition;
            set => _imagePosition = value;
        }

        /// <summary>
        /// Defaults are caption "Example", font "sans 10", every colour channel at 0xffff, text at
        /// the bottom centre and image at the top centre.
        /// </summary>
        public DisplaySettings()
        {
            _text = "Example";
            _font = "sans 10";
            _backgroudImagePath = "2";
            _imagePath = "[ Select ]";
            _fontColor = new MyColor(0xffff, 0xffff, 0xffff);
            FontPosition = ButtonContentAlignment.BottomCenter;
            ImagePosition = ButtonContentAlignment.TopCenter;
        }

        /// <summary>
        /// Shallow copy: the clone and the original share one MyColor instance. Changing
        /// FontColor.Red on one shows on the other, while assigning a new MyColor to one does not.
        /// </summary>
        public DisplaySettings Clone()
        {
            return (DisplaySettings)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Per-item display settings, stored as an IConfig under the fixed Id "ItemDisplaySettings"
    /// with the item key as SecondaryId.
    /// </summary>
    public class ItemDisplaySettings:DisplaySettings, IConfig
    {
        private string _itemKeyId;
        public string ItemKeyId
        {
            get => _itemKeyId;
            set => _itemKeyId = value;
        }

        /// <summary>
        /// Sets the same values base() has already set, so the defaults match DisplaySettings
        /// unless either constructor is changed alone.
        /// </summary>
        public ItemDisplaySettings() : base()
        {
            Text = "Example";
            Font = "sans 10";
            FontColor = new MyColor(0xffff, 0xffff, 0xffff);
            FontPosition = ButtonContentAlignment.BottomCenter;
            BackgroudImagePath = "2";
            ImagePosition = ButtonContentAlignment.TopCenter;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the defaults are in place before the
        /// key is stored.
        /// </summary>
        public ItemDisplaySettings(string itemKeyId) : this()
        {
            ItemKeyId = itemKeyId;
        }

        public String Serialize()
        {
            if (this != null)
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            else
                return "";
        }
        /// <summary>
        /// Returns false and leaves this instance unchanged when the text is not valid JSON for
        /// this type or parses to null, for example the literal null.
        /// </summary>
        public Boolean Deserialize(String objectString)
        {
            ItemDisplaySettings dObj;
            try
            {
                // Newtonsoft builds the temporary through the parameterless constructor, so
                // properties absent from the JSON keep the constructor defaults.
                dObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemDisplaySettings>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (dObj != null)
            {
                this.ItemKeyId = dObj.ItemKeyId;
                this.Text = dObj.Text;
                this.Font = dObj.Font;
                this.FontColor = dObj.FontColor;
                this.FontPosition = dObj.FontPosition;
                // A missing background path already defaults to "2" through the constructor; this
                // fallback covers a background path that the JSON explicitly sets to null.
                this.BackgroudImagePath = dObj.BackgroudImagePath??"2";
                this.ImagePath = dObj.ImagePath;
                this.ImagePosition = dObj.ImagePosition;
                return true;
            }
            else
                return false;
        }
        public String Id => "ItemDisplaySettings";
        public String SecondaryId => ItemKeyId;
        /// <summary>
        /// Hides the base Clone with one that returns the derived type; it is still shallow, so
        /// FontColor stays shared.
        /// </summary>
        public new ItemDisplaySettings Clone()
        {
            return (ItemDisplaySettings)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Settings for an item group's own button plus a nested DisplaySettings object. It is stored
    /// as an IConfig with Id "ItemGroupDisplaySettings" and the group number as text for
    /// SecondaryId.
    /// </summary>
    public class ItemGroupDisplaySettings:DisplaySettings, IConfig
    {
        private int _itemGroupId;
        private DisplaySettings _itemDisplaySettings;
        public int ItemGroupId
        {
            get => _itemGroupId;
            set => _itemGroupId = value;
        }
        public DisplaySettings ItemDisplaySettings
        {
            get => _itemDisplaySettings;
            set => _itemDisplaySettings = value;
        }

        public ItemGroupDisplaySettings() : base()
        {
            Text = "Example";
            Font = "sans 10";
            FontColor = new MyColor(0xffff, 0xffff, 0xffff);
            FontPosition = ButtonContentAlignment.BottomCenter;
            // Group buttons default to background "4" instead of the item default "2".
            BackgroudImagePath = "4";
            ImagePosition = ButtonContentAlignment.TopCenter;
            // Each instance built here gets its own nested settings object, so two new groups
            // never share it.
            ItemDisplaySettings = new DisplaySettings();
        }

        public ItemGroupDisplaySettings(int itemGroupId) : this()
        {
            ItemGroupId = itemGroupId;
        }

        public String Serialize()
        {
            if (this != null)
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            else
                return "";
        }
        public Boolean Deserialize(String objectString)
        {
            ItemGroupDisplaySettings dObj;
            try
            {
                dObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemGroupDisplaySettings>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (dObj != null)
            {
                this.ItemGroupId = dObj.ItemGroupId;
                // A null or empty text becomes an empty string here, whereas the item settings
                // copy a null text through unchanged.
                this.Text = string.IsNullOrEmpty(dObj.Text) ? string.Empty : dObj.Text;
                this.Font = dObj.Font;
                this.FontColor = dObj.FontColor;
                this.FontPosition = dObj.FontPosition;
                this.BackgroudImagePath = dObj.BackgroudImagePath ?? "4";
                this.ImagePath = dObj.ImagePath;
                this.ImagePosition = dObj.ImagePosition;
                // Takes the nested object from the parsed copy by reference; if the JSON sets it
                // to null, the property becomes null.
                ItemDisplaySettings = dObj.ItemDisplaySettings;
                return true;
            }
            else
                return false;
        }
        public String Id => "ItemGroupDisplaySettings";
        /// <summary>
        /// ItemGroupId as decimal text; for example, 7 gives "7".
        /// </summary>
        public String SecondaryId => ItemGroupId.ToString();

        /// <summary>
        /// Shallow: the clone shares both FontColor and the nested ItemDisplaySettings object with
        /// the original.
        /// </summary>
        public new ItemGroupDisplaySettings Clone()
        {
            return (ItemGroupDisplaySettings)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Extra configuration that ties an item-group Id to a list of terminal ids.
    /// </summary>
    public class ItemGroupExtraConfigData : IExtraConfigData
    {
        public string Id { get; set; } = null; //ItemGroup ID
        /// <summary>
        /// Always ItemGroupBE, whatever Id holds.
        /// </summary>
        public Type ObjectType => typeof(ItemGroupBE);
        public List<string> TerminalIdList { get; set; }

        public ItemGroupExtraConfigData()
        { }

        public ItemGroupExtraConfigData(string id)
        {
            Id = id;
        }

        public ItemGroupExtraConfigData(string id, List<string> terminalList):this(id)
        {
            TerminalIdList = terminalList;
        }

        /// <summary>
        /// Copies only Id and TerminalIdList from the parsed object. Returns false on invalid JSON
        /// or a null result and leaves this instance unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            ItemGroupExtraConfigData cObj;
            try
            {
                cObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemGroupExtraConfigData>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (cObj != null)
            {
                this.Id = cObj.Id;
                this.TerminalIdList = cObj.TerminalIdList;
                return true;
            }
            else return false;
        }

        public String Serialize()
        {
            if (this != null)
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            else
                return "";
        }
    }
}
namespace RalnoRa
{
    /// <summary>
    /// Connection data for a mobile server endpoint; Port is a public field preset to 8988.
    /// </summary>
    public class MobileServerIdentifier
    {
        public String IP { get; set; }
        public int TerminalId { get; set; }
        public String Token { get; set; }
        public String LicenseIdentification { get; set; }
        public String DeviceType { get; set; }
        public Int32 Port = 8988;

        /// <summary>
        /// Writes Token, not LicenseIdentification, into the result's LicenseIdentification, and
        /// copies IP, TerminalId, DeviceType and Port directly. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public static ServerIdentifier ToIdentifier(MobileServerIdentifier obj)
        {
            return new ServerIdentifier() { IP = obj.IP, TerminalId = obj.TerminalId, LicenseIdentification = obj.Token, DeviceType = obj.DeviceType, Port = obj.Port };
        }
    }

}
