/*
 * A selectable tile that shows a robot configuration's device name under a translated, blue header
 * strip and toggles a grey highlight when clicked. Each click flips IsSelected, which only
 * recolours the inner event box. Selecting a tile also clears the other tiles when its parent is a
 * Gtk.Table. Clicked is raised on both select and deselect, so listeners must read IsSelected to
 * know which happened.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	internal class RobotConfigurationObjectUI : BinContainer
	{
		public delegate void OnOkClick(RobotConfigurationObjectUI smartConnectObjectUI);
		public event OnOkClick Clicked;

		public RobotConfiguration RobotConfigurationData { get; private set;}

		private Gtk.EventBox _evContent;

		private bool _isSelected = false;
		/// <summary>
		/// Setting this only recolours _evContent: grey when selected, the skin font colour
		/// otherwise. It neither touches sibling tiles nor raises Clicked, and it needs MyBuild to
		/// have created _evContent.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				if (_isSelected)
					_evContent.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(200, 200, 200));
				else
					_evContent.ModifyBg(Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
			}
		}
		public RobotConfigurationObjectUI(RobotConfiguration robotConfiguration)
		{
			this.RobotConfigurationData = robotConfiguration;
			// The widget tree is built before ShowAll so that every child created in MyBuild is
			// made visible.
			this.MyBuild(robotConfiguration);
			this.ShowAll();
		}

		private void MyBuild(RobotConfiguration robotConfiguration){

			try{

				Gtk.VBox vbContent = new Gtk.VBox();

				Gtk.Label l_Text = new Gtk.Label();
				SkinUtilsUI.Font.SetLabelFont(l_Text, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				l_Text.Yalign = 0.5f;
				l_Text.Ypad = 5;

				Gtk.EventBox ev_Text = new Gtk.EventBox();
				ev_Text.Add(l_Text);
				vbContent.PackStart(ev_Text, false, true, 0);

				Gtk.Label lDeviceName = new Gtk.Label();
				lDeviceName.LabelProp = robotConfiguration.DeviceName;
				vbContent.PackStart(lDeviceName, false, true, 5);

				// The highlight colour is applied to this box. BorderWidth 2 leaves a thin ring of
				// ev_Border's blue visible around it as a frame.
				_evContent = new Gtk.EventBox();
				_evContent.ModifyBg(Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
				_evContent.ButtonPressEvent += EvContent_ButtonPressEvent;
				_evContent.BorderWidth = 2;
				_evContent.Add(vbContent);
				
				Gtk.EventBox ev_Border = new Gtk.EventBox();
				ev_Border.Add(_evContent);
				this.Add(ev_Border);
				string _devType = robotConfiguration.DeviceType.ToString();
				
				l_Text.LabelProp = Language.Translate(46913);

				ev_Text.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(66, 170, 224));
				ev_Border.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(66, 170, 224));

			}catch(Exception ex){
				Log.Write (ex);
			}
		}

		protected void EvContent_ButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			try{
				// Clicked fires in both branches. On deselect no other tile is changed; on select
				// the others are cleared after this one is marked.
				if (_isSelected) {
					this.IsSelected = false;
					if (Clicked != null)
						Clicked(this);
				} else {
					this.IsSelected = true;
					DeselectOthers();
					if (Clicked != null)
						Clicked(this);
				}
			}
			catch (Exception ex) {
				Log.Write (ex);
			}
		}

		private void DeselectOthers()
		{
			// The type check is exact, so a parent derived from Gtk.Table is not matched and no
			// siblings are cleared.
			if (this.Parent != null && this.Parent.GetType ().Equals (typeof(Gtk.Table))) {
				var content = this.Parent as Gtk.Table;
				// Each child of the table is enumerated as a tile of this type, and every one
				// except this tile is marked unselected.
				foreach (RobotConfigurationObjectUI rcObject in content) {
					if (!rcObject.Equals (this)) {
						rcObject.IsSelected = false;
						rcObject.ShowAll();
					}
				}
			}
		}
	}
}
