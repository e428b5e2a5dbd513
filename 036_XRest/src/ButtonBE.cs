using RalnoRa.Utils;
using Gdk;

namespace XRest
{
    /// <summary>
    /// This structure holds all data of the buttons that are being designed on the XRestDesigner
    /// </summary>
    public class ButtonBE
    {
        /// <summary>
        /// The extreme values (int.MinValue and uint.MaxValue) mark position, size and page as not
        /// yet set. Code that checks for "unset" must compare against these values, not against
        /// zero.
        /// </summary>
        public ButtonBE()
        {
            Button = new CustomButtonCC();
            PageNumber = int.MinValue;
            Left = uint.MaxValue;
            Right = uint.MaxValue;
            Top = uint.MaxValue;
            Bottom = uint.MaxValue;
            Id = string.Empty;
            Height = int.MinValue;
            Width = int.MinValue;
            Text = string.Empty;
            ItemId = string.Empty;
            Script = string.Empty;
            Function = string.Empty;
            Password = string.Empty;
            FontDescription = string.Empty;
            FontColor = new Color();
            Style = string.Empty;
            Image = string.Empty;            
            Align = string.Empty;  
            AlignImage = string.Empty;
            Parameter = string.Empty;
            ParameterPage = string.Empty;
        }

        /// <summary>
        /// Copies the field values into a new instance, but Button is shared rather than
        /// duplicated. Changes made through the clone's Button are therefore seen by the original
        /// too. The clone's constructor first builds its own CustomButtonCC, which is then
        /// replaced.
        /// </summary>
        public ButtonBE Clone()
        {
          
            ButtonBE BEClone = new ButtonBE();

            BEClone.Button = this.Button;
            BEClone.PageNumber = this.PageNumber;
            BEClone.Left = this.Left;
            BEClone.Right = this.Right;
            BEClone.Top = this.Top;
            BEClone.Bottom = this.Bottom;
            BEClone.Id = this.Id;
            BEClone.Height = this.Height;
            BEClone.Width = this.Width;
            BEClone.Text = this.Text;
            BEClone.ItemId = this.ItemId;
            BEClone.Script = this.Script;
            BEClone.Function = this.Function;
            BEClone.Password = this.Password;
            BEClone.FontDescription = this.FontDescription;
            BEClone.FontColor = this.FontColor;
            BEClone.Style = this.Style;
            BEClone.Image = this.Image;
            BEClone.Align = this.Align;
            BEClone.AlignImage = this.AlignImage;
            BEClone.Parameter = this.Parameter;
            BEClone.ParameterPage = this.ParameterPage;
            return BEClone;
        }
        /// <summary>
        /// Holds the struct of button informations
        /// </summary>
        public CustomButtonCC Button { get; set; }
        /// <summary>
        /// The page which button belongs
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Position relative to left side of the screen in pixels
        /// </summary>
        public uint Left { get; set; }
        /// <summary>
        /// Position relative to right side of the screen in pixels
        /// </summary>
        public uint Right { get; set; }
        /// <summary>
        /// Position relative to top of the screen in pixels
        /// </summary>
        public uint Top { get; set; }
        /// <summary>
        /// Position relative to bottom of the screen in pixels
        /// </summary>
        public uint Bottom { get; set; }
        /// <summary>
        /// Button ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Button text
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Button height
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// Button Width
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// The item to be selected in components such as the ListMenu
        /// </summary>
        public string ItemId { get; set; }
        /// <summary>
        /// Composed function/script to be executed when the button is pressed
        /// </summary>
        public string Script { get; set; }
        /// <summary>
        /// Name of the function to be executed when the button is pressed
        /// </summary>
        public string Function { get; set; }
        /// <summary>
        /// Password to be validated for button execution
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Description of a specific font
        /// </summary>
        public string FontDescription { get; set; }
        /// <summary>
        /// Color of a specific font
        /// </summary>
        public Color FontColor { get; set; }
        /// <summary>
        /// Button style
        /// </summary>
        public string Style { get; set; }
        /// <summary>
        /// Button image
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// Button text alignment
        /// </summary>
        public string Align { get; set; }
        /// <summary>
        /// Button image alignment
        /// </summary>
        public string AlignImage { get; set; }
        /// <summary>
        /// Additional parameters to be passed to a function
        /// </summary>
        public string Parameter { get; set; }
        /// <summary>
        /// Additional parameters to be passed to a function
        /// </summary>
        public string ParameterPage { get; set; }
    }

    /// <summary>
    /// A grid of buttons for one page, indexed as [row, column]. Cells start as null until a
    /// ButtonBE is assigned.
    /// </summary>
    public class ButtonMatrixBE
    {
        public ButtonMatrixBE()
        {
        }

        public ButtonMatrixBE(int numRows, int numColumns, int pageNumber)
        {
            // Rows and Columns repeat the array bounds. They must be kept in step if Matrix is
            // replaced.
            Matrix = new ButtonBE[numRows, numColumns];
            Rows = numRows;
            Columns = numColumns;
            Number = 0;
            PageNumber = pageNumber;
            // int.MinValue is passed through the scaling helpers as the unset size, so the result
            // depends on how those helpers treat it.
            ButtonWidth = ViewUtils.scale(int.MinValue);
            ButtonHeight = ViewUtils.scaleHeight(int.MinValue);
        }

        /// <summary>
        /// Holds the list of buttons in the matrix form
        /// </summary>
        public ButtonBE[,] Matrix { get; set; }
        /// <summary>
        /// Number of rows
        /// </summary>
        public int Rows { get; set; }
        /// <summary>
        /// Number of columns
        /// </summary>
        public int Columns { get; set; }
        /// <summary>
        /// Number of existent buttons on the workspace
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// The page which the buttons belong
        /// </summary>
        public int PageNumber { get; set; }
        /// <summary>
        /// Button width
        /// </summary>
        public int ButtonWidth { get; set; }
        /// <summary>
        /// Button height
        /// </summary>
        public int ButtonHeight { get; set; }
    }

    public class FunctionData
    {
        /// <summary>
        /// Parameters are the content, the English content, the Spanish content, and the
        /// description, in that order.
        /// </summary>
        public FunctionData(string content, string contentEn,string contentEs, string description)
        {
            Content = content;
            ContentEN = contentEn;
            ContentES = contentEs;
            Description = description;
        }

        public string Content { get; set; }
        public string ContentEN { get; set; }
        public string ContentES { get; set; }
        public string Description { get; set; }
    }
}
