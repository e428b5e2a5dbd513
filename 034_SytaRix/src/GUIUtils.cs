/*
 * Builds GTK widgets painted with Cairo rounded rectangles. It converts colors between Gdk's
 * 16-bit channels and Cairo's 0–1 doubles, makes plain rounded boxes, and defines two composite
 * widgets: BoardBox, a card that lists DocumentBodyBE items with a number tab and a colored time
 * indicator, and TableBoxDetailed, a clickable toggle row. Each shape is filled inside an
 * ExposeEvent handler on an inner Fixed, so the fill color follows the state fields as they are at
 * redraw time. State-changing methods force that redraw by hiding and showing the container.
 * BoardBox reads colors from MainController.Singleton.Configuration, so that must be available
 * before one is constructed.
 */
using System;
using System.Collections.Generic;
using Cairo;
using Gdk;
using Gtk;
using Pango;
using DalnoTo;
using RalnoRa.Entities;

namespace SytaRix
{
	public static class GUIUtils
	{
		/// <summary>
		/// Divides each 16-bit Gdk channel by 65535, so 65535 maps to 1.0 and 0 to 0.0.
		/// </summary>
		public static Cairo.Color ToCairoColor(this Gdk.Color color)
		{
			return new Cairo.Color(color.Red / 65535.0, color.Green / 65535.0, color.Blue / 65535.0);
		}

		public static Gdk.Color ToGdkColor(this Cairo.Color color)
		{
			// Scales back to 16 bits and truncates the fraction, so a channel of 0.5 becomes 32767
			// rather than 32768.
			return new Gdk.Color { Blue = (ushort)(color.B * 65535.0), Red = (ushort)(color.R * 65535.0), Green = (ushort)(color.G * 65535.0) };
		}

		/// <summary>
		/// Returns an outer Fixed holding one inner Fixed whose expose handler fills a radius-8
		/// rounded rectangle of boxWidth by boxHeight; minusY moves the drawing up by that many
		/// pixels and noTopRadius squares off the two top corners.
		/// </summary>
		public static Gtk.Fixed CreateRoundedBox(int boxWidth, int boxHeight, Gdk.Color color, int minusY = 0, bool noTopRadius = false)
		{
			var Alayer = new Gtk.Fixed();
			var subLayerFixed = new Gtk.Fixed();
			Alayer.WidthRequest = boxWidth;
			Alayer.HeightRequest = boxHeight;
			subLayerFixed.WidthRequest = boxWidth;
			subLayerFixed.HeightRequest = boxHeight;
			subLayerFixed.ExposeEvent +=
				(o, args) =>
				{
					using (Cairo.Context context = Gdk.CairoHelper.Create(subLayerFixed.GdkWindow))
					{
						// The path is anchored at the exposed area's top-left corner, so a partial
						// expose draws relative to that area.
						var radius = 8; var x = args.Event.Area.X; var y = args.Event.Area.Y - minusY; var widthBox = boxWidth; var heightbox = boxHeight;
						// Starts on the top edge just right of the top-left corner and adds the
						// four corner arcs clockwise; each Arc joins the current point with a
						// straight line, which draws the straight edges.
						context.MoveTo(x + radius, y);
						
						if (noTopRadius)
						{
							// A zero-radius arc collapses to a point at the corner, giving a
							// square corner instead of a curve.
							context.Arc(x + widthBox - 0,               y + 0,                  0, Math.PI * 1.5, Math.PI * 2);
						}
						else
						{
							context.Arc(x + widthBox - radius,          y + radius,             radius, Math.PI * 1.5, Math.PI * 2);
						}
						context.Arc(x + widthBox - radius,          y + heightbox - radius, radius, 0,             Math.PI * 0.5);
						context.Arc(x + radius,                     y + heightbox - radius, radius, Math.PI * .5,  Math.PI);

						if (noTopRadius)
						{
							context.Arc(x + 0,               y + 0,                  0, Math.PI,   Math.PI * 1.5);
						}
						else
						{
							context.Arc(x + radius,          y + radius,             radius, Math.PI,   Math.PI * 1.5);
						}
						context.Color = color.ToCairoColor();
						context.Fill();
						((IDisposable)context.Target).Dispose();
						((IDisposable)context).Dispose();
					}
				};


			// Only the painted layer goes into the outer Fixed; widgets that callers put into the
			// returned Fixed later are stacked above it.
			Alayer.Put(subLayerFixed, 0, 0);

			return Alayer;
		}

