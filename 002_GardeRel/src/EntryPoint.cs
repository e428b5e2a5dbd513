/*
 * Hooks the Sage converter into the host framework. It supplies the title, icons and view-model
 * type that the host shows, plus a command whose Execute starts the conversion wizard.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using GardeRel.ViewModel;
using GardeRel.Wizard;
using RalnoRa.Plugins;

namespace GardeRel
{
	public class EntryPoint: RalnoRa.Framework.GCAddinEntryPoint, IEntryPoint
	{

		#region Methods

		public RalnoRa.Framework.GCAddinEntryPoint GetEntryPoint()
		{

			return new EntryPoint();

		}

		public override void RegisterViews(IViewManager manage)
		{

		}

		public void Execute(CommandParameter param)
		{

			// Constructing the manager is enough to run the wizard, because its constructor fills
			// the step list and opens the dialog.
			CytaRioWizardManager manager = new CytaRioWizardManager();

		}

		#endregion

		#region Properties

		public override Uri Icon16 { get { return new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-internet.png"); } }

		public override Uri Icon32 { get { return new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/database-internet.png"); } }

		public override string Title { get { return "Conversor Sage Gestão Comercial"; } }

		public override Type ViewModelType { get { return typeof(SageConverterViewModel); } }

		public override RalnoRa.Framework.DelegateCommand<CommandParameter> ExecuteCommand
		{
			// Each read returns a new command bound to Execute, so a value passed to the setter
			// goes to the base property and is not what this getter returns.
			get
			{
				return new RalnoRa.Framework.DelegateCommand<CommandParameter>("Execute", Execute);
			}
			set
			{
				base.ExecuteCommand = value;
			}
		}

		#endregion

	}
}
