/*
 * Implements a tabbed container: tab headers are nested event boxes packed into a horizontal strip
 * above a frame that holds the selected tab's content. Each header's outer event box is named with
 * its index, and the click handler parses that name to find the tab in _tabList and swap the
 * frame's child. A visibility list, kept index-aligned with _tabList and the header strip, is
 * reapplied by ShowAll after every rebuild, so hidden tabs stay hidden. SwitchPage is raised with
 * the new index after each selection.
 */
using System;

using Gtk;
using Gdk;
using System.Collections.Generic;

namespace XRest {
	[System.ComponentModel.ToolboxItem (true)]
	public class ReportNotebook : BinContainer
	{
		
		private Gtk.Frame EvBackGround;
		
		private Gtk.VBox MainVbox;
		private Gtk.HBox TabHBox;
		
		/// <summary>
		/// Box packing handles for the header strip and for the filler Fixed inside it. Moving the
		/// filler's position keeps it after every header.
		/// </summary>
		private Gtk.Box.BoxChild TabHBoxControler;
		private Gtk.Box.BoxChild FixControler;
		
		public delegate void SwitchPageEventHandler(object o, int page);
		public event SwitchPageEventHandler SwitchPage;
		
		/// <summary>
		/// Tabs in insertion order. An index here equals the header's Name and its position in
		/// TabHBox.Children.
		/// </summary>
		private List<Tab> _tabList;
		private List<bool> _tabsVisibility = new List<bool>();
		private bool IsFirstTab = true;
		private int _tabHeight = 30;
		/// <summary>
		/// -1 until the first tab is added, which sets it to 0.
		/// </summary>
		private int _currentTab = -1;

		private Gdk.Color _backgroundColor;
		private Gdk.Color _selectedButtonColor;
		private Gdk.Color _borderColor;
		
		public ReportNotebook ()
		{
			_selectedButtonColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			_backgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			_borderColor = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			
			_tabList = new List<Tab> ();
			IsFirstTab = true;
			
			this.Name = "NotebookXD";
			
			this.MainVbox = new Gtk.VBox ();
			this.MainVbox.Name = "vbox1";
			this.MainVbox.Spacing = 0;
			this.MainVbox.BorderWidth = 0;
			
			base.Add (this.MainVbox);
			
			this.TabHBox = new Gtk.HBox(false, 0);
			this.TabHBox.BorderWidth = 0;
			
			MainVbox.Add (TabHBox);
			
			// The header strip keeps its natural height at the top, while the content frame below
			// expands to fill the rest.
			this.TabHBoxControler = ((Gtk.Box.BoxChild)(this.MainVbox[TabHBox]));
			this.TabHBoxControler.Position = 0;
			this.TabHBoxControler.Fill = false;
			this.TabHBoxControler.Expand = false;

			EvBackGround = new Gtk.Frame();
			MainVbox.Add (EvBackGround);

			Gtk.Box.BoxChild b = ((Gtk.Box.BoxChild)(this.MainVbox[EvBackGround]));
			b.Position = 1;
			b.Fill = true;
			b.Expand = true;
			
			Gtk.Fixed f = new Fixed();
			this.TabHBox.Add (f);
			this.FixControler = ((Gtk.Box.BoxChild)(this.TabHBox[f]));
			this.FixControler.Position = 0;
			this.FixControler.Fill = true;
			this.FixControler.Expand = true;

			ShowAll ();
		}

		/// <summary>
		/// Restores the old header's colours and hides its backgrounds, then reads the new index
		/// from the clicked box's Name and highlights that header. Next it replaces the frame's
		/// child with the tab's content, when there is any, and raises SwitchPage.
		/// </summary>
		protected void OnTabClicked(object o, ButtonPressEventArgs args)
		{	
			//Desativar o background da button que estava selecionada
			(((TabHBox.Children[_currentTab] as EventBox).Children[0] as EventBox).Children[0] as Tab).LabelColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver2;
			((TabHBox.Children[_currentTab] as EventBox).Children[0] as EventBox).VisibleWindow = false;
			(TabHBox.Children[_currentTab] as EventBox).VisibleWindow = false;
			
			_currentTab = Convert.ToInt32((o as EventBox).Name);
			
			//Activar o background da button que foi selecionada
			((o as EventBox).Children[0] as EventBox).VisibleWindow = true;
			(((o as EventBox).Children[0] as EventBox).Children[0] as Tab).LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;
			(o as EventBox).VisibleWindow = true;
			
			// Remove o Conteudo Antigo
			if(EvBackGround.Children.Length > 0){
				EvBackGround.Remove (EvBackGround.Children[0]);
			}
			
			if(_tabList[_currentTab].TabContent != null){
				EvBackGround.Add (_tabList[_currentTab].TabContent);
			}

			// Calls the overriding ShowAll, which re-hides tabs marked hidden in _tabsVisibility.
			// HideTab relies on this to hide the tab it has just flagged.
			ShowAll ();
			if (SwitchPage != null)
				SwitchPage(this, _currentTab);
		}
		
