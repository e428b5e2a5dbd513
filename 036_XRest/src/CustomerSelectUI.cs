/*
 * Shows a modal, borderless dialog with a grid of customer entities and writes the chosen row's
 * KeyId into the Entry passed in by the caller. The constructor stores the lists and then calls
 * MyBuild, which lays out the grid, an optional filter checkbox and the OK and Close buttons. When
 * a second list is supplied, the checkbox switches the grid's data source between that list and
 * the global entity list. Activating a row and pressing OK both copy the selection, raise
 * OnOKClickEvent with null args and destroy the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Text.RegularExpressions;
using RalnoRa.Framework;

namespace XRest
{
	public class CustomerSelectUI : Dialog
	{
		public delegate void OKEventHandler(object sender, EventArgs args);
		public event OKEventHandler OnOKClickEvent;

		private Fixed fix;
		private VBox _mainVBox;
		private SearchEntityWT<Entity> DataGridCustomers;
		private HBox _hBoxButton;
		private XDctrButtonWT ExitButton;
		private XDctrButtonWT OkButton;
		private Window _parent;
		private List<Entity> _entityListCC;
		private List<Entity> _entityList;
		Entry entry;
		private CheckButton ckFilter;
		private bool _showFilter;

		public CustomerSelectUI(Entry entry, Window parent, List<Entity> entityListCC = null) : base("XD", parent, DialogFlags.Modal)
		{
			_parent = parent;
			this.entry = entry;
			if(entityListCC != null)
			{
				_entityListCC = entityListCC;
				// The filter checkbox is packed only when a list was passed; otherwise it is
				// created but never shown.
				_showFilter = true;
			}
			else
			{
				_entityListCC = new List<Entity>();
			}
			// The grid always opens on the shared global list, whether or not a filtered list was
			// supplied.
			_entityList = GlobalVars.GlobalListEntity;
			MyBuild();
		}

		private void MyBuild()
		{
			Decorated = false;
			try
			{
				TransientFor = _parent;
				TypeHint = Gdk.WindowTypeHint.Dialog;
				WidthRequest = ViewUtils.scale(800);
				HeightRequest = ViewUtils.scaleHeight(600);

				fix = new Fixed();
				SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(800), ViewUtils.scaleHeight(600));

				VBox.PackStart(fix, true, true, 0);

				_mainVBox = new VBox();

				_mainVBox.BorderWidth = 10;
				_mainVBox.Homogeneous = false;
				_mainVBox.WidthRequest = ViewUtils.scale(800);
				_mainVBox.HeightRequest = ViewUtils.scaleHeight(600);

				ckFilter = new CheckButton(Language.Translate(613));
				ckFilter.Active = false;
				ckFilter.Clicked += OnCheckBtChangeList;

				if(_showFilter)
				{
					_mainVBox.PackStart(ckFilter, false, false, 0);
				}
				// Each entry is comma-separated: translated header, entity property name, then
				// optionally alignment and scaled width. The first three columns carry all four
				// parts, and the last six give only header and property.
				string[] columnsNameWithSizeList = new string[] {Language.Translate(102) + ",KeyId,right," + ViewUtils.scale(80), Language.Translate(103) + ",Name,left," + ViewUtils.scale(200), Language.Translate(2513) + ",Vat,left," + ViewUtils.scale(120), Language.Translate(31270)  + ",Phone1", Language.Translate(31272) + ",MobilePhone1", Language.Translate(2504) + ",Address", Language.Translate(2505) + ",PostalCode", Language.Translate(4259) + ",State", Language.Translate(2506) + ",City"};

				DataGridCustomers = new SearchEntityWT<Entity>(_entityList, columnsNameWithSizeList, false);

				// Masking applies only to users below the maximum sensitivity level. A render
				// handler on every column replaces the cell text with the same number of
				// asterisks, so "12345" shows as "*****".
				if (SensitiveDataManager.CurrentUserSensitiveDataLevel != SensitiveData.MaxUserSensitiveLevel)
				{
					foreach (var col in DataGridCustomers.DataGrid.Columns)
					{
						col.OnCellRendererFunc += (column, cell, model, iter) =>
						{
							var path = model.GetPath(iter);
							if(path != null && path.Indices != null)
							{
								// The first path index is the row's position, which is used to
								// fetch the backing entity for the sensitivity check.
								var doc = (Entity) DataGridCustomers.DataGrid.GetDocumentFromIndex(path.Indices[0]);
								var colPropertyName = col.SourceColumnName;
								// "holder" is stripped case-insensitively before the lookup, so a
								// column named "PhoneHolder" is checked as "Phone".
								if (StringUtils.Contains(colPropertyName, "holder", StringComparison.InvariantCultureIgnoreCase))
								{
									colPropertyName = Regex.Replace(colPropertyName, "holder", "", RegexOptions.IgnoreCase);
								}
								
								if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), colPropertyName, doc, true))
								{
									(cell as CellRendererText).Text = new string('*', (cell as CellRendererText).Text.Length);
								}
							}
						};
					}
				}

				DataGridCustomers.DataGrid.SetSortableAndReordenable(true, true);
				DataGridCustomers.DataGrid.SetTextMargin(30);
				DataGridCustomers.DataGrid.SetTextFont("Bold 10");

				DataGridCustomers.WidthRequest = ViewUtils.scale(750);
				DataGridCustomers.HeightRequest = ViewUtils.scaleHeight(480);

				DataGridCustomers.DataGrid.RowActivated += DataGridList_RowActivated;
				_mainVBox.PackStart(DataGridCustomers, true, true, 0);

				//Painel Botoes
				_hBoxButton = new HBox();
				OkButton = new XDctrButtonWT(ButtonType.OK);
				OkButton.HeightRequest = ViewUtils.scaleHeight(45);
				_hBoxButton.PackEnd(OkButton, false, false, 5);
				OkButton.Clicked += OnButtonOkClicked;

				ExitButton = new XDctrButtonWT(ButtonType.Close);
				ExitButton.HeightRequest = ViewUtils.scaleHeight(45);
				_hBoxButton.PackEnd(ExitButton, false, false, 5);
				// Close destroys the dialog without raising OnOKClickEvent, so the entry keeps its
				// previous text.
				ExitButton.Clicked += delegate { Destroy(); this.Dispose(); };

				fix.Put(_mainVBox, 0, 0);
				_mainVBox.PackEnd(_hBoxButton, false, true, 5);
				ShowAll();
			}
			catch (Exception e)
			{
				// Any failure while building is logged and printed, and the dialog is left as far
				// as it got.
				Log.Write(e);
				Console.WriteLine(e);
			}
		}

		void DataGridList_RowActivated(object sender, RowActivatedArgs args)
		{
			// A SelectedRow of -1 means nothing is selected. In that case the entry keeps its
			// text, but the event is still raised and the dialog still closes.
			if (DataGridCustomers.DataGrid.SelectedRow != -1)
			{
				entry.Text = DataGridCustomers.DataGrid.GetSelectedDocument().KeyId;
			}

			if (OnOKClickEvent != null)
			{
				OnOKClickEvent(sender, null);
			}
			Destroy();
		}

		protected void OnCheckBtChangeList(object sender, EventArgs e)
		{
			// Checked shows the list passed to the constructor, and unchecked restores the global
			// list.
			if (ckFilter.Active)
			{
				if (_entityListCC != null)
				{
					DataGridCustomers.DataSource = _entityListCC;
				}
				else
				{
					DataGridCustomers.DataSource = new List<Entity>();
				}
			}
			else
			{
				DataGridCustomers.DataSource = _entityList;
			}
		}

		/// <summary>
		/// Mirrors row activation, except that the button is passed on as the event sender.
		/// </summary>
		protected void OnButtonOkClicked(XDctrButtonWT sender)
		{
			if (DataGridCustomers.DataGrid.SelectedRow != -1)
			{
				entry.Text = DataGridCustomers.DataGrid.GetSelectedDocument().KeyId;
			}
			if (OnOKClickEvent != null)
			{
				OnOKClickEvent(sender, null);
			}
			Destroy();
		}
	}

}
