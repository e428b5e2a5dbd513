/*
 * Dialog that gathers an image file, a barcode value or a QR code value, or a variable in place of
 * the value, together with size settings. The constructor fixes the insert type once and sets up
 * labels, hidden controls, the size list and default sizes for that type. The window's controls
 * read and write the public properties, and RaisePropertyChanged tells them when code changes a
 * value. Ok closes the dialog only when the active source is filled, and it clears the other
 * source, so the caller finds at most one of Value and Var set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using DevExpress.Xpf.Core;

using static RalnoRa.Utils.Constant;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.HtmlEngine.EditorHTML;

public partial class DokInsert : DXWindow, INotifyPropertyChanged
{
    #region [ Static Field ]
    public enum InsertType
    {
        Image,
        Barcode,
        Qrcode
    };
    private InsertType _insertType;
    /// <summary>
    /// For images the constructor replaces this with the full path, so it can be compared with the
    /// absolute names the file dialog returns.
    /// </summary>
    private string _path = PathImage;
    private HashSet<string> _vars;
    private bool _useValue = true;
    private List<string> _sizes;
    private int _widthSize;
    private bool _setSize;
    #endregion

    #region [ Constructor ]
    public DokInsert(Window owner, HashSet<string> vars, InsertType insertType = InsertType.Image)
    {
        _vars = vars;
        _insertType = insertType;
        if (owner != null)
        {
            Owner = owner;
        }
        // Variables can be chosen only when a non-empty set was passed. CanChooseVar raises no
        // notification, so it is set here before the controls are built, and Ok_Click checks it
        // again.
        if (_vars != null && _vars.Count > 0)
        {
            CanChooseVar = true;
        }
        InitializeComponent();
        switch (_insertType)
        {
            case InsertType.Image:
                Title = Language.Translate(45149);
                uiValueLabel.Content = Language.Translate(45157);
                uiValue.IsTextEditable = false;
                uiSizeLabel.Content = Language.Translate(45158);
                uiSizeWidthLabel.Content = Language.Translate(4055) + ":";
                uiSizeWidthCombo.Visibility = Visibility.Hidden;
                _path = Path.GetFullPath(PathImage);
                // Images take free width and height numbers from spin controls, both defaulting to
                // 100, while the width combo stays hidden.
                WidthSize = 100;
                RaisePropertyChanged(nameof(WidthSize));
                HeightSize = 100;
                RaisePropertyChanged(nameof(HeightSize));
                break;
            case InsertType.Barcode:
                Title = Language.Translate(45159);
                uiValueLabel.Content = Language.Translate(10153);
                uiValue.EditValueType = typeof(long);
                uiSearchPathButton.Visibility = Visibility.Hidden;
                uiSizeLabel.Content = Language.Translate(45160);
                uiSizeWidthLabel.Content = Language.Translate(4055) + ":";
                uiSizeWidthSpin.Visibility = Visibility.Hidden;
                // Barcodes choose their width from a combo of seven entries, each the translated
                // label followed by 1 to 7. The defaults are width 3 and height 10.
                _sizes = new List<string>();
                for (int i = 1; i <= 7; i++)
                {
                    _sizes.Add(Language.Translate(2039) + " " + i);
                }
                RaisePropertyChanged(nameof(Sizes));
                WidthSize = 3;
                RaisePropertyChanged(nameof(WidthSize));
                HeightSize = 10;
                RaisePropertyChanged(nameof(HeightSize));
                break;
            case InsertType.Qrcode:
                Title = Language.Translate(45169);
                uiValueLabel.Content = Language.Translate(10153);
                uiSearchPathButton.Visibility = Visibility.Hidden;
                uiSizeLabel.Content = Language.Translate(45171);
                uiSizeWidthLabel.Content = Language.Translate(2039) + ":";
                uiSizeWidthSpin.Visibility = Visibility.Hidden;
                uiSizeHeight.Visibility = Visibility.Hidden;
                uiSizeHeightSpin.Visibility = Visibility.Hidden;
                _sizes = new List<string>();
                // QR codes offer sixteen width entries and no height; the height controls are
                // hidden and HeightSize keeps its default of 0.
                for (int i = 1; i <= 16; i++)
                {
                    _sizes.Add(Language.Translate(2039) + " " + i);
                }
                RaisePropertyChanged(nameof(Sizes));
                WidthSize = 5;
                RaisePropertyChanged(nameof(WidthSize));
                break;
        }
    }
    #endregion

    #region [ Public Property ]
    public bool UseValue
    {
        get { return _useValue; }
        // UseValue and UseVar share _useValue as opposites, so each setter notifies both to keep
        // bound controls in step.
        set { _useValue = value; RaisePropertyChanged(nameof(UseValue)); RaisePropertyChanged(nameof(UseVar)); }
    }
    public string Value { get; set; }
    public bool CanChooseVar { get; set; }
    public bool UseVar
    {
        get { return !_useValue; }
        set { _useValue = !value; RaisePropertyChanged(nameof(UseValue)); RaisePropertyChanged(nameof(UseVar)); }
    }
    public HashSet<string> Vars
    {
        get { return _vars; }
    }
    public string Var { get; set; }
    public bool SetSize { get { return _setSize; } set { _setSize = value; RaisePropertyChanged(nameof(SetSize)); } }
    public List<string> Sizes { get { return _sizes; } }
    /// <summary>
    /// Negative input is dropped and the last width is kept, including a cleared selection of -1.
    /// Zero is accepted only as combo index 0 when sizes are listed.
    /// </summary>
    public int WidthSize { get { return _widthSize; } set { if (value > 0 || (value == 0 && _sizes != null)) _widthSize = value; } }
    public int HeightSize { get; set; }
    #endregion

    #region [ Event Handler ]
    private void SearchFile(object sender, RoutedEventArgs e)
    {
        if (_insertType == InsertType.Image)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = _path,
                Filter = "Image files (*.jpg, *.jpeg, *.png, *.bmp) | *.jpg; *.jpeg; *.png; *.bmp"
            };
            var result = dialog.ShowDialog(this);
            if (result == true)
            {
                // Only files under _path are accepted, and Value keeps the part after that prefix.
                // For example, with _path C:\App\Images\ the file C:\App\Images\logo\a.png gives
                // logo\a.png.
                if (dialog.FileName.StartsWith(_path, StringComparison.InvariantCultureIgnoreCase))
                {
                    Value = dialog.FileName.Substring(_path.Length);
                    RaisePropertyChanged(nameof(Value));
                }
                else
                {
                    MessageBox.Show(Language.Translate(45178), Language.Translate(32275), MessageBoxButton.OK, MessageBoxImage.Hand);
                    // A rejected file shows a message and opens the file dialog again by
                    // recursion. This repeats until a file under _path is picked or the file
                    // dialog is cancelled.
                    SearchFile(null, null);
                }
            }
        }
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // If the active source is empty, nothing happens and the dialog stays open.
        if (_useValue)
        {
            if (!string.IsNullOrEmpty(Value))
            {
                // Clearing the unused source leaves the caller with only the value, or in the
                // branch below only the variable.
                Var = null;
                DialogResult = true;
            }
        }
        else
        {
            // Variable mode also needs CanChooseVar, so without variables this mode can never
            // confirm.
            if (CanChooseVar && !string.IsNullOrEmpty(Var))
            {
                Value = null;
                DialogResult = true;
            }
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
    #endregion

    #region [ PropertyChanged ]
    public event PropertyChangedEventHandler PropertyChanged;

    public void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
}
