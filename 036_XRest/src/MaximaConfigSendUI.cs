/*
 * Shows a dialog where the user picks one scale section, or the leading entry that stands for
 * every section, and chooses which configuration tables are flagged for sending. The constructor
 * stores the configuration, settings and suggested index, then builds the form. The combo's
 * Changed event drives RefreshCheckBoxes, which loads the chosen section's flags into the check
 * boxes. On OK the flags are written back to the chosen section and the whole configuration is
 * serialized into the settings and saved. Each section is then sent through the scale driver, and
 * the results are shown one dialog per section.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class MaximaConfigSendUI : CommonFormUI
	{
		private Gtk.CheckButton checkSendHeader;
		private Gtk.CheckButton checkSendPub;
		private Gtk.CheckButton checkSendBarcode;
		private Gtk.CheckButton checkSendTaxes;
		private Gtk.CheckButton checkSendItemGroups;
		private Gtk.CheckButton checkSendUsers;
		private Gtk.CheckButton checkSendItems;
		private Gtk.CheckButton checkSendKeys;
		private ComboBoxXD comboSections;
		private ScaleConfiguration _scalesConfiguration;
		private GenericScaleSettings _genericScaleSettings;
		/// <summary>
		/// Index into ListSections to preselect; the combo entry for it sits one position higher
		/// because entry 0 is the leading entry.
		/// </summary>
		private int _sugestedId;


		/// <summary>
		/// The fields are set before FormBuild because it reads them to fill the combo. The
		/// Realized handler runs RefreshCheckBoxes again once the window is realized, reapplying
		/// the check box states and visibility.
		/// </summary>
		public MaximaConfigSendUI(Gtk.Window parent, ScaleConfiguration scalesConfiguration, GenericScaleSettings genericScaleSettings, int sugestedId)
            : base(parent, 400, 500, "XRest.MaximaConfigSendUI", Language.Translate (41240))
        {
			this._scalesConfiguration = scalesConfiguration;
			this._genericScaleSettings = genericScaleSettings;
			this._sugestedId = sugestedId;
			this.Initialize(CommonFormUI.FormType.OkCancelForm, false);
			this.FormBuild();
			this.Realized += delegate(object a, EventArgs b)
			{
				this.RefreshCheckBoxes();
			};
        }

		public void FormBuild()
		{
			int num = 0;
			Gtk.VBox vbox = new Gtk.VBox();
			Gtk.HBox hbox = new Gtk.HBox();
			string[] array;
			// Combo entries are built so that position 0 is the leading entry and positions 1..n
			// map to ListSections[0..n-1]; for example, three sections give four entries, and
			// entry 2 is ListSections[1].
			if (this._scalesConfiguration != null && this._scalesConfiguration.ListSections != null && this._scalesConfiguration.ListSections.Count > 0)
			{
				array = new string[this._scalesConfiguration.ListSections.Count + 1];
				array[0] = Language.Translate (4223);
				for (num = 0; num < this._scalesConfiguration.ListSections.Count; num++)
				{
					array[num + 1] = this._scalesConfiguration.ListSections[num].ScaleSectionDescriptionHolder;
				}
				if (this._sugestedId >= 0)
				{
					ScaleSection scaleSection = this._scalesConfiguration.ListSections[this._sugestedId];
				}
			}
			else
			{
				// With no sections the combo gets a single text entry and no section can be
				// chosen.
				array = new string[]
				{
					Language.Translate (42772),
				};
			}
			hbox.PackStart(base.GetNewLabel(Language.Translate (41443), -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6u);
			this.comboSections = base.GetNewComboXD(-1, array);
			if (this._sugestedId > array.Length)
			{
				this.comboSections.Active = 0;
			}
			else
			{
				// Offsets the suggested index past the leading entry; a suggested index of 0
				// selects entry 1, the first section.
				this.comboSections.Active = this._sugestedId + 1;
			}
			// Reselecting overwrites the check boxes with the new section's stored flags, so
			// toggles made for another section are lost unless OK is pressed first.
			this.comboSections.Changed += delegate(object a, EventArgs b)
			{
				this.RefreshCheckBoxes();
			};
			hbox.PackStart(this.comboSections, true, true, 6u);
			vbox.PackStart(hbox, false, false, 6u);
			this.checkSendHeader = new Gtk.CheckButton(Language.Translate (41243));
			vbox.PackStart(this.checkSendHeader, false, false, 6u);
			this.checkSendPub = new Gtk.CheckButton(Language.Translate (41244));
			vbox.PackStart(this.checkSendPub, false, false, 6u);
			this.checkSendBarcode = new Gtk.CheckButton(Language.Translate (41245));
			vbox.PackStart(this.checkSendBarcode, false, false, 6u);
			this.checkSendTaxes = new Gtk.CheckButton(Language.Translate (41246));
			vbox.PackStart(this.checkSendTaxes, false, false, 6u);
			this.checkSendItemGroups = new Gtk.CheckButton(Language.Translate (41247));
			vbox.PackStart(this.checkSendItemGroups, false, false, 6u);
			this.checkSendUsers = new Gtk.CheckButton(Language.Translate (41248));
			vbox.PackStart(this.checkSendUsers, false, false, 6u);
			this.checkSendItems = new Gtk.CheckButton(Language.Translate (41249));
			vbox.PackStart(this.checkSendItems, false, false, 6u);
			this.checkSendKeys = new Gtk.CheckButton(Language.Translate (41251));
			vbox.PackStart(this.checkSendKeys, false, false, 6u);
			base.Content.PackStart(vbox, false, false, 6u);
			this.RefreshCheckBoxes();
		}

		/// <summary>
		/// Maps combo position Active to ListSections[Active - 1]. For the leading entry (Active
		/// 0), every box is checked and all are hidden, so no per-table choice is offered when
		/// every section is targeted.
		/// </summary>
		public void RefreshCheckBoxes()
		{
			ScaleSection scaleSection = null;
			if (this.comboSections.Active > 0)
			{
				scaleSection = this._scalesConfiguration.ListSections[this.comboSections.Active - 1];
			}
			bool visible = false;
			if (scaleSection != null)
			{
				visible = true;
				this.checkSendHeader.Active = scaleSection.SendTicketHeaderConfiguration;
				this.checkSendPub.Active = scaleSection.SendAdvertisingConfiguration;
				this.checkSendBarcode.Active = scaleSection.SendBarcodeConfiguration;
				this.checkSendTaxes.Active = scaleSection.SendTaxesTable;
				this.checkSendItemGroups.Active = scaleSection.SendFamiliesTable;
				this.checkSendUsers.Active = scaleSection.SendSellersTable;
				this.checkSendItems.Active = scaleSection.SendItemsTable;
				this.checkSendKeys.Active = scaleSection.SendTableKeysItem;
			}
			else
			{
				this.checkSendHeader.Active = true;
				this.checkSendPub.Active = true;
				this.checkSendBarcode.Active = true;
				this.checkSendTaxes.Active = true;
				this.checkSendItemGroups.Active = true;
				this.checkSendUsers.Active = true;
				this.checkSendItems.Active = true;
				this.checkSendKeys.Active = true;
			}
			this.checkSendHeader.Visible = visible;
			this.checkSendPub.Visible = visible;
			this.checkSendBarcode.Visible = visible;
			this.checkSendTaxes.Visible = visible;
			this.checkSendItemGroups.Visible = visible;
			this.checkSendUsers.Visible = visible;
			this.checkSendItems.Visible = visible;
			this.checkSendKeys.Visible = visible;
		}

		/// <summary>
		/// Only a single chosen section gets its flags overwritten from the check boxes. With the
		/// leading entry, every section is sent with the flags it already holds. The configuration
		/// is serialized after the flags are written, so the saved settings include them, and the
		/// save happens before any section is communicated.
		/// </summary>
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			ScaleSection scaleSection = null;
			Dictionary<Tuple<string, bool>, List<string>> dictionary = new Dictionary<Tuple<string, bool>, List<string>>();
			List<ScaleSection> list = new List<ScaleSection>();
			ConfigProvider configProvider = new ConfigProvider();
			List<string> list2 = new List<string>();
			bool flag = false;
			bool flag2 = false;
			if (this.comboSections.Active > 0)
			{
				scaleSection = this._scalesConfiguration.ListSections[this.comboSections.Active - 1];
				scaleSection.SendTicketHeaderConfiguration = this.checkSendHeader.Active;
				scaleSection.SendAdvertisingConfiguration = this.checkSendPub.Active;
				scaleSection.SendBarcodeConfiguration = this.checkSendBarcode.Active;
				scaleSection.SendTaxesTable = this.checkSendTaxes.Active;
				scaleSection.SendFamiliesTable = this.checkSendItemGroups.Active;
				scaleSection.SendSellersTable = this.checkSendUsers.Active;
				scaleSection.SendItemsTable = this.checkSendItems.Active;
				scaleSection.SendTableKeysItem = this.checkSendKeys.Active;
				list.Add(scaleSection);
			}
			else
			{
				list.AddRange(this._scalesConfiguration.ListSections);
			}
			this._genericScaleSettings.Data = this._scalesConfiguration.Serialize();
			configProvider.Save(this._genericScaleSettings);
			// Sections are communicated one after another. Each result is keyed by description
			// plus error flag, so two sections with the same description and the same outcome make
			// Dictionary.Add throw ArgumentException.
			foreach (ScaleSection current in list)
			{
				list2 = this.CommunicateSection(current, out flag2);
				if (!flag2 && flag)
				{
					list2.Add(Language.Translate (41197));
				}
				// A section with no messages gets one text, so every result dialog has a body.
				if (list2.Count == 0)
				{
					list2.Add(Language.Translate (45740));
				}
				dictionary.Add(new Tuple<string, bool>(current.ScaleSectionDescriptionHolder, flag2), list2);
			}
			this.ShowMessages(dictionary);
			// The form is destroyed only after all result dialogs have been shown.
			this.Destroy();
		}

		/// <summary>
		/// Returns the messages for one section and reports failure through hasErrors. If the
		/// configuration has no sections, or section is null, hasErrors is set and a single
		/// translated message is returned without contacting the driver. Otherwise the driver's
		/// error list is returned when its response is unsuccessful, and an empty list on success.
		/// </summary>
		public List<string> CommunicateSection(ScaleSection section, out bool hasErrors)
		{
			List<string> list = new List<string>();
			hasErrors = false;
			if (this._scalesConfiguration != null && this._scalesConfiguration.ListSections != null && this._scalesConfiguration.ListSections.Count > 0)
			{
				if (section != null)
				{
					// Opens a waiting dialog titled with the section number; the returned token
					// source is what later closes it.
					System.Threading.CancellationTokenSource cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate (45741, new string[]
					{
						section.SectionNumber.ToString()
					}), true);
					FunctionResponse<ScaleResponse> functionResponse = new FunctionResponse<ScaleResponse>();
					GenericScaleManager genericScaleManager = new GenericScaleManager();
					// Invokes the driver function by name for the configured driver and scale,
					// passing the section number as a string; this method waits for the response
					// before continuing.
					functionResponse = genericScaleManager.ExecuteExternaly(this._genericScaleSettings.IdDriver, this._genericScaleSettings.ScaleGuid, "MaximaCommunicateFunction", section.SectionNumber.ToString(), ExecutionType.Function);
					// Cancelling and disposing the token dismisses the waiting dialog whatever the
					// outcome of the call.
					if (cancellationTokenSource != null)
					{
						cancellationTokenSource.Cancel();
						cancellationTokenSource.Dispose();
					}
					if (!functionResponse.Success)
					{
						hasErrors = true;
						list.AddRange(functionResponse.ErrorList);
					}
				}
				else
				{
					hasErrors = true;
					list.Add(Language.Translate (41873));
				}
			}
			else
			{
				hasErrors = true;
				list.Add(Language.Translate (41874));
			}
			return list;
		}

		/// <summary>
		/// Shows one dialog per dictionary entry. The key's first item is the title and its second
		/// item chooses an exclamation dialog for errors or an info dialog otherwise. An empty
		/// dictionary falls through to a single exclamation titled with the application name.
		/// </summary>
		public void ShowMessages(Dictionary<Tuple<string, bool>, List<string>> dicMessages)
		{
			if (dicMessages.Count > 0)
			{
				string text = string.Empty;
				using (Dictionary<Tuple<string, bool>, List<string>>.Enumerator enumerator = dicMessages.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<Tuple<string, bool>, List<string>> current = enumerator.Current;
						text = string.Empty;
						foreach (string current2 in current.Value)
						{
							// Each message is prefixed by a newline, so ["a", "b"] becomes
							// "\na\nb", with the body starting on a fresh line.
							text = text + "\n" + current2;
						}
						if (current.Key.Item2)
						{
							MessageDG.ShowExclamation(this, current.Key.Item1, text);
						}
						else
						{
							MessageDG.ShowInfo(this, current.Key.Item1, text);
						}
					}
					return;
				}
			}
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate (42775));
		}
	}
}
