/*
 * Collects a name, phone and observation for a take-away order in an OK/Cancel form. Enter moves
 * focus from name to phone to observation, and Enter on observation runs the same OK path as the
 * button, while Escape cancels. OK requires non-blank name and phone, fills TakeAwayInfo, responds
 * Accept and destroys the window. Callers read TakeAwayInfo after an Accept response.
 */
using System;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.GC.Widgets;
using RalnoRa;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class DeliveryTakeAwayInfoUI : CommonFormUI
    {
        private Entry entryName;		
        private Entry entryPhone;
        private Entry entryObservation;
        
        /// <summary>
        /// Set only by a successful OK; stays null after cancel or failed validation.
        /// </summary>
        public TakeAwayInfoBE TakeAwayInfo;

        public DeliveryTakeAwayInfoUI(Window parentForm) : base(parentForm, 460, 260, "DeliveryTakeAwayInfoUI", string.Empty)
		{
            Initialize(CommonFormUI.FormType.OkCancelForm, true);
			
			MyBuild();
            
			this.ShowAll();
			
			this.KeyReleaseEvent += new KeyReleaseEventHandler(DeliveryTakeAwayInfoUI_KeyReleaseEvent);
		}
        
		#region Events

        /// <summary>
        /// Return and Escape are the only keys acted on; all other keys fall through.
        /// </summary>
        void DeliveryTakeAwayInfoUI_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
			if ((int)args.Event.Key == (int)Gdk.Key.Return)
			{
			    if (entryName.HasFocus)
	            {
					this.Focus = entryPhone;
	            }
				else if (entryPhone.HasFocus)
	            {
					this.Focus = entryObservation;
	            }
				else if (entryObservation.HasFocus)
	            {
					this.FormButtonOK_Clicked(this.FormButtonOK);
	            }
	            return;
			}
			if ((int)args.Event.Key == (int)Gdk.Key.Escape)
			{
			    this.FormButtonExit_Clicked(this.FormButtonExit);
				return;
			}
        }

		#endregion

		#region Build
		
		/// <summary>
		/// AddComponents must run first, because LoadData focuses entryName, which it creates.
		/// </summary>
		protected virtual void MyBuild()
        {
        	AddComponents();
			LoadData();
		}
		
		private void AddComponents()
        {
			VBox vBoxMain = new VBox();
				Label labelTitle = new Label(Language.Translate(12363));
				labelTitle.SetAlignment(0, 0.5f);
				labelTitle.HeightRequest = 40;
				SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H2);
				
				HBox hBoxName = new HBox();
					Label labelName = new Label(Language.Translate(20001));
					labelName.SetAlignment(0, 0.5f);
					labelName.SetSizeRequest(120, 35);
					SkinUtilsUI.Font.SetLabelFont(labelName, true, SkinUtilsUI.Font.FontSize.Paragraph1);
					entryName = GetNewEntryText("", -1, 100, true);
					entryName.SetSizeRequest(300, 30);
					hBoxName.PackStart(labelName, false, false, 3);
					hBoxName.PackStart(entryName, false, false, 3);
					
				HBox hBoxPhone = new HBox();
					// labelName is reused as the caption for each row.
					labelName = new Label(Language.Translate(2502));
					labelName.SetAlignment(0, 0.5f);
					labelName.SetSizeRequest(120, 35);
					SkinUtilsUI.Font.SetLabelFont(labelName, true, SkinUtilsUI.Font.FontSize.Paragraph1);
					entryPhone = GetNewEntryText("", -1, 100, true);
					entryPhone.SetSizeRequest(150, 30);
					hBoxPhone.PackStart(labelName, false, false, 3);
					hBoxPhone.PackStart(entryPhone, false, false, 3);
					
				HBox hBoxObservation = new HBox();
					labelName = new Label(Language.Translate(20051));
					labelName.SetAlignment(0, 0.5f);
					labelName.SetSizeRequest(120, 35);
					SkinUtilsUI.Font.SetLabelFont(labelName, true, SkinUtilsUI.Font.FontSize.Paragraph1);
					entryObservation = GetNewEntryText("", -1, 100, true);
					entryObservation.SetSizeRequest(300, 30);
					hBoxObservation.PackStart(labelName, false, false, 3);
					hBoxObservation.PackStart(entryObservation, false, false, 3);
					
			vBoxMain.PackStart(labelTitle, false, false, 3);
			vBoxMain.PackStart(hBoxName, false, false, 3);
			vBoxMain.PackStart(hBoxPhone, false, false, 3);
			vBoxMain.PackStart(hBoxObservation, false, false, 3);
			
			this.Content.Add(vBoxMain);
        }
		
		private void LoadData()
        {
			entryName.GrabFocus();
        }
		
		#endregion

		#region Form Events
		
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
	    {
			// Emits the Cancel response before the window is destroyed.
			this.Respond(ResponseType.Cancel);
			this.Destroy();
	    }
		
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
			FunctionResponse response = ValidateInfos();
            // On failure a warning lists every message and the form stays open, with TakeAwayInfo
            // unchanged.
            if (!response.Success)
            {
				MessageDispatcher.Show(response.GetErrorMessage(), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
				return;
            }
            
            TakeAwayInfo = new TakeAwayInfoBE();
            // Stores Text untrimmed, while validation checks trimmed values: a phone of "  5 "
            // passes and is saved with its spaces.
            TakeAwayInfo.Name = entryName.Text;
            TakeAwayInfo.Phone = entryPhone.Text;
            TakeAwayInfo.Observation = entryObservation.Text;
            
			this.Respond(ResponseType.Accept);
			this.Destroy();
        }
		
        #endregion

        #region FormValidate
        
        /// <summary>
        /// Checks both required fields, so both messages can be gathered, and focus goes to the
        /// first blank one, name before phone; with both empty there are two errors and focus lands
        /// on name. Observation is optional.
        /// </summary>
        private FunctionResponse ValidateInfos()
        {
            FunctionResponse response = new FunctionResponse(true);
			
            // With a null Text, ?. gives null, which IsNullOrWhiteSpace counts as blank.
            string name = entryName.Text?.Trim();
            string phone = entryPhone.Text?.Trim();
            
            Entry entryFocus = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                response.AppendError(Language.Translate(47501));
                if (entryFocus == null)
                {
                    entryFocus = entryName;
                }
            }

            if (string.IsNullOrWhiteSpace(phone))
            {
                response.AppendError(Language.Translate(47502));
                if (entryFocus == null)
                {
                    entryFocus = entryPhone;
                }
            }
            
            entryFocus?.GrabFocus();
            
			return response;
        }
        #endregion
	}
}
