/*
 * Shows an OK/Cancel form with twenty printer check boxes and uses it to edit the twenty boolean
 * printer flags of one ItemBE. The constructor stores the item and checks the current employee's
 * permission. It then runs Initialize, MyBuild, WireEvents and LoadItem in that order, so the
 * check boxes exist before anything reads or writes them. LoadItem copies the item's flags into
 * the boxes. OK copies the box states back onto CurrentItem, sets Response to Ok and destroys the
 * form. Exit sets Cancel and destroys the form without writing to the item.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Autofac;
using RalnoRa;
using System.Linq;
using RalnoRa.Entities;
using XRest;

namespace XRest
{
  public class ItemQuickEditPrintersUI : CommonFormUI
  {
    /// <summary>
    /// Each field pairs by its number with ItemBE.PrinterN and with GlobalXConfigBE.PrinterN for
    /// its label; fields 1–5, 6–10, 11–15 and 16–20 fill four columns in that order.
    /// </summary>
    private CheckButton printer1;
    private CheckButton printer2;
    private CheckButton printer3;
    private CheckButton printer4;
    private CheckButton printer5;
    private CheckButton printer6;
    private CheckButton printer7;
    private CheckButton printer8;
    private CheckButton printer9;
    private CheckButton printer10;
    private CheckButton printer11;
    private CheckButton printer12;
    private CheckButton printer13;
    private CheckButton printer14;
    private CheckButton printer15;
    private CheckButton printer16;
    private CheckButton printer17;
    private CheckButton printer18;
    private CheckButton printer19;
    private CheckButton printer20;

    /// <summary>
    /// The item being edited; a caller reads the edited flags from here once Response is Ok,
    /// because the OK handler writes nothing else.
    /// </summary>
    public ItemBE CurrentItem { get; set; }

    /// <summary>
    /// The base call sizes the form at 550 by 400 and takes its title from translation entry 4163.
    /// </summary>
    public ItemQuickEditPrintersUI(Window parent, ItemBE item) : 
      base(parent, 550, 400, nameof (ItemQuickEditPrintersUI), Language.Translate(4163))
    {
      this.CurrentItem = item;
      // If the current employee number matches no entry in the global list, userBe is null and the
      // OK button stays enabled; only a found user who lacks the permission gets a disabled OK
      // button.
      UserBE userBe = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
      if (userBe != null && !userBe.CheckActionPermission("xdpos_config_tables_items"))
        this.FormButtonOK.Sensitive = false;
      // MyBuild must run before WireEvents' handler fires and before LoadItem, because both
      // dereference the check box fields that only MyBuild assigns.
      this.Initialize(CommonFormUI.FormType.OkCancelForm, true);
      this.MyBuild();
      this.WireEvents();
      this.LoadItem();
    }

    /// <summary>
    /// Builds one horizontal row of four vertical columns holding five check boxes each, labelled
    /// from the global configuration.
    /// </summary>
    public void MyBuild()
    {
      HBox hbox1 = new HBox(false, 0);
      VBox vbox1 = new VBox(false, 0);
      VBox vbox2 = new VBox(false, 0);
      VBox vbox3 = new VBox(false, 0);
      VBox vbox4 = new VBox(false, 0);

      // When the configured name is null or empty, the label is translation 510 with the printer
      // number appended directly; for example, an empty Printer3 gives that text followed by "3",
      // with no space added.
      this.printer1 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer1) ? Language.Translate(510) + "1" : GlobalVars.GlobalXConfigBE.Printer1, -1, true, false);
      this.printer2 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer2) ? Language.Translate(510) + "2" : GlobalVars.GlobalXConfigBE.Printer2, -1, true, false);
      this.printer3 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer3) ? Language.Translate(510) + "3" : GlobalVars.GlobalXConfigBE.Printer3, -1, true, false);
      this.printer4 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer4) ? Language.Translate(510) + "4" : GlobalVars.GlobalXConfigBE.Printer4, -1, true, false);
      this.printer5 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer5) ? Language.Translate(510) + "5" : GlobalVars.GlobalXConfigBE.Printer5, -1, true, false);

      this.printer6 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer6) ? Language.Translate(510) + "6" : GlobalVars.GlobalXConfigBE.Printer6, -1, true, false);
      this.printer7 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer7) ? Language.Translate(510) + "7" : GlobalVars.GlobalXConfigBE.Printer7, -1, true, false);
      this.printer8 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer8) ? Language.Translate(510) + "8" : GlobalVars.GlobalXConfigBE.Printer8, -1, true, false);
      this.printer9 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer9) ? Language.Translate(510) + "9" : GlobalVars.GlobalXConfigBE.Printer9, -1, true, false);
      this.printer10 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer10) ? Language.Translate(510) + "10" : GlobalVars.GlobalXConfigBE.Printer10, -1, true, false);

      this.printer11 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer11) ? Language.Translate(510) + "11" : GlobalVars.GlobalXConfigBE.Printer11, -1, true, false);
      this.printer12 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer12) ? Language.Translate(510) + "12" : GlobalVars.GlobalXConfigBE.Printer12, -1, true, false);
      this.printer13 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer13) ? Language.Translate(510) + "13" : GlobalVars.GlobalXConfigBE.Printer13, -1, true, false);
      this.printer14 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer14) ? Language.Translate(510) + "14" : GlobalVars.GlobalXConfigBE.Printer14, -1, true, false);
      this.printer15 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer15) ? Language.Translate(510) + "15" : GlobalVars.GlobalXConfigBE.Printer15, -1, true, false);

      this.printer16 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer16) ? Language.Translate(510) + "16" : GlobalVars.GlobalXConfigBE.Printer16, -1, true, false);
      this.printer17 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer17) ? Language.Translate(510) + "17" : GlobalVars.GlobalXConfigBE.Printer17, -1, true, false);
      this.printer18 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer18) ? Language.Translate(510) + "18" : GlobalVars.GlobalXConfigBE.Printer18, -1, true, false);
      this.printer19 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer19) ? Language.Translate(510) + "19" : GlobalVars.GlobalXConfigBE.Printer19, -1, true, false);
      this.printer20 = this.GetNewCheckBox(string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer20) ? Language.Translate(510) + "20" : GlobalVars.GlobalXConfigBE.Printer20, -1, true, false);

      // The boxes are packed with expand and fill off and 6 pixels of padding, so each keeps its
      // natural height and they stack from the top of the column.
      vbox1.PackStart((Widget)this.printer1, false, false, 6U);
      vbox1.PackStart((Widget)this.printer2, false, false, 6U);
      vbox1.PackStart((Widget)this.printer3, false, false, 6U);
      vbox1.PackStart((Widget)this.printer4, false, false, 6U);
      vbox1.PackStart((Widget)this.printer5, false, false, 6U);

      vbox2.PackStart((Widget)this.printer6, false, false, 6U);
      vbox2.PackStart((Widget)this.printer7, false, false, 6U);
      vbox2.PackStart((Widget)this.printer8, false, false, 6U);
      vbox2.PackStart((Widget)this.printer9, false, false, 6U);
      vbox2.PackStart((Widget)this.printer10, false, false, 6U);

      vbox3.PackStart((Widget)this.printer11, false, false, 6U);
      vbox3.PackStart((Widget)this.printer12, false, false, 6U);
      vbox3.PackStart((Widget)this.printer13, false, false, 6U);
      vbox3.PackStart((Widget)this.printer14, false, false, 6U);
      vbox3.PackStart((Widget)this.printer15, false, false, 6U);

      vbox4.PackStart((Widget)this.printer16, false, false, 6U);
      vbox4.PackStart((Widget)this.printer17, false, false, 6U);
      vbox4.PackStart((Widget)this.printer18, false, false, 6U);
      vbox4.PackStart((Widget)this.printer19, false, false, 6U);
      vbox4.PackStart((Widget)this.printer20, false, false, 6U);

      // The columns are packed with expand and fill on, so they share the row's width evenly, each
      // with 6 pixels of padding.
      hbox1.PackStart((Widget)vbox1, true, true, 6U);
      hbox1.PackStart((Widget)vbox2, true, true, 6U);
      hbox1.PackStart((Widget)vbox3, true, true, 6U);
      hbox1.PackStart((Widget)vbox4, true, true, 6U);

      // Content comes from the base class; the row expands to take the form's free space.
      this.Content.PackStart((Widget)hbox1, true, true, 6U);
    }

    public void WireEvents()
    {
      // Response is set to Ok before the flags are copied and the form is destroyed, so it reads
      // Ok only when this handler has run.
      this.FormButtonOK.Clicked += (XDctrButtonWT.XDctrButtonClickedEventHandler) (button =>
      {
        this.Response = MessageDG.MessageResponse.Ok;
        // Each flag is overwritten from its box whether or not the user changed it, so the item
        // ends up matching all twenty boxes exactly.
        this.CurrentItem.Printer1 = this.printer1.Active;
        this.CurrentItem.Printer2 = this.printer2.Active;
        this.CurrentItem.Printer3 = this.printer3.Active;
        this.CurrentItem.Printer4 = this.printer4.Active;
        this.CurrentItem.Printer5 = this.printer5.Active;
        this.CurrentItem.Printer6 = this.printer6.Active;
        this.CurrentItem.Printer7 = this.printer7.Active;
        this.CurrentItem.Printer8 = this.printer8.Active;
        this.CurrentItem.Printer9 = this.printer9.Active;
        this.CurrentItem.Printer10 = this.printer10.Active;
        this.CurrentItem.Printer11 = this.printer11.Active;
        this.CurrentItem.Printer12 = this.printer12.Active;
        this.CurrentItem.Printer13 = this.printer13.Active;
        this.CurrentItem.Printer14 = this.printer14.Active;
        this.CurrentItem.Printer15 = this.printer15.Active;
        this.CurrentItem.Printer16 = this.printer16.Active;
        this.CurrentItem.Printer17 = this.printer17.Active;
        this.CurrentItem.Printer18 = this.printer18.Active;
        this.CurrentItem.Printer19 = this.printer19.Active;
        this.CurrentItem.Printer20 = this.printer20.Active;
        // Destroy comes last because the check boxes are read above; running it first would tear
        // down the widgets before their states were copied.
        this.Destroy();
      });
      // Cancel leaves CurrentItem untouched, since the flags were only read into the boxes and are
      // written back only by the OK handler.
      this.FormButtonExit.Clicked += (XDctrButtonWT.XDctrButtonClickedEventHandler) (button =>
      {
        this.Response = MessageDG.MessageResponse.Cancel;
        this.Destroy();
      });
    }

    /// <summary>
    /// Copies each ItemBE.PrinterN flag into the matching box, one way only. A null item given to
    /// the constructor makes the first line throw NullReferenceException.
    /// </summary>
    public void LoadItem()
    {
      this.printer1.Active = this.CurrentItem.Printer1;
      this.printer2.Active = this.CurrentItem.Printer2;
      this.printer3.Active = this.CurrentItem.Printer3;
      this.printer4.Active = this.CurrentItem.Printer4;
      this.printer5.Active = this.CurrentItem.Printer5;
      this.printer6.Active = this.CurrentItem.Printer6;
      this.printer7.Active = this.CurrentItem.Printer7;
      this.printer8.Active = this.CurrentItem.Printer8;
      this.printer9.Active = this.CurrentItem.Printer9;
      this.printer10.Active = this.CurrentItem.Printer10;
      this.printer11.Active = this.CurrentItem.Printer11;
      this.printer12.Active = this.CurrentItem.Printer12;
      this.printer13.Active = this.CurrentItem.Printer13;
      this.printer14.Active = this.CurrentItem.Printer14;
      this.printer15.Active = this.CurrentItem.Printer15;
      this.printer16.Active = this.CurrentItem.Printer16;
      this.printer17.Active = this.CurrentItem.Printer17;
      this.printer18.Active = this.CurrentItem.Printer18;
      this.printer19.Active = this.CurrentItem.Printer19;
      // After this runs, toggling a box changes only the widget; the item changes only if OK is
      // clicked.
      this.printer20.Active = this.CurrentItem.Printer20;
    }
  }
}
