/*
 * Two-page wizard that tells the user about a SAF-T(PT) structure change and lists the working
 * document types that stop being editable. The list comes from UpdateSaftUtils at construction. On
 * Finish, the acknowledgement checkbox must be ticked before the notification is saved as notified
 * and the wizard closes.
 */
using System;
using Gtk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Collections.Generic;

namespace XRest.UI_Forms.UpdateWizards
{
	public class UpdateSaftWizardUI : CommonWizardUI
	{
		private List<XConfigDocumentsTypesBE> _documentTypesList;
		private XDctrListView<XConfigDocumentsTypesBE> _documentsTypesGrid;
		private RalnoRa.UpdateSaftUtils _saftUtilsManager;

		private CheckButton _cb;

		/// <summary>
		/// InitializeVariables must run before the second page is built, because the grid is
		/// created from _documentTypesList.
		/// </summary>
		public UpdateSaftWizardUI(Gtk.Window parentForm, int formWidth, int formHeight, string formName, string formTitle) : base(parentForm, formWidth, formHeight, formName, formTitle)
		{
			this.InitializeVariables();

			this.WizardBuildFirstPage();

			this.WizardBuildSecondPage();

			this.ShowAll();

			// Opens on the introductory page.
			CurrentPage = 0;
		}

		private void InitializeVariables()
		{
			_saftUtilsManager = new RalnoRa.UpdateSaftUtils();

			_documentTypesList = _saftUtilsManager.GetWorkingDocumentsToChange();
		}

		private void WizardBuildFirstPage()
		{
			var vbox = new VBox();

			var label = new Gtk.Label("A entrada em vigor da Portaria 302/2016 a 1 de Julho de 2017 define uma nova estrutura de dados para o SAF-T(PT)." + "\n\r" +
				"Esta Portaria define a exportação de novos documentos de conferência de mercadorias ou prestação de serviços (WorkingDocuments) deixando estes de poderem ser editados a partir do dia 1 de Julho de 2017.");
			label.LineWrap = true;
			label.LineWrapMode = Pango.WrapMode.Word;
			label.ModifyFont(Pango.FontDescription.FromString("sans 12"));

			vbox.PackStart(label, true, true, 5);

			this.AddPage("A entrada em vigor da portaria 302/2016", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		private void WizardBuildSecondPage()
		{
			var vbox = new VBox();

			_cb = new CheckButton("Tomei conhecimento das alterações");
			// Each column spec string holds three comma-separated parts: a header, a property of
			// XConfigDocumentsTypesBE and an alignment.
			_documentsTypesGrid = new XDctrListView<XConfigDocumentsTypesBE>(_documentTypesList, new string[] { 
				"Documento,KeyId,left",
				"Descricao,Description,left"
			});
			// A fresh bool[2] holds two false entries, one per grid column.
			_documentsTypesGrid.EditableColumns = new bool[2];

			vbox.PackStart(_documentsTypesGrid, true, true, 5);
			vbox.PackStart(_cb, false, false, 5);

			this.AddPage("Os seguintes documentos deixarão de ser editáveis:", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		public override void FormButtonFinish_Clicked(XDctrButtonWT button)
		{
			// With the checkbox unticked, Finish only shows an info message and the wizard stays
			// open.
			if (_cb.Active)
			{
				try
				{
					// A save failure is only logged, and the wizard closes either way.
					new RalnoRa.UpdateSaftUtils().SaveNotificationAsNotified();
				}
				catch(Exception ex)
				{
					Log.Write(ex);
				}

				this.Destroy();
			}
			else
				MessageDG.ShowInfo(this, "Info", "Assinale que tomou conhecimento desta informação para finalizar.");
		}
	}
}
