using System.Reflection;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
	public partial class MenuConfigDG : Window
	{
		/// <summary>
		/// Builds the dialog's widgets into the designer fields of MenuConfigDG.cs. Two scrolled
		/// panes side by side hold the eight course lines: on the left each line's number (a click
		/// clears the line), header, item count, first item and price and its groupable box; on the
		/// right items 2 to 9 with their prices and, from LoadItemButtons, their buttons. Both
		/// halves of a line get the same height, so the panes stay level when scrolled together.
		/// Below them the keyboard, cancel and OK buttons.
		/// </summary>
		private void MyBuild()
		{
			const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.NonPublic;
			int lineHeight = ViewUtils.scaleHeight(150);

			// Creates the widget, names it as its field (the handlers find entries and line boxes
			// by name) and stores it in that field.
			T Make<T>(string name, T widget) where T : Widget
			{
				widget.Name = name;
				GetType().GetField(name, fieldFlags).SetValue(this, widget);
				return widget;
			}
			Label MakeLabel(string name) => Make(name, new Label { Xalign = 0f });

			var mainBox = new VBox(false, 6) { BorderWidth = 6 };
			Add(mainBox);
			var panes = new HBox(false, 6);
			mainBox.PackStart(panes, true, true, 0);

			// Left pane.
			Make("scrolledwindowBase", new ScrolledWindow()).SetPolicy(PolicyType.Automatic, PolicyType.Automatic);
			scrolledwindowBase.WidthRequest = ViewUtils.scale(380);
			panes.PackStart(scrolledwindowBase, false, true, 0);
			Make("vboxLeft", new VBox(false, 4));
			scrolledwindowBase.AddWithViewport(vboxLeft);

			Make("tableHeaderLeft", new Table(1, 3, false));
			Make("eventbox4", new EventBox()).Add(Make("entryFixEventFocus", new Entry { WidthRequest = 1 }));
			Make("eventboxHeaderLeft", new EventBox()).Add(MakeLabel("label3"));
			Make("eventboxQuestion", new EventBox());
			tableHeaderLeft.Attach(eventbox4, 0, 1, 0, 1, AttachOptions.Shrink, AttachOptions.Fill, 0, 0);
			tableHeaderLeft.Attach(eventboxHeaderLeft, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tableHeaderLeft.Attach(eventboxQuestion, 2, 3, 0, 1, AttachOptions.Shrink, AttachOptions.Fill, 0, 0);
			vboxLeft.PackStart(tableHeaderLeft, false, false, 0);
			Make("tableLinesLeft", new Table(8, 1, false) { RowSpacing = 4 });
			vboxLeft.PackStart(tableLinesLeft, false, false, 0);

			// Right pane.
			Make("scrolledwindowRight", new ScrolledWindow()).SetPolicy(PolicyType.Automatic, PolicyType.Automatic);
			panes.PackStart(scrolledwindowRight, true, true, 0);
			Make("vboxRight", new VBox(false, 4));
			scrolledwindowRight.AddWithViewport(vboxRight);
			Make("eventboxHeaderRight", new EventBox()).Add(MakeLabel("label4"));
			vboxRight.PackStart(eventboxHeaderRight, false, false, 0);
			Make("tableLinesRigth", new Table(8, 1, false) { RowSpacing = 4 });
			vboxRight.PackStart(tableLinesRigth, false, false, 0);

			// The labels of each line, as the designer numbered them: the line number, then the
			// header, item, price and item count captions, then the eight item captions on the right.
			int[] numberLabels = { 5, 17, 29, 41, 53, 65, 77, 89 };
			int[,] captionLabels = { { 6, 7, 8, 101 }, { 20, 19, 18, 102 }, { 30, 31, 32, 103 }, { 44, 43, 42, 104 },
				{ 54, 55, 56, 105 }, { 68, 67, 66, 106 }, { 78, 79, 80, 107 }, { 92, 91, 90, 108 } };
			int[] firstRightLabel = { 9, 21, 33, 45, 57, 69, 81, 93 };

			for (int line = 1; line <= 8; line++)
			{
				var hboxLeft = Make($"hboxLine{line}Left", new HBox(false, 4) { HeightRequest = lineHeight });
				var eventboxLine = Make($"eventboxLine{line}", new EventBox { WidthRequest = ViewUtils.scale(30) });
				eventboxLine.Add(Make($"label{numberLabels[line - 1]}", new Label(line.ToString())));
				hboxLeft.PackStart(eventboxLine, false, false, 0);

				var lineBox = new VBox(false, 2);
				var tableLeft = Make($"tableLine{line}Left", new Table(4, 2, false) { RowSpacing = 2, ColumnSpacing = 4 });
				string[] leftEntries = { "Header", "Items", "Item1", "Price1" };
				int[] leftCaptions = { captionLabels[line - 1, 0], captionLabels[line - 1, 3], captionLabels[line - 1, 1], captionLabels[line - 1, 2] };
				for (uint row = 0; row < 4; row++)
				{
					tableLeft.Attach(MakeLabel($"label{leftCaptions[row]}"), 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
					tableLeft.Attach(Make($"entryLine{line}{leftEntries[row]}", new Entry()), 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
				}
				AddDummieAtTable(tableLeft);
				lineBox.PackStart(tableLeft, false, false, 0);
				GetType().GetField($"checkButtonGroupable{line}", fieldFlags).SetValue(this, CreateGroupableLineCheckButton(lineBox));
				hboxLeft.PackStart(lineBox, true, true, 0);
				tableLinesLeft.Attach(hboxLeft, 0, 1, (uint)line - 1, (uint)line, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);

				// Row 0 the captions, row 1 the items, row 2 the prices; LoadItemButtons fills row 3.
				var tableRight = Make($"tableLine{line}Right", new Table(4, 8, false) { RowSpacing = 2, ColumnSpacing = 4, HeightRequest = lineHeight });
				for (uint col = 0; col < 8; col++)
				{
					tableRight.Attach(MakeLabel($"label{firstRightLabel[line - 1] + col}"), col, col + 1, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
					tableRight.Attach(Make($"entryLine{line}Item{col + 2}", new Entry { WidthRequest = ViewUtils.scale(110) }), col, col + 1, 1, 2, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
					tableRight.Attach(Make($"entryLine{line}Price{col + 2}", new Entry { WidthRequest = ViewUtils.scale(110), Xalign = 1f }), col, col + 1, 2, 3, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
				}
				tableLinesRigth.Attach(tableRight, 0, 1, (uint)line - 1, (uint)line, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			}
			LoadItemButtons();

			var buttons = new HBox(false, 6);
			buttonKeyboard = new XDctrButtonWT(ButtonType.Keyboard) { Name = "buttonKeyboard" };
			buttonKeyboard.Clicked += Keyboard_Clicked;
			buttonCancel = new XDctrButtonWT(ButtonType.Cancel) { Name = "buttonCancel" };
			buttonCancel.Clicked += OnButtonCancelClicked;
			buttonOk = new XDctrButtonWT(ButtonType.Ok) { Name = "buttonOk" };
			buttonOk.Clicked += OnButtonOkClicked;
			buttons.PackStart(buttonKeyboard, false, false, 0);
			buttons.PackEnd(buttonOk, false, false, 0);
			buttons.PackEnd(buttonCancel, false, false, 0);
			mainBox.PackStart(buttons, false, false, 0);
		}
	}
}
