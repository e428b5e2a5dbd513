/*
 * Code-behind for a spinner user control that only loads its XAML content, with no further logic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils.WaitingDialog
{
    public partial class ucSpinnerSwirl : UserControl
    {
        public ucSpinnerSwirl()
        {
            InitializeComponent();
        }
    }
}
