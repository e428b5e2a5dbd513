using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Scales;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The set-up of a Ruby Maxima scale installation (ConfigureScalesView), opened when the scale
    /// driver asks for its configuration (RubyMaximaConfigEventArgs): the edited ScaleConfiguration
    /// with its sections, each section's item groups, the ticket header, footer and advertising
    /// read back from the scale, and the sending of the selected section to the scales. The
    /// dialog's accept hands ScalesConfiguration back to the driver, which saves it.
    /// </summary>
    public class ConfigureScalesViewModel : ViewModelBase
    {
        private ScaleSection _selectedSection;

        public event EventHandler CommunicateAllRequest;

        public ConfigureScalesViewModel(ScaleConfiguration settings, GenericScaleSettings genericScaleSettings)
        {
            ScalesConfiguration = settings ?? new ScaleConfiguration();

            if (ScalesConfiguration.ListSections == null)
                ScalesConfiguration.ListSections = new ObservableCollection<ScaleSection>();
            if (ScalesConfiguration.ListSections.Count == 0)
                NewSection(true);

            _selectedSection = ScalesConfiguration.ListSections.FirstOrDefault();
        }

        #region Properties

        public ScaleConfiguration ScalesConfiguration { get; }

        public ObservableCollection<ScaleSection> Sections { get { return ScalesConfiguration.ListSections; } }

        public ScaleSection SelectedSection
        {
            get { return _selectedSection; }
            set { SetProperty(ref _selectedSection, value, nameof(SelectedSection)); }
        }

        public override Type ModelType { get { return typeof(ConfigureScalesViewModel); } }
        public override string Title { get { return Language.Translate(41816); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return ScalesConfiguration; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        #endregion

        #region Sections

        /// <summary>
        /// Adds a section and selects it: the first one is numbered as the configuration's
        /// InitialSection, any other takes the number after the highest.
        /// </summary>
        public void NewSection(bool isInitialSection)
        {
            int number = isInitialSection || Sections.Count == 0
                ? ScalesConfiguration.InitialSection
                : Sections.Max(x => x.SectionNumber) + 1;

            var section = new ScaleSection { SectionNumber = number };
            Sections.Add(section);
            SelectedSection = section;
        }

        /// <summary>Removes the selected section and selects the first one left.</summary>
        public void RemoveSection()
        {
            if (SelectedSection == null)
                return;

            Sections.Remove(SelectedSection);
            SelectedSection = Sections.FirstOrDefault();
        }

        public void SetItemGroupsToSection(int idFamily, string caption)
        {
            if (SelectedSection == null)
                return;

            if (SelectedSection.ItemGroups == null)
                SelectedSection.ItemGroups = new Dictionary<int, string>();
            SelectedSection.ItemGroups[idFamily] = caption;
        }

        public void RemoveItemGroupsFromSection(KeyValuePair<int, string> itemGroup)
        {
            SelectedSection?.ItemGroups?.Remove(itemGroup.Key);
        }

        #endregion

        #region Scale

        /// <summary>
        /// Reads the ticket header and footer set on the scale into the configuration.
        /// </summary>
        public void GetHeaderAndFooterFromScale()
        {
            var manager = new MaximaManager(ScalesConfiguration);
            int returnValue;
            MaximaHeader header = manager.GetHeader(out returnValue);

            if (!manager.HandleResponse(returnValue) || header == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41178), Language.Translate(41830) + returnValue);
                return;
            }

            ScalesConfiguration.TicketHeader1 = header.HeaderTopLine1;
            ScalesConfiguration.TicketHeader2 = header.HeaderTopLine2;
            ScalesConfiguration.TicketHeader3 = header.HeaderTopLine3;
            ScalesConfiguration.TicketHeader4 = header.HeaderTopLine4;
            ScalesConfiguration.TicketFooter1 = header.HeaderBottomLine1;
            ScalesConfiguration.TicketFooter2 = header.HeaderBottomLine2;
            RaisePropertyChanged(nameof(ScalesConfiguration));
        }

        /// <summary>
        /// Reads the advertising lines set on the scale into the configuration.
        /// </summary>
        public void GetAdvertisingFromScale()
        {
            var manager = new MaximaManager(ScalesConfiguration);
            int returnValue;
            MaximaAdvertising advertising = manager.GetAdvertising(out returnValue);

            if (!manager.HandleResponse(returnValue) || advertising == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41178), Language.Translate(41830) + returnValue);
                return;
            }

            ScalesConfiguration.AdvertisingLine1 = advertising.AdvertisingLine1;
            ScalesConfiguration.AdvertisingLine2 = advertising.AdvertisingLine2;
            ScalesConfiguration.AdvertisingLine3 = advertising.AdvertisingLine3;
            ScalesConfiguration.AdvertisingLine4 = advertising.AdvertisingLine4;
            RaisePropertyChanged(nameof(ScalesConfiguration));
        }

        /// <summary>
        /// Sends the selected section (what it is set to send) to the scales of this configuration
        /// as it stands on the screen, and tells how it went.
        /// </summary>
        public void Communicate()
        {
            if (SelectedSection == null)
                return;

            if (!MaximaUtils.InitMaxima(ScalesConfiguration))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41178), Language.Translate(45640));
                return;
            }

            bool sectionCommunicated;
            FunctionResponse<ScaleResponse> response;
            try
            {
                response = MaximaUtils.CommunicateSection(SelectedSection, ScalesConfiguration, out sectionCommunicated);
            }
            finally
            {
                MaximaUtils.CloseMaxima(ScalesConfiguration);
            }

            if (!response.Success)
                response.ShowErrorMessage(showMessage: true, writeLog: true);
            else if (sectionCommunicated)
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(41178), Language.Translate(41197));
        }

        #endregion
    }
}
