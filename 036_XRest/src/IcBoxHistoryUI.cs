/*
 * Opens an exit-only window that lists every IcBoxEvent returned by IcBoxEventProvider in a
 * DataGridList. The events are loaded once, when the window is built.
 */
using System.Collections.Generic;
using Gtk;
using RalnoRa.PosDevices;
using RalnoRa.Data;

namespace XRest
{
	public class IcBoxHistoryUI: CommonFormUI
	{
		#region Inicialização
		private Window _parentWindow;
		private List<IcBoxEvent> _data;
		private DataGridList<IcBoxEvent> dataGrid;
		
		public IcBoxHistoryUI(Window parent, Gtk.DialogFlags flags) : base(parent, 800, 600, "IcBoxKistoryUI", "Histórico IcBox")
		{		
			_parentWindow = parent;
			this.Initialize(FormType.ExitOnlyForm, true);

			// LoadData must come before MyBuild, because the grid is built from _data.
			LoadData();

			MyBuild();
			
		}

		#endregion

		#region Propriedades

		/// <summary>
		/// Each entry has four comma-separated parts, for example heading "Numero", name Number,
		/// alignment left and 180. A new array is returned on every read.
		/// </summary>
		public string[] DetailsColumns {
			get {
				return new string[] {
					"Numero,Number,left,180",
					"Data,Date,left,180",
					"Tipo de Ligação,ConnectionType,right,100",
                    "Info de Ligação,ConnectionInfo,right,100",
                    "Duração,Duration,right,100",
					"Tempo de Resposta,AnswerTime,right,100"
				};
			}
		}

		#endregion
		
		#region Metodos

		private void LoadData()
		{
			IcBoxEventProvider prov = new IcBoxEventProvider();
			_data = prov.GetAll();

		}

		private void MyBuild()
		{
			HBox hboxt = new HBox();
			
			dataGrid = new DataGridList<IcBoxEvent>(_data, this.DetailsColumns);
			dataGrid.ReConnectData();
			hboxt.PackStart(dataGrid, true, true, 3);
			
			Content.Add(hboxt);
			ShowAll();
		}
		
		#endregion
	}
}