		/// <summary>
		/// A board card: a rounded background colored by selection and time-limit state, a
		/// DataGridList of items, a number tab, a remaining-time label and a click catcher covering
		/// the whole card.
		/// </summary>
		public class BoardBox
		{
			public Fixed BoardView { get { return backgroundBox; } set { backgroundBox = value; } }
			private int boardNumber;
			public int BoardNumber
			{
				get { return boardNumber; }
				// Updates the label only once it exists; LoadBoard writes the field directly and
				// sets the label itself.
				set { boardNumber = value; if (lblBoardNumber != null) { lblBoardNumber.Text = boardNumber + ""; } }
			}
			private int boxWidth;
			private int boxHeight;
			private Gtk.Label lblBoardNumber;
			private Gtk.Label lblBoardRemainingTime;
			/// <summary>
			/// Background of the time label: green normally, red once the time limit has passed,
			/// BoxesColor while the board is selected.
			/// </summary>
			public EventBox evtTime;
			public EventBox EvtClickBox;
			private Gdk.Color boardForegroundColor;
			private Gdk.Color boardBackgroundColor;

			private Fixed backgroundBox;

			private DataGridList<DocumentBodyBE> boardItemsDGL;

			public DataGridList<DocumentBodyBE> BoardItemsDGL { get { return boardItemsDGL; } set { boardItemsDGL = value; } }
			
			public Gtk.Label BoardRemainingTimeLabel { get { return lblBoardRemainingTime; } set { lblBoardRemainingTime = value; } }

			public delegate void SelectedHandler(BoardBox box, int number);
			public event SelectedHandler Selected;

			/// <summary>
			/// These two flags are read at draw time by GenerateBox's expose handler, so a change
			/// shows only after the next redraw.
			/// </summary>
			private bool isBoardSelected = false;
			private bool isBoardLimitPassed = false;
			/// <summary>
			/// Children are put in order onto backgroundBox after it is created; EvtClickBox goes
			/// last so it lies on top of the whole card and receives the presses.
			/// </summary>
			public BoardBox(int number, List<DocumentBodyBE> items, int width, int height)
			{
				boardBackgroundColor = MainController.Singleton.Configuration.BackgroundColor;
				boardNumber = number;
				boxWidth = width;
				boxHeight = height;
				backgroundBox = GenerateBox();

				boardItemsDGL = new DataGridList<DocumentBodyBE>(items, "Qte.,QuantityString,right,50", "Descrição,ItemDescription,left,50");
				// Leaves a 5-pixel margin on each side and 40 pixels at the bottom, e.g. a 300×400
				// card gives a 290×350 grid.
				boardItemsDGL.WidthRequest = width - 10;
				boardItemsDGL.HeightRequest = height - 10 - 40;
				boardItemsDGL.HeadersVisible = false;
				boardItemsDGL.SetSelectedRowColor(new Gdk.Color(255, 255, 255), MainController.Singleton.Configuration.BoxesColor);
				boardItemsDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
				boardItemsDGL.SetTextFont("Bold 12");
				boardItemsDGL.SetTextMargin(20);
				boardItemsDGL.Sensitive = true;
				boardItemsDGL.Sw.HscrollbarPolicy = PolicyType.Never;
				boardItemsDGL.Sw.VscrollbarPolicy = PolicyType.Never;
				boardItemsDGL.HeadersClickable = false;
				backgroundBox.Put(BoardItemsDGL, 5, 5);
				var boardItemsDGLReqHeight = boardItemsDGL.HeightRequest;

				lblBoardNumber = new Gtk.Label(number.ToString());
				lblBoardNumber.ModifyFont(FontDescription.FromString("15"));
				lblBoardNumber.ModifyFg(StateType.Normal, MainController.Singleton.Configuration.BoxesColor);


				lblBoardRemainingTime = new Gtk.Label("");
				lblBoardRemainingTime.ModifyFont(FontDescription.FromString("Bold 15"));
				lblBoardRemainingTime.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
				lblBoardRemainingTime.ModifyBg(StateType.Normal, boardBackgroundColor);

				var tmp = new Fixed();
				tmp.WidthRequest = 55;
				tmp.HeightRequest = 60;
				var t = CreateRoundedBox(55, 39, new Gdk.Color(255, 255, 255), 0, true);
				tmp.Put(t, 0, 0);
				tmp.Put(lblBoardNumber, 13, 40);
				// With height 400 the grid request is 350, so the tab sits at y 325: its white
				// square-topped box spans 325–364 and the number label starts at 365.
				backgroundBox.Put(tmp, 5, boardItemsDGLReqHeight - 25);


				evtTime = new EventBox();
				evtTime.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
				evtTime.Add(this.lblBoardRemainingTime);
				// Puts the time label 13 pixels below the grid's requested height, y 363 for a
				// 400-high card.
				backgroundBox.Put(evtTime, 105.scaleBase(), boardItemsDGLReqHeight + 13);



				EvtClickBox = new EventBox();
				EvtClickBox.ButtonPressEvent += HandleButtonPressEvent;
				EvtClickBox.ModifyBg(StateType.Normal, boardBackgroundColor);
				EvtClickBox.WidthRequest = width;
				EvtClickBox.HeightRequest = height;
				// An event box without a visible window catches input and paints nothing, so the
				// card stays visible beneath it.
				EvtClickBox.VisibleWindow = false;

				backgroundBox.Put(EvtClickBox, 0, 0);
			}

