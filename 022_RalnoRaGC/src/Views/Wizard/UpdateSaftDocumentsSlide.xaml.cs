using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Lists the document types of its UpdateSaftDocumentsSlideObject (code and description); its result is whether
    /// the user ticked that he took note.
    /// </summary>
    public partial class UpdateSaftDocumentsSlide : UserControl, IWizardSlide
    {
        public UpdateSaftDocumentsSlide(UpdateSaftDocumentsSlideObject obj)
        {
            KeyId = obj.KeyId;
            InitializeComponent();
            DocumentTypes.ItemsSource = obj.DocumentTypes.Select(x => x.KeyId + " - " + x.Description).ToList();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => Acknowledged.IsChecked == true;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;
    }
}
