/*
 * Password entry control whose SmartConnectPasswordValue editor starts with the given password;
 * the parameterless constructor starts it empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Логика взаимодействия для SmartConnectPassword.xaml
    /// </summary>
    public partial class SmartConnectPassword : UserControl
    {
        public SmartConnectPassword() : this("") { }
        public SmartConnectPassword(string password)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the XAML editor.
            SmartConnectPasswordValue.EditValue = password;
        }

    }
}
