/*
 * Builds a GTK container that shows a DataGridList of DocumentBodyBE rows (item description,
 * quantity, total) over two rounded rectangles drawn with Cairo: a black one behind the header
 * area and a white one behind the grid. The constructor sets up the grid's columns and look,
 * stores the table size, then builds the widget tree once through CreateTable, GenerateTable and
 * Build. The public methods add, remove, replace or reload rows and keep the grid's SelectedRow
 * pointing at a sensible row. Layout sizes go through ViewUtils.scale and scaleHeight, while the
 * drawing handlers use widthTable and heightTable unscaled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Cairo;
using Gdk;
using Gtk;
using XRest;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class ExchangeTableGridWT : BinContainer
    {
        /// <summary>
        /// The getter hands out the grid's own DocumentList, so changes made through it edit the
        /// grid's data directly without any redraw; the setter goes through ModifyList instead.
        /// </summary>
        public List<DocumentBodyBE> CurrentList
        {
            get { return dataGridList.DocumentList; }
            set { dataGridList.ModifyList(value); }
        }

        private int widthTable;

        /// <summary>
        /// Setting this only changes the field: the size requests fixed in GenerateTable stay as
        /// they were, but both expose handlers read widthTable on every draw, so the painted
        /// rectangles follow the new value.
        /// </summary>
        public int TableWidth
        {
            get { return widthTable; }
            set { this.widthTable = value; }
        }

        private int heightTable;

        public int TableHeight
        {
            get { return heightTable; }
            set { this.heightTable = value; }
        }


        /// <summary>
        /// Corner radius of the white background box; the black header box uses this minus 3, so
        /// the default of 10 gives radii of 10 and 7.
        /// </summary>
        private int roundedSize;

        DataGridList<DocumentBodyBE> dataGridList;

        public ExchangeTableGridWT(List<DocumentBodyBE> list, int widthTable, int heighTable, int roundedSize = 10)
        {
            this.roundedSize = roundedSize;
            // Each column spec is one comma-joined string of header text, bound property name,
            // alignment and scaled width.
            dataGridList = new DataGridList<DocumentBodyBE>(list, new string[] { Language.Translate(10012) + ",ItemDescription,left," + ViewUtils.scale(150), Language.Translate(10013) + ",QuantityString,right," + ViewUtils.scale(90), Language.Translate(10014) + ",StringTotal,right," + ViewUtils.scale(80) });
            // The grid asks for 3 scaled pixels more width and 50 scaled pixels more height than
            // the table size passed in.
            dataGridList.SetSizeRequest(widthTable + ViewUtils.scale(3), heighTable + ViewUtils.scaleHeight(50));
            dataGridList.SetSelectedRowColor(new Gdk.Color(0, 0, 0));
            dataGridList.SetTextFont("Bold " + ViewUtils.scaleHeight(13).ToString());
            dataGridList.SetTextWrapMeasures(ViewUtils.scale(140), Pango.WrapMode.WordChar);
            dataGridList.SetTextMargin(ViewUtils.scaleHeight(45));
            dataGridList.SelectedRow = 0;
            this.dataGridList.Sw.Name = "ScroolBarLarge2";
            this.widthTable = widthTable;
            this.heightTable = heighTable;

            CreateTable();
        }

        public DocumentBodyBE GetselectedObject()
        {
            return dataGridList.GetSelectedDocument();
        }

        public int GetSelectedRowIndex()
        {
            return dataGridList.SelectedRow;
        }

        public void RemoveObject()
        {
            // The index is read before the removal and written back after RefreshTable, so it
            // replaces the selection RefreshTable picked.
            int currIndx = dataGridList.SelectedRow;
            dataGridList.RemoveDocument();
            RefreshTable();
            dataGridList.SelectedRow = currIndx;
        }

        public void RefreshTable()
        {
            int selectedIndex;
            // Maps -1, 0 and any other negative value to row 0 and keeps a positive index; for
            // example -1 becomes 0 and 4 stays 4.
            if (dataGridList.SelectedRow == -1)
                selectedIndex = 0;
            else if (dataGridList.SelectedRow >= 1)
                selectedIndex = dataGridList.SelectedRow;
            else
                selectedIndex = 0;

            dataGridList.ReConnectData();
            // The selection is set after ReConnectData, so it applies to the reloaded rows.
            dataGridList.SelectedRow = selectedIndex;
        }

        public void SetTableObject(DocumentBodyBE obj, int uniqueId)
        {
            dataGridList.AddDocument(obj);
            // Selects the row just appended: with three rows before the call, Count is 4 and row 3
            // is selected.
            dataGridList.SelectedRow = dataGridList.DocumentList.Count - 1;
        }

        /// <summary>
        /// Empties the grid's list in place and copies the given items into it without refreshing,
        /// so RefreshTable is needed to show them; if list is the same instance as CurrentList,
        /// Clear empties it first and nothing is copied.
        /// </summary>
        public void ReSetList(List<DocumentBodyBE> list)
        {
            CurrentList.Clear();
            foreach (DocumentBodyBE doc in list)
            {
                CurrentList.Add(doc);
            }

        }

        private void CreateTable()
        {
            GenerateTable();
        }

        /// <summary>
        /// Names the container, shows any existing child and hides the container; GenerateTable
        /// calls it before adding content, and its closing ShowAll makes everything visible again.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "XC_Grid.XC_Table";
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            // Hide the Container itself so it doesn't appear if we don't want it to
            this.Hide();
        }

        private void GenerateTable()
        {
            try
            {
                this.Build();
                //The main fixed
                Fixed parentTableFixed = new Fixed();
                //The table generic fixed
                Fixed tableFixed = new Fixed();
                // The design to put on the top as a header
                Fixed fixedHeaderSelector = new Fixed();
                // The width is assigned inside the draw handler, so it takes effect only once the
                // header has been exposed.
                fixedHeaderSelector.ExposeEvent += delegate
                {
                    fixedHeaderSelector.WidthRequest = ViewUtils.scale(100);
                };
                fixedHeaderSelector.HeightRequest = ViewUtils.scaleHeight(49);
                fixedHeaderSelector.ExposeEvent += delegate(object o, ExposeEventArgs args)
                {
                    using (Cairo.Context cr = Gdk.CairoHelper.Create(fixedHeaderSelector.GdkWindow))
                    {
                        double radius = roundedSize - 3;
                        double x = args.Event.Area.X + 5, y = args.Event.Area.Y;

                        // The drawn height is a fixed 620, much taller than the 49-pixel height
                        // request of the header.
                        int width = widthTable, height = 620;
                        cr.MoveTo(x + radius, y); //move to top left
                        // The four arcs trace the corners clockwise from the top edge, each
                        // covering a quarter turn in radians (3π/2 to 2π, 0 to π/2, π/2 to π, π to
                        // 3π/2), and Fill closes the path.
                        cr.Arc(x + width - radius, y + radius, radius, 4.71238898038469, 6.283185307179586);//top right angle
                        cr.Arc(x + width - radius, y + height - radius, radius, 0, 1.5707963267948966);//bottom right angle
                        cr.Arc(x + radius, y + height - radius, radius, 1.5707963267948966, 3.141592653589793);//bottom left angle
                        cr.Arc(x + radius, y + radius, radius, 3.141592653589793, 4.71238898038469);//top left angle
                        cr.Color = new Cairo.Color(0, 0, 0);
                        cr.Fill();
                        // Releases the surface the context was created on; the using block
                        // disposes the context itself.
                        cr.Target.Dispose();
                    }
                };
                // The table generic fixed width
                tableFixed.WidthRequest = widthTable;
                // The secondlevel fixed its the fixed with the principal principal design
                Fixed secondLevelFixed = new Fixed();
                //Create the appereance of the Search result container 
                secondLevelFixed = new Fixed();
                secondLevelFixed.WidthRequest = widthTable + ViewUtils.scale(10);
                secondLevelFixed.HeightRequest = heightTable + ViewUtils.scaleHeight(63);
                secondLevelFixed.ExposeEvent += delegate(object o, ExposeEventArgs args)
                {
                    using (Cairo.Context cr = Gdk.CairoHelper.Create(secondLevelFixed.GdkWindow))
                    {
                        double radius = roundedSize;
                        double x = args.Event.Area.X, y = args.Event.Area.Y;

                        // With widthTable 400 and heightTable 300 this draws a 410 by 363 box,
                        // while the size requests above use scaled offsets for the same figures.
                        int width = widthTable + 10, height = heightTable + 63;
                        cr.MoveTo(x + radius, y); //move to top left
                        cr.Arc(x + width - radius, y + radius, radius, 4.71238898038469, 6.283185307179586);//top right angle
                        cr.Arc(x + width - radius, y + height - radius, radius, 0, 1.5707963267948966);//bottom right angle
                        cr.Arc(x + radius, y + height - radius, radius, 1.5707963267948966, 3.141592653589793);//bottom left angle
                        cr.Arc(x + radius, y + radius, radius, 3.141592653589793, 4.71238898038469);//top left angle
                        cr.Color = new Cairo.Color(1, 1, 1);
                        cr.Fill();
                        cr.Target.Dispose();
                    }
                };
                Fixed mainParentTbFixed = new Fixed();
                // This holder is 100 scaled pixels narrower than the table and carries only the
                // black header box.
                mainParentTbFixed.WidthRequest = widthTable - ViewUtils.scale(100);

                //Put the header selector white box
                mainParentTbFixed.Put(fixedHeaderSelector, 0, 0);
                // Create the search box and add the button out side hbox to make a good distribution
                HBox searchAreaHbox = new HBox(true, 0);
                searchAreaHbox.BorderWidth = (uint)ViewUtils.scale(20);
                searchAreaHbox.WidthRequest = widthTable; ;
                //The main put put the main table table
                parentTableFixed.Put(mainParentTbFixed, 0, 0);
                // Put the second table inside the main fixed
                parentTableFixed.Put(secondLevelFixed, 0, ViewUtils.scaleHeight(10));
                // Put the grid
                parentTableFixed.Put(dataGridList, ViewUtils.scale(3), ViewUtils.scaleHeight(15));
                // Add to the main table table 
                this.Add(parentTableFixed);
                // Undoes the Hide done in Build now that the whole tree has been added.
                this.ShowAll();

            }
            catch (Exception ex)
            {
                // Callers get a plain Exception that carries only the message of the original
                // failure.
                throw new Exception(ex.Message);
            }
        }
    }
}
