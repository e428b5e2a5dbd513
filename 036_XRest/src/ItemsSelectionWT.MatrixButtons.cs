/*
 * Lets the user add and remove item buttons on the current page and create two special pages.
 * AddItem sizes a button from the main window's allocation, asks ButtonBO for a free cell in
 * matrixButtons, builds a CustomButtonCC with default text and style, records it in a ButtonBE and
 * inserts it into both tableButtons and matrixButtons. RemoveItem takes out the button held in
 * buttonActivo. The page methods rebuild matrixButtons and tableButtons with Inicialize, register
 * them in MainWindow's shared lists, save every page and then reload the initial page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Gdk;
using Gtk;
using Pango;
using RalnoRa.Utils;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {

        public ButtonBE AddItem()
        {
            // Width comes from the window width minus a 250 wide side area, split over the
            // columns. For example, a width of 1250 and 5 columns gives (1250 - 250) / 5 = 200
            // before the spacing is taken off.
            int buttonWidth;
            if (ViewUtils.scaleSizeWidth == 0)
            {
                buttonWidth = (mainWindow.Allocation.Width - 250) / matrixButtons.Columns;
            }
            else
            {
                buttonWidth = ViewUtils.scaleBase((mainWindow.Allocation.Width - ViewUtils.scale(250)) / matrixButtons.Columns);
            }

            int buttonHeight;
            // Height uses the whole window height split over the rows. When a scale size is set,
            // the scaled helpers are used instead.
            if (ViewUtils.scaleSizeHeight == 0)
            {
                buttonHeight = mainWindow.Allocation.Height / matrixButtons.Rows;
            }
            else
            {
                buttonHeight = ViewUtils.scaleBaseHeight(mainWindow.Allocation.Height / matrixButtons.Rows);
            }

            // Spacing is taken off both sizes so that neighbouring buttons plus the table spacing
            // still fit the computed cell.
            buttonWidth -= Convert.ToInt32(Constant.TableSpacing);
            buttonHeight -= Convert.ToInt32(Constant.TableSpacing);
            var newButtonBe = new ButtonBE();
            newButtonBe = ButtonBO.GetInstance().FindEmpytLocal(matrixButtons);
            // The page is treated as full only when both Top and Left come back as uint.MaxValue.
            if (newButtonBe.Top != uint.MaxValue || newButtonBe.Left != uint.MaxValue)
            {
                string uniqueName = Function.GetUniqueName("Id");
                Gdk.Color color = SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor;
                var description = FontDescription.FromString("Sans " + ViewUtils.scale(10));
                string path = Constant.PathStyleImageColor + "1.png";
                var button = new CustomButtonCC(path, buttonWidth, buttonHeight);

                CustomButtonCC.ItemTextBE itemTextBE =
                    new CustomButtonCC.ItemTextBE("", CustomButtonCC.Position.CenterCenter, false, description, color);
                button.AddItemTextBE(itemTextBE);
                button.Id = uniqueName;
                button.HeightRequest = ViewUtils.scaleHeight(10);
                // A click marks this button as the active one. A long press opens the item editing
                // flow.
                button.Clicked += GetActiveButton;
                button.LongPress += mButtonTop_LongPress;
                newButtonBe.Button = button;
                newButtonBe.PageNumber = pageNumber;
                newButtonBe.Width = buttonWidth;
                newButtonBe.Height = buttonHeight;
                newButtonBe.Id = uniqueName;
                newButtonBe.Text = "";
                newButtonBe.Align = "CenterCenter";
                newButtonBe.AlignImage = "Bottom";
                newButtonBe.FontColor = color;
                newButtonBe.FontDescription = "Sans " + ViewUtils.scale(10);
                newButtonBe.Image = "[ Select ]";
                newButtonBe.Style = "1";
                newButtonBe.Function = "ITEM_N";
                newButtonBe.Script = "[ Select ]";
                // Both are passed by ref so the button is placed in the widget table and recorded
                // in the matrix together. ShowAll then makes the new widget visible.
                ButtonBO.GetInstance().Insert(newButtonBe, ref tableButtons, ref matrixButtons);
                tableButtons.ShowAll();
                button.CanFocus = true;
                return newButtonBe;
            }

            Console.WriteLine("You can't insert more buttons.");
            return null;
        }
        private void mButtonTop_LongPress(CustomButtonCC button)
        {
            // The call is queued onto the GTK main loop, so ARTIGOS touches widgets from the UI
            // thread.
            Gtk.Application.Invoke((s, e) =>
            {
                GetInstance().ARTIGOS(button);
            });
        }
        public void RemoveItem()
        {
            // With no active button selected, nothing is removed and only a message is written.
            if (buttonActivo != null)
            {
                ButtonBO.GetInstance().Remove(buttonActivo, ref tableButtons, ref matrixButtons);
                tableButtons.ShowAll();
            }
            else
            {
                Console.WriteLine("You can't remove this button.");
            }
        }
        public void AddPage1003()
        {
            // The guard means the page is created once; later calls do nothing.
            if (!ListOfPages.Contains(1003))
            {
                Inicialize(6, 6, 1003);
                MainWindow.listMatrixBE.Add(matrixButtons);
                MainWindow.GlobalPages.Add(1003, tableButtons);
                ListOfPages.Add(1003);
                // Keeps the page numbers ascending, so adding 1003 to [1, 2, 1008] gives [1, 2,
                // 1003, 1008].
                ListOfPages.Sort((X, Y) => X.CompareTo(Y));
                PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                // Switches the view back to the initial page after the new page is built and
                // saved.
                LoadPage(GlobalVars.GlobalInitialPageNumber, "");
            }

        }

        /// <summary>
        /// The Famix Plus page (GlobalVars.FamixPlus_PageNumber), added once like page 1003, with the
        /// 8 by 8 buttons FamixContent lays out when the page has no size of its own.
        /// </summary>
        public void AddPage1008()
        {
            int famixPage = GlobalVars.FamixPlus_PageNumber;
            if (!ListOfPages.Contains(famixPage))
            {
                Inicialize(8, 8, famixPage);
                MainWindow.listMatrixBE.Add(matrixButtons);
                MainWindow.GlobalPages.Add(famixPage, tableButtons);
                ListOfPages.Add(famixPage);
                ListOfPages.Sort((X, Y) => X.CompareTo(Y));
                PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                LoadPage(GlobalVars.GlobalInitialPageNumber, "");
            }
        }
    }
}
