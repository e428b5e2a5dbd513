using System.Windows;using System.Windows.Controls;using System.Windows.Data;using System.Windows.Documents;using System.Windows.Input;using System.Windows.Media;using System.Windows.Media.Imaging;using System.Windows.Navigation;using System.Windows.Shapes;using System.Collections.Generic;using System.Linq;using System.Timers;using RalnoRa.GC.Core.ViewModel;using RalnoRa.Entities;using System;using RalnoRa.GC.ViewModel;using System.Collections.ObjectModel;
namespace RalnoRa.GC.Views.Wizard
{
}
