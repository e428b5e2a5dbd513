/*
 * Holds the second-screen display settings and, through IConfig, turns them into JSON and back
 * under a fixed Id, with the terminal number as SecondaryId. The constructor supplies defaults.
 * Serialize writes the public properties with Json.NET. Deserialize parses the text into a new
 * instance and copies its values onto this one.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;
using IConfig = RalnoRa.Entities.IConfig;

namespace RalnoRa.Entities
{
    public class SecondScreenConfig : IConfig
    {
        public SecondScreenConfig()
        {
            // Active, Path, Screen, PauseTime and PauseActive are not set here, so they start at
            // false, null or zero.
            Timeout = 5;
            TotalFontSize = 46;
            // Each channel is a ushort from 0 to 65535, so 65535 on all three is full intensity.
            FontColor = new ushort[] { 65535, 65535, 65535}; //BLANCO
            BackgroundPicturePath = Constant.PathImageCommonControls + "segundoEcrabg.png";
            UseBackgroundPicture = true;
            BackgroundColor = new ushort[] { 0, 17990, 21845};
            UseTransparentLabel = false;
            LabelBackgroundColor = new ushort[] { 8224, 32125, 39835};
            HideDataGrid = false;
            UseVideoPlayer = false;
        }

        public bool UseVideoPlayer { get; set; }

        public bool HideDataGrid { get; set; }

        public bool Active { get; set; }
        public int Timeout { get; set; }
        public string Path { get; set; }
        public int Screen { get; set; }
        public int TotalFontSize { get; set; }
        public ushort[] FontColor { get; set; }   //{R.G.B} = {65535,65535,65535}
        public bool UseBackgroundPicture { get; set; } //= true
        public string BackgroundPicturePath { get; set; }
        public ushort[] BackgroundColor { get; set; }//{R.G.B} = {0,17990,21845}
        public bool UseTransparentLabel { get; set; }  //= false
        public ushort[] LabelBackgroundColor { get; set; } //{R.G.B} = {8224,32125,39835}
        /// <summary>Seconds the second screen pauses on its slides (used while PauseActive).</summary>
        public int PauseTime { get; set; }
        public bool PauseActive { get; set; }

        public string Serialize()
        {
            // Json.NET also writes the getter-only Id and SecondaryId, and they are skipped when
            // the text is read back because they cannot be set.
            return (this != null ? JsonConvert.SerializeObject(this) : "");
        }

        public bool Deserialize(string objectString)
        {
            SecondScreenConfig item;

            try
            {
                // Keys missing from the JSON keep the constructor defaults, because Json.NET
                // builds the instance through that constructor before filling it.
                item = JsonConvert.DeserializeObject<SecondScreenConfig>(objectString);
            }
            catch (Exception)
            {
                // Malformed JSON returns false and leaves this object unchanged.
                return false;
            }

            // A JSON null yields no instance, which also returns false with nothing changed.
            if (item != null)
            {
                Active = item.Active;
                Timeout = item.Timeout;
                Path = item.Path;
                Screen = item.Screen;
                TotalFontSize = item.TotalFontSize;
                HideDataGrid = item.HideDataGrid;
                UseVideoPlayer = item.UseVideoPlayer;
                PauseTime = item.PauseTime;
                PauseActive = item.PauseActive;

                // The arrays are taken from the parsed instance by reference, not copied element
                // by element.
                FontColor = item.FontColor;
                BackgroundPicturePath = item.BackgroundPicturePath;
                UseBackgroundPicture = item.UseBackgroundPicture;
                BackgroundColor = item.BackgroundColor;
                UseTransparentLabel = item.UseTransparentLabel;
                LabelBackgroundColor = item.LabelBackgroundColor;

                return true;
            }

            return false;
        }

        public string Id
        {
            get { return "SECONDSCREENCONFIG"; }
        }

        public string SecondaryId
        {
            // Read on every access, so it reflects IniFile.Terminal at that moment, including when
            // serialized.
            get { return IniFile.Terminal.ToString(); }
        }
    }
}
