/*
 * Shows a borderless modal dialog where the user picks the interface language from the current
 * language package, with a flag image and a title text in the chosen language. The constructor
 * fills the combo from AvailableLanguages. It then picks a starting language from the client
 * country of a loaded license when a license file exists, or else from the passed code or the
 * installed UI culture. SetLanguage is the single place that updates the title, flag, IniFile.Lang
 * and combo selection, and the combo's Changed handler also goes through it. Pressing OK saves the
 * ini file if it exists and destroys the dialog.
 */
using System;
using System.IO;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;
using Gdk;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.License;
using System.Linq;

namespace XRest
{
    public class InitializeLanguageUI : Dialog
    {
        Fixed _backgroudFixed;
        VBox vboxBack;
        HBox _hButtonBox;
        Label labelTitle;
        ComboBox comboLanguage;
        Gtk.Image imageFlag;
        XDctrButtonWT buttonOk;

        /// <summary>
        /// Maps each language's IniFileLanguageCode to its combo row, which equals its position in
        /// AvailableLanguages; SetLanguage searches it in reverse, from row to code.
        /// </summary>
        Dictionary<string, int> _comboIndexes;

        /// <summary>
        /// Language code passed by the caller; in the no-license path an "EN" value is replaced by
        /// the installed UI culture name in upper case.
        /// </summary>
        string _tempLanguage;

        public InitializeLanguageUI(string tempLanguage)
        {
            _comboIndexes = new Dictionary<string, int>();
            // With no package or language list the constructor returns before building any
            // widgets, so the dialog is never filled or shown.
            if (LanguageSetup.CurrentPackage == null || LanguageSetup.CurrentPackage.AvailableLanguages == null)
            {
                return;
            }
            _backgroudFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_backgroudFixed, ViewUtils.scale(350), ViewUtils.scaleHeight(170));

            vboxBack = new VBox();
            _hButtonBox = new HBox();

            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways ;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            //Tratamnento da tradução
            _tempLanguage = tempLanguage;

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

            labelTitle = new Label("Select Language");
            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H1);
            SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");
            _backgroudFixed.Put(labelTitle, 40, 40);

            comboLanguage = ComboBox.NewText();
            comboLanguage.WidthRequest = 200;
            comboLanguage.HeightRequest = 40;
            for (int index = 0; index < LanguageSetup.CurrentPackage.AvailableLanguages.Count; index++)
            {
                // Dictionary.Add throws if two languages share an IniFileLanguageCode, so codes
                // must be unique.
                _comboIndexes.Add(LanguageSetup.CurrentPackage.AvailableLanguages[index].IniFileLanguageCode, index);
                comboLanguage.AppendText(LanguageSetup.CurrentPackage.AvailableLanguages[index].UniqueDisplayName);
            }
            comboLanguage.Sensitive = true;
            // Starts on English; the indexer throws if no language has the code "EN". The Changed
            // handler is attached later, so this assignment does not call SetLanguage.
            comboLanguage.Active = _comboIndexes["EN"];
            _backgroudFixed.Put(comboLanguage, 40, 70);

            imageFlag = new Gtk.Image(new Pixbuf(System.IO.Path.Combine(Constant.PathImage, "common", "flags") + System.IO.Path.DirectorySeparatorChar + LanguageSetup.CurrentPackage.AvailableLanguages.Where(lang => lang.IniFileLanguageCode == "EN").FirstOrDefault().FlagFilename));
            _backgroudFixed.Put(imageFlag, 250, 70);

            buttonOk = new XDctrButtonWT();
            buttonOk.WidthRequest = 58;
            buttonOk.HeightRequest = 58;
            buttonOk.Image = new Pixbuf(Constant.PathImageControls + "button_ok.png", ViewUtils.scale(50), ViewUtils.scaleHeight(50));
            _backgroudFixed.Put(buttonOk, 180, 120);

            //setup
            IniFile.Lang = _tempLanguage;

