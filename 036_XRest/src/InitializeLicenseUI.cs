/*
 * Shows a borderless modal dialog where the user chooses one of several license files, listed by
 * file name without folder or ".lic" extension. The title text follows IniFile.Lang. The
 * preselected row comes from GetSugestedLicense, which looks for a restaurant license matching
 * that language. The caller builds the dialog and then calls GetLicenseIndex. That call runs the
 * dialog until OK is pressed, on X11 adjusts the icon named in the desktop launcher to the chosen
 * product, destroys the dialog and returns the selected row.
 */
using System;
using System.IO;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;
using Gdk;
using RalnoRa.License;
using RalnoRa.Entities;
using System.Linq;

namespace XRest
{
    public class InitializeLicenseUI : Dialog
    {
        Fixed _backgroudFixed;
        VBox vboxBack;
        HBox _hButtonBox;
        Label labelTitle;
        ComboBox comboLanguage;
        XDctrButtonWT buttonOk;

        public InitializeLicenseUI(String[] lics)
        {
            _backgroudFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_backgroudFixed, ViewUtils.scale(350), ViewUtils.scaleHeight(170));

            vboxBack = new VBox();
            _hButtonBox = new HBox();

            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            //Define o icon especifico para aberturas de formulários com opções do programa.
            if (SolroMex.XDProgram == XDProg.XDPos)
            {
                Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
                Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Pos";
            }
            else if (SolroMex.XDProgram == XDProg.NordeMex)
            {
                Icon = ResourceManagerUtil.GetPixbuf("icon.nordemex.ico");
                Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Disco";
            }
            else if (SolroMex.XDProgram == XDProg.PrdSpa)
            {
                Icon = ResourceManagerUtil.GetPixbuf("icon.xdspa.ico");
                Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Spa";
            }
            else
            {
                Icon = ResourceManagerUtil.GetPixbuf("icon.xdrest.ico");
                Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Rest";	
            }

            // The title language is taken from IniFile.Lang, so that value must be set before this
            // dialog is built; PT, BR, AO and MZ share the Portuguese text and any other code
            // shows English.
            labelTitle = new Label();

            switch (IniFile.Lang.ToUpper())
            {
                case "PT":
                    labelTitle.LabelProp = "Selecione Aplicação";
                    break;
                case "BR":
                    labelTitle.LabelProp = "Selecione Aplicação";
                    break;
                case "RU":
                    labelTitle.LabelProp = "Выберите приложение";
                    break;
                case "ES":
                    labelTitle.LabelProp = "seleccione la aplicación";
                    break;
                case "AO":
                    labelTitle.LabelProp = "Selecione Aplicação";
                    break;
                case "MZ":
                    labelTitle.LabelProp = "Selecione Aplicação";
                    break;
                case "IT":
                    labelTitle.LabelProp = "Selezionare Applicazione";
                    break;
                case "FR":
                    labelTitle.LabelProp = "Sélectionnez Application";
                    break;
                default:
                    labelTitle.LabelProp = "Select Application";
                    break;
            }

            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H1);
            SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");
            _backgroudFixed.Put(labelTitle, 40, 40);

            //Cortar path dos licenciamentos:
            string[] aux = null;
            // Reduces each entry to its bare name in place, so the caller's array changes too:
            // "C:\lic\XDRest_PT_PT.lic" becomes "C:|lic|XDRest_PT_PT.lic", splits on "|", keeps
            // the last piece "XDRest_PT_PT.lic" and drops ".lic", leaving "XDRest_PT_PT". Both
            // slash kinds are turned into "|", so Windows and Unix paths give the same result.
            for (int i = 0; i < lics.Length; i++)
            {
                lics[i] = lics[i].Replace("\\", "|");
                lics[i] = lics[i].Replace("/", "|");
                aux = lics[i].Split('|');
                lics[i] = aux[aux.Length - 1];
                // Replace removes every occurrence of ".lic", not only a trailing one.
                lics[i] = lics[i].Replace(".lic", "");
            }

            // Rows follow the order of lics, so a combo row is also an index into the caller's
            // array.
            comboLanguage = new ComboBox(lics);
            comboLanguage.WidthRequest = 270;
            comboLanguage.HeightRequest = 40;
            comboLanguage.Sensitive = true;
            comboLanguage.Active = GetSugestedLicense(lics);
            _backgroudFixed.Put(comboLanguage, 40, 70);