		/// <summary>
		/// Header layout: an outer event box with the border colour holds an inner event box with a
		/// 3 px border and the selected colour, which holds the tab. Showing both windows draws the
		/// selected header as a coloured block framed by the border colour.
		/// </summary>
		public void AddNewTab(Tab newTab)
		{
			_tabList.Add (newTab);
			_tabsVisibility.Add (true);
			EventBox tabButtonBackground = new EventBox();
			
			// The index stored as the name is what OnTabClicked parses to find this tab.
			tabButtonBackground.Name = ( _tabList.Count - 1).ToString();
			tabButtonBackground.VisibleWindow = false;
			tabButtonBackground.ButtonPressEvent += OnTabClicked;
			
			tabButtonBackground.ModifyBg (Gtk.StateType.Normal , _borderColor);
			
			EventBox labelEvent = new EventBox();
			
			labelEvent.Add (newTab);
			labelEvent.BorderWidth =(uint) 3;
			labelEvent.HeightRequest = _tabHeight;
			labelEvent.VisibleWindow = false;
			
			labelEvent.ModifyBg (Gtk.StateType.Normal, _selectedButtonColor);
			
			tabButtonBackground.Add (labelEvent);
			
			// The first tab added is selected at once: its content fills the frame and _currentTab
			// becomes 0.
			if(IsFirstTab){
				newTab.LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;
				if(newTab.TabContent !=  null){
					EvBackGround.Add(newTab.TabContent);
				}
				
				labelEvent.VisibleWindow = true;
				tabButtonBackground.VisibleWindow = true;
				
				IsFirstTab = false;
				
                _currentTab = 0;
			}
			else{
				newTab.LabelColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver2;
			}
			
			
			TabHBox.PackStart (tabButtonBackground, false, false, 4);
			// PackStart appends after the filler, so moving the filler to position Count puts it
			// back at the end. For example, after the first add the order [filler, tab0] becomes
			// [tab0, filler], so Children[i] stays tab i.
			this.FixControler.Position =_tabList.Count;
			
			
			ShowAll();
		}
		
		/// <summary>
		/// Builds a Tab from title, image and content, then lays it out and selects it exactly as
		/// the Tab overload does.
		/// </summary>
		public void AddNewTab(string title, Gdk.Pixbuf pixBuf, Gtk.Widget content){
			
			Tab tab = new Tab(title, pixBuf, content);
			_tabList.Add (tab);
			_tabsVisibility.Add (true);
			EventBox tabButtonBackground = new EventBox();
			
			tabButtonBackground.Name = ( _tabList.Count - 1).ToString();
			tabButtonBackground.VisibleWindow = false;
			tabButtonBackground.ButtonPressEvent += OnTabClicked;
			
			tabButtonBackground.ModifyBg (Gtk.StateType.Normal , _borderColor);
			
			EventBox labelEvent = new EventBox();
			
			labelEvent.Add (tab);
			labelEvent.BorderWidth =(uint) 3;
			labelEvent.HeightRequest = _tabHeight;
			labelEvent.VisibleWindow = false;
			
			labelEvent.ModifyBg (Gtk.StateType.Normal, _selectedButtonColor);
			
			tabButtonBackground.Add (labelEvent);		
			
			if(IsFirstTab){
				tab.LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;
				EvBackGround.Add(content);
				labelEvent.VisibleWindow = true;
				tabButtonBackground.VisibleWindow = true;
				
				IsFirstTab = false;
				
				_currentTab = 0;
			}
			else{
				tab.LabelColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver2;
			}
			
			
			TabHBox.PackStart (tabButtonBackground, false, false, 4);
			this.FixControler.Position =_tabList.Count;
			ShowAll();
		}
		
		/// <summary>
		/// Drops a tab's content and clears the frame if that tab is showing, while its header
		/// stays.
		/// </summary>
		public void RemoveTabContent(int tabIndex)
		{
			if(_currentTab == tabIndex)
			{
				if(EvBackGround.Children.Length > 0){
					EvBackGround.Remove (EvBackGround.Children[0]);
				}
			}
			_tabList[tabIndex].TabContent = null;
			
			ShowAll ();
		}
		
		public void ShowTab(int index){
			if(!(index < 0 || index >= _tabsVisibility.Count || index >= TabHBox.Children.Length))
			{
				_tabsVisibility[index] = true;
				TabHBox.Children[index].Visible = true;
			}
		}
		/// <summary>
		/// Hiding the selected tab first moves the selection: from tab 0 to tab 1, or from any
		/// other tab to tab 0. The ShowAll inside OnTabClicked then hides the flagged header.
		/// </summary>
		public void HideTab(int index){
			if(!(index < 0 || index >= _tabsVisibility.Count || index >= TabHBox.Children.Length))
			{
				_tabsVisibility[index] = false;
				if(_currentTab == index)
				{
					if(_currentTab == 0)
					{
						// With only one tab there is no other tab to select, so it is just hidden.
						if(_tabList.Count > 1)
						{
							OnTabClicked(TabHBox.Children[1], new ButtonPressEventArgs());
						}
						else
						{
							TabHBox.Children[index].Visible = false;
						}
					}
					else
					{
						OnTabClicked(TabHBox.Children[0], new ButtonPressEventArgs());
					}
				}
				else
				{
					TabHBox.Children[index].Visible = false;
				}				
			}
		}
		
		/// <summary>
		/// Hides Widget.ShowAll with new, so only calls made through this type run it. It shows
		/// everything, then reapplies each header's stored visibility.
		/// </summary>
		public new void ShowAll()
		{
			base.ShowAll ();
			
			for (int i = 0; i < _tabsVisibility.Count && i < TabHBox.Children.Length; i++)
			{
				TabHBox.Children[i].Visible = _tabsVisibility[i];	
			}
		}
	}
}