            // Attached before the initial SetLanguage calls, so when they move the combo away from
            // English, Changed can run SetLanguage again for the same row.
            comboLanguage.Changed += new EventHandler(OnComboLanguageChanged);
            buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonOkClicked);

            if (File.Exists(Constant.PathConfig + "xd.lic"))
            {
                SolroMex.Load(Constant.PathLicense + Constant.LicFile);
                // Chooses the first language whose CountryCode equals the license's client
                // country; without a match, or if its code has no combo row, English is used.
                LanguageDescriptor license = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(lang => lang.CountryCode == SolroMex.ClientCountryCode);
                if (license != null && _comboIndexes.ContainsKey(license.IniFileLanguageCode))
                {
                    SetLanguage(_comboIndexes[license.IniFileLanguageCode]);
                }
                else
                {
                    SetLanguage(_comboIndexes["EN"]);
                }
            }
            else
            {
                // Only the value "EN" triggers culture detection: an installed culture named
                // "pt-PT", for example, makes _tempLanguage "PT-PT", which is tried first as an
                // ini code and then as a CultureInfoName before falling back to English.
                if (_tempLanguage == "EN")
                {
                    var culture = System.Globalization.CultureInfo.InstalledUICulture;
                    Console.WriteLine("OSVersion:", System.Environment.Version);
                    Console.WriteLine("CurrentCulture: {0}", culture.Name.ToUpper());
                    Console.WriteLine(culture.EnglishName);
                    _tempLanguage = culture.Name.ToUpper();
                }
                LanguageDescriptor language = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(lang => lang.IniFileLanguageCode == _tempLanguage);
                if (language != null)
                {
                    SetLanguage(_comboIndexes[_tempLanguage]);
                }
                else
                {
                    language = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(lang => lang.CultureInfoName == _tempLanguage);
                    SetLanguage(language != null ? _comboIndexes[language.IniFileLanguageCode] : _comboIndexes["EN"]);
                }
            }

            this.SetSizeRequest(ViewUtils.scale(350), ViewUtils.scaleHeight(170));

            vboxBack.Add(_hButtonBox);
            _backgroudFixed.Put(vboxBack, 5, 5);

            this.VBox.Add(_backgroudFixed);

            this.ShowAll();

        }

        /// <summary>
        /// Saves only when the ini file already exists; IniFile.Lang was already set by
        /// SetLanguage, so the in-memory choice holds either way.
        /// </summary>
        void OnButtonOkClicked(XDctrButtonWT button)
        {
            //Gravar a escolha da linguagem
            if (File.Exists(Constant.PathConfig + Constant.IniFile))
            {
                IniFile.Save();
            }
            this.Destroy();
        }


        void OnComboLanguageChanged(object sender, EventArgs e)
        {
            SetLanguage(comboLanguage.Active);
        }

        /// <summary>
        /// Takes a combo row, not a code: the row is mapped back to its ini code through
        /// _comboIndexes. If no entry has that row, FirstOrDefault yields a pair with a null key,
        /// no language matches, and the entry with code "PT" is used instead.
        /// </summary>
        void SetLanguage(int langCode)
        {
            KeyValuePair<string, int> selectedIniLanguageCombo = _comboIndexes.FirstOrDefault(code => code.Value == langCode);

            LanguageDescriptor language = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(lang => lang.IniFileLanguageCode == selectedIniLanguageCombo.Key);
            if (language != null)
            {
                labelTitle.Text = language.InitialSelectionText;
                imageFlag.Pixbuf = new Pixbuf(System.IO.Path.Combine(Constant.PathImage, "common", "flags") + System.IO.Path.DirectorySeparatorChar + language.FlagFilename);
                IniFile.Lang = language.IniFileLanguageCode;
                // Selecting the row here keeps the combo in line when the call came from the
                // constructor rather than from the combo itself.
                comboLanguage.Active = _comboIndexes[language.IniFileLanguageCode];
            }
            else
            {
                LanguageDescriptor lang = LanguageSetup.CurrentPackage.AvailableLanguages.FirstOrDefault(l => l.IniFileLanguageCode == "PT");
                labelTitle.Text = lang.InitialSelectionText;
                imageFlag.Pixbuf = new Pixbuf(System.IO.Path.Combine(Constant.PathImage, "common", "flags") + System.IO.Path.DirectorySeparatorChar + lang.FlagFilename);
                IniFile.Lang = lang.IniFileLanguageCode;
                comboLanguage.Active = _comboIndexes[lang.IniFileLanguageCode];
            }
        }

    }
}
