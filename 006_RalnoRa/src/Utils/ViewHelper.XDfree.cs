using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils.Exceptions;

namespace RalnoRa.Utils
{
    public partial class ViewHelper
    {
        partial void GetXDfreeViewFactory(ref ViewFactory factory, ref Type viewModelType)
        {
            factory = Services.ViewFactoryService.GetService<XDfreeViewModel>();
            viewModelType = typeof(XDfreeViewModel);
        }
    }
}