			public void Destroy()
			{
				this.backgroundBox.Destroy();
				this.boardItemsDGL.Destroy();
				this.evtTime.Destroy();
				this.BoardRemainingTimeLabel.Destroy();
				this.lblBoardNumber.Destroy();
			}
			
			/// <summary>
			/// Clears selection, restores the time color from the stored limit flag and removes the
			/// bold from the number; hiding and showing the background makes the rounded fill
			/// repaint with the new flags.
			/// </summary>
			public void UnSelect()
			{
				isBoardSelected = false;
				if (isBoardLimitPassed)
				{
					evtTime.ModifyBg(StateType.Normal, new Gdk.Color(255, 0, 0));
				}
				else
				{
					evtTime.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
				}
				lblBoardNumber.ModifyFont(FontDescription.FromString("15"));
				backgroundBox.Hide();
				backgroundBox.Show();
			}

			/// <summary>
			/// Does nothing while the board is selected, so the selection color stays and the flag
			/// keeps its earlier value until UnSelect uses it.
			/// </summary>
			public void SetTimeLimitPassed(bool passed)
			{
				if (!isBoardSelected)
				{
					if (passed)
					{
						isBoardLimitPassed = true;
						evtTime.ModifyBg(StateType.Normal, new Gdk.Color(255, 0, 0));
					}
					else
					{
						isBoardLimitPassed = false;
						evtTime.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
					}
					backgroundBox.Hide();
					backgroundBox.Show();
				}
			}

			/// <summary>
			/// Hides only the number, the time label and its box; the grid and the rounded
			/// background stay shown.
			/// </summary>
			public void Clear()
			{
				lblBoardNumber.Hide();
				lblBoardRemainingTime.Hide();
				evtTime.Hide();
			}

			/// <summary>
			/// Reuses the card for new data; for number 0 the click box gets its own window, which
			/// paints boardBackgroundColor over the card, and other numbers switch it back to an
			/// input-only box.
			/// </summary>
			public void LoadBoard(int number, List<DocumentBodyBE> items, int width, int height)
			{
				Resize(width, height);
				boardItemsDGL.ModifyList(items);
				boardNumber = number;
				lblBoardNumber.Text = boardNumber + "";
				if (number == 0)
				{
					EvtClickBox.VisibleWindow = true;
				}
				else
				{
					EvtClickBox.VisibleWindow = false;
				}
			}

			public void LoadBoard(int number, List<DocumentBodyBE> items)
			{
				LoadBoard(number, items, this.boxWidth, this.boxHeight);
			}

