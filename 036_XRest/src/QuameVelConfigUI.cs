/*
 * Shows an OK/Cancel dialog for two SMS settings held in the shared GlobalVars.GlobalSMSConfig:
 * the AlfaSender text and the delivery report mode. The constructor order matters: Initialize
 * prepares the form, then Build creates the widgets that PopulateValues fills. PopulateValues
 * first creates an empty config if none exists. On OK, AssignValues copies the widget values back
 * into the shared config, ConfigProvider saves it, and the form is destroyed.
 */
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;
using RalnoRa.Data;



namespace XRest
{
	public class QuameVelConfigUI : CommonFormUI
	{
		ConfigProvider _configProvider;

		EntryXD entrySender;

		ComboBox comboReport;

		public QuameVelConfigUI(Gtk.Window parent) : base(parent, 300, 250, "XRest.QuameVelConfigUI", Language.Translate(40720))
		{
			Initialize(FormType.OkCancelForm, true);
			_configProvider = new ConfigProvider();
			this.Build();
			PopulateValues();
		}

		public void Build()
		{
			Gtk.HBox hBoxSender	= new HBox();
			Label labelSender	= GetNewLabel(Language.Translate(37951), 75, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			hBoxSender.PackStart(labelSender, false, false, 6);
			entrySender = GetNewEntryText("", -1, 11, false);
			hBoxSender.PackStart(entrySender, false, false, 6);
			this.Content.PackStart(hBoxSender, false, false, 6);
			
			Gtk.HBox hBoxReport	= new HBox();
			Label labelReport	= GetNewLabel(Language.Translate(34005), 75, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			hBoxReport.PackStart(labelReport, false, false, 6);
			comboReport = GetNewCombo(-1, true);
			comboReport.WidthRequest = 100;
			comboReport.AppendText(Language.Translate(38002));	
			comboReport.AppendText(Language.Translate(38003));								
			hBoxReport.PackStart(comboReport, false, false, 6);			
			this.Content.PackStart(hBoxReport, false, false, 0);
		}

		public void PopulateValues()
		{
			if (GlobalVars.GlobalSMSConfig == null)
			{
				GlobalVars.GlobalSMSConfig = new SmsConfig();
			}

			entrySender.Text			= GlobalVars.GlobalSMSConfig.AlfaSender;			
			// The combo index is cast straight to SmsDeliveryReport and back, so the two entries
			// appended in Build must stay in the enum's value order.
			comboReport.Active			= (int) GlobalVars.GlobalSMSConfig.ReportMode;
			
		}

		public void AssignValues()
		{
			GlobalVars.GlobalSMSConfig.AlfaSender = entrySender.Text;

			// With no selection Active is -1, and the mode falls back to Denied.
			if (comboReport.Active >= 0 )
			{
				GlobalVars.GlobalSMSConfig.ReportMode = (SmsDeliveryReport) comboReport.Active;
			}
			else 
			{
				SmsDeliveryReport defaultReport = SmsDeliveryReport.Denied;
				GlobalVars.GlobalSMSConfig.ReportMode = defaultReport;
			}

		}

		public override void FormButtonOK_Clicked (XDctrButtonWT button)
		{
			AssignValues();
			
			_configProvider.Save(GlobalVars.GlobalSMSConfig);
			
			this.Destroy();
		}

	}
}
