/*
 * Window that shows a wait message while an update runs; the text is chosen from the current
 * thread culture's two-letter language code.
 */
using System;
using System.Threading;
using System.Windows;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CommandLineUpdateView.xaml
    /// </summary>
    public partial class CommandLineUpdateView : Window
    {
        public CommandLineUpdateView()
        {
            this.InitializeComponent();
            var message = "Please wait while update is performed"; ;
            // "pt" gives Portuguese and "es" gives Spanish; any other language keeps the English
            // default.
            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "pt") { message = "Por favor espere enquanto é feita a atualização"; }
            else if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "es") { message = "Por favor espere mientras se realiza la actualización"; }
            this.lblDescription.Content = message;
        }
    }
}
