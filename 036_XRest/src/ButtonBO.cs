/*
 * Manages the buttons of a touch-screen page, keeping two views in step: the Gtk Table that shows
 * the widgets, and a ButtonMatrixBE grid that records which cells each ButtonBE occupies. Insert,
 * Remove, Move and Resize change the Table first and then the matrix. Most placement decisions
 * read the matrix through FindEmpytLocal or VerifyEmpytLocal, so those checks are only as good as
 * the matrix's agreement with the Table. Button coordinates are Gtk attach points: Left/Right are
 * columns and Top/Bottom are rows, with Right and Bottom exclusive, while the matrix is indexed
 * [row, column]. AddButtonOnPage builds a CustomButtonCC from a template ButtonBE, places it in
 * the first free cell and inserts it.
 */
using System;
using RalnoRa.Utils;
using Gtk;
using Pango;
using Gdk;
using System.Collections.Generic;
using System.IO;
using Font = Pango.FontDescription;

namespace XRest
{
    public partial class ButtonBO
    {
        // A new page button answers the sale screen's touches (ItemsSelectionWT.GetActiveButton); the
        // main window's part of this class (MainWindow.PrintQueueAndDallasKey.cs) attaches it.
        static partial void AttachToSaleScreen(CustomButtonCC button);

        /// <summary>
        /// Shared instance handed out by GetInstance; it stays null until the first call.
        /// </summary>
        private static ButtonBO _instance;

