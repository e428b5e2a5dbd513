/*
 * Shows a modal grid of employee buttons, either every employee or only those flagged as delivery
 * men, and returns the clicked one through the public User field. The constructor builds the
 * layout through MyBuild, which calls AddComponents to create one button per employee, padded with
 * blank filler buttons to full rows of four. A click maps the button name back to an employee id,
 * sets User and responds Accept; the exit button responds Cancel. When the parent is a DeliveryUI
 * with active shortcuts, key releases are matched against binding keys and click the matching
 * button.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa;

namespace XRest
{
	public class SelectEmployeeUI : Dialog
	{

		Fixed fixedBack; //toda a janela
		int winWidth = 1024;
		int winHeight = 768;
		VBox vboxMain;
        /// <summary>
        /// Set once in the constructor before MyBuild runs; when true, AddComponents keeps only
        /// employees whose DeliveryMan flag is true.
        /// </summary>
        private bool isDeliveryMan = false;

        /// <summary>
        /// Stays null unless an employee button click finds a match; callers should read it only
        /// after an Accept response.
        /// </summary>
        public UserBE User;
        private readonly DeliveryProvider _deliveryProvicer;

        public SelectEmployeeUI(string title, bool isDeliveryMan, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data): base(title, parent, flags, button_data)
		{
            // Created before MyBuild because AddComponents queries it while building the grid.
            _deliveryProvicer = new DeliveryProvider();
            this.isDeliveryMan = isDeliveryMan;

            this.Parent = parent;

            this.MyBuild();

            this.ShowAll();

            // Shortcut handling is wired only for a DeliveryUI parent whose shortcut config is
            // active; other parents get no key handling at all.
            if (parent != null && parent is DeliveryUI && (parent as DeliveryUI).DeliveryShortcutConfig.IsActive)
            {
                WidgetUtil.SetElementBindingKeys(this, (parent as DeliveryUI).DeliveryShortcutConfig.BindingKeys.ToDictionary(x => x.Name, x => x));
                KeyReleaseEvent += SelectEmployeeUI_KeyReleaseEvent;
            }
        }

        /// <summary>
        /// Scans every ButtonContainer in the dialog and acts on the first one whose bound key and
        /// modifier state both equal the event's. State must equal the bound modifier exactly, so
        /// any extra modifier bit in the event prevents a match.
        /// </summary>
        private void SelectEmployeeUI_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            foreach (var obj in WidgetUtil.GetElementsByType(this, new Type[] { typeof(ButtonContainer) }))
            {
                if ((obj as ButtonContainer).BindingKey != null)
                {
                    if (args.Event.Key == (obj as ButtonContainer).BindingKey.Key &&
                    args.Event.State == (obj as ButtonContainer).BindingKey.KeyModifier)
                    {
                        if ((obj as ButtonContainer).Sensitive)
                            (obj as ButtonContainer).Click();

                        // The key is marked handled even when the matching button is insensitive,
                        // so it does not propagate further.
                        args.RetVal = true;
                        return;
                    }
                }


            }
        }

        protected virtual void MyBuild ()
		{
			this.WidthRequest = ViewUtils.scale (winWidth);
			this.HeightRequest = ViewUtils.scaleHeight (winHeight);
			Name = "XRest.SelectEmployeeUI";
			this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
			this.Decorated = false;
		
			// The dialog's built-in VBox is removed so that fixedBack can take the window's single
			// child slot.
			global::Gtk.VBox dialog1_VBox = this.VBox;
			dialog1_VBox.Name = "dialog1_VBox";
			dialog1_VBox.BorderWidth = ((uint)(2));
			this.Remove (dialog1_VBox);



			fixedBack = new Fixed ();
			fixedBack.WidthRequest = ViewUtils.scale (winWidth);
			fixedBack.HeightRequest = ViewUtils.scaleHeight (winHeight);
			fixedBack.Name = "fixedBack";
			fixedBack.HasWindow = false;
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedBack, ViewUtils.scale (winWidth), ViewUtils.scaleHeight (winHeight));
		
			vboxMain = new VBox ();
			vboxMain.Spacing = 6;
			vboxMain.BorderWidth = 15;
			vboxMain.SetSizeRequest (ViewUtils.scale (winWidth), ViewUtils.scaleHeight (winHeight));
		
			this.Add (fixedBack);
			fixedBack.Put (vboxMain, 0, 0);

			// Trimmed and upper-cased, so "fullscreen" or " FullScreen " also switch to full
			// screen.
			if (IniFile.ScreenMode.Trim ().ToUpper () == "FULLSCREEN") {
				this.Fullscreen ();
			}
			this.AddComponents ();
		
		
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
		
			this.Add (vboxMain);
					
			this.DefaultWidth = ViewUtils.scale (winWidth);
			this.DefaultHeight = ViewUtils.scaleHeight (winHeight);
					
			this.ShowAll();
		}
		
		void AddComponents(){
			// Employees with a delivery still in NotDelivered status; their ids are used below to
			// grey out their buttons.
			List<DeliveryStatusBE> deliveryMens = _deliveryProvicer.GetAll(RalnoRa.Utils.DeliveryOrderStatus.NotDelivered);

            var deliveryMenIds = new List<int>();

            foreach (var deliveryMan in deliveryMens)
            {
                deliveryMenIds.Add(deliveryMan.DeliveryEmployeeId);
            }

            // Attach enlarges the table when needed, so more than three rows of buttons still fit.
            Table tabel = new Table (3, 4, false);
			tabel.RowSpacing = 10;
			tabel.ColumnSpacing = 10;

			HBox hbBack = new HBox ();
				
			int numButtons=0;
			uint currentButton =0;
			uint currentRow = 0;
            int maxCount = 0;

            // The unfiltered branch indexes the global list itself, so positions here match
            // GlobalListEmployee directly.
            var listEmployees = isDeliveryMan ? GlobalVars.GlobalListEmployee.FindAll(l =>l.DeliveryMan == true) : GlobalVars.GlobalListEmployee;
            maxCount = listEmployees.Count;


            // The grid is padded to a whole number of rows of four: 3 people give 4 buttons, 9
            // give 12. Past 12 it keeps rounding up to the next whole row of four.
            if (maxCount <= 4)
                numButtons = 4;
            if (maxCount > 4 && maxCount <= 8)
                numButtons = 8;
            if (maxCount > 8 && maxCount <= 12)
                numButtons = 12;
            // For example, 13 employees give (13 + 3) / 4 * 4 = 16 buttons; zero employees still
            // give four blank buttons.
            if (maxCount > 12)
                numButtons = ((maxCount + 3) / 4) * 4;

			// Buttons fill the table row by row, four columns per row.
			for (int count=0; count<numButtons; count++)
            {
					
				ButtonXD button = new ButtonXD();
				button.SetSizeRequest (150, 150);
				button.ToggleValue = false;
                button.Sensitive = true;

                // Only real employees get a name, an id-bearing Name and a click handler; filler
                // buttons stay blank and do nothing when clicked.
                if (count < maxCount)
                {
                    button.Label = "<span font_desc=\"10\"><b>" + listEmployees[count].Name +"</b></span>";
                    if (!string.IsNullOrEmpty(listEmployees[count].Phone))
                    {
                        button.Label = button.Label +"<span font_desc=\"8\"><b>[" + listEmployees[count].Phone +"]</b></span>";
                    }
					// OnButtonEmployeeClicked strips this prefix and parses the rest back to the
					// employee id.
					button.Name = "DeliveryMan_" +listEmployees[count].Id.ToString();
					button.Clicked += OnButtonEmployeeClicked;
                    button.Colors.Background = new Gdk.Color(88, 112, 88);
                }
                else {
                    button.Label = "";
                    button.Colors.Background = new Gdk.Color(15,149,197);
                }

                // A new provider is created and DeliveryConfigSelect(1) is queried again on every
                // pass of the loop.
                var deliveryProvider = new DeliveryProvider();

                if(deliveryProvider.DeliveryConfigSelect(1).IsShowDeliveryMan)
                {
                    // The count < maxCount check keeps filler positions from indexing past the end
                    // of listEmployees.
                    if (count < maxCount && deliveryMenIds.Contains(listEmployees[count].Id))
                    {
                        button.Sensitive = false;
                    }
                }
                

				tabel.Attach (button, currentButton, currentButton+1, currentRow, currentRow+1);
					
				currentButton++;

				// After the fourth column the position wraps to column 0 of the next row.
				if (currentButton==4){
					currentButton=0;
					currentRow ++;
				}
					
			}

			// Expanding empty labels on both sides keep the fixed-size table centred horizontally.
			hbBack.PackStart (new Label(""), true, true, 5);
			hbBack.PackStart (tabel, false, false, 10);
			hbBack.PackStart (new Label(""), true, true, 5);

			/***** BOTÃO PARA SAIR *****/
			XDctrButtonWT btnOut = new XDctrButtonWT (ButtonType.Exit);
			btnOut.SetSizeRequest (200, 50);
			// Cancel is sent before Destroy, so a caller waiting on Run gets Cancel and User stays
			// unset.
			btnOut.Clicked += (button) => {
				this.Respond(ResponseType.Cancel);
				this.Destroy ();
			};
			
			/***** TOPO, TITULO ****/
			Label labelHead = new Label ();
            if (isDeliveryMan)
            {
                labelHead.Text = "Entregadores";
            }
            else {
                labelHead.Text = "Empregados";
            }
            labelHead.Xalign = 0;
			labelHead.Xpad = 50;
			labelHead.Ypad = 25;
			labelHead.ModifyFont (Pango.FontDescription.FromString ("Calibri bold 20"));
			labelHead.ModifyFg (StateType.Normal, new Gdk.Color (255, 255, 255));
			
			/***** BOX FORMATAÇÃO PARA O BOTÃO DE SAIDA ******/
			HBox hbFooter = new HBox ();
			hbFooter.PackStart (new Label(""), true, true, 5);
			hbFooter.PackStart (btnOut, false, false, 5);
			hbFooter.PackStart (new Label(""), true, true, 5);
			
			// Layout order is title, spacer, grid, spacer and footer; the two expanding spacers
			// centre the grid vertically.
			vboxMain.PackStart (labelHead, false, false, 5);
			vboxMain.PackStart (new Label (""), true, true, 5);
			vboxMain.PackStart (hbBack, false, false, 5);
			vboxMain.PackStart (new Label (""), true, true, 5);
			vboxMain.PackStart (hbFooter, false, false, 5);
		}
		

		/***** SELECIONA O EMPREGADO ******/
		void OnButtonEmployeeClicked(ButtonXD button) {

            // The search runs over the full global list, so it also finds employees that were
            // filtered out by the delivery-man filter.
            User = GlobalVars.GlobalListEmployee.Find(l => l.Id == Convert.ToInt32(button.Name.Replace("DeliveryMan_", "")));

			if(User != null){
				this.Respond(ResponseType.Accept);
				this.Destroy ();
			}else{
				// On no match the dialog stays open, and User remains null.
				MessageDG.ShowError(this, string.Empty, "User not found!");
					
			}
		}
		
	}
}
