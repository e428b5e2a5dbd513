/*
 * Edit form for the Entity and SubEntity strings of the settings held by a
 * MBReferenceServiceCustomizedConfig. It fills two integer entries from those strings and lays
 * them out in a table. On Ok it checks the input and writes it back into the same settings object.
 * It then sets Response to Ok and closes the form, which is the result Show checks after Run.
 */
using Gtk;
using XRest;

namespace XRest
{
	public class MBReferenceServiceCustomizedConfigUI: CommonFormUI
	{
		MBReferenceServiceCustomizedConfig _config;
		EntryXD _uiEntityValue;
		EntryXD _uiSubEntityValue;
		public MBReferenceServiceCustomizedConfigUI (MBReferenceServiceCustomizedConfig config, object parent) : base (parent as Window, 350, 250, "MBReferenceServiceCustomizedConfigUI", "Configuração personalizada")
		{
			_config = config;
			MyBuild ();
		}

		void MyBuild()
		{
			Label _labelEntity = GetNewLabel ("Entidade:", -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			Label _labelSubEntity = GetNewLabel ("SubEntidade:", -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);

			//Entity value
			int entityValue = -1;
			// When parsing fails, int.TryParse sets entityValue to 0, so the -1 start value never
			// survives. For example, "abc" becomes 0 and the entry is shown empty, as it is for a
			// stored "0".
			int.TryParse (_config.Settings.Entity, out entityValue);

			_uiEntityValue = GetNewEntryInt (entityValue, false, -1, false);
			_uiEntityValue.MaxLength = 5;
			if (entityValue == -1 || entityValue == 0) {
				_uiEntityValue.Text = "";
			} else {
				_uiEntityValue.Text = _config.Settings.Entity;
			}

			int subentityValue = -1;
			int.TryParse (_config.Settings.SubEntity, out subentityValue);

			_uiSubEntityValue = GetNewEntryInt (subentityValue, false, -1, false);
			_uiSubEntityValue.MaxLength = 7;
			if (subentityValue == -1 || subentityValue == 0) {
				_uiSubEntityValue.Text = "";
			} else {
				_uiSubEntityValue.Text = _config.Settings.SubEntity;
			}
			Table table = new Table (2, 100, true);

			table.Attach (_labelEntity, 25, 55, 0, 1);
			table.Attach (_labelSubEntity, 25, 55, 1, 2);
			table.Attach (_uiEntityValue, 55, 80, 0, 1);
			table.Attach (_uiSubEntityValue, 55, 80, 1, 2);
			VBox box = new VBox ();
			box.PackStart (table);
			this.Content = box;

			FormButtonOK.Clicked += btOk_Click;
			Initialize (FormType.OkCancelForm, true);
			ShowAll ();
		}

		void btOk_Click(XDctrButtonWT button)
		{
			if (_uiEntityValue != null && _uiSubEntityValue != null) {
				
				// Entity is required and must be exactly 5 characters long, so "1234" is rejected
				// and nothing is saved.
				if (string.IsNullOrEmpty(_uiEntityValue.Text) || _uiEntityValue.Text.Length != 5) {
					MessageDG.ShowError ("Atenção", "A Entidade é inválida");
					return;
				}

				// SubEntity is optional. An empty entry passes, and a filled one is rejected only
				// when it is longer than 7 characters or is exactly "0".
				if (!string.IsNullOrEmpty(_uiSubEntityValue.Text)) {
					if (_uiSubEntityValue.Text.Length > 7 || _uiSubEntityValue.Text == "0") {
						MessageDG.ShowError ("Atenção", "A SubEntidade é inválida");
						return;
					}
				}
				_config.Settings.Entity = _uiEntityValue.Text;
				_config.Settings.SubEntity = _uiSubEntityValue.Text;
				// Response must be set before the exit click closes the form, so that the Show
				// method sees Ok and returns the edited settings.
				Response = MessageDG.MessageResponse.Ok;
				FormButtonExit.Click ();
			}
		}
	}
}