			/// <summary>
			/// boxWidth and boxHeight are read by the expose handler at draw time, so the
			/// background follows the new size on its next redraw.
			/// </summary>
			public void Resize(int width, int height)
			{
				boxWidth = width;
				boxHeight = height;
				boardItemsDGL.WidthRequest = width - 10;
				boardItemsDGL.HeightRequest = height - 10 - 40;
			}
			public void FillDataGridList(List<DocumentBodyBE> list)
			{
				BoardItemsDGL.ModifyList(list);
			}

			/// <summary>
			/// The flag is set before Selected is raised; any exception from the call, including
			/// the one from an event with no subscribers, is caught, so the selection styling below
			/// still applies.
			/// </summary>
			private void HandleButtonPressEvent(object o, ButtonPressEventArgs args)
			{
				isBoardSelected = true;
				try
				{
					Selected.Invoke(this, boardNumber);
				}
				catch (Exception)
				{

				}
				evtTime.ModifyBg(StateType.Normal, MainController.Singleton.Configuration.BoxesColor);
				lblBoardNumber.ModifyFont(FontDescription.FromString("Bold 15"));
				backgroundBox.Hide();
				backgroundBox.Show();
			}

			/// <summary>
			/// Draws the same radius-8 shape as CreateRoundedBox, but picks the color at each
			/// expose: BoxesColor when selected, otherwise green before the limit and red after it.
			/// </summary>
			private Fixed GenerateBox()
			{
				var Alayer = new Gtk.Fixed();
				var subLayerFixed = new Gtk.Fixed();
				Alayer.WidthRequest = boxWidth;
				Alayer.HeightRequest = boxHeight;
				subLayerFixed.WidthRequest = boxWidth;
				subLayerFixed.HeightRequest = boxHeight;
				subLayerFixed.ExposeEvent += (o, args) =>
				{
						using (Cairo.Context context = Gdk.CairoHelper.Create(subLayerFixed.GdkWindow))
						{
							var radius = 8; var x = args.Event.Area.X; var y = args.Event.Area.Y; var widthBox = boxWidth; var heightbox = boxHeight;
							context.MoveTo(x + radius, y);
							context.Arc(x + widthBox - radius, y + radius, radius, Math.PI * 1.5, Math.PI * 2);
							context.Arc(x + widthBox - radius, y + heightbox - radius, radius, 0, Math.PI * 0.5);
							context.Arc(x + radius, y + heightbox - radius, radius, Math.PI * .5, Math.PI);
							context.Arc(x + radius, y + radius, radius, Math.PI, Math.PI * 1.5);
							if (isBoardSelected)
							{
								context.Color = MainController.Singleton.Configuration.BoxesColor.ToCairoColor();
							}
							else if (!isBoardLimitPassed)
							{
								context.Color = new Gdk.Color(0, 255, 0).ToCairoColor();
							}
							else
							{
								context.Color = new Gdk.Color(255, 0, 0).ToCairoColor();
							}
							context.Fill();
							((IDisposable)context.Target).Dispose();
							((IDisposable)context).Dispose();
						}
				};


				Alayer.Put(subLayerFixed, 0, 0);

				return Alayer;
			}
		}

		/// <summary>
		/// A toggle row: an icon over a rounded rectangle that is green when selected and white
		/// otherwise; a click flips the state and raises Selected with the line number and the new
		/// state.
		/// </summary>
		public class TableBoxDetailed
		{
			private int lineNumber;
			public Fixed TmpMarkedAsRequested;
			public EventBox EvtMarkedAsRequested;
			public Gtk.Image ImgMarkedAsRequested;
			public Gdk.Pixbuf PixbufSave;

			public Gtk.Fixed RoundedFixed;

			public Gtk.Label lblClock;

			public System.Threading.Timer timer;

			public delegate void SelectedHandler(int lineNumber, bool isPrepared);


			public event SelectedHandler Selected;
			
			public Gtk.Label LblClock { get { return lblClock; } set { lblClock = value; } }