            buttonOk = new XDctrButtonWT();
            buttonOk.WidthRequest = 58;
            buttonOk.HeightRequest = 58;
            buttonOk.Image = new Pixbuf(Constant.PathImageControls + "button_ok.png", ViewUtils.scale(50), ViewUtils.scaleHeight(50));
            _backgroudFixed.Put(buttonOk, 180, 120);
            buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonOkClickEvent);

            this.SetSizeRequest(ViewUtils.scale(350), ViewUtils.scaleHeight(170));
            vboxBack.Add(_hButtonBox);
            _backgroudFixed.Put(vboxBack, 5, 5);

            this.VBox.Add(_backgroudFixed);

            this.ShowAll();

        }

        void OnButtonOkClickEvent(XDctrButtonWT button)
        {
            // Ends the Run call in GetLicenseIndex with an Ok response; the dialog itself is
            // destroyed there, not here.
            this.Respond(ResponseType.Ok);
        }

        /// <summary>
        /// Returns the active combo row, which GTK reports as -1 when no row is selected.
        /// </summary>
        public int GetLicenseIndex()
        {
            // Blocks until the dialog closes; the OK handler ends the run, the combo selection
            // is read afterwards and the dialog is destroyed before returning.
            this.Run();

            // Only on X11 is the launcher file "XD.desktop" on the user's desktop edited so its
            // icon reference matches the chosen product; other platforms skip straight to reading
            // the selection.
            if (RalnoRa.Utils.Platform.IsX11)
            {
                String pathDesktop = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "XD.desktop");
                if (File.Exists(pathDesktop))
                {
                    // The true argument lets the reader detect the file's encoding from a byte
                    // order mark.
                    StreamReader sr = new StreamReader(pathDesktop, true);

                    String text = sr.ReadToEnd();
                    // A name containing neither "XDPos" nor "NordeMex" leaves the text unchanged,
                    // yet the file is still rewritten.
                    if (comboLanguage.ActiveText.Contains("XDPos"))
                    {
                        // Only references to "xdrest.ico" are replaced, so a launcher that already
                        // names another icon keeps it.
                        text = text.Replace("xdrest.ico", "xdpos.ico");
                    }
                    else if (comboLanguage.ActiveText.Contains("NordeMex"))
                    {
                        text = text.Replace("xdrest.ico", "nordemex.ico");
                    }

                    sr.Close();

                    // The reader is closed before the file is deleted and recreated; WriteLine
                    // adds one line break after the text.
                    File.Delete(pathDesktop);

                    StreamWriter sw = new StreamWriter(pathDesktop);
                    sw.WriteLine(text);
                    sw.Close();
                }
            }

            // The selection is read while the widgets still exist, before Destroy tears the dialog
            // down.
            int index = comboLanguage.Active;
            this.Destroy();
            return index;
        }

        /// <summary>
        /// Returns the first row whose name, compared in upper case, contains both "REST" and the
        /// marker for IniFile.Lang. For example, with Lang "br" and names "XDPos_PT_BR" and
        /// "XDRest_PT_BR" the answer is 1, because only the second contains "REST". RU looks for
        /// "INTERNACIONAL" rather than a locale code. With no match, or a language code not listed,
        /// it returns 0, the first row.
        /// </summary>
        public int GetSugestedLicense(string[] lics)
        {
            switch (IniFile.Lang.ToUpper())
            {
                case "PT":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("PT_PT")))
                            return i;
                    break;
                
                case "BR":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("PT_BR")))
                            return i;
                    break;

                case "AO":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("PT_AO")))
                            return i;
                    break;

                case "MZ":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("PT_MZ")))
                            return i;
                    break;

                case "RU":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("INTERNACIONAL")))
                            return i;
                    break;

                case "ES":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("ES_ES")))
                            return i;
                    break;

                case "IT":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("IT_IT")))
                            return i;
                    break;

                case "FR":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("FR_FR")))
                            return i;
                    break;

                case "EN":
                    for (int i = 0; i < lics.Length; i++)
                        if (lics[i].ToUpper().Contains("REST") && (lics[i].ToUpper().Contains("EN_UK")))
                            return i;
                    break;

                default:
                    break;
            }

            return 0;
        }

    }
}
