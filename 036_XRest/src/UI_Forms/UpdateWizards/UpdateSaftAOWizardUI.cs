/*
 * Runs a wizard that moves point-of-sale document series to a new fiscal setup, with an intro
 * page, a page to deactivate existing series and add new ones, a page mapping each old series to a
 * new default, and a page for tax regime, price update and optional scheduling. _allSeries is the
 * state shared between pages. Moving forward onto the mapping page rebuilds its grid from the
 * series added in this wizard. Finish finds the later pages' widgets by name, packs the choices
 * into an UpdateAOData, serializes it into an UpdateAODataTask, and either saves it as a scheduled
 * task or runs it at once.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using HollyLibrary;
using System.ComponentModel;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace XRest.UI_Forms.UpdateWizards
{
	public class UpdateSaftAOWizardUI : CommonWizardUI
	{
		/// <summary>
		/// Pairs each series with a flag: false for existing series taken from the global list,
		/// true for series created in this wizard. Only true entries count as new series for the
		/// next-page check, the duplicate-id check and the mapping page's choices.
		/// </summary>
		private List<Tuple<bool, XConfigDocumentsSeriesBE>> _allSeries = new List<Tuple<bool, XConfigDocumentsSeriesBE>>();
		public UpdateSaftAOWizardUI(Gtk.Window parentForm): base(parentForm, 800, 600, "", "Novo Regime fiscal Angola")
		{

			// Build order fixes the page indices (0 intro, 1 series, 2 mapping, 3 regime), which
			// FormButtonNext_Clicked relies on when it tests CurrentPage.
			WizardBuildFirstPage();
			WizardBuildSecondPage();
			WizardBuildThirdPage();
			WizardBuildFifthPage();
			CurrentPage = 0;
			ShowAll();
		}

		private void WizardBuildFirstPage()
		{
			var vbox = new VBox();
			var label = new Gtk.Label("A entrada em vigor do Decreto Presidencial 312/18 define uma estrutura de dados para o SAF-T(AO) para comunicação à AGT dos dados de faturação.\n\rEstas alterações obrigam à assinatura dos documentos venda assim como a aplicação das regras do novo regime de IVA.\n\rEste wizard irá ajudá-lo a migrar o sistema para as novas alterações.");
			label.LineWrap = true;
			label.LineWrapMode = Pango.WrapMode.Word;
			label.ModifyFont(Pango.FontDescription.FromString("sans 12"));
			vbox.PackStart(label, true, true, 5);
			AddPage("A entrada em vigor da portaria 302/2016", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}
		private void WizardBuildSecondPage()
		{
			// Only active, online series whose SourceBilling is P are offered, and the list holds
			// Clone() results; the checkbox handler below sets Inactive on these.
			var existentSeriesList = GlobalVars.GlobalListXConfigDocumentsSeries.Where((x) => (!x.Offline && !x.Inactive && x.SourceBilling == (int)SourceBilling.P)).Select(x => x.Clone()).ToList();
			_allSeries = existentSeriesList.Select(s => new Tuple<bool, XConfigDocumentsSeriesBE>(false, s)).ToList();

			var columnsConfig = new string[]
			{
						"Código,Id,left,80",
						"Descrição,Description,left",
						"Inativa,Inactive,left,80",
						"Offline,Offline,left,80"
			};
			var grid = new XDctrListView<XConfigDocumentsSeriesBE>(new List<XConfigDocumentsSeriesBE>(), columnsConfig);
			grid.SetColumnsProperties(columnsConfig);
			grid.EditableColumns = new bool[] { false, false, false, false };
			grid.ShowLineColor = true;
			grid.GrideLines = TreeViewGridLines.None;
			grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			var cbSerieInative = new CheckButton("Inativar séries de documentos produzidos pela aplicação");
			// Sets Inactive on every existing series to the checkbox state, then rebuilds the grid
			// from clones of them plus any grid row whose Id is not among them, so series added by
			// the user survive. Example: existing 1 and 2 plus added 7 give a grid of 1 and 2 with
			// the new Inactive value, followed by 7.
			cbSerieInative.Toggled += (sender, args) =>
			{
				existentSeriesList = existentSeriesList.Select(o => { o.Inactive = cbSerieInative.Active; return o; }).ToList();
				var allseries = existentSeriesList.Select(s => s.Clone()).ToList();
				foreach (var serie in grid.ObjectList)
				{
					if (!existentSeriesList.Exists(x => x.Id == serie.Id))
						allseries.Add(serie);
				}
				grid.ModifyList(allseries);
			};
			// Raising Toggled here fills the grid and marks all existing series inactive by
			// default.
			cbSerieInative.Active = true;
			var vbox = new VBox();
			vbox.PackStart(grid, true, true, 5);
			vbox.PackStart(cbSerieInative, false, false, 5);




			var idLabel = new Gtk.Label("Código");
			idLabel.Xalign = 0;
			var txtId = GetNewEntryInt(0, false);
			txtId.WidthRequest = 80;
			// Proposes one above the highest id in the global list; for example, ids 1, 2 and 5
			// give 6.
			txtId.Text = GlobalVars.GlobalListXConfigDocumentsSeries.Max(x => x.Id + 1).ToString();

			var descriptionelLabel = new Gtk.Label("Descrição");
			descriptionelLabel.Xalign = 0;
			var txtDescription = GetNewEntryText("", -1, 100);
			txtDescription.WidthRequest = 300;
			// Either of the two checked keys adds a series exactly as the add button below does.
			txtDescription.KeyReleaseEvent += delegate (object sender, KeyReleaseEventArgs args)
			{
				if ((int)args.Event.Key == 65421 || (int)args.Event.Key == 65293)
				{
					var id = txtId.GetInteger();
					// Rejects ids already in the global list or among the series added here, and
					// empty descriptions.
					if (!GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.Id == id) &&
					!_allSeries.Exists(x => x.Item1 && x.Item2.Id == id) &&
					!string.IsNullOrEmpty(txtDescription.Text))
					{
						// New series get the software certification number parsed as an int and
						// SourceBilling 0, so they fall outside the P filter used for the existing
						// series.
						var newDocumentSeries = new XConfigDocumentsSeriesBE
						{
							Id = txtId.GetInteger(),
							Description = txtDescription.Text.Trim(),
							CertificationNumber = int.Parse(Constant.SoftwareCertificateNumber),
							SourceBilling = 0
						};
						grid.ObjectList.Add(newDocumentSeries);
						grid.ModifyList(grid.ObjectList);
						// The next proposal is one above the highest id now in the grid; for
						// example, grid ids 1, 2 and 7 give 8.
						txtId.Text = grid.ObjectList.Max(x => x.Id + 1).ToString();
						txtDescription.Text = string.Empty;
						// The true flag is what the next-page check, the mapping page and the
						// duplicate-id test look for.
						_allSeries.Add(new Tuple<bool, XConfigDocumentsSeriesBE>(true, newDocumentSeries));
					}
				}
			};
			XDctrButtonWT addBtn = new XDctrButtonWT(ButtonType.AddToGrid);
			addBtn.HeightRequest = 28;
			addBtn.Text = string.Empty;
			// Repeats the key handler's validation and creation, so changes to how series are
			// created need to be made in both places.
			addBtn.Clicked += delegate (XDctrButtonWT btn)
			{
				var id = txtId.GetInteger();
				if (!GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.Id == id) &&
				!_allSeries.Exists(x => x.Item1 && x.Item2.Id == id) &&
				!string.IsNullOrEmpty(txtDescription.Text))
				{
					var newDocumentSeries = new XConfigDocumentsSeriesBE
					{
						Id = txtId.GetInteger(),
						Description = txtDescription.Text.Trim(),
						CertificationNumber = int.Parse(Constant.SoftwareCertificateNumber),
						SourceBilling = 0
					};
					grid.ObjectList.Add(newDocumentSeries);
					grid.ModifyList(grid.ObjectList);
					txtId.Text = grid.ObjectList.Max(x => x.Id + 1).ToString();
					txtDescription.Text = string.Empty;
					_allSeries.Add(new Tuple<bool, XConfigDocumentsSeriesBE>(true, newDocumentSeries));
				}
			};

			var hbox = new HBox();
			hbox.PackStart(idLabel, false, false, 5);
			hbox.PackStart(txtId, false, false, 5);
			hbox.PackStart(descriptionelLabel, false, false, 5);
			hbox.PackStart(txtDescription, false, false, 5);
			hbox.PackStart(addBtn, false, false, 5);
			vbox.PackStart(hbox, false, false, 5);


			AddPage("Será necessário a criação de novas séries de faturação:", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
			this.Focus = txtDescription;
		}

		/// <summary>
		/// The base call runs first, so CurrentPage already holds the page being entered. Entering
		/// index 2 without any new series shows a notice and returns to page 1. Otherwise the
		/// mapping grid is rebuilt from the current new series.
		/// </summary>
		public override void FormButtonNext_Clicked(XDctrButtonWT button)
		{
			base.FormButtonNext_Clicked(button);
			if (CurrentPage == 2)
			{
				if (!_allSeries.Exists(x => x.Item1))
				{
					MessageDG.ShowInfo((this),"Aviso", "É necessário definir novas série antes de continuar.");
					CurrentPage = 1;
				}
				else
				{
					RefreshThirdPageData();
				}
			}
		}

		/// <summary>
		/// Reloads active P-source series from DocumentSeriesProvider rather than the global list.
		/// Each one's new default starts as the first flagged entry of _allSeries, and the "Nova"
		/// column offers only flagged series. It is only called once a flagged entry exists, and
		/// FirstOrDefault(...).Item2 depends on that.
		/// </summary>
		private void RefreshThirdPageData()
		{
			var grid = (XDctrGridView<SerieUpdate>)WidgetUtil.GetElementByName(Content, "SeriesGrid");
			var seriesList = new DocumentSeriesProvider().GetAll().Where(x => !x.Inactive && x.SourceBilling == (int)SourceBilling.P).ToList();
			var newSeriesList = seriesList.Select(t => new SerieUpdate
			{
				Id = t.Id,
				Description = t.Description,
				NewDefaultSerieId = _allSeries.FirstOrDefault(x => x.Item1).Item2.Id
			}).ToList();
			var columns = new List<XDctrGridViewColumn.Settings>();
			columns.Add(new XDctrGridViewColumn.Settings("Id", typeof(int), true, false)
			{
				Caption = "Antiga",
				Values = seriesList.ToDictionary(x => (object)x.Id, y => y.Id.ToString() + "-" + y.Description),
				CanEdit = false,
			});
			columns.Add(new XDctrGridViewColumn.Settings("NewDefaultSerieId", typeof(int), true, false)
			{
				Caption = "Nova",
				Values = _allSeries.Where(x => x.Item1).ToDictionary(x => (object)x.Item2.Id, y => y.Item2.Id.ToString() + "-" + y.Item2.Description),
				CanEdit = true,
			});
			grid.SetSource(newSeriesList, columns);
		}


		/// <summary>
		/// Creates the mapping grid with NewDefaultSerieId left at 0 and no choice list for "Nova";
		/// RefreshThirdPageData replaces both when the page is entered. The grid's Name is how that
		/// method and Finish find it.
		/// </summary>
		private void WizardBuildThirdPage()
		{
			var vbox = new VBox();
			var seriesList = new DocumentSeriesProvider().GetAll().Where(x => !x.Inactive && x.SourceBilling == (int)SourceBilling.P).ToList();
			var fileList = seriesList.Select(t => new SerieUpdate { Id = t.Id, Description = t.Description }).ToList();
			var columns = new List<XDctrGridViewColumn.Settings>();
			columns.Add(new XDctrGridViewColumn.Settings("Id", typeof(int), true, false)
			{
				Caption = "Antiga",
				Values = seriesList.ToDictionary(x => (object)x.Id, y => y.Id.ToString() + "-" + y.Description),
				CanEdit = false,
			});
			columns.Add(new XDctrGridViewColumn.Settings("NewDefaultSerieId", typeof(int), true, false)
			{
				Caption = "Nova",
				CanEdit = true,
			});
			var grid = new XDctrGridView<SerieUpdate>(fileList, null, columns);
			grid.Name = "SeriesGrid";
			vbox.PackStart(grid, true, true, 5);



			AddPage("Atribuição de Séries padrão", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		/// <summary>
		/// Each widget that Finish reads is given a Name, because FormButtonFinish_Clicked looks
		/// them up by name in Content.
		/// </summary>
		private void WizardBuildFifthPage()
		{
			var vbox = new VBox();
			var taxesFrame = new Frame("Escolha de Regime");
			// Finish casts the Active index straight to AOTaxRegime, so the order of these entries
			// decides which regime value each one yields.
			var cbTaxes = new ComboBox(new string[] { "Regime Não Sujeito","Regime Transitório", "Regime Geral" });
			cbTaxes.Name = "cbTaxes";
			cbTaxes.Active = 0;
			var taxesVBox = new VBox { BorderWidth = 10 };
			taxesVBox.PackStart(cbTaxes, false, false, 5);
			taxesFrame.Add(taxesVBox);


			vbox.PackStart(taxesFrame, false, false, 5);
			Frame taxIncludedFrame = new Frame("Atualização de Preços");
			VBox taxIncludedVBox = new VBox { BorderWidth = 10 };
			var taxIncludedRadioButton = new RadioButton("Atualizar Preço Líquido"){Name= "taxIncludedRadioButton"};
			taxIncludedRadioButton.Active = true;
			// Sharing a group with taxIncludedRadioButton keeps exactly one of the pair active;
			// Finish reads only taxIncludedRadioButton.Active into CalculateWithTaxIncluded.
			var netRadioButton = new RadioButton(taxIncludedRadioButton, "Atualizar Preço de Venda") { Name = "netRadioButton" };
			taxIncludedVBox.PackStart(taxIncludedRadioButton, false, false, 5);
			taxIncludedVBox.PackStart(netRadioButton, false, false, 5);
			taxIncludedFrame.Add(taxIncludedVBox);
			vbox.PackStart(taxIncludedFrame, false, false, 5);
			// Preset execution date shown in the schedule picker; Finish copies the picker's date
			// into the task whether or not scheduling is chosen.
			var taskTime = new DateTime(2019, 10, 01, 00, 00, 00);


			var comboTaskDate = new HDateEdit { WidthRequest = 200, Name = "comboTaskDate", DateTimeFormatType = default(DateTimeFormatTypeEnum), CustomFormat = "yyyy-MM-dd HH:mm:ss", CurrentDate = taskTime };

			var cdscheduler = new CheckButton("Agendar") { Name = "cdscheduler" };
			var checkHbox = new HBox();
			checkHbox.PackStart(cdscheduler, false, false, 5);			
			vbox.PackStart(checkHbox, false, false, 5);


			var schedulerFrame = new Frame("Data de Agendamento");
			var schedulerVBox = new VBox { BorderWidth = 10 };
			schedulerVBox.PackStart(comboTaskDate, false, false, 5);

			var descriptionelLabel = new Gtk.Label("Descrição:");
			descriptionelLabel.Xalign = 0;
			var txtTaskName = GetNewEntryText("", -1, 100);
			txtTaskName.WidthRequest = 150;
			txtTaskName.Name = "txtTaskName";
			txtTaskName.Text = "Agendamento alterações IVA";
			var nameHbox = new HBox();
			nameHbox.PackStart(descriptionelLabel, false, false, 5);
			nameHbox.PackStart(txtTaskName, true, true, 5); 
			schedulerVBox.PackStart(nameHbox, false, false, 5);
			schedulerFrame.Add(schedulerVBox);
			vbox.PackStart(schedulerFrame, false, false, 5);


			// The scheduling frame accepts input only while the checkbox is active.
			cdscheduler.Toggled += (sender, e) =>
			{
				if (cdscheduler.Active)
				{
					schedulerFrame.Sensitive = true;
				}
				else
				{
					schedulerFrame.Sensitive = false;
				}
			};

			AddPage("Escolha Regime de Imposto", vbox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		/// <summary>
		/// Reads every choice from the named widgets, then builds and validates the settings. If
		/// Validate returns false, nothing further happens. Any exception, including a schedule
		/// date earlier than now, is logged and shown as an error, and the wizard stays open.
		/// </summary>
		public override void FormButtonFinish_Clicked(XDctrButtonWT button)
		{
			try
			{
				var grid = (XDctrGridView<SerieUpdate>)WidgetUtil.GetElementByName(Content, "SeriesGrid");
				var cbTaxes = (ComboBox)WidgetUtil.GetElementByName(Content, "cbTaxes");
				var taxIncludedRadioButton = (RadioButton)WidgetUtil.GetElementByName(Content, "taxIncludedRadioButton");
				var netRadioButton = (RadioButton)WidgetUtil.GetElementByName(Content, "netRadioButton");
				var comboTaskDate = (HDateEdit)WidgetUtil.GetElementByName(Content, "comboTaskDate");
				var txtTaskName = (EntryXD)WidgetUtil.GetElementByName(Content, "txtTaskName");
				var cdscheduler = (CheckButton)WidgetUtil.GetElementByName(Content, "cdscheduler");

				var settings = new UpdateAOData();
				settings.Series = _allSeries;
				// Keys the mapping by old series id from the grid's visible rows; for example,
				// rows (3→10) and (4→10) give {3: 10, 4: 10}.
				settings.SeriesMatch = grid.VisibleRows.ToDictionary(x => x.Id, y => y.NewDefaultSerieId);
				settings.Tax = (AOTaxRegime)cbTaxes.Active;
				settings.CalculateWithTaxIncluded = taxIncludedRadioButton.Active;
				if (settings.Validate())
				{
					var task = new UpdateAODataTask();
					task.IsNew = true;
					task.TaskGuid = Guid.NewGuid();
					task.IsNotify = false;
					task.Description = txtTaskName.Text.Trim();
					task.ExecutionDate = comboTaskDate.CurrentDate;
					task.Status = AppTaskStatus.NotExecuted;
					task.TaskData = JsonConvert.SerializeObject(settings);
					// The scheduled path rejects past dates, saves the task, registers it with the
					// task manager and closes the wizard. The other path executes the task at once
					// with a new BackgroundWorker and leaves the wizard open.
					if (cdscheduler.Active)
					{
						if (comboTaskDate.CurrentDate < DateTime.Now)
							throw new Exception("A data de agendamento deve ser superior ao dia de hoje.");
						new AppTaskProvider<UpdateAODataTask>().Save(task, true);
						MainWindow.AppTaskManager.AddTask(task);
						MessageDG.ShowSuccess((this),"Sucesso", "Agendamento gravado com sucesso!");
						Destroy();
					}
					else
					{
						var logWriter = new BackgroundWorker();
						task.Execute(logWriter);
					}
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				MessageDG.ShowError(this, "Erro", e.Message);
			}
			




		}



	}
	/// <summary>
	/// One row of the mapping grid: an old series' Id and Description, plus the id of the new
	/// series chosen as its default replacement.
	/// </summary>
	public class SerieUpdate
	{
		public int Id { get; set; }
		public string Description { get; set; }
		public int NewDefaultSerieId { get; set; }
	}
}
