using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel
    {
        partial void EditCurrentTerminal(CommandParameter obj)
        {
            Utils.Views.ShowEntityView<TerminalBE>(new TerminalViewModel(), IniFile.Terminal);
        }
    }
}
