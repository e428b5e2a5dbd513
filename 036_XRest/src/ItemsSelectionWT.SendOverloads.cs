/*
 * Sends a table's newly added order lines on. Each ENVIA overload fills in defaults and forwards
 * to the overload that takes a configuration argument, passing that argument as null.
 * ENVIA_CONFERE first checks that there are new lines and that the current employee number matches
 * a known employee. It then prints a check of those lines and sends on the current board.
 */
namespace XRest
{
  using System.Collections.Generic;
  using System.Linq;
  using RalnoRa.Data;
  using RalnoRa.Entities;
  using RalnoRa.Utils;
  using static RalnoRa.Utils.Localization;

  public partial class ItemsSelectionWT : BinContainer
  {
    public void ENVIA_CONFERE()
    {
      // A null controller or a count of zero both stop here with a message, so nothing is printed
      // or sent.
      if (this.documentController == null || this.documentController.CountNew <= 0)
      {
        MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(44451));
        return;
      }
      UserBE employee =
        GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
      if (employee == null)
      {
        MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(44452));
        return;
      }
      List<DocumentBodyBE> itemsCheck = this.documentController.NewList;

      // The check is printed before the send is started.
      XCPrintSystem.PrintItemCheck(employee, itemsCheck, GlobalVars.GlobalBoardNumber);

      // Passes a clone of the current database, with fromFCONTA and fromExternalDevice both false.
      this.ENVIA(Db.CurrentDatabase.Clone(), GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false,
        false, IniFile.Terminal, (DeliveryPrintBE)null);
    }

    /// <summary>
    /// Sends the lines an outside caller (a waiter handheld, a prepaid card top-up) left in this
    /// terminal's pending table to the table: no screen is driven and errors are thrown back.
    /// </summary>
    public void ENVIA(DbUniversal dbContext, int boardNumber, int employeeNumber)
    {
      // Unlike the screen path, fromExternalDevice is true here.
      this.ENVIA(dbContext, boardNumber, employeeNumber, false, true, IniFile.Terminal, (XConfigBE)null, (DeliveryPrintBE)null);
    }

    public void ENVIA(DbUniversal dbContext, int boardNumber, int employeeNumber, bool fromFCONTA,
      bool fromExternalDevice, int terminal,
      DeliveryPrintBE deliveryPrint = null)
    {
      this.ENVIA(dbContext, boardNumber, employeeNumber, fromFCONTA, fromExternalDevice, terminal, (XConfigBE)null, deliveryPrint);
    }
  }
}