        /// <summary>
        /// Creates the instance lazily on the first call and returns that same object afterwards.
        /// The constructor is public, so code that uses new gets an instance separate from this
        /// one.
        /// </summary>
        public static ButtonBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ButtonBO();
            }
            return _instance;
        }

        public ButtonBO()
        {

        }

        #region Insert

        /// <summary>
        /// Adds a button to both views and counts it. Its position must already be set in
        /// Left/Right/Top/Bottom, as FindEmpytLocal does for AddButtonOnPage.
        /// </summary>
        public void Insert(ButtonBE buttonBE, ref Table tableButtons, ref ButtonMatrixBE matrixBE)
        {
            InsertIntoTable(buttonBE, ref tableButtons);
            InsertIntoMatrix(buttonBE, ref matrixBE);
            // Number counts buttons, not occupied cells, so a button spanning several cells adds
            // only one.
            matrixBE.Number++;
        }

        public void InsertIntoTable(ButtonBE buttonBE, ref Table tableButtons)
        {
            // Gtk Table.Attach takes the left, right, top and bottom attach points in that order,
            // so a 1x1 button at column 2, row 1 has Left 2, Right 3, Top 1, Bottom 2.
            tableButtons.Attach(buttonBE.Button, buttonBE.Left, buttonBE.Right, buttonBE.Top, buttonBE.Bottom);
        }

        public void InsertIntoMatrix(ButtonBE buttonBE, ref ButtonMatrixBE matrixBE)
        {
            // Records the button only in its bottom-right cell. For example, Left 2, Right 3, Top
            // 1, Bottom 2 stores it at Matrix[1, 2]. Move and Resize later fill further cells
            // through the row/column overload.
            matrixBE.Matrix[Convert.ToInt32(buttonBE.Bottom - 1), Convert.ToInt32(buttonBE.Right - 1)] = buttonBE;
        }

        /// <summary>
        /// Writes one explicit cell and leaves Number alone; Move and Resize use it to fill a
        /// single strip of cells.
        /// </summary>
        public void InsertIntoMatrix(ButtonBE buttonBE, ref ButtonMatrixBE matrixBE, int row, int col)
        {
            matrixBE.Matrix[row, col] = buttonBE;
        }

        #endregion

        #region Remove

        /// <summary>
        /// Undoes Insert: it detaches the widget, clears every matrix cell that carries the
        /// button's Id, and lowers Number by one.
        /// </summary>
        public void Remove(ButtonBE buttonBE, ref Table tableButtons, ref ButtonMatrixBE matrixBE)
        {
            RemoveFromTable(buttonBE, ref tableButtons);
            RemoveFromMatrix(buttonBE, ref matrixBE);
            matrixBE.Number--;
        }

        public void RemoveFromTable(ButtonBE buttonBE, ref Table tableButtons)
        {
            tableButtons.Remove(buttonBE.Button);
        }

        /// <summary>
        /// Scans the whole grid instead of using the button's coordinates, so every cell that a
        /// multi-cell button filled is cleared. The match is by Id, not by object reference.
        /// </summary>
        public void RemoveFromMatrix(ButtonBE buttonBE, ref ButtonMatrixBE matrixBE)
        {
            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    if (matrixBE.Matrix[row, col] != null && matrixBE.Matrix[row, col].Id.Equals(buttonBE.Id))
                    {
                        matrixBE.Matrix[row, col] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Clears one explicit cell and leaves Number unchanged.
        /// </summary>
        public void RemoveFromMatrix(ButtonBE buttonBE, ref ButtonMatrixBE matrixBE, int row, int col)
        {
            matrixBE.Matrix[row, col] = null;
        }

        #endregion

        #region Update

        /// <summary>
        /// Puts the given object into every cell whose current occupant has the same Id, so later
        /// lookups return the new object. The Table widget is not touched here.
        /// </summary>
        public void UpdateById(ButtonBE buttonBE, ref ButtonMatrixBE matrixBE)
        {
            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    if (matrixBE.Matrix[row, col] != null && matrixBE.Matrix[row, col].Id.Equals(buttonBE.Id))
                    {
                        matrixBE.Matrix[row, col] = buttonBE;
                    }
                }
            }
        }

        #endregion

        #region Clear

        /// <summary>
        /// Empties every cell and resets Number to 0. It does not detach widgets, so the Table
        /// still shows them unless RemoveAll or RemoveFromTable is also called.
        /// </summary>
        public void ClearMatrix(ref ButtonMatrixBE matrixBE)
        {
            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    matrixBE.Matrix[row, col] = null;
                }
            }
            matrixBE.Number = 0;
        }

        /// <summary>
        /// Detaches and clears every occupied cell, one cell at a time. Number is not adjusted
        /// here.
        /// </summary>
        public void RemoveAll(ref Table tableButtons, ref ButtonMatrixBE matrixBE)
        {
            ButtonBE buttonBE = new ButtonBE();
            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    // FindByXY never returns null. For an empty cell it returns a fresh ButtonBE,
                    // and the Id test below decides whether there is anything to remove.
                    buttonBE = this.FindByXY(matrixBE, row, col);

                    // A button that spans several cells is met once per cell. Each time, its
                    // widget is passed to RemoveFromTable again and only that one cell is cleared.
                    if (!String.IsNullOrEmpty(buttonBE.Id))
                    {
                        RemoveFromTable(buttonBE, ref tableButtons);
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }
            }
        }

        #endregion

        #region Find

        /// <summary>
        /// Finds the first empty cell in row-major order and returns a new 1x1 ButtonBE positioned
        /// there. If there is none, it returns a blank new ButtonBE without coordinates. A cell
        /// counts as empty only when it holds null.
        /// </summary>
        public ButtonBE FindEmpytLocal(ButtonMatrixBE matrixBE)
        {
            int foundRow = 0;
            int foundCol = 0;
            bool result = false;
            ButtonBE buttonBE = new ButtonBE();

            // On the page whose number equals GlobalVars.FamixPlus_PageNumber, the scan starts at
            // row 1, so row 0 is never offered as a free slot on that page.
            for (int row = matrixBE.PageNumber == GlobalVars.FamixPlus_PageNumber ? 1 : 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    // The inner break ends the column scan, and the check below ends the row scan,
                    // so the first free cell wins.
                    if (matrixBE.Matrix[row, col] == null && !result)
                    {
                        foundRow = row;
                        foundCol = col;
                        result = true;
                        break;
                    }
                }
                if (result)
                {
                    break;
                }
            }

            if (!result)
            {
                buttonBE = new ButtonBE();
            }
            else
            {
                // Converts the cell into attach points with a one-cell span. For example, row 1,
                // column 0 gives Left 0, Top 1, Right 1, Bottom 2.
                buttonBE.Left = Convert.ToUInt32(foundCol);
                buttonBE.Top = Convert.ToUInt32(foundRow);
                buttonBE.Right = Convert.ToUInt32(foundCol + 1);
                buttonBE.Bottom = Convert.ToUInt32(foundRow + 1);
            }

            return buttonBE;
        }

        /// <summary>
        /// Returns the first cell occupant in row-major order whose Id equals id. When nothing
        /// matches, it returns a new, blank ButtonBE rather than null.
        /// </summary>
        public ButtonBE FindById(ButtonMatrixBE matrixBE, string id)
        {
            bool result = false;
            ButtonBE buttonBE = new ButtonBE();

            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    if (matrixBE.Matrix[row, col] != null && matrixBE.Matrix[row, col].Id.Equals(id))
                    {
                        buttonBE = matrixBE.Matrix[row, col];
                        result = true;
                        break;
                    }
                }
                if (result)
                {
                    break;
                }
            }

            return buttonBE;
        }

        /// <summary>
        /// Same search over a bare array, with its size taken from GetLength. Unlike the matrix
        /// overload, it returns null when nothing matches.
        /// </summary>
        public ButtonBE FindById(ButtonBE[,] matrix, string id)
        {
            bool result = false;
            ButtonBE buttonBE = null;

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int col = 0; col < matrix.GetLength(1); col++)
                {
                    if (matrix[row, col] != null && matrix[row, col].Id.Equals(id))
                    {
                        buttonBE = matrix[row, col];
                        result = true;
                        break;
                    }
                }
                if (result)
                {
                    break;
                }
            }

            return buttonBE;
        }

        /// <summary>
        /// X is the row (first array index) and Y is the column. Indexes outside the array throw
        /// IndexOutOfRangeException.
        /// </summary>
        public ButtonBE FindByXY(ButtonMatrixBE matrixBE, int X, int Y)
        {
            ButtonBE buttonBE = new ButtonBE();

            // An empty cell yields a new ButtonBE rather than null, so callers can read its Id
            // without a null check.
            if (matrixBE.Matrix[X, Y] == null)
            {
                return buttonBE;
            }
            else
            {
                return matrixBE.Matrix[X, Y];
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Reports whether the button could grow or shift one cell toward direction. That needs the
        /// neighbouring cells to lie inside the grid and all be null. A direction other than these
        /// four leaves the result true.
        /// </summary>
        public bool VerifyEmpytLocal(ButtonBE buttonBE, ButtonMatrixBE matrixBE, MoveDirection direction)
        {
            int originalLeft = Convert.ToInt32(buttonBE.Left);
            int originalRight = Convert.ToInt32(buttonBE.Right);
            int originalTop = Convert.ToInt32(buttonBE.Top);
            int originalBottom = Convert.ToInt32(buttonBE.Bottom);
            bool result = true;

            // Left checks column Left-1 over rows Top to Bottom-1. For example, Left 2, Top 0,
            // Bottom 2 checks cells [0,1] and [1,1].
            if (direction == MoveDirection.Left)
            {
                // At Left 0 there is no column to the left, so the move is refused without reading
                // the matrix.
                if ((originalLeft - 1) >= 0)
                {
                    for (int row = originalTop; row < originalBottom; row++)
                    {
                        for (int col = originalLeft - 1; col < originalLeft; col++)
                        {
                            if (matrixBE.Matrix[row, col] != null)
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            // Up checks row Top-1 across columns Left to Right-1, and it is refused when Top is
            // already 0.
            if (direction == MoveDirection.Up)
            {
                if ((originalTop - 1) >= 0)
                {
                    for (int row = originalTop - 1; row < originalTop; row++)
                    {
                        for (int col = originalLeft; col < originalRight; col++)
                        {
                            if (matrixBE.Matrix[row, col] != null)
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            // Right checks column Right, which must still be inside the grid. With 4 columns and
            // Right 3, 3+1 <= 4 holds and column 3 is checked. With Right 4, the move is refused.
            if (direction == MoveDirection.Right)
            {
                if ((originalRight + 1) <= matrixBE.Columns)
                {
                    for (int row = originalTop; row < originalBottom; row++)
                    {
                        for (int col = originalRight; col < originalRight + 1; col++)
                        {
                            if (matrixBE.Matrix[row, col] != null)
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            // Down checks row Bottom, which exists only while Bottom+1 <= Rows.
            if (direction == MoveDirection.Down)
            {
                if ((originalBottom + 1) <= matrixBE.Rows)
                {
                    for (int row = originalBottom; row < originalBottom + 1; row++)
                    {
                        for (int col = originalLeft; col < originalRight; col++)
                        {
                            if (matrixBE.Matrix[row, col] != null)
                            {
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            // Every cell in the strip is checked, and a single occupied cell is enough to return
            // false.
            return result;
        }

        #endregion

        #region Design

        /// <summary>
        /// Writes the grid to the console, one line per row, X for an occupied cell and o for an
        /// empty one, followed by a blank line.
        /// </summary>
        public void DesignMatrix(ButtonMatrixBE matrixBE)
        {
            for (int row = 0; row < matrixBE.Rows; row++)
            {
                for (int col = 0; col < matrixBE.Columns; col++)
                {
                    if (matrixBE.Matrix[row, col] != null)
                    {
                        Console.Write(" X ");
                    }
                    else
                    {
                        Console.Write(" o ");
                    }
                }
                Console.WriteLine("");
            }
            Console.WriteLine("");
        }

        /// <summary>
        /// Returns the first element whose Id equals id, or null when none matches. The object
        /// created below is replaced at once, so the caller gets the list's own element.
        /// </summary>
        public XmlButtonBE FindIdOnListOfXmlButtonBE(List<XmlButtonBE> list, string id)
        {
            XmlButtonBE xmlButtonBE = null;

            foreach (XmlButtonBE value in list)
            {
                if (value.Id.Equals(id))
                {
                    xmlButtonBE = new XmlButtonBE();
                    xmlButtonBE = value;
                    break;
                }
            }

            return xmlButtonBE;
        }

        #endregion

        #region Move

        /// <summary>
        /// Shifts the button one cell toward direction when VerifyEmpytLocal allows it; otherwise
        /// nothing changes. It updates the ButtonBE coordinates, re-attaches the widget at the new
        /// place, clears the strip of cells the button leaves, and fills the strip it enters.
        /// </summary>
        public void Move(ButtonBE buttonBE, ref Table tableButtons, ref ButtonMatrixBE matrixBE, MoveDirection direction)
        {
            // The original coordinates are saved first because the branches below change buttonBE
            // before the matrix loops run, and those loops need the old edges.
            int originalLeft = Convert.ToInt32(buttonBE.Left);
            int originalRight = Convert.ToInt32(buttonBE.Right);
            int originalTop = Convert.ToInt32(buttonBE.Top);
            int originalBottom = Convert.ToInt32(buttonBE.Bottom);

            // The direction test comes first, so VerifyEmpytLocal runs only for the requested
            // direction and at most one branch runs.
            if (direction == MoveDirection.Left && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Left))
            {
                // The coordinates are unsigned. VerifyEmpytLocal has already confirmed Left >= 1,
                // so subtracting 1 cannot wrap.
                buttonBE.Left = buttonBE.Left - 1;
                buttonBE.Right = buttonBE.Right - 1;
                // The widget is removed and attached again so the Table uses the new attach
                // points.
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                // Moving left frees the old rightmost column. For example, Left 2, Right 4 becomes
                // Left 1, Right 3, column 3 is cleared, and column 1 is filled below.
                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalRight - 1; col < originalRight; col++)
                    {
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalLeft - 1; col < originalLeft; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }
            }

            // Moving right clears the old leftmost column (originalLeft) and fills column
            // originalRight, which VerifyEmpytLocal has confirmed is inside the grid and empty.
            if (direction == MoveDirection.Right && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Right))
            {
                buttonBE.Left = buttonBE.Left + 1;
                buttonBE.Right = buttonBE.Right + 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalLeft; col < originalLeft + 1; col++)
                    {
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalRight; col < originalRight + 1; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }
            }

            // Moving up clears the old bottom row (originalBottom-1) and fills row originalTop-1.
            if (direction == MoveDirection.Up && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Up))
            {
                buttonBE.Top = buttonBE.Top - 1;
                buttonBE.Bottom = buttonBE.Bottom - 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalBottom - 1; row < originalBottom; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                for (int row = originalTop - 1; row < originalTop; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }
            }

            // Moving down clears the old top row (originalTop) and fills row originalBottom.
            if (direction == MoveDirection.Down && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Down))
            {
                buttonBE.Top = buttonBE.Top + 1;
                buttonBE.Bottom = buttonBE.Bottom + 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalTop; row < originalTop + 1; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                for (int row = originalBottom; row < originalBottom + 1; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }
            }
        }
        #endregion

        #region Resize

        /// <summary>
        /// Span in columns, e.g. Left 1, Right 3 gives 2.
        /// </summary>
        public int GetWidthButton(ButtonBE buttonBE)
        {
            return Convert.ToInt32(buttonBE.Right) - Convert.ToInt32(buttonBE.Left);
        }

        /// <summary>
        /// Span in rows, e.g. Top 0, Bottom 2 gives 2.
        /// </summary>
        public int GetHeightButton(ButtonBE buttonBE)
        {
            return Convert.ToInt32(buttonBE.Bottom) - Convert.ToInt32(buttonBE.Top);
        }

        /// <summary>
        /// Grows or shrinks the button by one cell on its right or bottom edge, keeping the Table,
        /// the matrix cells and the pixel Width/Height in step. Left and Top never change here.
        /// </summary>
        public void Resize(ButtonBE buttonBE, ref Table tableButtons, ref ButtonMatrixBE matrixBE, ResizeButton resize)
        {
            int originalLeft = Convert.ToInt32(buttonBE.Left);
            int originalRight = Convert.ToInt32(buttonBE.Right);
            int originalTop = Convert.ToInt32(buttonBE.Top);
            int originalBottom = Convert.ToInt32(buttonBE.Bottom);
            // Pixel size of one grid cell, used to adjust Width/Height. It is computed on every
            // call, even when no resize happens. Rows and Columns must be non-zero, or the
            // divisions throw.
            int widthForColumn;
            int heightForRow;
            // Without width scaling, the 250 pixels reserved from the window width are left
            // unscaled. For example, a width of 1274 with 8 columns gives (1274-250)/8 = 128 by
            // integer division.
            if (ViewUtils.scaleSizeWidth == 0)
            {
                widthForColumn = (WidgetUtil.MainWindow.Allocation.Width - 250) / matrixBE.Columns;
            }
            else
            {
                // With scaling active, the reserved 250 is scaled first, and the per-column result
                // is passed through ViewUtils.scaleBase.
                widthForColumn = ViewUtils.scaleBase((WidgetUtil.MainWindow.Allocation.Width - ViewUtils.scale(250)) / matrixBE.Columns);
            }
            if (ViewUtils.scaleSizeHeight == 0)
            {
                heightForRow = (WidgetUtil.MainWindow.Allocation.Height) / matrixBE.Rows;
            }
            else
            {
                heightForRow = ViewUtils.scaleBaseHeight((WidgetUtil.MainWindow.Allocation.Height) / matrixBE.Rows);
            }
            // Growing right needs column Right to be free, the same test Move uses. The new column
            // is filled for every row of the current span.
            if (resize == ResizeButton.IncreaseWidth && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Right))
            {
                buttonBE.Right = buttonBE.Right + 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalRight; col < originalRight + 1; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                // Width is in pixels and grows by one cell's width, so it tracks the column span.
                buttonBE.Width = buttonBE.Width + widthForColumn;
            }

            // A button is never shrunk below one column. The span test stops DecreaseWidth at
            // width 1.
            if (resize == ResizeButton.DecreaseWidth && GetWidthButton(buttonBE) > 1)
            {
                buttonBE.Right = buttonBE.Right - 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalTop; row < originalBottom; row++)
                {
                    for (int col = originalRight - 1; col < originalRight; col++)
                    {
                        // Only the old right column (originalRight-1) is cleared; the remaining
                        // cells still hold the button.
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                buttonBE.Width = buttonBE.Width - widthForColumn;
            }

            // Growing down needs row Bottom to be free and inside the grid, and that row is then
            // filled across the current columns.
            if (resize == ResizeButton.IncreaseHeight && VerifyEmpytLocal(buttonBE, matrixBE, MoveDirection.Down))
            {
                buttonBE.Bottom = buttonBE.Bottom + 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalBottom; row < originalBottom + 1; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        InsertIntoMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                buttonBE.Height = buttonBE.Height + heightForRow;
            }

            // Shrinking in height stops at one row, and it clears only the old bottom row.
            if (resize == ResizeButton.DecreaseHeight && GetHeightButton(buttonBE) > 1)
            {
                buttonBE.Bottom = buttonBE.Bottom - 1;
                RemoveFromTable(buttonBE, ref tableButtons);
                InsertIntoTable(buttonBE, ref tableButtons);

                for (int row = originalBottom - 1; row < originalBottom; row++)
                {
                    for (int col = originalLeft; col < originalRight; col++)
                    {
                        RemoveFromMatrix(buttonBE, ref matrixBE, row, col);
                    }
                }

                buttonBE.Height = buttonBE.Height - heightForRow;
            }
        }
        #endregion

        #region Add Button

        #region ItemsWT

        /// <summary>
        /// Builds a CustomButtonCC from the template button and places it in the first free cell
        /// found by FindEmpytLocal. The template's own Left/Top are not used. The template is also
        /// changed: it receives the new Id.
        /// </summary>
        public void AddButtonOnPage(ButtonBE button, ref Table tableButtons, ref ButtonMatrixBE matrixBE)
        {
            ButtonBE empytButtonBE = FindEmpytLocal(matrixBE);

            // The slot is treated as usable unless both Top and Left equal uint.MaxValue. When the
            // grid is full, FindEmpytLocal returns an unplaced new ButtonBE, so this test depends
            // on the values a new ButtonBE starts with.
            if (empytButtonBE.Top != uint.MaxValue || empytButtonBE.Left != uint.MaxValue)
            {
                CustomButtonCC customButton = new CustomButtonCC();
                Gdk.Color fontColor = button.FontColor;
                // The font comes from parsing the stored string with Pango's
                // FontDescription.FromString.
                Font fontDescription = Font.FromString(button.FontDescription);
                // An empty Style or the "[ Select ]" placeholder falls back to transparent.png.
                if (!String.IsNullOrEmpty(button.Style) && !button.Style.Equals("[ Select ]"))
                {
                    // The background image is looked up in the user buttons folder first, then in
                    // the style colour folder, and finally falls back to transparent.png.
                    if (File.Exists(Constant.PathUserButtons + button.Style + ".png"))
                    {
                        customButton = new CustomButtonCC(Constant.PathUserButtons + button.Style + ".png", button.Width, button.Height);
                    }
                    else if (File.Exists(Constant.PathStyleImageColor + button.Style + ".png"))
                    {
                        customButton = new CustomButtonCC(Constant.PathStyleImageColor + button.Style + ".png", button.Width, button.Height);
                    }
                    else
                    {
                        customButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png", button.Width, button.Height);
                    }
                }
                else
                {
                    customButton = new CustomButtonCC(Constant.PathStyleImageColor + "transparent.png", button.Width, button.Height);
                }

                // These defaults, text at BottomCenter and image at TopCenter, apply when Align or
                // AlignImage match none of the names below.
                CustomButtonCC.Position align = CustomButtonCC.Position.BottomCenter;
                CustomButtonCC.Position alignImage = CustomButtonCC.Position.TopCenter;

                // Align is matched against the enum names as strings, so the comparison is exact
                // and case-sensitive.
                if (button.Align == CustomButtonCC.Position.BottomCenter.ToString())
                {
                    align = CustomButtonCC.Position.BottomCenter;
                }
                else if (button.Align == CustomButtonCC.Position.CenterCenter.ToString())
                {
                    align = CustomButtonCC.Position.CenterCenter;
                }
                else if (button.Align == CustomButtonCC.Position.TopCenter.ToString())
                {
                    align = CustomButtonCC.Position.TopCenter;
                }
                else if (button.Align == CustomButtonCC.Position.BottomLeft.ToString())
                {
                    align = CustomButtonCC.Position.BottomLeft;
                }
                else if (button.Align == CustomButtonCC.Position.CenterLeft.ToString())
                {
                    align = CustomButtonCC.Position.CenterLeft;
                }
                else if (button.Align == CustomButtonCC.Position.TopLeft.ToString())
                {
                    align = CustomButtonCC.Position.TopLeft;
                }
                else if (button.Align == CustomButtonCC.Position.BottomRight.ToString())
                {
                    align = CustomButtonCC.Position.BottomRight;
                }
                else if (button.Align == CustomButtonCC.Position.CenterRight.ToString())
                {
                    align = CustomButtonCC.Position.CenterRight;
                }
                else if (button.Align == CustomButtonCC.Position.TopRight.ToString())
                {
                    align = CustomButtonCC.Position.TopRight;
                }

                if (button.AlignImage == CustomButtonCC.Position.BottomCenter.ToString())
                {
                    alignImage = CustomButtonCC.Position.BottomCenter;
                }
                else if (button.AlignImage == CustomButtonCC.Position.CenterCenter.ToString())
                {
                    alignImage = CustomButtonCC.Position.CenterCenter;
                }
                else if (button.AlignImage == CustomButtonCC.Position.TopCenter.ToString())
                {
                    alignImage = CustomButtonCC.Position.TopCenter;
                }
                else if (button.AlignImage == CustomButtonCC.Position.BottomLeft.ToString())
                {
                    alignImage = CustomButtonCC.Position.BottomLeft;
                }
                else if (button.AlignImage == CustomButtonCC.Position.CenterLeft.ToString())
                {
                    alignImage = CustomButtonCC.Position.CenterLeft;
                }
                else if (button.AlignImage == CustomButtonCC.Position.TopLeft.ToString())
                {
                    alignImage = CustomButtonCC.Position.TopLeft;
                }
                else if (button.AlignImage == CustomButtonCC.Position.BottomRight.ToString())
                {
                    alignImage = CustomButtonCC.Position.BottomRight;
                }
                else if (button.AlignImage == CustomButtonCC.Position.CenterRight.ToString())
                {
                    alignImage = CustomButtonCC.Position.CenterRight;
                }
                else if (button.AlignImage == CustomButtonCC.Position.TopRight.ToString())
                {
                    alignImage = CustomButtonCC.Position.TopRight;
                }

                // The text item is always added, even when Text is empty; the image item is added
                // only when Image is set.
                CustomButtonCC.ItemTextBE itemText = new CustomButtonCC.ItemTextBE(button.Text, align, false, fontDescription, fontColor);
                customButton.AddItemTextBE(itemText);

                if (!String.IsNullOrEmpty(button.Image))
                {
                    int width = 0;
                    int height = 0;
                    string patchImage;
                    // The "[ Select ]" placeholder always uses the controls folder's transparent
                    // image. Other names are looked up in user items first, then style icons, and
                    // an unknown name is logged and replaced with the transparent image.
                    if (button.Image.Equals("[ Select ]"))
                    {
                        patchImage = Constant.PathImageControls + "transparent.png";
                    }
                    else if (File.Exists(Constant.PathUserItems + button.Image + ".png"))
                    {
                        patchImage = Constant.PathUserItems + button.Image + ".png";
                    }
                    else if (File.Exists(Constant.PathStyleImageIcon + button.Image + ".png"))
                    {
                        patchImage = Constant.PathStyleImageIcon + button.Image + ".png";
                    }
                    else
                    {
                        Log.Write("Image Missing: " + button.Image);
                        patchImage = Constant.PathImageControls + "transparent.png";
                    }
                    // Even the fallback must exist on disk, or a FileNotFoundException carrying
                    // the path is thrown and no button is added.
                    if (!File.Exists(patchImage))
                    {
                        throw new FileNotFoundException(patchImage);
                    }
                    else
                    {
                        Pixbuf originalPixbuf = new Pixbuf(patchImage);
                        // The crop sizes depend on the button size and its text; they are the room
                        // subtracted before the image is fitted.
                        int cropSizeWidth = Function.GetCropSizeWidth(button.Width, button.Text);
                        int cropSizeHeight = Function.GetCropSizeHeight(button.Height, button.Text);
                        // An image smaller than the scaled free area in both directions keeps its
                        // natural size. Otherwise GetItemImageOnButtonSize computes a fitted size.
                        if (originalPixbuf.Width < ViewUtils.scale(button.Width - cropSizeWidth) && originalPixbuf.Height < ViewUtils.scaleHeight(button.Height - cropSizeHeight))
                        {
                            width = originalPixbuf.Width;
                            height = originalPixbuf.Height;
                        }
                        else
                        {
                            GetItemImageOnButtonSize(button.Width, button.Height, cropSizeWidth, cropSizeHeight, out width, out height);
                        }

                        // For the placeholder, the fitted size is replaced by the button size
                        // minus scaled margins of 50 and 100.
                        if (button.Image.Equals("[ Select ]"))
                        {
                            width = button.Width - ViewUtils.scale(50);
                            height = button.Height - ViewUtils.scale(100);
                        }
                        CustomButtonCC.ItemImageBE itemImage = new CustomButtonCC.ItemImageBE(patchImage, width, height, alignImage);
                        customButton.AddItemImageBE(itemImage);
                    }
                }

                // The widget's height request is set to the scaled value of 10; its actual height
                // comes from the Table cells it is attached to.
                customButton.HeightRequest = ViewUtils.scale(10);
                // A fresh unique Id is generated for every button added. It is written to the
                // template, the widget and the placed ButtonBE, so the matrix lookups by Id find
                // this button.
                button.Id = Function.GetUniqueName("Id");
                customButton.Id = button.Id;
                // Done before Insert attaches the widget to the Table.
                AttachToSaleScreen(customButton);
                // The placed ButtonBE already carries the grid position from FindEmpytLocal; the
                // remaining properties are copied from the template.
                empytButtonBE.Button = customButton;
                empytButtonBE.PageNumber = button.PageNumber;
                empytButtonBE.Id = button.Id;
                empytButtonBE.Height = button.Height;
                empytButtonBE.Width = button.Width;
                empytButtonBE.Text = button.Text;
                empytButtonBE.ItemId = button.ItemId;
                empytButtonBE.Script = button.Script;
                empytButtonBE.Function = button.Function;
                empytButtonBE.Password = button.Password;
                empytButtonBE.FontDescription = button.FontDescription;
                empytButtonBE.FontColor = button.FontColor;
                empytButtonBE.Style = button.Style;
                empytButtonBE.Image = button.Image;
                empytButtonBE.Align = button.Align;
                empytButtonBE.AlignImage = button.AlignImage;
                empytButtonBE.Parameter = button.Parameter;
                empytButtonBE.ParameterPage = button.ParameterPage;
                Insert(empytButtonBE, ref tableButtons, ref matrixBE);
            }
            else
            {
                // When the grid is full, nothing is created or inserted, and the only trace is
                // this console line.
                Console.WriteLine("You can't insert more buttons.");
            }
        }

        /// <summary>
        /// Fits an item image inside a button: the scaled button size minus the scaled crop,
        /// clamped so it stays below the unscaled button size.
        /// </summary>
        public void GetItemImageOnButtonSize(int buttonWidth, int buttonHeight, int cropWidth, int cropHeight, out int width, out int height)
        {
            width = ViewUtils.scale(buttonWidth) - ViewUtils.scale(cropWidth);
            height = ViewUtils.scaleHeight(buttonHeight) - ViewUtils.scaleHeight(cropHeight);
            // The clamp compares against the unscaled width. For example, if scaling turned 200
            // into 240 and a crop of 30 into 36, width 204 >= 200 would become 200 minus the
            // scaled 20.
            if (width >= buttonWidth)
            {
                width = buttonWidth - ViewUtils.scale(20);
            }
            // Height uses the same rule with scaleHeight and a scaled margin of 50.
            if (height >= buttonHeight)
            {
                height = buttonHeight - ViewUtils.scaleHeight(50);
            }
        }

        #endregion
        #endregion
    }
}
