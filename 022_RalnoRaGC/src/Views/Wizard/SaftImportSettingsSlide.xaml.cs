using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Chooses the SAF-T file and what to import from it; Next needs an existing file and at least
    /// one thing to import, and writes the ticks into the object's ImportList.
    /// </summary>
    public partial class SaftImportSettingsSlide : UserControl, IWizardSlide
    {
        private readonly SaftImportSettingsObject _obj;

        public SaftImportSettingsSlide(SaftImportSettingsObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
            CheckBox[] boxes = Boxes;
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].IsChecked = _obj.ImportList[i];
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => FilePath.Text;

        public List<Button> ExtraButtons => null;

        private CheckBox[] Boxes => new[] { ImportClients, ImportSuppliers, ImportItems, ImportDocuments };

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide()
        {
            if (!File.Exists(FilePath.Text))
            {
                MessageBox.Show("Escolha um ficheiro SAF-T existente.");
                return false;
            }
            CheckBox[] boxes = Boxes;
            if (!boxes.Any(x => x.IsChecked == true))
            {
                MessageBox.Show("Escolha o que importar.");
                return false;
            }
            for (int i = 0; i < boxes.Length; i++)
                _obj.ImportList[i] = boxes[i].IsChecked == true;
            return true;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "SAF-T (*.xml)|*.xml|*.*|*.*" };
            if (dialog.ShowDialog() == true)
                FilePath.Text = dialog.FileName;
        }
    }
}
