using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa.Utils.Printing
{
    /// <summary>
    /// A print, e-mail or SMS layout: its content (the designer's project or the text of a text
    /// layout), what it lays out (EntityType) and where it is offered (Path). Layouts shipped with
    /// the program are read from ResourceFilePath; the others are stored in the database.
    /// </summary>
    public class Layout
    {
        public Layout()
        {
        }

        /// <summary>A layout of this kind (e-mail, SMS, print...).</summary>
        public Layout(LayoutTypes layoutType)
        {
            LayoutType = layoutType;
        }

        public Guid Guid { get; set; }
        public string Name { get; set; }
        public Stream Content { get; set; }
        public LayoutProjectType ContentType { get; set; }
        public LayoutTypes LayoutType { get; set; }
        public Type EntityType { get; set; }
        public string Path { get; set; }
        /// <summary>Where the layouts screen shows the layout (its tree node): its path.</summary>
        public string VisualPath => Path;
        public string Subject { get; set; }
        public List<LayoutMetaData> MetaData { get; set; }
        public Stream Thumbnail { get; set; }
        public string HashCode { get; set; }
        public string HashTag { get; set; }
        public UserBE CreationUser { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastChange { get; set; }
        public bool Internal { get; set; }
        public bool Inactive { get; set; }
        /// <summary>The layout stays inactive: the layouts screen does not let Inactive be changed.</summary>
        public bool DefaultInactive { get; set; }
        public bool IsDefault { get; set; }
        public bool Closed { get; set; }
        public bool MultipleJobPrinting { get; set; }
        public string ResourceFilePath { get; set; }
        public bool LoadedFromDb { get; set; }
        public PrinterSetting PrinterSetting { get; set; } = new PrinterSetting();

        /// <summary>
        /// A layout shipped with the program (read from its resource file), with a new Guid.
        /// </summary>
        public static Layout NewResourceLayout()
        {
            return new Layout { Guid = Guid.NewGuid(), Internal = true, CreationDate = DateTime.Now, LastChange = DateTime.Now };
        }

        /// <summary>
        /// A copy with its own copies of the content and thumbnail streams.
        /// </summary>
        public Layout Clone()
        {
            Layout copy = (Layout)MemberwiseClone();
            copy.Content = CopyStream(Content);
            copy.Thumbnail = CopyStream(Thumbnail);
            copy.MetaData = MetaData == null ? null : new List<LayoutMetaData>(MetaData);
            copy.PrinterSetting = new PrinterSetting { Content = CopyStream(PrinterSetting?.Content), PrinterName = PrinterSetting?.PrinterName };
            return copy;
        }

        /// <summary>
        /// The layout's text (a text layout's content; the template of a .dok layout).
        /// </summary>
        public override string ToString()
        {
            var text = new TextLayout();
            text.FromStream(Content);
            return text.GetContentString();
        }

        private static Stream CopyStream(Stream source)
        {
            if (source == null)
                return null;
            long position = source.CanSeek ? source.Position : 0;
            if (source.CanSeek)
                source.Position = 0;
            MemoryStream copy = new MemoryStream();
            source.CopyTo(copy);
            if (source.CanSeek)
                source.Position = position;
            copy.Position = 0;
            return copy;
        }
    }
}
