using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;

using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Entities.Entity;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The item list's price scheduling: its ribbon button, and the check that there are scheduled
    /// price updates to show. It waits with ItemPricesSchedulingViewModel (which opens its views
    /// through ViewHelper, after the document screens).
    /// </summary>
    public partial class ItemViewModel
    {
        partial void AddPricesSchedulingMenu(SplitMenuButton itemSchedules)
        {
            itemSchedules.Items.Add(this.CreateMenuButton("ItemPricesScheduling", Language.Translate(39727), new CommandParameter(typeof(ItemPricesSchedulingViewModel)), "16x16/money.png", "32x32/calendar.png  ", ShowView));
        }

        partial void CheckPricesScheduling(CommandParameter param, ref bool openView)
        {
            if (param.Parameter1.Equals(typeof(ItemPricesSchedulingViewModel)))
            {

                // Price scheduling opens only when at least one UpdatePricesTask is registered.
                if (MainWindowViewModel.AppTaskManager.GetCount(typeof(UpdatePricesTask)) == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(36822));
                    openView = false;
                }
            }
        }
    }
}
