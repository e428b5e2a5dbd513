/*
 * Popup content on CustomPopupBaseContent. One button closes the popup; the other two run the
 * popup command with Action "abc" or "def", and only when the edited value equals that same
 * string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Логика взаимодействия для TestPopupContent.xaml
    /// </summary>
    public partial class TestPopupContent : CustomPopupBaseContent
    {
        public TestPopupContent()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (EditValue.Equals("abc"))
            {
                // Action is set before Execute so that the command receives it.
                CommandParameter.Action = "abc";
                Execute();
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (EditValue.Equals("def"))
            {
                CommandParameter.Action = "def";
                Execute();
            }
        }
    }
}