			public int LineNumber
			{
				get { return this.lineNumber; }
				set { this.lineNumber = value; }

			}
			private bool selected = false;
			public TableBoxDetailed(Gdk.Color background, int lineNumber, int widthBox)
			{
				// The widget requests a height of 43, but height is lowered to 33 before any
				// expose runs and the handler captures the variable, so the drawn rectangle is
				// widthBox by 33.
				int width = widthBox, height = 43;
				this.lineNumber = lineNumber;
				TmpMarkedAsRequested = new Fixed();
				EvtMarkedAsRequested = new EventBox();

				PixbufSave = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.unfinished.png");

				EvtMarkedAsRequested.VisibleWindow = false;
				TmpMarkedAsRequested.WidthRequest = width;
				TmpMarkedAsRequested.HeightRequest = height;

				RoundedFixed = new Fixed();
				RoundedFixed.WidthRequest = widthBox; RoundedFixed.HeightRequest = height;
				// The rounded layer sits 5 pixels right and 3 down inside the row; the icon goes
				// at 10,10 above it.
				TmpMarkedAsRequested.Put(RoundedFixed, 5, 3);

				EvtMarkedAsRequested.WidthRequest = width; EvtMarkedAsRequested.HeightRequest = height;
				ImgMarkedAsRequested = new Gtk.Image();
				ImgMarkedAsRequested.WidthRequest = 30; ImgMarkedAsRequested.HeightRequest = 20;
				ImgMarkedAsRequested.Pixbuf = PixbufSave;
				TmpMarkedAsRequested.Put(ImgMarkedAsRequested, 10, 10);
				EvtMarkedAsRequested.Add(TmpMarkedAsRequested);
				height -= 10;
				RoundedFixed.ExposeEvent +=
					(o, args) =>
					{
						using (Cairo.Context context = Gdk.CairoHelper.Create(RoundedFixed.GdkWindow))
						{
							var radius = 7;
							var x = args.Event.Area.X; var y = args.Event.Area.Y;
							context.MoveTo(x + radius, y);
							context.Arc(x + width - radius, y + radius, radius, Math.PI * 1.5, Math.PI * 2);
							context.Arc(x + width - radius, y + height - radius, radius, 0, Math.PI * 0.5);
							context.Arc(x + radius, y + height - radius, radius, Math.PI * .5, Math.PI);
							context.Arc(x + radius, y + radius, radius, Math.PI, Math.PI * 1.5);
							if(selected){
								context.Color = new Gdk.Color(0, 255, 0).ToCairoColor();
							}else{
								context.Color = new Gdk.Color(255, 255, 255).ToCairoColor();
							}
							context.Fill();
							((IDisposable)context.Target).Dispose();
							((IDisposable)context).Dispose();
						}
					};
				EvtMarkedAsRequested.ButtonPressEvent += HandleButtonPressEvent;
			}

			/// <summary>
			/// Updates the icon, the flag and the background first and then calls Selected directly
			/// with the new state.
			/// </summary>
			void HandleButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
			{
				if (selected)
				{
					this.ImgMarkedAsRequested.Pixbuf = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.unfinished.png");
					selected = false;
					this.EvtMarkedAsRequested.ModifyBg(StateType.Normal, new Gdk.Color(255, 0, 0));
					this.EvtMarkedAsRequested.Hide(); this.EvtMarkedAsRequested.Show();
					Selected(lineNumber, false);
				}
				else
				{
					ImgMarkedAsRequested.Pixbuf = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.save.png");
					selected = true;
					EvtMarkedAsRequested.VisibleWindow = false;
					this.EvtMarkedAsRequested.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
					this.EvtMarkedAsRequested.Hide(); this.EvtMarkedAsRequested.Show();
					Selected(lineNumber, true);
				}
				
			}

			/// <summary>
			/// Sets the state and visuals to match without raising Selected, so other code can
			/// update the row without a callback firing.
			/// </summary>
			public void SetSelected(bool selected)
			{
				if(selected)
				{
					ImgMarkedAsRequested.Pixbuf = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.save.png");
					this.selected = true;
					this.EvtMarkedAsRequested.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
					this.EvtMarkedAsRequested.Hide(); this.EvtMarkedAsRequested.Show();
				}
				else
				{
					ImgMarkedAsRequested.Pixbuf = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.unfinished.png");
					this.selected = false;
					this.EvtMarkedAsRequested.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
					// Deselecting uses HideAll and ShowAll, which also hide and show the child
					// widgets so they redraw.
					this.EvtMarkedAsRequested.HideAll(); this.EvtMarkedAsRequested.ShowAll();
				}
			}
		}

	}
}
