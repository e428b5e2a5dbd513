/*
 * Converts pages of point-of-sale buttons between in-memory ButtonMatrixBE grids, XML files and
 * GTK Table widgets. SaveAll and SavePage flatten each grid into one XmlButtonMatrixBE record per
 * page and one XmlButtonBE record per occupied cell, then hand the lists to XmlButtonMatrixBO and
 * XmlButtonBO. LoadPages, LoadTable and LoadButtonsFromBase64 go the other way: they build one
 * CustomButtonCC widget per distinct button Id, place it with ButtonBO.InsertIntoTable, and let
 * repeated Ids share one ButtonBE across several cells. DuplicatePage rebuilds an existing grid
 * under a new page number with fresh Ids. LoadPages also resets the static
 * ItemsSelectionWT.ListOfPages that SavePage checks, and it reports splash-screen progress through
 * the size counters.
 */
using System;
using System.Collections.Generic;
using Gtk;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Busqueda: Button Organizer
    /// </summary>
    /// Button Organizer - PageBO
    /// Button Organizer - XmlButtonBO
    /// Button Organizer - XmlButtonMatrixBO
    /// Button Organizer - ButtonBO
    /// Button Organizer - ButtonBE
    /// Button Organizer - ButtonMatrixBE
    /// Button Organizer - ButtonWT
    /// Button Organizer - MatrixWT
    /// Button Organizer - PagesWT
    public class PageBO
    {
        /// <summary>
        /// Backing field for GetInstance; it stays null until the first GetInstance call creates
        /// the object.
        /// </summary>
        private static PageBO _instance;
        /// <summary>
        /// Total byte size of every style image named by the loaded button records, computed once
        /// by LoadPages before the page loop. It is the denominator of the splash progress text and
        /// is read through GetTotalFilesSize. It is static, so it keeps its last value when a later
        /// LoadPages finds no button file.
        /// </summary>
        private static double totalFilesSize;
        /// <summary>
        /// Running byte count of style images already walked by LoadPages; it is the numerator of
        /// the splash progress text. Only LoadPages changes it, and only by adding to it.
        /// </summary>
        private double currentTotalFileSize;
        /// <summary>
        /// Scratch FileInfo reused by LoadPages to read each style image's length; it holds nothing
        /// meaningful between calls.
        /// </summary>
        private FileInfo fileInfo;
        /// <summary>
        /// Last progress value, in megabytes, that LoadPages wrote to the splash screen. Comparing
        /// its whole-megabyte part with the current one limits splash updates to one per whole
        /// megabyte loaded.
        /// </summary>
        private double _lastTotalFilesSize = 0;

        /// <summary>
        /// Lazily creates the shared instance on the first call and returns that same object
        /// afterward. The constructor is also public, so code that calls new PageBO() gets a
        /// separate object whose instance counters are not shared with this one.
        /// </summary>
        public static PageBO GetInstance()
        {
            if (_instance == null)
                _instance = new PageBO();
            return _instance;
        }

        /// <summary>
        /// Static read-only view of totalFilesSize. It is 0 until a LoadPages call has found the
        /// button file, and afterward it holds the byte total from the most recent such call.
        /// </summary>
        public static double GetTotalFilesSize
        {
            get
            {
                return totalFilesSize;
            }
        }

        /// <summary>
        /// Takes no arguments and sets nothing; the fields start at their defaults and are filled
        /// only by LoadPages.
        /// </summary>
        public PageBO()
        {
        }

        #region Methods
        /// <summary>
        /// Writes every page in listMatrixBE to the two fixed XML files, returning true after both
        /// saves finish and false if anything throws. An empty list still truncates both files and
        /// then saves two empty lists.
        /// </summary>
        public bool SaveAll(List<ButtonMatrixBE> listMatrixBE)
        {
            try
            {
                #region Variables
                // These file names are relative, so StreamWriter resolves them against the process
                // working directory. LoadPages checks for the same names under Constant.PathXml.
                string name_POS_XML_BUTTON = "POS_XML_BUTTON_BE.xml";
                string name_POS_XML_BUTTON_MATRIX = "POS_XML_BUTTON_MATRIX_BE.xml";
                // These first instances are only placeholders: the loop replaces xmlButtonMatrixBE
                // and xmlButtonBE with new objects before each Add, while the two lists collect
                // every record across all pages.
                XmlButtonMatrixBE xmlButtonMatrixBE = new XmlButtonMatrixBE();
                List<XmlButtonMatrixBE> listXmlButtonMatrixBE = new List<XmlButtonMatrixBE>();
                XmlButtonBE xmlButtonBE = new XmlButtonBE();
                List<XmlButtonBE> listXmlButtonBE = new List<XmlButtonBE>();
                #endregion
                // Opening and immediately closing a StreamWriter creates the file, or truncates an
                // existing one to zero length, before any records are written. If a later step
                // throws, the method returns false and the files are left in whatever state they
                // reached.
                new StreamWriter(name_POS_XML_BUTTON_MATRIX).Close();
                new StreamWriter(name_POS_XML_BUTTON).Close();

                // Each grid yields exactly one matrix record, copied from its PageNumber, Rows,
                // Columns, Number, ButtonWidth and ButtonHeight, plus one button record for each
                // qualifying cell.
                foreach (ButtonMatrixBE matrixBE in listMatrixBE)
                {
                    #region XmlButtonMatrixBE
                    // A fresh object is needed for every page; reusing one would add the same
                    // reference to the list repeatedly, and every entry would end up holding the
                    // last page's values.
                    xmlButtonMatrixBE = new XmlButtonMatrixBE();
                    xmlButtonMatrixBE.PageNumber = matrixBE.PageNumber;
                    xmlButtonMatrixBE.Columns = matrixBE.Columns;
                    xmlButtonMatrixBE.Rows = matrixBE.Rows;
                    xmlButtonMatrixBE.Number = matrixBE.Number;
                    xmlButtonMatrixBE.ButtonWidth = matrixBE.ButtonWidth;
                    xmlButtonMatrixBE.ButtonHeight = matrixBE.ButtonHeight;
                    listXmlButtonMatrixBE.Add(xmlButtonMatrixBE);
                    #endregion

                    #region XmlButtonBE
                    // Walks the grid row by row, bounded by the matrix's Rows and Columns
                    // properties, so Matrix must be at least Rows × Columns or indexing throws and
                    // the method returns false.
                    for (int Row = 0; Row < matrixBE.Rows; Row++)
                    {
                        for (int Column = 0; Column < matrixBE.Columns; Column++)
                        {
                            //Verifica se existe botão e se ele não é um FAMIX
                            if (matrixBE.Matrix[Row, Column] != null && !matrixBE.Matrix[Row, Column].Button.Name.Equals("FAMIX"))
                            {
                                // Only cells that are non-null and whose widget is not named
                                // "FAMIX" get here, and reading Button.Name requires every
                                // non-null cell to carry a Button. A button that fills several
                                // cells is stored once per cell under the same Id. For example, Id
                                // "A" in cells (0,0) and (0,1) yields two records, X=0,Y=0 and
                                // X=0,Y=1; the loaders then rebuild only the first and point the
                                // second cell at it.
                                xmlButtonBE = new XmlButtonBE();
                                // X holds the row and Y the column. The loaders index their arrays
                                // as [button.X, button.Y], so swapping these two would transpose a
                                // non-square page or push a cell out of range.
                                xmlButtonBE.X = Row;
                                xmlButtonBE.Y = Column;
                                // The page number is taken from the button itself rather than from
                                // matrixBE, so the loaders, which filter buttons by PageNumber,
                                // only find the button if the two values agree.
                                xmlButtonBE.PageNumber = matrixBE.Matrix[Row, Column].PageNumber;
                                xmlButtonBE.Id = matrixBE.Matrix[Row, Column].Id;
                                xmlButtonBE.Left = matrixBE.Matrix[Row, Column].Left;
                                xmlButtonBE.Right = matrixBE.Matrix[Row, Column].Right;
                                xmlButtonBE.Top = matrixBE.Matrix[Row, Column].Top;
                                xmlButtonBE.Bottom = matrixBE.Matrix[Row, Column].Bottom;
                                xmlButtonBE.Width = matrixBE.Matrix[Row, Column].Width;
                                xmlButtonBE.Height = matrixBE.Matrix[Row, Column].Height;
                                xmlButtonBE.Text = matrixBE.Matrix[Row, Column].Text;
                                xmlButtonBE.Style = matrixBE.Matrix[Row, Column].Style;
                                xmlButtonBE.FontColor = matrixBE.Matrix[Row, Column].FontColor;
                                xmlButtonBE.FontDescription = matrixBE.Matrix[Row, Column].FontDescription;
                                xmlButtonBE.Align = matrixBE.Matrix[Row, Column].Align;
                                xmlButtonBE.AlignImage = matrixBE.Matrix[Row, Column].AlignImage;
                                xmlButtonBE.Image = matrixBE.Matrix[Row, Column].Image;
                                xmlButtonBE.Function = matrixBE.Matrix[Row, Column].Function;
                                xmlButtonBE.Script = matrixBE.Matrix[Row, Column].Script;
                                xmlButtonBE.Password = matrixBE.Matrix[Row, Column].Password;
                                xmlButtonBE.Parameter = matrixBE.Matrix[Row, Column].Parameter;
                                xmlButtonBE.ParameterPage = matrixBE.Matrix[Row, Column].ParameterPage;
                                // A new XmlButtonBE is created for every qualifying cell, so the
                                // list ends up with one distinct record per occupied cell across
                                // all pages.
                                listXmlButtonBE.Add(xmlButtonBE);
                            }
                        }
                    }
                    #endregion

                }
                // Buttons are saved before the page layout. True is returned only after both
                // SaveXml calls return without throwing.
                XmlButtonBO.GetInstance().SaveXml(listXmlButtonBE, name_POS_XML_BUTTON);
                XmlButtonMatrixBO.GetInstance().SaveXml(listXmlButtonMatrixBE, name_POS_XML_BUTTON_MATRIX);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from truncating the files, walking a grid or saving, is swallowed
                // without logging and reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Exports the single page numbered pageNumber into a pair of files named after pageTarget.
        /// It returns false when the page is not in ItemsSelectionWT.ListOfPages, when listMatrixBE
        /// has no grid with that number, or when anything throws; it returns true once both files
        /// are saved.
        /// </summary>
        public bool SavePage(List<ButtonMatrixBE> listMatrixBE, int pageNumber, int pageTarget)
        {
            try
            {
                // ListOfPages is the static list that LoadPages rebuilds and DuplicatePage
                // extends, so this gate depends on one of them having registered the page. A page
                // number missing from it returns false without touching any file.
                if (ItemsSelectionWT.ListOfPages.Contains(pageNumber))
                {
                    #region Variables
                    string name_POS_XML_BUTTON;
                    string name_POS_XML_BUTTON_MATRIX;
                    XmlButtonMatrixBE xmlButtonMatrixBE = new XmlButtonMatrixBE();
                    List<XmlButtonMatrixBE> listXmlButtonMatrixBE = new List<XmlButtonMatrixBE>();
                    XmlButtonBE xmlButtonBE = new XmlButtonBE();
                    List<XmlButtonBE> listXmlButtonBE = new List<XmlButtonBE>();
                    #endregion
                    // Only the file names use pageTarget. For example, pageTarget 3 gives
                    // "EXP_PAG_3_PAGE.xml" and "EXP_PAG_3_BUTTON.xml", while the records inside
                    // still carry the source page's own PageNumber.
                    name_POS_XML_BUTTON_MATRIX = string.Format("EXP_PAG_{0}_PAGE.xml", pageTarget);
                    name_POS_XML_BUTTON = string.Format("EXP_PAG_{0}_BUTTON.xml", pageTarget);
                    // Both files are truncated before the grid is looked up, so a listed page that
                    // is missing from listMatrixBE still leaves two empty files behind while the
                    // method returns false.
                    new StreamWriter(name_POS_XML_BUTTON_MATRIX).Close();
                    new StreamWriter(name_POS_XML_BUTTON).Close();

                    // Find returns the first grid whose PageNumber matches, or null; any later
                    // grids with the same number are ignored.
                    ButtonMatrixBE matrixBE = listMatrixBE.Find(m => m.PageNumber == pageNumber);

                    if (matrixBE != null)
                    {

                        #region XmlButtonMatrixBE
                        xmlButtonMatrixBE = new XmlButtonMatrixBE();
                        xmlButtonMatrixBE.PageNumber = matrixBE.PageNumber;
                        xmlButtonMatrixBE.Columns = matrixBE.Columns;
                        xmlButtonMatrixBE.Rows = matrixBE.Rows;
                        xmlButtonMatrixBE.Number = matrixBE.Number;
                        xmlButtonMatrixBE.ButtonWidth = matrixBE.ButtonWidth;
                        xmlButtonMatrixBE.ButtonHeight = matrixBE.ButtonHeight;
                        listXmlButtonMatrixBE.Add(xmlButtonMatrixBE);
                        #endregion

                        #region XmlButtonBE
                        // The same row-major walk and "FAMIX" filter as SaveAll, so one page
                        // exports exactly the cells that SaveAll would have written for it.
                        for (int Row = 0; Row < matrixBE.Rows; Row++)
                        {
                            for (int Column = 0; Column < matrixBE.Columns; Column++)
                            {
                                //Verifica se existe botão e se ele não é um FAMIX
                                if (matrixBE.Matrix[Row, Column] != null && !matrixBE.Matrix[Row, Column].Button.Name.Equals("FAMIX"))
                                {
                                    xmlButtonBE = new XmlButtonBE();
                                    xmlButtonBE.X = Row;
                                    xmlButtonBE.Y = Column;
                                    xmlButtonBE.PageNumber = matrixBE.Matrix[Row, Column].PageNumber;
                                    xmlButtonBE.Id = matrixBE.Matrix[Row, Column].Id;
                                    xmlButtonBE.Left = matrixBE.Matrix[Row, Column].Left;
                                    xmlButtonBE.Right = matrixBE.Matrix[Row, Column].Right;
                                    xmlButtonBE.Top = matrixBE.Matrix[Row, Column].Top;
                                    xmlButtonBE.Bottom = matrixBE.Matrix[Row, Column].Bottom;
                                    xmlButtonBE.Width = matrixBE.Matrix[Row, Column].Width;
                                    xmlButtonBE.Height = matrixBE.Matrix[Row, Column].Height;
                                    xmlButtonBE.Text = matrixBE.Matrix[Row, Column].Text;
                                    xmlButtonBE.Style = matrixBE.Matrix[Row, Column].Style;
                                    xmlButtonBE.FontColor = matrixBE.Matrix[Row, Column].FontColor;
                                    xmlButtonBE.FontDescription = matrixBE.Matrix[Row, Column].FontDescription;
                                    xmlButtonBE.Align = matrixBE.Matrix[Row, Column].Align;
                                    xmlButtonBE.AlignImage = matrixBE.Matrix[Row, Column].AlignImage;
                                    xmlButtonBE.Image = matrixBE.Matrix[Row, Column].Image;
                                    xmlButtonBE.Function = matrixBE.Matrix[Row, Column].Function;
                                    xmlButtonBE.Script = matrixBE.Matrix[Row, Column].Script;
                                    xmlButtonBE.Password = matrixBE.Matrix[Row, Column].Password;
                                    xmlButtonBE.Parameter = matrixBE.Matrix[Row, Column].Parameter;
                                    xmlButtonBE.ParameterPage = matrixBE.Matrix[Row, Column].ParameterPage;
                                    listXmlButtonBE.Add(xmlButtonBE);
                                }
                            }
                        }
                        #endregion

                        // The export saves buttons first, then the single-page layout record, and
                        // reports true only after both calls return.
                        XmlButtonBO.GetInstance().SaveXml(listXmlButtonBE, name_POS_XML_BUTTON);
                        XmlButtonMatrixBO.GetInstance().SaveXml(listXmlButtonMatrixBE, name_POS_XML_BUTTON_MATRIX);
                        return true;
                    }

                    // The page is listed in ListOfPages but listMatrixBE holds no grid for it; the
                    // freshly truncated files stay empty.
                    return false;
                }
                // The page number is not registered, so nothing was written.
                return false;

            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and turned into false, as in SaveAll.
                return false;
            }
        }

        /// <summary>
        /// Rebuilds every page from POS_XML_BUTTON_MATRIX_BE.xml and POS_XML_BUTTON_BE.xml. It
        /// replaces the caller's listMatrixBE through ref, refills ItemsSelectionWT.ListOfPages,
        /// and returns a Table for each page keyed by page number. On failure it shows an error
        /// dialog and returns null, and the caller's list keeps whatever pages had been added so
        /// far.
        /// </summary>
        public Dictionary<int, Table> LoadPages(ref List<ButtonMatrixBE> listMatrixBE)
        {
            // Only this dictionary is returned on success; every catch branch returns null instead
            // of the partial dictionary.
            Dictionary<int, Table> dictionary = new Dictionary<int, Table>();

            try
            {
                // The caller's list is replaced at once, so pages loaded before an exception stay
                // in the caller's new list even though null is returned.
                listMatrixBE = new List<ButtonMatrixBE>();
                Table newTable;
                List<XmlButtonBE> listXmlButtonBE = new List<XmlButtonBE>();
                List<XmlButtonMatrixBE> listXmlButtonMatrixBE = new List<XmlButtonMatrixBE>();
                // The static page list is emptied before any file is read. When the layout file is
                // missing, it stays empty and the method returns an empty dictionary.
                ItemsSelectionWT.ListOfPages = new List<int>();

                // Existence is checked under Constant.PathXml while LoadXml receives the bare file
                // name. When the file is absent, the list stays empty and the page loop does not
                // run.
                if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml"))
                {
                    // Todas as páginas existentes no arquivo POS_XML_BUTTON_MATRIX_BE.xml,
                    // lerá as informações armazenadas no arquivo e salvará numa lista
                    listXmlButtonMatrixBE = XmlButtonMatrixBO.GetInstance().LoadXml("POS_XML_BUTTON_MATRIX_BE.xml");
                }
                // When the button file is absent, every page is still created, with an all-null
                // matrix and an empty Table, and totalFilesSize keeps the value from an earlier
                // call.
                if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_BE.xml"))
                {
                    // Lerá todos os botões existentes no arquivo POS_XML_BUTTON_BE.xml, que foram mapeados
                    // com o auxílio do arquivo POS_XML_BUTTON_MATRIX_BE.xml
                    listXmlButtonBE = XmlButtonBO.GetInstance().LoadXml("POS_XML_BUTTON_BE.xml");

                    // The total is computed before the page loop so the splash text has a
                    // denominator from the first update on.
                    totalFilesSize = GetAllFilesSize(listXmlButtonBE);
                }

                // Para cada página existente no arquivo POS_XML_BUTTON_MATRIX_BE.xml
                foreach (XmlButtonMatrixBE page in listXmlButtonMatrixBE)
                {
                    #region Variables
                    // Matriz de Botões que será armazenada na Lista global
                    ButtonMatrixBE matrixBE = new ButtonMatrixBE();
                    // Matriz de Botões que será armazenada na Lista matrixBE
                    ButtonBE[,] buttonsArray = new ButtonBE[page.Rows, page.Columns];
                    // Table responsável por dispor os botões (que estão em forma de imagem) na Janela Principal
                    newTable = new Table((uint)(Convert.ToUInt32(page.Rows)), (uint)(Convert.ToUInt32(page.Columns)), true);
                    // The Table above is built homogeneous, with the page's rows and columns, so
                    // all cells get equal size. Convert.ToUInt32 throws on a negative Rows or
                    // Columns, which the outer catch turns into an error dialog and a null result.
                    newTable.RowSpacing = Constant.TableSpacing;
                    newTable.ColumnSpacing = Constant.TableSpacing;
                    newTable.BorderWidth = Constant.TableSpacing;
                    // Lista de todas as páginas existente na Janela Principal
                    ItemsSelectionWT.ListOfPages.Add(page.PageNumber);

                    // Ids already built on this page. The list is recreated for each page, so
                    // identical Ids on different pages each get their own widget.
                    List<string> viewedListButtons = new List<string>();
                    List<XmlButtonBE> listXmlButtonBE_PageNumber;
                    #endregion

                    // Selects this page's records in file order; that order decides which cell of
                    // a repeated Id gets the widget and which cells reuse it.
                    try
                    {
                        // Todos os botões que estão presente na página atual
                        listXmlButtonBE_PageNumber = listXmlButtonBE.FindAll(l => l.PageNumber == page.PageNumber);
                    }
                    catch (Exception ex)
                    {
                        // If the lookup throws, the page keeps an all-null matrix and an empty
                        // Table instead of aborting the whole load.
                        listXmlButtonBE_PageNumber = null;
                    }

                    if (listXmlButtonBE_PageNumber != null)
                    {
                        // This instance is replaced at the top of every iteration. Each stored
                        // cell needs its own ButtonBE, otherwise all cells would share one object
                        // holding the last button's values.
                        ButtonBE buttonBE = new ButtonBE();
                        //Para cada botão existente no arquivo POS_XML_BUTTON_BE.xml relacionado a página atual
                        foreach (XmlButtonBE button in listXmlButtonBE_PageNumber)
                        {
                            buttonBE = new ButtonBE();
                            //Todos os botões que estão repetidos na página são ignorados
                            if (!viewedListButtons.Contains(button.Id))
                            {
                                #region Visual Preview
                                // The parameterless widget is only a placeholder; every branch
                                // below replaces it with one built from a background image at the
                                // button's Width and Height.
                                CustomButtonCC newButton = new CustomButtonCC();
                                // FontColor is already a Gdk.Color in the record. FontDescription
                                // is a Pango description string parsed into a font.
                                Gdk.Color fontColor = button.FontColor;
                                Pango.FontDescription fontDesc = Pango.FontDescription.FromString(button.FontDescription);


                                // The background image is resolved in this order: the user buttons
                                // folder, then the style colour folder, then a logged fallback to
                                // "1.png". For example, Style "7" checks PathUserButtons + "7.png"
                                // and then PathStyleImageColor + "7.png". An empty Style or "[
                                // Select ]" uses transparent.png.
                                if (!string.IsNullOrEmpty(button.Style) && !button.Style.Equals("[ Select ]"))
                                {
                                    // Cores padrões
                                    if (File.Exists(Constant.PathUserButtons + button.Style + ".png"))
                                    {
                                        newButton = new CustomButtonCC(Constant.PathUserButtons + button.Style + ".png", button.Width, button.Height);
                                    }
                                    else if (File.Exists(Constant.PathStyleImageColor + button.Style + ".png"))
                                    {
                                        newButton = new CustomButtonCC(Constant.PathStyleImageColor + button.Style + ".png", button.Width, button.Height);
                                    }
                                    else
                                    {
                                        // Only this loader logs the missing image and falls back
                                        // to "1.png"; LoadTable, LoadButtonsFromBase64 and
                                        // DuplicatePage fall back silently to transparent.png.
                                        Log.Write("Image Missing: " + Constant.PathStyleImageColor + button.Style + ".png");
                                        newButton = new CustomButtonCC(Constant.PathStyleImageColor + "1.png", button.Width, button.Height);
                                    }
                                }
                                else
                                {
                                    newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png", button.Width, button.Height);
                                }

                                // Define algumas configurações específicas do botão
                                CustomButtonCC.Position posText = CustomButtonCC.Position.BottomCenter;
                                // These defaults apply when no branch below matches: text at
                                // BottomCenter, image at TopCenter.
                                CustomButtonCC.Position posImage = CustomButtonCC.Position.TopCenter;

                                #region Posição do Texto
                                // Text alignment accepts any Position name exactly, or the words
                                // BOTTOM, CENTER or TOP in any case. For example, "center" gives
                                // CenterCenter, "BottomLeft" gives BottomLeft, and "Left" keeps
                                // the BottomCenter default. Align must not be null: a null fails
                                // the first equality test, ToUpper then throws, and the outer
                                // catch aborts the whole load.
                                if (button.Align == CustomButtonCC.Position.BottomCenter.ToString() || button.Align.ToUpper() == "BOTTOM")
                                {
                                    posText = CustomButtonCC.Position.BottomCenter;
                                }
                                else if (button.Align == CustomButtonCC.Position.CenterCenter.ToString() || button.Align.ToUpper() == "CENTER")
                                {
                                    posText = CustomButtonCC.Position.CenterCenter;
                                }
                                else if (button.Align == CustomButtonCC.Position.TopCenter.ToString() || button.Align.ToUpper() == "TOP")
                                {
                                    posText = CustomButtonCC.Position.TopCenter;
                                }
                                else if (button.Align == CustomButtonCC.Position.BottomLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.BottomLeft;
                                }
                                else if (button.Align == CustomButtonCC.Position.CenterLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.CenterLeft;
                                }
                                else if (button.Align == CustomButtonCC.Position.TopLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.TopLeft;
                                }
                                else if (button.Align == CustomButtonCC.Position.BottomRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.BottomRight;
                                }
                                else if (button.Align == CustomButtonCC.Position.CenterRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.CenterRight;
                                }
                                else if (button.Align == CustomButtonCC.Position.TopRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.TopRight;
                                }
                                #endregion

                                #region Posição da Imagem
                                if (button.AlignImage == CustomButtonCC.Position.BottomCenter.ToString() || button.Align.ToUpper() == "TOP")
                                {
                                    posImage = CustomButtonCC.Position.BottomCenter;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.CenterCenter.ToString() || button.Align.ToUpper() == "CENTER")
                                {
                                    posImage = CustomButtonCC.Position.CenterCenter;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.TopCenter.ToString() || button.Align.ToUpper() == "BOTTOM")
                                {
                                    posImage = CustomButtonCC.Position.TopCenter;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.BottomLeft;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.CenterLeft;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.TopLeft;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.BottomRight;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.CenterRight;
                                }
                                else if (button.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.TopRight;
                                }
                                #endregion

                                // Stays null unless a price is put on the button; it is only used
                                // to read RetailPrice1.
                                ItemBE itemBE = null;

                                // A price is shown only when at least one terminal flag is on, the
                                // global item dictionary has entries, Function is "ITEM_N" in any
                                // letter case, and Parameter is a key of that dictionary. Function
                                // must be non-null here once a flag is on.
                                if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
                                {
                                    if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.Count > 0)
                                    {
                                        if (button.Function.Equals("ITEM_N", StringComparison.InvariantCultureIgnoreCase) &&
                                            GlobalVars.GlobalDictionaryItems.ContainsKey(button.Parameter))
                                        {
                                            itemBE = GlobalVars.GlobalDictionaryItems[button.Parameter];
                                            // The currency mask becomes a composite format string,
                                            // and the spaces are stripped from the result. For
                                            // example, a mask of "0.00" builds "{0:0.00}", which
                                            // formats a price of 2.5 as "2.50".
                                            newButton.SetPrice(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons, true) + "}", itemBE.RetailPrice1).Replace(" ", ""));
                                        }
                                    }
                                }

                                // Adiciona o Texto no Botão
                                CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(button.Text, posText, false, fontDesc, fontColor);
                                // Text is added before any image, and always, even when
                                // button.Text is empty.
                                newButton.AddItemTextBE(itemText);

                                // Caso o Botão tenha uma Imagem, adiciona ele no Botão
                                if (!string.IsNullOrEmpty(button.Image))
                                {
                                    int width = 0;
                                    int height = 0;
                                    string pathImage;

                                    // The image path is resolved in this order: "[ Select ]" gives
                                    // transparent.png from PathImageControls, then the user items
                                    // folder, then the style icon folder; anything else is logged
                                    // and also uses the transparent image.
                                    if (button.Image.Equals("[ Select ]"))
                                    {
                                        pathImage = Constant.PathImageControls + "transparent.png";
                                    }
                                    else if (File.Exists(Constant.PathUserItems + button.Image + ".png"))
                                    {
                                        pathImage = Constant.PathUserItems + button.Image + ".png";
                                    }
                                    else if (File.Exists(Constant.PathStyleImageIcon + button.Image + ".png"))
                                    {
                                        pathImage = Constant.PathStyleImageIcon + button.Image + ".png";
                                    }
                                    else
                                    {
                                        Log.Write("Image Missing: " + button.Image);
                                        pathImage = Constant.PathImageControls + "transparent.png";
                                    }

                                    // The pixbuf is fetched through a dictionary-based helper and
                                    // used here only to measure the image's natural size.
                                    Gdk.Pixbuf pixbufSize = Function.GetPixbufFromDictionary(pathImage);
                                    int widthCrop = Function.GetCropSizeWidth(button.Width, button.Text); // este é o ajuste de imagem na largura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)
                                    int heightCrop = Function.GetCropSizeHeight(button.Height, button.Text); // este é o ajuste de imagem na altura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)

                                    // An image that fits strictly inside the scaled button area,
                                    // less the crop margins, keeps its natural size; otherwise
                                    // ButtonBO computes a fitted size. For example, Width 120 with
                                    // widthCrop 20 compares the image width against
                                    // ViewUtils.scale(100), so a 64×64 image stays 64×64 if it
                                    // also fits the height test. Width uses scale and height uses
                                    // scaleHeight.
                                    if (pixbufSize.Width < ViewUtils.scale(button.Width - widthCrop) && pixbufSize.Height < ViewUtils.scaleHeight(button.Height - heightCrop))
                                    {
                                        width = pixbufSize.Width;
                                        height = pixbufSize.Height;
                                    }
                                    else
                                    {
                                        ButtonBO.GetInstance().GetItemImageOnButtonSize(button.Width, button.Height, widthCrop, heightCrop, out width, out height);
                                    }

                                    // For "[ Select ]" the measured size is overridden with the
                                    // button size less scale(50) in width and scaleHeight(50) in
                                    // height; the other loaders subtract scaleHeight(100) in
                                    // height.
                                    if (button.Image.Equals("[ Select ]"))
                                    {
                                        width = button.Width - ViewUtils.scale(50);
                                        height = button.Height - ViewUtils.scaleHeight(50);
                                    }

                                    CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(pathImage, width, height, posImage);
                                    newButton.AddItemImageBE(itemImage);
                                }
                                // Every loader uses the same small HeightRequest of scale(10).
                                newButton.HeightRequest = ViewUtils.scale(10);
                                // The widget carries the record's Id, which is the key the rest of
                                // this class matches on.
                                newButton.Id = button.Id;
                                // Long presses are posted to the GTK main loop through
                                // Application.Invoke, and the lambda captures this iteration's
                                // widget for ItemsSelectionWT.ARTIGOS. This loader attaches no
                                // Clicked handler; LoadButtonsFromBase64, DuplicatePage and the
                                // IMPPAGE path of LoadTable do.
                                newButton.LongPress += delegate(CustomButtonCC b)
                                                            {
                                                              Application.Invoke(delegate
                                                                                     {
                                                                                         ItemsSelectionWT.GetInstance().ARTIGOS(newButton);
                                                                                     });

                                                          };

                                #region ButtonME

                                // The new ButtonBE mirrors every record field plus the live
                                // widget, so it can be saved again by SaveAll or copied by
                                // DuplicatePage.
                                buttonBE.Button = newButton;
                                buttonBE.PageNumber = button.PageNumber;
                                buttonBE.Left = button.Left;
                                buttonBE.Right = button.Right;
                                buttonBE.Top = button.Top;
                                buttonBE.Bottom = button.Bottom;
                                buttonBE.Id = button.Id;
                                buttonBE.Height = button.Height;
                                buttonBE.Width = button.Width;
                                buttonBE.Text = button.Text;
                                buttonBE.ItemId = button.ItemId;
                                buttonBE.Script = button.Script;
                                buttonBE.Function = button.Function;
                                buttonBE.Password = button.Password;
                                buttonBE.FontDescription = button.FontDescription;
                                buttonBE.FontColor = button.FontColor;
                                buttonBE.Style = button.Style;
                                buttonBE.Image = button.Image;
                                buttonBE.Align = button.Align;
                                buttonBE.AlignImage = button.AlignImage;
                                buttonBE.Parameter = button.Parameter;
                                buttonBE.ParameterPage = button.ParameterPage;

                                #endregion

                                // Define o Botão em uma Matrida de Botões auxiliar
                                buttonsArray[button.X, button.Y] = buttonBE;
                                // Adiciona o Botão na Janela Principal
                                ButtonBO.GetInstance().InsertIntoTable(buttonBE, ref newTable);


                                #endregion
                            }
                            else
                            //Caso o botão exista já foi adicionado a Matrix, busca o mesmo e adiciona na Matrix atual
                            {
                                // For a repeated Id, the cell is pointed at the ButtonBE already
                                // built for that Id, so one object and one widget cover several
                                // cells and InsertIntoTable runs only once per Id. For example, Id
                                // "A" at (0,0) then (0,1) builds at (0,0), and (0,1) receives the
                                // same object.
                                buttonsArray[button.X, button.Y] = ButtonBO.GetInstance().FindById(buttonsArray, button.Id);
                            }
                            // Adiciona o Botão em uma lista de botões já vistos
                            viewedListButtons.Add(button.Id);

                            // Progress counts every record of the page, repeats included, using
                            // the same PathStyleImageColor path rule as GetAllFilesSize, so the
                            // running total follows the denominator computed earlier.
                            if (File.Exists(Constant.PathStyleImageColor + button.Style + ".png"))
                            {
                                fileInfo = new FileInfo(Constant.PathStyleImageColor + button.Style + ".png");
                                currentTotalFileSize += fileInfo.Length;
                            }
                        }
                    }
                    // The splash text changes only when the whole-megabyte part grows. For
                    // example, last 2.9 and current 3.4 compare 2 < 3, so the text shows
                    // translation 2305 followed by "3.4/10.25MBytes" for a 10.25 MB total, and
                    // last becomes 3.4. At 3.8 the test is 3 < 3, so nothing is updated.
                    if ( (int)_lastTotalFilesSize < (int)(currentTotalFileSize / 1024 / 1024))
                    {
                        MainWindow.splashWindow.SetText(Language.Translate(2305) + " " + Math.Round(currentTotalFileSize / 1024 / 1024, 2).ToString() + "/" + Math.Round(totalFilesSize / 1024 / 1024, 2).ToString() + "MBytes");

                        // Runs one pending GTK iteration so the splash window can repaint while
                        // this loop keeps the main thread busy.
                        if (Application.EventsPending())
                            Application.RunIteration();

                        _lastTotalFilesSize = currentTotalFileSize / 1024 / 1024;
                    }

                    // The grid is finished only after all of the page's buttons are placed, and it
                    // takes its size and button dimensions from the page record.
                    matrixBE.Matrix = buttonsArray;
                    matrixBE.PageNumber = page.PageNumber;
                    matrixBE.Rows = page.Rows;
                    matrixBE.Columns = page.Columns;
                    matrixBE.Number = page.Number;
                    matrixBE.ButtonWidth = page.ButtonWidth;
                    matrixBE.ButtonHeight = page.ButtonHeight;
                    // Dictionary.Add throws on a page number that appears twice in the layout
                    // file; the general catch then shows "ERRO" and returns null.
                    dictionary.Add(page.PageNumber, newTable);
                    listMatrixBE.Add(matrixBE);
                }
                // The pages are kept in ascending order whatever order the layout file lists them
                // in.
                ItemsSelectionWT.ListOfPages.Sort((X, Y) => X.CompareTo(Y));
                return dictionary;
            }
            catch (FileNotFoundException ex)
            {
                // A missing file raised anywhere in the load gets the translated title 2405 and
                // message 2406 with the exception text, then null.
                MessageDG.ShowError(Language.Translate(2405),
                                     string.Format(Language.Translate(2406), ex.Message));
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure shows its raw message under the fixed title "ERRO" and returns
                // null.
                MessageDG.ShowError("ERRO", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one page from a base64 string holding a serialized List&lt;XmlButtonBE&gt;. It
        /// uses newMatrix only for its Rows and Columns, replaces it through ref with a fresh grid
        /// for pageNumber, and returns the filled Table. It returns null when deserialization fails
        /// or newMatrix is null. Every record in the list is placed, whatever PageNumber it
        /// carries.
        /// </summary>
        public Table LoadButtonsFromBase64(string base64, ref ButtonMatrixBE newMatrix, int pageNumber)
        {
            // The decode runs before the try block, so an exception thrown by FromBase64 is not
            // caught by the catch below.
            var xmlString = base64.FromBase64();
            Table newTable;
            List<XmlButtonBE> listXmlButtonBE = null;
            try
            {
                // A deserialization failure is logged and leaves the list null, which makes the
                // method return null.
                var serializer = new XmlSerializer(typeof (List<XmlButtonBE>));
                using (TextReader reader = new StringReader(xmlString))
                {
                    listXmlButtonBE = (List<XmlButtonBE>) serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            if (listXmlButtonBE == null)
                return null;

            if (newMatrix != null)
            {
                #region Variables
                // Table responsável por dispor os botões (que estão em forma de imagem) na Janela Principal
                newTable = new Table((uint)(Convert.ToUInt32(newMatrix.Rows)),
                                     (uint)(Convert.ToUInt32(newMatrix.Columns)), true);
                // Spacing and border use the same constant as the other loaders, so imported pages
                // line up with loaded ones.
                newTable.RowSpacing = Constant.TableSpacing;
                newTable.ColumnSpacing = Constant.TableSpacing;
                newTable.BorderWidth = Constant.TableSpacing;


                // The loop writes into newMatrix.Matrix directly, so this constructor must
                // allocate the grid at Rows × Columns; each record's X and Y must fall inside it.
                newMatrix = new ButtonMatrixBE(newMatrix.Rows, newMatrix.Columns, pageNumber);

                // Ids already built in this import; a repeated Id reuses the first widget instead
                // of creating another.
                List<string> viewedListButtons = new List<string>();
                #endregion


                ButtonBE buttonBE = new ButtonBE();
                //Para cada botão existente na lista relacionado a página atual
                foreach (XmlButtonBE button in listXmlButtonBE)
                {
                    // A fresh ButtonBE per record, since each built one is stored in the grid.
                    buttonBE = new ButtonBE();
                    //Todos os botões que estão repetidos na página são ignorados
                    if (!viewedListButtons.Contains(button.Id))
                    {
                        #region Visual Preview
                        CustomButtonCC newButton = new CustomButtonCC();
                        Gdk.Color fontColor = button.FontColor;
                        Pango.FontDescription fontDesc = Pango.FontDescription.FromString(button.FontDescription);


                        // The same background order as LoadPages, user buttons folder then style
                        // colour folder, but a missing image falls back silently to
                        // transparent.png.
                        if (!string.IsNullOrEmpty(button.Style) && !button.Style.Equals("[ Select ]"))
                        {
                            // Cores padrões
                            if (File.Exists(Constant.PathUserButtons + button.Style + ".png"))
                            {
                                newButton = new CustomButtonCC(Constant.PathUserButtons + button.Style + ".png",
                                                               button.Width, button.Height);
                            }
                            else if (File.Exists(Constant.PathStyleImageColor + button.Style + ".png"))
                            {
                                newButton = new CustomButtonCC(Constant.PathStyleImageColor + button.Style + ".png",
                                                               button.Width, button.Height);
                            }
                            else
                            {
                                newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png",
                                                               button.Width, button.Height);
                            }
                        }
                        else
                        {
                            newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png",
                                                           button.Width, button.Height);
                        }

                        // Define algumas configurações específicas do botão
                        CustomButtonCC.Position posText = CustomButtonCC.Position.BottomCenter;
                        CustomButtonCC.Position posImage = CustomButtonCC.Position.TopCenter;

                        #region Posição do Texto
                        // Only exact Position names are recognised here; words such as "CENTER"
                        // keep the BottomCenter default.
                        if (button.Align == CustomButtonCC.Position.BottomCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.TopCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.BottomLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.TopLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.BottomRight.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomRight;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterRight.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterRight;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopRight.ToString())
                        {
                            posText = CustomButtonCC.Position.TopRight;
                        }
                        #endregion

                        #region Posição da Imagem
                        // Image alignment reads only AlignImage, matching exact Position names;
                        // anything else keeps TopCenter.
                        if (button.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomRight;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterRight;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopRight;
                        }
                        #endregion

                        // Adiciona o Texto no Botão
                        CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(button.Text,
                                                                                           posText, false,
                                                                                           fontDesc, fontColor);
                        // Text is attached before the optional image, the same as in LoadPages.
                        newButton.AddItemTextBE(itemText);

                        // Caso o Botão tenha uma Imagem, adiciona ele no Botão
                        if (!string.IsNullOrEmpty(button.Image))
                        {
                            int width = 0;
                            int height = 0;
                            string pathImage;

                            // Here "[ Select ]" and unresolved images use transparent.png from
                            // PathStyleImageColor, and nothing is logged.
                            if (button.Image.Equals("[ Select ]"))
                            {
                                pathImage = Constant.PathStyleImageColor + "transparent.png";
                            }
                            else if (File.Exists(Constant.PathUserItems + button.Image + ".png"))
                            {
                                pathImage = Constant.PathUserItems + button.Image + ".png";
                            }
                            else if (File.Exists(Constant.PathStyleImageIcon + button.Image + ".png"))
                            {
                                pathImage = Constant.PathStyleImageIcon + button.Image + ".png";
                            }
                            else
                            {
                                pathImage = Constant.PathStyleImageColor + "transparent.png";
                            }

                            Gdk.Pixbuf pixbufSize = Function.GetPixbufFromDictionary(pathImage);
                            int widthCrop = Function.GetCropSizeWidth(button.Width, button.Text); // este é o ajuste de imagem na largura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)
                            int heightCrop = Function.GetCropSizeHeight(button.Height, button.Text); // este é o ajuste de imagem na altura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)

                            // The same fit test as LoadPages: the natural size is kept only when
                            // the image is strictly smaller than the scaled area inside the crop
                            // margins.
                            if (pixbufSize.Width < ViewUtils.scale(button.Width - widthCrop) && pixbufSize.Height < ViewUtils.scaleHeight(button.Height - heightCrop))
                            {
                                width = pixbufSize.Width;
                                height = pixbufSize.Height;
                            }
                            else
                            {
                                ButtonBO.GetInstance().GetItemImageOnButtonSize(button.Width, button.Height, widthCrop, heightCrop, out width, out height);
                            }

                            // For "[ Select ]" the image is sized to the button less scale(50)
                            // wide and scaleHeight(100) high.
                            if (button.Image.Equals("[ Select ]"))
                            {
                                width = button.Width - ViewUtils.scale(50);
                                height = button.Height - ViewUtils.scaleHeight(100);
                            }

                            CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(pathImage, width,
                                                                                                  height, posImage);
                            newButton.AddItemImageBE(itemImage);
                        }
                        // The widget gets the same height request and Id assignment as in
                        // LoadPages.
                        newButton.HeightRequest = ViewUtils.scale(10);
                        newButton.Id = button.Id;

                        // Imported buttons react to a click through GetActiveButton; no long-press
                        // handler is attached.
                        newButton.Clicked += ItemsSelectionWT.GetInstance().GetActiveButton;

                        #region ButtonME

                        // The page number comes from the argument, not from the record, so records
                        // exported from another page land on the target page.
                        buttonBE.PageNumber = pageNumber;
                        buttonBE.Button = newButton;
                        buttonBE.Left = button.Left;
                        buttonBE.Right = button.Right;
                        buttonBE.Top = button.Top;
                        buttonBE.Bottom = button.Bottom;
                        buttonBE.Id = button.Id;
                        buttonBE.Height = button.Height;
                        buttonBE.Width = button.Width;
                        buttonBE.Text = button.Text;
                        buttonBE.ItemId = button.ItemId;
                        buttonBE.Script = button.Script;
                        buttonBE.Function = button.Function;
                        buttonBE.Password = button.Password;
                        buttonBE.FontDescription = button.FontDescription;
                        buttonBE.FontColor = button.FontColor;
                        buttonBE.Style = button.Style;
                        buttonBE.Image = button.Image;
                        buttonBE.Align = button.Align;
                        buttonBE.AlignImage = button.AlignImage;
                        buttonBE.Parameter = button.Parameter;
                        buttonBE.ParameterPage = button.ParameterPage;

                        #endregion

                        // Define o Botão em uma Matrida de Botões auxiliar
                        newMatrix.Matrix[button.X, button.Y] = buttonBE;
                        // Adiciona o Botão na Janela Principal
                        ButtonBO.GetInstance().InsertIntoTable(buttonBE, ref newTable);

                        #endregion
                    }
                    else
                    //Caso o botão exista já foi adicionado a Matrix, busca o mesmo e adiciona na Matrix atual
                    {
                        // Reuses the ButtonBE built earlier for this Id through the ButtonMatrixBE
                        // overload of FindById, so several cells share one object.
                        newMatrix.Matrix[button.X, button.Y] = ButtonBO.GetInstance().FindById(newMatrix, button.Id);
                    }
                    // Adiciona o Botão em uma lista de botões já vistos
                    viewedListButtons.Add(button.Id);
                }
            }
            else
            {
                // No target grid is given, so there are no dimensions to build from.
                return null;
            }

            // The same Table holds every inserted widget; the caller receives the grid through the
            // ref parameter.
            return newTable;
        }

        /// <summary>
        /// Loads one page from the named layout and button files. With IMPPAGE false it picks
        /// records whose PageNumber equals pageNumber. With IMPPAGE true it picks records numbered
        /// 9999, then stamps them with pageNumber and wires click handling. It returns null when no
        /// layout record matches.
        /// </summary>
        public Table LoadTable(ref ButtonMatrixBE newMatrix, int pageNumber, string pathXmlMatrix, string pathXmlButtons, bool IMPPAGE)
        {
            // Assigned only in the branch that finds a layout record; every other path returns
            // null first.
            Table newTable;
            XmlButtonMatrixBE listXmlButtonMatrixBE = new XmlButtonMatrixBE();
            List<XmlButtonBE> listXmlButtonBE = new List<XmlButtonBE>();
            List<XmlButtonMatrixBE> listXmlMatrixBE = new List<XmlButtonMatrixBE>();

            // Missing files leave empty lists, so Find yields null and the method returns null
            // without building anything.
            if (File.Exists(Constant.PathXml + pathXmlMatrix))
            {
                listXmlMatrixBE = XmlButtonMatrixBO.GetInstance().LoadXml(pathXmlMatrix);
            }

            if (File.Exists(Constant.PathXml + pathXmlButtons))
            {
                listXmlButtonBE = XmlButtonBO.GetInstance().LoadXml(pathXmlButtons);
            }

            try
            {

                // Find returns the first matching layout record or null; later duplicates are
                // ignored.
                if (IMPPAGE)
                {
                    listXmlButtonMatrixBE = listXmlMatrixBE.Find(a => a.PageNumber == 9999);
                }
                else
                {
                    listXmlButtonMatrixBE = listXmlMatrixBE.Find(a => a.PageNumber == pageNumber);
                }

            }
            catch (Exception ex)
            {
                // A failed lookup is treated like a missing record.
                listXmlButtonMatrixBE = null;
            }

            // Everything below depends on the selected record's Rows and Columns.
            if (listXmlButtonMatrixBE != null)
            {
                #region Variables
                // Table responsável por dispor os botões (que estão em forma de imagem) na Janela Principal
                newTable = new Table((uint)(Convert.ToUInt32(listXmlButtonMatrixBE.Rows)),
                                     (uint)(Convert.ToUInt32(listXmlButtonMatrixBE.Columns)), true);
                newTable.RowSpacing = Constant.TableSpacing;
                newTable.ColumnSpacing = Constant.TableSpacing;
                newTable.BorderWidth = Constant.TableSpacing;

                // A fresh grid replaces the caller's matrix through ref, sized from the layout
                // record; the loop writes straight into its Matrix.
                newMatrix = new ButtonMatrixBE(listXmlButtonMatrixBE.Rows, listXmlButtonMatrixBE.Columns, pageNumber);


                // The button filter uses the same page number as the layout lookup, so the two
                // always describe the same page.
                if (IMPPAGE)
                {
                    listXmlButtonBE = listXmlButtonBE.FindAll(i => i.PageNumber == 9999);
                }
                else
                {
                    listXmlButtonBE = listXmlButtonBE.FindAll(i => i.PageNumber == pageNumber);
                }
                // Repeated Ids within this page reuse the first widget.
                List<string> viewedListButtons = new List<string>();
                #endregion

                // Replaced for each record, because every placed cell needs its own ButtonBE.
                ButtonBE buttonBE = new ButtonBE();
                //Para cada botão existente no arquivo relacionado a página atual
                foreach (XmlButtonBE button in listXmlButtonBE)
                {
                    buttonBE = new ButtonBE();
                    //Todos os botões que estão repetidos na página são ignorados
                    if (!viewedListButtons.Contains(button.Id))
                    {
                        #region Visual Preview
                        CustomButtonCC newButton = new CustomButtonCC();
                        Gdk.Color fontColor = button.FontColor;
                        Pango.FontDescription fontDesc = Pango.FontDescription.FromString(button.FontDescription);


                        // The background is resolved from the user buttons folder, then the style
                        // colour folder, then silently falls back to transparent.png.
                        if (!string.IsNullOrEmpty(button.Style) && !button.Style.Equals("[ Select ]"))
                        {
                            // Cores padrões
                            if (File.Exists(Constant.PathUserButtons + button.Style + ".png"))
                            {
                                newButton = new CustomButtonCC(Constant.PathUserButtons + button.Style + ".png",
                                                               button.Width, button.Height);
                            }
                            else if (File.Exists(Constant.PathStyleImageColor + button.Style + ".png"))
                            {
                                newButton = new CustomButtonCC(Constant.PathStyleImageColor + button.Style + ".png",
                                                               button.Width, button.Height);
                            }
                            else
                            {
                                newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png", button.Width, button.Height);
                            }
                        }
                        else
                        {
                            newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png",
                                                           button.Width, button.Height);
                        }

                        // Define algumas configurações específicas do botão
                        CustomButtonCC.Position posText = CustomButtonCC.Position.BottomCenter;
                        CustomButtonCC.Position posImage = CustomButtonCC.Position.TopCenter;

                        #region Posição do Texto
                        // Exact Position names only, as in LoadButtonsFromBase64.
                        if (button.Align == CustomButtonCC.Position.BottomCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopCenter.ToString())
                        {
                            posText = CustomButtonCC.Position.TopCenter;
                        }
                        else if (button.Align == CustomButtonCC.Position.BottomLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopLeft.ToString())
                        {
                            posText = CustomButtonCC.Position.TopLeft;
                        }
                        else if (button.Align == CustomButtonCC.Position.BottomRight.ToString())
                        {
                            posText = CustomButtonCC.Position.BottomRight;
                        }
                        else if (button.Align == CustomButtonCC.Position.CenterRight.ToString())
                        {
                            posText = CustomButtonCC.Position.CenterRight;
                        }
                        else if (button.Align == CustomButtonCC.Position.TopRight.ToString())
                        {
                            posText = CustomButtonCC.Position.TopRight;
                        }
                        #endregion

                        #region Posição da Imagem
                        // Reads AlignImage alone; unmatched values keep TopCenter.
                        if (button.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopCenter;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopLeft;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.BottomRight;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.CenterRight;
                        }
                        else if (button.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                        {
                            posImage = CustomButtonCC.Position.TopRight;
                        }
                        #endregion

                        // Adiciona o Texto no Botão
                        CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(button.Text,
                                                                                           posText, false,
                                                                                           fontDesc, fontColor);
                        // The text item is always added, before any image.
                        newButton.AddItemTextBE(itemText);

                        // Caso o Botão tenha uma Imagem, adiciona ele no Botão
                        if (!string.IsNullOrEmpty(button.Image))
                        {
                            int width = 0;
                            int height = 0;
                            string pathImage;

                            // "[ Select ]" and unresolved images fall back to
                            // PathStyleImageColor's transparent.png without logging.
                            if (button.Image.Equals("[ Select ]"))
                            {
                                pathImage = Constant.PathStyleImageColor + "transparent.png";
                            }
                            else if (File.Exists(Constant.PathUserItems + button.Image + ".png"))
                            {
                                pathImage = Constant.PathUserItems + button.Image + ".png";
                            }
                            else if (File.Exists(Constant.PathStyleImageIcon + button.Image + ".png"))
                            {
                                pathImage = Constant.PathStyleImageIcon + button.Image + ".png";
                            }
                            else
                            {
                                pathImage = Constant.PathStyleImageColor + "transparent.png";
                            }

                            Gdk.Pixbuf pixbufSize = Function.GetPixbufFromDictionary(pathImage);
                            int widthCrop = Function.GetCropSizeWidth(button.Width, button.Text); // este é o ajuste de imagem na largura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)
                            int heightCrop = Function.GetCropSizeHeight(button.Height, button.Text); // este é o ajuste de imagem na altura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)

                            // Natural size when the image fits strictly inside the scaled, cropped
                            // area; otherwise the size comes from ButtonBO.
                            if (pixbufSize.Width < ViewUtils.scale(button.Width - widthCrop) && pixbufSize.Height < ViewUtils.scaleHeight(button.Height - heightCrop))
                            {
                                width = pixbufSize.Width;
                                height = pixbufSize.Height;
                            }
                            else
                            {
                                ButtonBO.GetInstance().GetItemImageOnButtonSize(button.Width, button.Height, widthCrop, heightCrop, out width, out height);
                            }

                            // "[ Select ]" gets the button size less scale(50) and
                            // scaleHeight(100).
                            if (button.Image.Equals("[ Select ]"))
                            {
                                width = button.Width - ViewUtils.scale(50);
                                height = button.Height - ViewUtils.scaleHeight(100);
                            }

                            CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(pathImage, width,
                                                                                                  height, posImage);
                            newButton.AddItemImageBE(itemImage);
                        }
                        newButton.HeightRequest = ViewUtils.scale(10);
                        newButton.Id = button.Id;

                        // Only the IMPPAGE path wires GetActiveButton; pages loaded by number get
                        // no click handler here.
                        if (IMPPAGE)
                        {
                            newButton.Clicked += ItemsSelectionWT.GetInstance().GetActiveButton;
                        }

                        #region ButtonME

                        // With IMPPAGE the records keep their file page number only until this
                        // point, where they are restamped with the target pageNumber.
                        if (IMPPAGE)
                        {
                            buttonBE.PageNumber = pageNumber;
                        }
                        else
                        {
                            buttonBE.PageNumber = button.PageNumber;
                        }
                        buttonBE.Button = newButton;
                        buttonBE.Left = button.Left;
                        buttonBE.Right = button.Right;
                        buttonBE.Top = button.Top;
                        buttonBE.Bottom = button.Bottom;
                        buttonBE.Id = button.Id;
                        buttonBE.Height = button.Height;
                        buttonBE.Width = button.Width;
                        buttonBE.Text = button.Text;
                        buttonBE.ItemId = button.ItemId;
                        buttonBE.Script = button.Script;
                        buttonBE.Function = button.Function;
                        buttonBE.Password = button.Password;
                        buttonBE.FontDescription = button.FontDescription;
                        buttonBE.FontColor = button.FontColor;
                        buttonBE.Style = button.Style;
                        buttonBE.Image = button.Image;
                        buttonBE.Align = button.Align;
                        buttonBE.AlignImage = button.AlignImage;
                        buttonBE.Parameter = button.Parameter;
                        buttonBE.ParameterPage = button.ParameterPage;
                        #endregion

                        // Define o Botão em uma Matrida de Botões auxiliar
                        newMatrix.Matrix[button.X, button.Y] = buttonBE;
                        // Adiciona o Botão na Janela Principal
                        ButtonBO.GetInstance().InsertIntoTable(buttonBE, ref newTable);

                        #endregion
                    }
                    else
                    //Caso o botão exista já foi adicionado a Matrix, busca o mesmo e adiciona na Matrix atual
                    {
                        // A repeated Id points at the ButtonBE already built, through the matrix
                        // overload of FindById.
                        newMatrix.Matrix[button.X, button.Y] = ButtonBO.GetInstance().FindById(newMatrix, button.Id);
                    }
                    // Adiciona o Botão em uma lista de botões já vistos
                    viewedListButtons.Add(button.Id);
                }
                #region ButtonME
                // The grid's page number follows the same rule as the buttons': the target under
                // IMPPAGE, the record's own number otherwise.
                if (IMPPAGE)
                {
                    newMatrix.PageNumber = pageNumber;
                }
                else
                {
                    newMatrix.PageNumber = listXmlButtonMatrixBE.PageNumber;
                }
                // Size and button dimensions are copied from the selected layout record.
                newMatrix.Rows = listXmlButtonMatrixBE.Rows;
                newMatrix.Columns = listXmlButtonMatrixBE.Columns;
                newMatrix.Number = listXmlButtonMatrixBE.Number;
                newMatrix.ButtonWidth = listXmlButtonMatrixBE.ButtonWidth;
                newMatrix.ButtonHeight = listXmlButtonMatrixBE.ButtonHeight;
                #endregion
            }
            else
            {
                // No layout record matched, so the caller's matrix is left unchanged.
                return null;
            }

            // Returns the Table filled with one widget per distinct Id.
            return newTable;
        }

        /// <summary>
        /// Returns the one grid for pageNumber. Single throws on zero matches or on more than one,
        /// and either case becomes null, so two grids sharing a number are indistinguishable from
        /// none. A null list also ends in null.
        /// </summary>
        public ButtonMatrixBE FindMatrix(List<ButtonMatrixBE> listMatrixBE, int pageNumber)
        {
            try
            {
                return listMatrixBE.Single(a => a.PageNumber == pageNumber);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies a grid to newPageNumber, giving every distinct button a new Id and a new widget.
        /// It registers the result in MainWindow.listMatrixBE, MainWindow.GlobalPages and
        /// ItemsSelectionWT.ListOfPages, then returns true. Any exception is logged and returns
        /// false.
        /// </summary>
        public bool DuplicatePage(int newPageNumber, ButtonMatrixBE matrixButtons)
        {
            try
            {
                ButtonBE newButtonBE = new ButtonBE();
                ButtonBE buttonBE;
                // Maps each source Id to its new Id, so cells that shared one source button share
                // one new button. For example, source Id "A" in cells (0,0) and (0,1) gets one new
                // Id at (0,0), and (0,1) finds it through auxDico["A"].
                Dictionary<String, String> auxDico = new Dictionary<string, string>();
                // The copy has the source's Rows and Columns, and its Matrix is written directly
                // below, so the constructor must allocate it at that size.
                ButtonMatrixBE newMatrixButtons = new ButtonMatrixBE(matrixButtons.Rows, matrixButtons.Columns, newPageNumber);
                // The new Table is homogeneous and sized like the source, with the shared spacing
                // constant.
                Table newTable = new Table((uint)(Convert.ToUInt32(matrixButtons.Rows)), (uint)(Convert.ToUInt32(matrixButtons.Columns)), true);
                newTable.RowSpacing = Constant.TableSpacing;
                newTable.ColumnSpacing = Constant.TableSpacing;
                newTable.BorderWidth = Constant.TableSpacing;

                List<string> viewedListButtons = new List<string>();

                // The walk goes row by row, so the first cell of a shared button in reading order
                // decides where its widget is inserted.
                for (int Row = 0; Row < matrixButtons.Rows; Row++)
                {
                    for (int Column = 0; Column < matrixButtons.Columns; Column++)
                    {
                        if (matrixButtons.Matrix[Row, Column] != null)
                        {

                            // A new Id is requested for every non-null cell, but it is used only
                            // when the cell's source Id has not been seen.
                            string newId = Function.GetUniqueName("Id");

                            newButtonBE = new ButtonBE();
                            buttonBE = new ButtonBE();
                            // buttonBE refers to the source cell's object; the copy is built in
                            // newButtonBE, and the source is only read.
                            buttonBE = matrixButtons.Matrix[Row, Column];

                            //Todos os botões que estão repetidos na página são ignorados
                            if (!viewedListButtons.Contains(buttonBE.Id))
                            {
                                // Add throws on a repeated key; the viewedListButtons check above
                                // keeps each source Id to one Add.
                                auxDico.Add(buttonBE.Id, newId);

                                #region Visual Preview
                                CustomButtonCC newButton = new CustomButtonCC();
                                Gdk.Color fontColor = buttonBE.FontColor;
                                Pango.FontDescription fontDesc = Pango.FontDescription.FromString(buttonBE.FontDescription);


                                // Background resolution matches LoadTable, falling back to
                                // transparent.png.
                                if (!string.IsNullOrEmpty(buttonBE.Style) && !buttonBE.Style.Equals("[ Select ]"))
                                {
                                    // Cores padrões
                                    if (File.Exists(Constant.PathUserButtons + buttonBE.Style + ".png"))
                                    {
                                        newButton = new CustomButtonCC(Constant.PathUserButtons + buttonBE.Style + ".png",
                                                                       buttonBE.Width, buttonBE.Height);
                                    }
                                    else if (File.Exists(Constant.PathStyleImageColor + buttonBE.Style + ".png"))
                                    {
                                        newButton = new CustomButtonCC(Constant.PathStyleImageColor + buttonBE.Style + ".png",
                                                                       buttonBE.Width, buttonBE.Height);
                                    }
                                    else
                                    {
                                        newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png",
                                                           buttonBE.Width, buttonBE.Height);
                                    }
                                }
                                else
                                {
                                    newButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png",
                                                                   buttonBE.Width, buttonBE.Height);
                                }

                                // Define algumas configurações específicas do botão
                                CustomButtonCC.Position posText = CustomButtonCC.Position.BottomCenter;
                                CustomButtonCC.Position posImage = CustomButtonCC.Position.TopCenter;

                                #region Posição do Texto
                                // Exact Position names only; unmatched values keep BottomCenter.
                                if (buttonBE.Align == CustomButtonCC.Position.BottomCenter.ToString())
                                {
                                    posText = CustomButtonCC.Position.BottomCenter;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.CenterCenter.ToString())
                                {
                                    posText = CustomButtonCC.Position.CenterCenter;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.TopCenter.ToString())
                                {
                                    posText = CustomButtonCC.Position.TopCenter;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.BottomLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.BottomLeft;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.CenterLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.CenterLeft;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.TopLeft.ToString())
                                {
                                    posText = CustomButtonCC.Position.TopLeft;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.BottomRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.BottomRight;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.CenterRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.CenterRight;
                                }
                                else if (buttonBE.Align == CustomButtonCC.Position.TopRight.ToString())
                                {
                                    posText = CustomButtonCC.Position.TopRight;
                                }
                                #endregion

                                #region Posição da Imagem
                                // AlignImage alone decides the image position; unmatched values
                                // keep TopCenter.
                                if (buttonBE.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
                                {
                                    posImage = CustomButtonCC.Position.BottomCenter;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
                                {
                                    posImage = CustomButtonCC.Position.CenterCenter;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
                                {
                                    posImage = CustomButtonCC.Position.TopCenter;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.BottomLeft;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.CenterLeft;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                                {
                                    posImage = CustomButtonCC.Position.TopLeft;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.BottomRight;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.CenterRight;
                                }
                                else if (buttonBE.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                                {
                                    posImage = CustomButtonCC.Position.TopRight;
                                }
                                #endregion

                                // Adiciona o Texto no Botão
                                CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(buttonBE.Text,
                                                                                                   posText, false,
                                                                                                   fontDesc, fontColor);
                                // The text is added before the name and image, as in the loaders.
                                newButton.AddItemTextBE(itemText);

                                // The copy keeps the source widget's Name, so name-based checks
                                // such as SaveAll's "FAMIX" filter treat both pages alike.
                                newButton.Name = matrixButtons.Matrix[Row, Column].Button.Name;

                                // Caso o Botão tenha uma Imagem, adiciona ele no Botão
                                if (!string.IsNullOrEmpty(buttonBE.Image))
                                {
                                    int width = 0;
                                    int height = 0;
                                    string pathImage;

                                    // "[ Select ]" and unresolved images use PathStyleImageColor's
                                    // transparent.png.
                                    if (buttonBE.Image.Equals("[ Select ]"))
                                    {
                                        pathImage = Constant.PathStyleImageColor + "transparent.png";
                                    }
                                    else if (File.Exists(Constant.PathUserItems + buttonBE.Image + ".png"))
                                    {
                                        pathImage = Constant.PathUserItems + buttonBE.Image + ".png";
                                    }
                                    else if (File.Exists(Constant.PathStyleImageIcon + buttonBE.Image + ".png"))
                                    {
                                        pathImage = Constant.PathStyleImageIcon + buttonBE.Image + ".png";
                                    }
                                    else
                                    {
                                        pathImage = Constant.PathStyleImageColor + "transparent.png";
                                    }

                                    Gdk.Pixbuf pixbufSize = Function.GetPixbufFromDictionary(pathImage);
                                    int widthCrop = Function.GetCropSizeWidth(buttonBE.Width, buttonBE.Text); // este é o ajuste de imagem na largura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)
                                    int heightCrop = Function.GetCropSizeHeight(buttonBE.Height, buttonBE.Text); // este é o ajuste de imagem na altura, considerando (o texto nas margens do botão, os distanciamentos de uma margem a outra)

                                    // Unlike the loaders, a null pixbuf is tested here and sends
                                    // the size calculation to ButtonBO instead of reading its
                                    // dimensions.
                                    if (pixbufSize != null && pixbufSize.Width < ViewUtils.scale(buttonBE.Width - widthCrop) && pixbufSize.Height < ViewUtils.scaleHeight(buttonBE.Height - heightCrop))
                                    {
                                        width = pixbufSize.Width;
                                        height = pixbufSize.Height;
                                    }
                                    else
                                    {
                                        ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonBE.Width, buttonBE.Height, widthCrop, heightCrop, out width, out height);
                                    }

                                    // "[ Select ]" gets the button size less scale(50) and
                                    // scaleHeight(100).
                                    if (buttonBE.Image.Equals("[ Select ]"))
                                    {
                                        width = buttonBE.Width - ViewUtils.scale(50);
                                        height = buttonBE.Height - ViewUtils.scaleHeight(100);
                                    }

                                    CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(pathImage, width, height, posImage);
                                    newButton.AddItemImageBE(itemImage);
                                }
                                newButton.HeightRequest = ViewUtils.scale(10);
                                // The widget takes the new Id, not the source one, so lookups by
                                // Id on the new page find only the copies.
                                newButton.Id = newId;

                                // Copies react to clicks through GetActiveButton.
                                newButton.Clicked += ItemsSelectionWT.GetInstance().GetActiveButton;

                                #region ButtonME

                                newButtonBE.Button = newButton;
                                // Every copied button belongs to newPageNumber whatever page the
                                // source button recorded.
                                newButtonBE.PageNumber = newPageNumber;
                                newButtonBE.Left = buttonBE.Left;
                                newButtonBE.Right = buttonBE.Right;
                                newButtonBE.Top = buttonBE.Top;
                                newButtonBE.Bottom = buttonBE.Bottom;
                                // The ButtonBE and its widget share the new Id that auxDico
                                // recorded for this source Id.
                                newButtonBE.Id = newId;
                                newButtonBE.Height = buttonBE.Height;
                                newButtonBE.Width = buttonBE.Width;
                                newButtonBE.Text = buttonBE.Text;
                                newButtonBE.ItemId = buttonBE.ItemId;
                                newButtonBE.Script = buttonBE.Script;
                                newButtonBE.Function = buttonBE.Function;
                                newButtonBE.Password = buttonBE.Password;
                                newButtonBE.FontDescription = buttonBE.FontDescription;
                                newButtonBE.FontColor = buttonBE.FontColor;
                                newButtonBE.Style = buttonBE.Style;
                                newButtonBE.Image = buttonBE.Image;
                                newButtonBE.Align = buttonBE.Align;
                                newButtonBE.AlignImage = buttonBE.AlignImage;
                                newButtonBE.Parameter = buttonBE.Parameter;
                                newButtonBE.ParameterPage = buttonBE.ParameterPage;

                                #endregion

                                // Define o Botão em uma Matrida de Botões auxiliar
                                newMatrixButtons.Matrix[Row, Column] = newButtonBE;
                                // Adiciona o Botão na Janela Principal
                                ButtonBO.GetInstance().InsertIntoTable(newButtonBE, ref newTable);


                                #endregion
                            }
                            else
                            //Caso o botão exista já foi adicionado a Matrix, busca o mesmo e adiciona na Matrix atual
                            {
                                // A repeated source Id is translated through auxDico and looked up
                                // in the new grid, so the cell points at the copy made earlier in
                                // this walk.
                                ButtonBE findButtonBE = ButtonBO.GetInstance().FindById(newMatrixButtons.Matrix, auxDico[buttonBE.Id]);
                                newMatrixButtons.Matrix[Row, Column] = findButtonBE;
                            }
                            // Adiciona o Botão em uma lista de botões já vistos
                            viewedListButtons.Add(buttonBE.Id);

                            // Sleeps for Constant.SleepTimePage after every non-null cell, repeats
                            // included, on the calling thread. For example, a fully occupied 4×5
                            // page sleeps twenty times.
                            System.Threading.Thread.Sleep(Constant.SleepTimePage);
                        }
                    }
                }

                // Page number, size and button dimensions are set after the walk; Number and the
                // button sizes are copied from the source.
                newMatrixButtons.PageNumber = newPageNumber;
                newMatrixButtons.Rows = matrixButtons.Rows;
                newMatrixButtons.Columns = matrixButtons.Columns;
                newMatrixButtons.Number = matrixButtons.Number;
                newMatrixButtons.ButtonWidth = matrixButtons.ButtonWidth;
                newMatrixButtons.ButtonHeight = matrixButtons.ButtonHeight;
                // The new page is registered in MainWindow's grid list, its page-to-Table map and
                // the static page list only after every cell was copied, so an exception during
                // copying registers nothing.
                MainWindow.listMatrixBE.Add(newMatrixButtons);
                MainWindow.GlobalPages.Add(newPageNumber, newTable);
                ItemsSelectionWT.ListOfPages.Add(newPageNumber);
                // The page list is re-sorted ascending after the append, the same order LoadPages
                // leaves it in.
                ItemsSelectionWT.ListOfPages.Sort((X, Y) => X.CompareTo(Y));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false.
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Sums the byte length of PathStyleImageColor + Style + ".png" for every record, counting
        /// repeated records each time and adding 0 for missing files. For example, three records
        /// with Style "2" and an existing 40,000-byte "2.png" give 120,000. An empty list gives 0,
        /// and a null list throws at the foreach.
        /// </summary>
        public double GetAllFilesSize(List<XmlButtonBE> listXmlButtonBE)
        {
            string filepath;
            var totalFileSize = 0.0;

            foreach (var button in listXmlButtonBE)
            {
                // A null Style concatenates as an empty string, giving a path ending in ".png"
                // alone that usually does not exist and adds nothing.
                filepath = Constant.PathStyleImageColor + button.Style + ".png";

                if (File.Exists(filepath))
                {
                    var f = new FileInfo(filepath);
                    totalFileSize += f.Length;
                }
            }

            // The result is in bytes; LoadPages divides by 1024 twice to show megabytes.
            return totalFileSize;
        }
        #endregion

    }
}
