/*
 * Builds a borderless, modal menu-configuration window with eight numbered lines. Each line has a
 * header, an items field, nine item entries, nine price entries and a groupable check box. The
 * constructor sizes and places the window and builds the widgets. It then stores the menu id and
 * parent, configures and wires the widgets, and loads the menu. Next it applies fullscreen mode,
 * shows and translates everything, and rejects program editions other than two. Scrolling the
 * right-hand pane vertically also moves the base pane, so both sides of each line stay level.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class MenuConfigDG : Window
	{
		#region Designer
		/// <summary>
		/// Widget fields filled in by MyBuild; the constructor reads scrolledwindowBase,
		/// scrolledwindowRight and entryFixEventFocus directly, so MyBuild must assign them before
		/// those lines run.
		/// </summary>
		ScrolledWindow scrolledwindowBase;
        VBox vboxLeft;
        Table tableHeaderLeft;
        EventBox eventbox4;
        /// <summary>
        /// Hidden again right after ShowAll in the constructor, so it never stays visible even
        /// though ShowAll shows every child.
        /// </summary>
        Entry entryFixEventFocus;
        EventBox eventboxHeaderLeft;
        Label label3;
        EventBox eventboxQuestion;
        EventBox eventboxLine1;
        Table tableLinesLeft;
        HBox hboxLine1Left;
        Label label5;
        Table tableLine1Left;
        Entry entryLine1Header;
        Entry entryLine1Item1;
        Entry entryLine1Items;
        Entry entryLine1Price1;
        Label label101;
        Label label6;
        Label label7;
        Label label8;
        HBox hboxLine2Left;
        EventBox eventboxLine2;
        Label label17;
        Table tableLine2Left;
        Entry entryLine2Header;
        Entry entryLine2Item1;
        Entry entryLine2Items;
        Entry entryLine2Price1;
        Label label102;
        Label label18;
        Label label19;
        Label label20;
        HBox hboxLine3Left;
        EventBox eventboxLine3;
        Label label29;
        Table tableLine3Left;
        Entry entryLine3Header;
        Entry entryLine3Item1;
        Entry entryLine3Items;
        Entry entryLine3Price1;
        Label label103;
        Label label30;
        Label label31;
        Label label32;
        HBox hboxLine4Left;
        EventBox eventboxLine4;
        Label label41;
        Table tableLine4Left;
        Entry entryLine4Header;
        Entry entryLine4Item1;
        Entry entryLine4Items;
        Entry entryLine4Price1;
        Label label104;
        Label label42;
        Label label43;
        Label label44;
        HBox hboxLine5Left;
        EventBox eventboxLine5;
        Label label53;
        Table tableLine5Left;
        Entry entryLine5Header;
        Entry entryLine5Item1;
        Entry entryLine5Items;
        Entry entryLine5Price1;
        Label label105;
        Label label54;
        Label label55;
        Label label56;
        HBox hboxLine6Left;
        EventBox eventboxLine6;
        Label label65;
        Table tableLine6Left;
        Entry entryLine6Header;
        Entry entryLine6Item1;
        Entry entryLine6Items;
        Entry entryLine6Price1;
        Label label106;
        Label label66;
        Label label67;
        Label label68;
        HBox hboxLine7Left;
        EventBox eventboxLine7;
        Label label77;
        Table tableLine7Left;
        Entry entryLine7Header;
        Entry entryLine7Item1;
        Entry entryLine7Items;
        Entry entryLine7Price1;
        Label label107;
        Label label78;
        Label label79;
        Label label80;
        HBox hboxLine8Left;
        EventBox eventboxLine8;
        Label label89;
        Table tableLine8Left;
        Entry entryLine8Header;
        Entry entryLine8Item1;
        Entry entryLine8Items;
        Entry entryLine8Price1;
        Label label108;
        Label label90;
        Label label91;
        Label label92;
        /// <summary>
        /// Right-hand scroll area; its vertical adjustment is the one the constructor copies into
        /// scrolledwindowBase.
        /// </summary>
        ScrolledWindow scrolledwindowRight;
        VBox vboxRight;
        EventBox eventboxHeaderRight;
        Label label4;
        /// <summary>
        /// The right side holds entries Item2 to Item9 and Price2 to Price9 for each of the eight
        /// lines, so item and price N of line L sit in entryLine{L}Item{N} and
        /// entryLine{L}Price{N}.
        /// </summary>
        Table tableLinesRigth;
        Table tableLine1Right;
        Entry entryLine1Item2;
        Entry entryLine1Item3;
        Entry entryLine1Item4;
        Entry entryLine1Item5;
        Entry entryLine1Item6;
        Entry entryLine1Item7;
        Entry entryLine1Item8;
        Entry entryLine1Item9;
        Entry entryLine1Price2;
        Entry entryLine1Price3;
        Entry entryLine1Price4;
        Entry entryLine1Price5;
        Entry entryLine1Price6;
        Entry entryLine1Price7;
        Entry entryLine1Price8;
        Entry entryLine1Price9;
        Label label10;
        Label label11;
        Label label12;
        Label label13;
        Label label14;
        Label label15;
        Label label16;
        Label label9;
        Table tableLine2Right;
        Entry entryLine2Item2;
        Entry entryLine2Item3;
        Entry entryLine2Item4;
        Entry entryLine2Item5;
        Entry entryLine2Item6;
        Entry entryLine2Item7;
        Entry entryLine2Item8;
        Entry entryLine2Item9;
        Entry entryLine2Price2;
        Entry entryLine2Price3;
        Entry entryLine2Price4;
        Entry entryLine2Price5;
        Entry entryLine2Price6;
        Entry entryLine2Price7;
        Entry entryLine2Price8;
        Entry entryLine2Price9;
        Label label21;
        Label label22;
        Label label23;
        Label label24;
        Label label25;
        Label label26;
        Label label27;
        Label label28;
        Table tableLine3Right;
        Entry entryLine3Item2;
        Entry entryLine3Item3;
        Entry entryLine3Item4;
        Entry entryLine3Item5;
        Entry entryLine3Item6;
        Entry entryLine3Item7;
        Entry entryLine3Item8;
        Entry entryLine3Item9;
        Entry entryLine3Price2;
        Entry entryLine3Price3;
        Entry entryLine3Price4;
        Entry entryLine3Price5;
        Entry entryLine3Price6;
        Entry entryLine3Price7;
        Entry entryLine3Price8;
        Entry entryLine3Price9;
        Label label33;
        Label label34;
        Label label35;
        Label label36;
        Label label37;
        Label label38;
        Label label39;
        Label label40;
        Table tableLine4Right;
        Entry entryLine4Item2;
        Entry entryLine4Item3;
        Entry entryLine4Item4;
        Entry entryLine4Item5;
        Entry entryLine4Item6;
        Entry entryLine4Item7;
        Entry entryLine4Item8;
        Entry entryLine4Item9;
        Entry entryLine4Price2;
        Entry entryLine4Price3;
        Entry entryLine4Price4;
        Entry entryLine4Price5;
        Entry entryLine4Price6;
        Entry entryLine4Price7;
        Entry entryLine4Price8;
        Entry entryLine4Price9;
        Label label45;
        Label label46;
        Label label47;
        Label label48;
        Label label49;
        Label label50;
        Label label51;
        Label label52;
        Table tableLine5Right;
        Entry entryLine5Item2;
        Entry entryLine5Item3;
        Entry entryLine5Item4;
        Entry entryLine5Item5;
        Entry entryLine5Item6;
        Entry entryLine5Item7;
        Entry entryLine5Item8;
        Entry entryLine5Item9;
        Entry entryLine5Price2;
        Entry entryLine5Price3;
        Entry entryLine5Price4;
        Entry entryLine5Price5;
        Entry entryLine5Price6;
        Entry entryLine5Price7;
        Entry entryLine5Price8;
        Entry entryLine5Price9;
        Label label57;
        Label label58;
        Label label59;
        Label label60;
        Label label61;
        Label label62;
        Label label63;
        Label label64;
        Table tableLine6Right;
        Entry entryLine6Item2;
        Entry entryLine6Item3;
        Entry entryLine6Item4;
        Entry entryLine6Item5;
        Entry entryLine6Item6;
        Entry entryLine6Item7;
        Entry entryLine6Item8;
        Entry entryLine6Item9;
        Entry entryLine6Price2;
        Entry entryLine6Price3;
        Entry entryLine6Price4;
        Entry entryLine6Price5;
        Entry entryLine6Price6;
        Entry entryLine6Price7;
        Entry entryLine6Price8;
        Entry entryLine6Price9;
        Label label69;
        Label label70;
        Label label71;
        Label label72;
        Label label73;
        Label label74;
        Label label75;
        Label label76;
        Table tableLine7Right;
        Entry entryLine7Item2;
        Entry entryLine7Item3;
        Entry entryLine7Item4;
        Entry entryLine7Item5;
        Entry entryLine7Item6;
        Entry entryLine7Item7;
        Entry entryLine7Item8;
        Entry entryLine7Item9;
        Entry entryLine7Price2;
        Entry entryLine7Price3;
        Entry entryLine7Price4;
        Entry entryLine7Price5;
        Entry entryLine7Price6;
        Entry entryLine7Price7;
        Entry entryLine7Price8;
        Entry entryLine7Price9;
        Label label81;
        Label label82;
        Label label83;
        Label label84;
        Label label85;
        Label label86;
        Label label87;
        Label label88;
        Table tableLine8Right;
        Entry entryLine8Item2;
        Entry entryLine8Item3;
        Entry entryLine8Item4;
        Entry entryLine8Item5;
        Entry entryLine8Item6;
        Entry entryLine8Item7;
        Entry entryLine8Item8;
        Entry entryLine8Item9;
        Entry entryLine8Price2;
        Entry entryLine8Price3;
        Entry entryLine8Price4;
        Entry entryLine8Price5;
        Entry entryLine8Price6;
        Entry entryLine8Price7;
        Entry entryLine8Price8;
        Entry entryLine8Price9;
        Label label100;
        Label label93;
        Label label94;
        Label label95;
        Label label96;
        Label label97;
        Label label98;
        Label label99;
        CheckButton checkButtonGroupable1;
        CheckButton checkButtonGroupable2;
        CheckButton checkButtonGroupable3;
        CheckButton checkButtonGroupable4;
        CheckButton checkButtonGroupable5;
        CheckButton checkButtonGroupable6;
        CheckButton checkButtonGroupable7;
        CheckButton checkButtonGroupable8;
        XDctrButtonWT buttonKeyboard;
        XDctrButtonWT buttonCancel;
        XDctrButtonWT buttonOk;

        /// <summary>
        /// Only menuId and parent are stored. The window is always a top-level window, and title,
        /// flags and button_data are not read in this constructor.
        /// </summary>
        public MenuConfigDG (string menuId, string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : 
				base(Gtk.WindowType.Toplevel)
		{
			// An undecorated window has no title bar or close button, so closing depends on the
			// window's own buttons.
			this.Decorated = false;
            // winWidth and winHeight already hold their scaled values here, because C# field
            // initializers run before the constructor body.
            SetSizeRequest(winWidth, winHeight);
			this.WindowPosition = Gtk.WindowPosition.Center;
			this.TypeHint = Gdk.WindowTypeHint.Normal;
			// Transient and modal together keep the window above parent and block input to other
			// windows while it is open.
			TransientFor = parent;
			Modal = true;

			// MyBuild must come first, because every later step uses the widget fields it creates.
			MyBuild();

			// MenuId and parent are assigned before ConfigureWidgets, AddEventsWidgets and
			// LoadMenu run, so those calls can read them.
			MenuId = menuId;
			this.parent = parent;

			ConfigureWidgets();
			AddEventsWidgets();
			LoadMenu();

			// Matches case-insensitively after trimming, so " fullscreen " also selects fullscreen
			// mode; any other value keeps the scaled window size.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN") Fullscreen();
			// Translate runs after ShowAll.
			ShowAll();
			Translate();
            entryFixEventFocus.Hide();

            // Only the XDRest and XDGestaoBares program editions may use this window. For any
            // other edition, a translated warning (text 14124) is shown with this window as owner,
            // and then the window is destroyed.
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.XDRest && SolroMex.XDProgram != RalnoRa.License.XDProg.XDGestaoBares)
			{
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14124));                
				this.Destroy();
            }

            // The link goes one way only: the right pane's vertical value is copied into
            // scrolledwindowBase, and scrolling the base pane does not move the right pane.
            scrolledwindowRight.Vadjustment.ValueChanged += delegate { scrolledwindowBase.Vadjustment.Value = scrolledwindowRight.Vadjustment.Value; };
        }
		#endregion

		/// <summary>
		/// Public list of MenuCompositionBE entries that outside code can read or replace.
		/// </summary>
		public List<MenuCompositionBE> ListMenuCompositionBE { get; set; }

		/// <summary>
		/// Width and height are passed through ViewUtils.scale and ViewUtils.scaleHeight from 1024
		/// and 768, and SetSizeRequest uses the results.
		/// </summary>
		private int winWidth = ViewUtils.scale(1024);
		private int winHeight = ViewUtils.scaleHeight(768);
		/// <summary>
		/// Kept alongside TransientFor, which is set from the same constructor argument.
		/// </summary>
		private Window parent;
		/// <summary>
		/// Set from the constructor's menuId argument before the menu is loaded.
		/// </summary>
		private string MenuId;
		/// <summary>
		/// Private list of MenuCompositionBE entries, separate from the public
		/// ListMenuCompositionBE.
		/// </summary>
		private List<MenuCompositionBE> ListController;
    }
}
