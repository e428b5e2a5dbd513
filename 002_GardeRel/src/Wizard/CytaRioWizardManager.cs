/*
 * Runs the Sage import wizard over one shared SageConverterViewModel. The constructor builds the
 * ordered list of step objects and opens the dialog, and every step after the intro shares that
 * view model. Next and Previous are overridden to jump between steps by key rather than by
 * position, using flags and checks on the view model to skip steps that do not apply. Keys without
 * a case fall back to the base navigation.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;
using GardeRel.Views;

namespace GardeRel.Wizard
{
	public class CytaRioWizardManager : RalnoRa.GC.Views.Wizard.WizardManager
	{
		SageConverterViewModel _viewModel;

		public CytaRioWizardManager() : base()
		{
			_viewModel = new SageConverterViewModel();
			// When the view model reports a company error, the wizard advances as if Next were
			// pressed. From company selection, that reruns the connection-test routing.
			_viewModel.OnCompanyError += new EventHandler(_viewModel_OnCompanyError);

			// The order of ObjectsList fixes the indices that FindIndex returns, and it decides
			// which step the base navigation treats as the neighbour of a step that has no case
			// below.
			this.ObjectsList.Add(new IntroWizardObject("Conversor Sage",
				"\n\nEste assistente irá ajudá-lo a importar dados de um sistema SAGE", null));
            this.ObjectsList.Add(new CompanySelectionObject(_viewModel));
			this.ObjectsList.Add(new DataBaseSetupObject(_viewModel));
            this.ObjectsList.Add(new TablesSetupObject(_viewModel));
			this.ObjectsList.Add(new MovementsSetupObject(_viewModel));
			this.ObjectsList.Add(new DocumentsImportObject(_viewModel));
			this.ObjectsList.Add(new DocumentMappingObject(_viewModel));
			this.ObjectsList.Add(new SeriesMappingObject(_viewModel));
            this.ObjectsList.Add(new TaxesMappingObject(_viewModel));
			this.ObjectsList.Add(new ImportObject(_viewModel, this));

            this.ShowDialog("Conversor Sage", 610, 350, true, true, true);
		}

		void _viewModel_OnCompanyError(object sender, EventArgs e)
		{
			this.RequestNextSlide();
		}

		public override void RequestPreviousSlide()
        {
            switch (this.Slide.KeyId)
			{
                
                // Back always returns to company selection, which mirrors the forward jump taken
                // when the connection test fails.
                case "DataBaseSetup":
					{

						int ndx = this.SlidesList.FindIndex(x => x.KeyId == "CompanySelection");
						base.PreviousSlide(ndx);
					}

					break;

				case "DocumentMapping":
					{
						// When documents are being imported, Back goes to the documents-import
						// step; otherwise it jumps to TablesSetup and skips the steps in between.
						if (_viewModel.IsImportDocuments)
						{
							int ndx = this.SlidesList.FindIndex(x => x.KeyId == "DocumentsImport");
							base.PreviousSlide(ndx);
						}
						else
						{
							int ndx = this.SlidesList.FindIndex(x => x.KeyId == "TablesSetup");
							this.PreviousSlide(ndx);
						}
					}

					break;

                default:
                    base.RequestPreviousSlide();
                    break;

            }
		}

		public override void RequestNextSlide()
		{

			// Each key literal must equal the KeyId its wizard object sets, since FindIndex
			// returns -1 when no entry matches.
			switch (this.Slide.KeyId)
			{
                case "CompanySelection":

					// A working connection skips DataBaseSetup and goes straight to TablesSetup; a
					// failing one sends the user to DataBaseSetup to fix it.
					if (_viewModel.TestConnection())
					{
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "TablesSetup");
                        base.NextSlide(indexNext);
					}
					else
					{
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "DataBaseSetup");
                        base.NextSlide(indexNext);
                        
					}

					break;

                case "TablesSetup":
                {
                    int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "MovementsSetup");
                    base.NextSlide(indexNext);
                    break;
                }

                case "MovementsSetup":
                    {
						// Stock is checked on the view model before the documents-import step
						// appears.
						_viewModel.CheckItemStock();

                        int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "DocumentsImport");
                        base.NextSlide(indexNext);
                        break;
                    }

                case "TaxesMapping":
                    if (_viewModel.ImportCovenants || _viewModel.IsImportDocuments)
                    {
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "DocumentMapping");
						base.NextSlide(indexNext);
                    }
                    else
                    {
                        int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "Import");
                        base.NextSlide(indexNext, false, true);
                    }
                    break;

                case "DocumentsImport":
					// Example: with ImportItems true and LoadSageTaxes() returning 3, the wizard
					// goes to TaxesMapping. With 0 taxes but ImportCovenants true, it goes to
					// DocumentMapping. With none of the import flags set, it goes straight to
					// Import. Because && short-circuits, LoadSageTaxes runs only when ImportItems
					// or IsImportDocuments is true.
					if ((_viewModel.ImportItems || _viewModel.IsImportDocuments) && _viewModel.LoadSageTaxes() > 0)
					{
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "TaxesMapping");
						base.NextSlide(indexNext);
					}
					else if (_viewModel.ImportCovenants || _viewModel.IsImportDocuments)
					{
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "DocumentMapping");
						base.NextSlide(indexNext);
					}
					else
					{
						int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "Import");
						base.NextSlide(indexNext, false, true);
					}
					break;

                case "DocumentMapping":
                    // Series mapping is reached only when covenants are imported; otherwise the
                    // wizard goes straight to Import.
                    if (_viewModel.ImportCovenants)
                    {
                        int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "SeriesMapping");
                        base.NextSlide(indexNext);
                    }
                    else
                    {
                        int indexNext = this.ObjectsList.FindIndex(x => x.KeyId == "Import");
                        base.NextSlide(indexNext, false, true);
                    }
                    break;

                case "SeriesMapping":
                    int nextIndex = this.ObjectsList.FindIndex(x => x.KeyId == "Import");
                    base.NextSlide(nextIndex, false, true);
                    break;

                default:
                    base.RequestNextSlide();
                    break;
            }
		}

		public override bool OnClose(bool cancelButton = false)
		{
            return true;
		}

		private void GetPreviousSlide()
		{
			// Moves back one position from the current slide's index in ObjectsList.
			this.SetSlide = this.SlidesList[this.ObjectsList.FindIndex(
				x => x.KeyId == this.Slide.KeyId) - 1];
		}

		private void GetNextSlide()
		{
			// Reuses the cached slide at the next position when its type matches what the step
			// object builds. Otherwise it creates a new slide, drops the cached slides after that
			// position and appends the new one.
			int ndx = this.ObjectsList.FindIndex(x => x.KeyId == this.Slide.KeyId) + 1;

			if (ndx < this.SlidesList.Count)
			{
				if (this.ObjectsList[ndx].GetSlideType() == this.SlidesList[ndx].GetType())
					this.SetSlide = this.SlidesList[ndx];
				else
				{
					this.SetSlide = this.ObjectsList[ndx].CreateNew();
					for (int v = this.SlidesList.Count - 1; v > ndx; v--)
						this.SlidesList.RemoveAt(v);
					this.SlidesList.Add(this.Slide);
				}
			}
			else
			{
				this.SetSlide = this.ObjectsList[ndx].CreateNew();
				this.SlidesList.Add(this.Slide);
			}
		}

		public string FilePath { get { return null; } }

		public bool FilePathChanged { get { return false; } }

		/// <summary>
		/// These properties expose the dialog's navigation panel and buttons, so code holding the
		/// manager can enable or disable them.
		/// </summary>
		public bool IsNavigationPanelEnabled
		{
			get
			{
				return this.NavigationPanel.IsEnabled;
			}
			set
			{
				this.NavigationPanel.IsEnabled = value;
			}
		}

		public bool IsButtonPreviousEnabled
		{
			get
			{
				return this.ButtonPrevious.IsEnabled;
			}
			set
			{
				this.ButtonPrevious.IsEnabled = value;
			}
		}

		public bool IsButtonNextEnabled
		{
			get
			{
				return this.ButtonNext.IsEnabled;
			}
			set
			{
				this.ButtonNext.IsEnabled = value;
			}
		}

		public bool IsButtonFinishEnabled
		{
			get
			{
				return this.ButtonFinish.IsEnabled;
			}
			set
			{
				this.ButtonFinish.IsEnabled = value;
			}
		}

		public bool IsButtonCancelEnabled
		{
			get
			{
				return this.ButtonCancel.IsEnabled;
			}
			set
			{
				this.ButtonCancel.IsEnabled = value;
			}
		}
	}
}
