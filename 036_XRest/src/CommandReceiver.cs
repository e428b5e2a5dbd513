/*
 * Turns a string that was scanned or typed at a GTK point-of-sale window into the action it
 * matches: a function command, a barcode mask, an employee login, a table, an item found by scale
 * ticket, PLU or barcode, a customer, or a quantity code. ProcessStringCode is the entry point. It
 * tries VerifyFunctions first, then optional digit filtering and the barcode masks
 * (ApplyBarcodeMasks, then UseMaskTypeFunction), then SearchEmployee. Depending on the terminal
 * configuration it then either opens a table or falls through to ProcessOtherFunctions, which
 * tries barcode, PLU, customer and an X-prefixed quantity in that order. The item searches talk to
 * the sale through shared GlobalVars price and quantity, which must be set before ITEM_N is
 * called. Several UI calls are posted to the GTK main loop with Application.Invoke.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Scales;
using RalnoRa.Framework;

namespace XRest
{
   public class CommandReceiver
   {
      /// <summary>
      /// Static, so it is shared by every CommandReceiver; each constructor call appends the four
      /// codes again.
      /// </summary>
      public static List<string> ParameterExceptionList { get; set; } = new List<string>();
      private readonly MainWindow mainWindow;

      /// <summary>
      /// Lazily built cache of function names; it is filled on first access and not rebuilt, so
      /// later changes to GlobalVars.GlobalListFunctions are not seen through ListFunctions.
      /// </summary>
      private List<string> _listFunctions = null;
      public List<string> ListFunctions
      {
         get
         {
            if (_listFunctions == null)
            {
               _listFunctions = GlobalVars.GlobalListFunctions
                  .Select(a => a.Content)
                  .ToList();

               // Sorted with the default string comparer; the only use in this class is Contains,
               // which does not depend on the order.
               _listFunctions.Sort();
            }
            return _listFunctions;
         }
      }

      public CommandReceiver(MainWindow mainWindow)
      {
         this.mainWindow = mainWindow;
         ParameterExceptionList.Add("PCONSUMO");
         ParameterExceptionList.Add("APAGAT");
         ParameterExceptionList.Add("DOCTYPE");
         ParameterExceptionList.Add("PRECO");
      }

      /// <summary>
      /// PLU is tried first, and SearchPLU also handles scale tickets, so a code that parses as a
      /// ticket never reaches SearchBarcode; returns true if either search handled the code.
      /// </summary>
      public bool SearchItem(string barcodeString)
      {
         if (SearchPLU(barcodeString))
            return true;
         if (SearchBarcode(barcodeString))
            return true;
         return false;
      }

      /// <summary>
      /// Procura o Employee em GlobalVars.GlobalListEmployee e executa o seu login. Caso o procedimento corra de forma satisfatória devolve 1, caso contrario devolve 2 ou 3 correspondente o erro.
      /// </summary>
      /// <returns>0 - Não encontrou o Employee selecionado/1 - 'Login' Feito com sucesso/2 - Necessita de número do colaborador/3 - Necessita de posto de venda/4 - Funcionário Inactivo/5 - Erro.</returns>

      public int SearchEmployee(string str, bool fiendByKeyId = false)
      {
         // The branches are exclusive: if any employee has a SalesKeyId, only the hashed lookup
         // runs and a miss leaves 0 rather than 2 or 3. Otherwise an "EMPR-" code is looked up by
         // Id, then a plain Id when fiendByKeyId is set, and only after those are the
         // missing-employee (2) and missing-board (3) checks made. A null str throws inside the
         // try and returns 5.
         try
         {
            int value = 0; // case 0 basic search
            // Quote, accent and underscore characters become '-', so "EMPR'12" and "EMPR_12" both
            // read as "EMPR-12" for the prefix test and the split below.
            string str_tmp = str.Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");

            if (GlobalVars.GlobalListEmployee.Exists(e => !String.IsNullOrEmpty(e.SalesKeyId)))
            {
               // The MD5 hash is taken of the raw str, not of str_tmp, so the separator
               // normalization does not affect this match.
               var empusr = GlobalVars.GlobalListEmployee.Find(e => e.SalesKeyId == RalnoRa.Utils.Hash.GetHash(str, RalnoRa.Utils.Hash.HashType.MD5));
               if (empusr != null)
               {
                  value = 1;
                  // The login runs later on the GTK main thread, but value is already 1, so the
                  // caller sees success before the login happens.
                  Application.Invoke((_, b) =>
                  {
                     // Fixed users go through EMPRF_N and others through EMPR_N; both pass false,
                     // unlike the EMPR- and key-id paths below, which pass true.
                     if (empusr.FixedUser)
                     {
                        mainWindow.itemsSelectionWT.EMPRF_N(empusr.Id.ToString(), false);
                     }
                     else
                     {
                        mainWindow.itemsSelectionWT.EMPR_N(empusr.Id.ToString(), false);
                     }
                  });
               }
            }
            else if (str_tmp.Length > 5 && str_tmp.Substring(0, 5).ToUpper().Equals("EMPR-"))
            {
               // Length > 5 guarantees at least one character after "EMPR-", so splicedTmp[1]
               // exists; for "EMPR-12-3" only "12" is used as the Id.
               String[] splicedTmp = str_tmp.Split(new char[] { '-' });
               if (GlobalVars.GlobalListEmployee.Find(c => c.Id.ToString() == splicedTmp[1]) == null)
               {
                  // Code 4 is returned here when no employee has the given Id.
                  value = 4;
               }
               else
               {
                  value = 1;
                  Application.Invoke((_, b) => mainWindow.itemsSelectionWT.EMPR_N(splicedTmp[1], true));
               }
            }
            else if (fiendByKeyId && GlobalVars.GlobalListEmployee.Exists(e => e.Id.ToString() == str))
            {
               // Exists has already proved a match, so this Find only fetches that employee.
               var empusr = GlobalVars.GlobalListEmployee.Find(e => e.Id.ToString() == str);
               if (empusr != null)
               {
                  value = 1;
                  Application.Invoke((_, b) => mainWindow.itemsSelectionWT.EMPR_N(empusr.Id.ToString(), true));
               }
            }
            else if (mainWindow.GetCurrentEmployeeNumber() == 0)
            {
               // Reached only when none of the login branches applied: 2 means no current
               // employee, 3 (below) means no current board.
               value = 2;
            }
            else if (mainWindow.GetCurrentBoardNumber() == 0)
            {
               value = 3;
            }

            return value;
         }
         catch (Exception e)
         {
            // Any exception is logged and reported as code 5, which ProcessStringCode's
            // DirectBarcode switch ignores.
            Log.Write(e);
            return 5;
         }
      }

      /// <summary>
      /// Verifica se str é uma funçao existente
      /// </summary>
      /// <param name="str">Função existente em glocalvars</param>
      /// <returns>Retorna false caso não seja a função selecionada;</returns>

      private bool VerifyFunctions(string str)
      {
         // Lookup order is built-in functions, then InjectedFunctions, then InjectedAPIFunctions,
         // and the first match wins. Each match is password-checked before it runs. True means the
         // string was consumed as a function, even if the function then refused to run; false lets
         // the caller treat the string as a code.
         string parameter = "";
         // GetFunctionName splits "NAME_param" into a name and a parameter, e.g. "MESA_12" gives
         // "MESA_N" with parameter "12".
         string str2 = GetFunctionName(str.ToUpper(), out parameter);

         // The list holds the Portuguese function names, so the parsed name is converted with
         // PTFunction before the lookup.
         if (ListFunctions.Contains(Localization.PTFunction(str2)))
         {
            if (!ValidatePassword(str2))
               return false;

            if (str2 == "APAGA")
            {
               // If the current employee is not in the list, currentEmployee is null and the
               // Admin/Manager check is skipped.
               var currentEmployee = GlobalVars.GlobalListEmployee.Find(x => x.Id == GlobalVars.GlobalEmployeeNumber);
               if (currentEmployee != null && !Function.ValidatePermission(currentEmployee, RalnoRa.Utils.Permission.Admin) && !Function.ValidatePermission(currentEmployee, RalnoRa.Utils.Permission.Manager))
               {
                  MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                  return false;
               }
            
               // The typed code is searched in three steps: the KeyId of the window's item list,
               // then an exact barcode in the global list, then the first 7 characters of a
               // barcode in the window's list.
               var itemBarcode = CommandReceiver.ShowRequestWindow(this.mainWindow, Language.Translate(44522), 20);
               if (itemBarcode.Trim().Length > 0)
               {
                  var item = mainWindow.GetListItemBE().FirstOrDefault(l => l.KeyId.ToUpper().Trim() == itemBarcode.ToUpper().Trim());

                  if (item == null)
                     item = GlobalVars.GlobalListItemBE.Where(i => i.Barcode != null && i.Barcode.ToUpper().Equals(itemBarcode.ToUpper())).FirstOrDefault();

                  // Length >= 7 keeps itemBarcode.Substring(0, 7) from throwing; the seven spaces
                  // pad short or null barcodes for the same reason. Example: typed "5601234999"
                  // matches a stored barcode "5601234000".
                  if (item == null && itemBarcode.Length >= 7)
                     item = mainWindow.GetListItemBE().Where(t => (t.Barcode + "       ").Substring(0, 7).ToUpper() ==
                                      itemBarcode.Substring(0, 7).ToUpper()).FirstOrDefault();

                  if (item != null)
                  {
                     // The item must already be a line in the current document; only the first
                     // line with that ItemKeyId is removed.
                     var itemInDocument = ItemsSelectionWT.GetInstance().dataGridListView.DocumentList.Find(a => a.ItemKeyId == item.KeyId);

                     if (itemInDocument != null)
                        ItemsSelectionWT.GetInstance().APAGA(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, itemInDocument, null);
                     else
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44523));
                  }
                  else
                  {
                     MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44524));
                  }
               }
               str = "";
               // APAGA returns true in every case past the permission check, including an empty
               // entry or an item not found, so the text is never reprocessed as a barcode.
               return true;
            }

            // Every other built-in function is dispatched exactly like a keyboard button press,
            // with its name and parsed parameter.
            KeyboardFunctionStruct keyboardFunction = new KeyboardFunctionStruct();
            keyboardFunction.Parameter = parameter;
            keyboardFunction.Function = str2;

            ItemsSelectionWT.GetInstance().ButtonClicked(keyboardFunction, EventArgs.Empty);
            str = "";
            return true;
         }

         if (mainWindow.InjectedFunctions != null)
         {
            foreach (var item in mainWindow.InjectedFunctions)
            {
               // Names are compared case-insensitively. A function that can be loaded but not
               // executed shows its own message and still returns true.
               if (str2.Equals(item.Value.GetFunctionName(), StringComparison.InvariantCultureIgnoreCase) &&
                   item.Value.GetFunctionProperties().CanBeLoaded())
               {
                  if (!ValidatePassword(str2))
                     return false;
                  if (item.Value.GetFunctionProperties().CanExecute())
                     item.Value.ExecuteFunction(ItemsSelectionWT.GetInstance(), parameter);
                  else
                     RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.INFO, "XD", item.Value.GetFunctionProperties().UnableToExecuteMessage);
                  return true;
               }
            }
         }

         if (mainWindow.InjectedAPIFunctions != null)
         {
            foreach (var extendable in mainWindow.InjectedAPIFunctions)
            {
               try
               {
                  // Ordinal comparison against str2, which comes from uppercased input, so only an
                  // upper-case CommandKey can match.
                  if (str2.Equals(extendable.Value.CommandKey) &&
                     extendable.Value.CanBeLoaded)
                  {
                     if (!ValidatePassword(str2))
                        return false;
                     if (extendable.Value.ExecuteCommand.CanExecute(new CommandParameter(parameter)))
                        extendable.Value.ExecuteCommand.Execute(new CommandParameter(parameter));
                     else
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.INFO, Constant.ApplicationName, "Unable to execute function");
                     return true;
                  }
               }
               catch (Exception e)
               {
                  Log.Write("Error scanning a common function");
                  Log.Write(e);
               }
            }
         }

         return false;
      }

      /// <summary>
      /// A function without an entry in the password dictionary, or a null dictionary, or a blank
      /// password, runs freely; otherwise the PasswordUI dialog must return Accept.
      /// </summary>
      private bool ValidatePassword(string functionString)
      {
         string password = "";
         GlobalVars.GlobalDicFunctionPasswords?.TryGetValue(functionString, out password);
         if (string.IsNullOrWhiteSpace(password))
            return true;
         PasswordUI window = new PasswordUI(mainWindow, password);
         return window.Run() == (int)ResponseType.Accept;
      }

      /// <summary>
      /// Quote, accent and '?' characters are normalized to '_' and the string is split on '_'.
      /// "SCRIPT_x" becomes "SCRIPT" with the script path as parameter. A three-part PCONSUMO_N
      /// code keeps its third part as the parameter. A first part that translates to PCONSUMO keeps
      /// its second part as the parameter. A numeric second part gives "NAME_N", e.g. "MESA_12_3"
      /// gives "MESA_N" with "12". A string matching none of these comes back normalized with an
      /// empty parameter.
      /// </summary>
      private string GetFunctionName(string str, out string parameter)
      {
         parameter = String.Empty;
         int arrayCount = 0;
         str = str.Replace("'", "_").Replace("´", "_").Replace("`", "_").Replace("?", "_");
         if (str.Contains("_"))
         {
            String[] sptdCodeBarString = str.Split(new char[] { '_' });
            if (sptdCodeBarString.Length > 1)
            {
               if (sptdCodeBarString[0].ToUpper().Equals("SCRIPT"))
               {
                  str = "SCRIPT";
                  parameter = Constant.PathScripts + sptdCodeBarString[1];
               }
               else if ("PCONSUMO_N".Equals(sptdCodeBarString[0] + "_" + Localization.PTFunction(sptdCodeBarString[1]).ToUpper()) && sptdCodeBarString.Length == 3)
               {
                  str = sptdCodeBarString[0] + "_N";
                  parameter = sptdCodeBarString[2].ToString();
               }
               else if ("PCONSUMO".Equals(Localization.PTFunction(sptdCodeBarString[0].ToUpper())))
               {
                  str = sptdCodeBarString[0];
                  parameter = sptdCodeBarString[1].ToString();
               }
               else if (Int32.TryParse(sptdCodeBarString[1], out arrayCount))
               {
                  str = sptdCodeBarString[0] + "_N";
                  parameter = arrayCount.ToString();
               }
            }
            else
            {
               return "null";
            }
         }
         return str;
      }

      private void OpenTable(string str)
      {
         ItemsSelectionWT.GetInstance().MESA_N(str);
      }

      /// <summary>
      /// Procura LU/PLU em GlobalVars.GlobalListItemsBE;
      /// </summary>
      /// <returns>Retorna true se encontrar a LU/PLU pretendida, false caso não a encontre ou o procedimento corra mal</returns>

      private bool SearchPLU(string str)
      {
         // A string that parses as a scale ticket is handled as a whole ticket. Otherwise the
         // string is matched case-insensitively and trimmed against item KeyIds. Returns false
         // when nothing matches or on any exception; if two items share a KeyId, SingleOrDefault
         // throws and the catch returns false.
         try
         {
            var returned = true;

            // When parsing succeeds but yields no ticket, control falls through to the plain PLU
            // lookup below.
            var funcResult = new RalnoRa.Scales.GenericScaleManager().ParseBarcode(str);
            if (funcResult.Success)
            {
               ScaleTicket ticket = funcResult.ResponseData;

               ItemBE item = null;
               if (ticket != null)
               {
                  // A ticket already marked processed, or already seen in this session, needs
                  // confirmation. Answering No returns true, so the code is consumed without
                  // adding anything.
                  if (ticket.Processed || MainWindow.GlobalListScaleTickets.Contains(ticket.Guid))
                  {
                     if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(44525)) == MessageDG.MessageResponse.No)
                     {
                        //scale ticket already processed
                        return true;
                     }
                  }

                  // Each ticket line temporarily sets the global quantity and price to its own
                  // weight and price. The finally block restores both even if ITEM_N throws, so
                  // later scans keep the quantity and price that were in effect before.
                  var oldQuantity = GlobalVars.GlobalQuantity;
                  var oldPrice = GlobalVars.GetGlobalPrice(out _);
                  try
                  {
                     foreach (ScaleTicketDetail detail in ticket.Details)
                     {
                        if (detail.Plu > 0)
                        {
                           // If no item has the detail's PLU, item is null and item.KeyId throws.
                           // The lines already added stay, the globals are restored, the Guid is
                           // not recorded, and the outer catch returns false.
                           item = GlobalVars.GlobalListItemBE.Find(o => o.PLU == detail.Plu);
                           GlobalVars.GlobalQuantity = (double)detail.Weight;
                           GlobalVars.SetGlobalPrice(detail.Price, false);
                           ItemsSelectionWT.GetInstance().ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(),
                                                                 item.KeyId, mainWindow, item.Description, null, true);
                        }
                     }
                  }
                  finally
                  {
                     GlobalVars.GlobalQuantity = oldQuantity;
                     GlobalVars.SetGlobalPrice(oldPrice, false);
                  }

                  // Recording the Guid makes a second scan of the same ticket ask for
                  // confirmation.
                  MainWindow.GlobalListScaleTickets.Add(ticket.Guid);

                  //all done in the first foreach, return
                  return true; 
               }
            }

            // PLU handling
            var pluItem = mainWindow.GetListItemBE().SingleOrDefault(l => l.KeyId.ToUpper().Trim() == str.ToUpper().Trim());
            // ITEM_N is called directly here, unlike the barcode path, which posts it through
            // Application.Invoke.
            if (pluItem != null)
            {
               ItemsSelectionWT.GetInstance().ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), pluItem.KeyId, mainWindow);
            }
            else
            {
               returned = false;
            }

            return returned;
         }
         catch (Exception e)
         {
            Log.Write(e);
            return false;
         }
      }

      /// <summary>
      /// Procura
      /// </summary>

      private bool SearchBarcode(string str)
      {
         // The barcode record decides the path. Type 1 embeds a price, type 2 a weight, and type 3
         // a total value that becomes a quantity. Type 0 is a plain code with an optional pack
         // quantity. If none of these match, the attribute mask manager is tried. Price and
         // quantity are written to the globals and the window before ITEM_N is posted. Returns
         // true whenever a barcode record was found, and false on any exception.
         try
         {
            bool returned = true;

            var barcodeString = str.ToUpper();
            // GetTempBarcode finds only type 0 (exact) or type 1 (prefix) records; tmp is the
            // uppercased code with separators turned into '-'.
            var (tempBarcode, tmp) = GetTempBarcode(barcodeString);

            if (tempBarcode != null && tempBarcode.BarcodeType == 1)
            {
               String str_tmp;
               // Substring returns exactly ValueChars characters, so the loop always appends
               // exactly one "0". Example: VBarcodeChars 7, ValueChars 5, VDecimalPosition 3 and
               // tmp "2012345006509" give "00650", then "006500", then "006" + separator + "500",
               // which is 6.5.
               str_tmp = tmp.Substring(IniFile.VBarcodeChars, IniFile.ValueChars);
               for (; str_tmp.Length - IniFile.ValueChars <= 0; str_tmp += "0") ;
               str_tmp = str_tmp.Substring(0, IniFile.VDecimalPosition) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString()
                              + str_tmp.Substring(IniFile.VDecimalPosition);
               decimal value;

               if (StringUtils.TryGetDecimal(str_tmp, out value))
               {
                  var itemPrice = value;
                  // A non-zero happy-hour price replaces the price read from the barcode.
                  var happyHourPrice = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId);
                  if (happyHourPrice != (decimal)0.00)
                  {
                     itemPrice = happyHourPrice;
                  }
                  GlobalVars.SetGlobalPrice(itemPrice, false);
               }

               // A pack quantity above 1 multiplies the current quantity, e.g. global quantity 2
               // with barcode quantity 6 gives 12.
               if (tempBarcode.Quantity > Decimal.One)
               {
                  mainWindow.SetQuantity((double)(GlobalVars.GlobalQuantity * (double)tempBarcode.Quantity));
               }
            }
            else
            {
               // A type 0 record skips the weight and value searches and goes straight to the item
               // step.
               if (tempBarcode == null || tempBarcode.BarcodeType != 0)
               {
                  // Prefix match over WBarcodeChars; the seven-space padding keeps Substring from
                  // throwing on short stored barcodes. A scanned code shorter than WBarcodeChars
                  // makes tmp.Substring throw, and the catch returns false.
                  tempBarcode = GlobalVars.GlobalListItemBarcodeBE.Find(o =>
                                               (o.Barcode.ToUpper() + "       ").Substring(0, IniFile.WBarcodeChars) == tmp.Substring(0, IniFile.WBarcodeChars) &&
                                                 o.BarcodeType == 2);

                  if (tempBarcode != null)
                  {
                     // Unless the record says to use the item price, the barcode's own RetailPrice
                     // is set first.
                     if (!tempBarcode.UseItemPrice)
                     {
                        GlobalVars.SetGlobalPrice(tempBarcode.RetailPrice, false);
                     }

                     String str_tmp;
                     // Same extraction as the price case. Example: WeightChars 5, WDecimalPosition
                     // 2 and digits "01250" give "012500", then "01" + separator + "2500", which
                     // is 1.25; with global quantity 1 the quantity becomes 1.25.
                     str_tmp = tmp.Substring(IniFile.WBarcodeChars, IniFile.WeightChars);
                     for (; str_tmp.Length - IniFile.WeightChars <= 0; str_tmp += "0") ;
                     str_tmp = str_tmp.Substring(0, IniFile.WDecimalPosition) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString()
                                          + str_tmp.Substring(IniFile.WDecimalPosition);
                     if (StringUtils.TryGetDecimal(str_tmp, out decimal value))
                     {
                        mainWindow.SetQuantity(GlobalVars.GlobalQuantity * StringUtils.StringToDouble(value));
                     }

                     // Only when no price is set (zero) and the flag from GetGlobalPrice is false
                     // does the happy-hour price fill the gap.
                     if (Math.Round(GlobalVars.GetGlobalPrice(out var price), 8) == 0 && !price)
                     {
                        decimal Price = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId);
                        if (Price != (decimal)0.00)
                        {
                           GlobalVars.SetGlobalPrice(Price, false);
                        }
                     }
                  }
                  else
                  {
                     // Type 3 records are tried only when no type 2 prefix matched.
                     tempBarcode = GlobalVars.GlobalListItemBarcodeBE.Find(o => (o.Barcode.ToUpper() + "       ").Substring(0, IniFile.TVBarcodeChars) ==
                                                    tmp.Substring(0, IniFile.TVBarcodeChars) && o.BarcodeType == 3);
                     if (tempBarcode != null)
                     {
                        String str_tmp;
                        str_tmp = tmp.Substring(IniFile.TVBarcodeChars, IniFile.TValueChars);
                        for (; str_tmp.Length - IniFile.TValueChars <= 0; str_tmp += "0") ;
                        str_tmp = str_tmp.Substring(0, IniFile.TVDecimalPosition) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator.ToString()
                                        + str_tmp.Substring(IniFile.TVDecimalPosition);

                        // A failed parse or a negative value clears tempBarcode, which sends the
                        // code to the mask manager below.
                        if (StringUtils.TryGetDecimal(str_tmp, out decimal value) && value >= Decimal.Zero)
                        {
                           var itemPrice = tempBarcode.RetailPrice;
                           var happyHourPrice = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId);
                           if (happyHourPrice != (decimal)0.00)
                           {
                              itemPrice = happyHourPrice;
                           }

                           // With no barcode price and no happy-hour price, the item's price for
                           // the current GlobalPriceRange is used; ranges other than 2 to 5 use
                           // RetailPrice1.
                           if (itemPrice == 0)
                           {
                              ItemBE itmbe = null;
                              if (GlobalVars.GlobalDictionaryItems.ContainsKey(tempBarcode.ItemKeyId.ToUpper()))
                              {
                                 itmbe = GlobalVars.GlobalDictionaryItems[tempBarcode.ItemKeyId.ToUpper()];
                              }

                              if (itmbe != null)
                              {
                                 switch (GlobalVars.GlobalPriceRange)
                                 {
                                    case 2:
                                       itemPrice = itmbe.RetailPrice2;
                                       break;
                                    case 3:
                                       itemPrice = itmbe.RetailPrice3;
                                       break;
                                    case 4:
                                       itemPrice = itmbe.RetailPrice4;
                                       break;
                                    case 5:
                                       itemPrice = itmbe.RetailPrice5;
                                       break;
                                    default:
                                       itemPrice = itmbe.RetailPrice1;
                                       break;
                                 }
                              }
                           }

                           // The quantity is the value divided by the unit price, rounded to 3
                           // decimals: value 6.50 at 2.60 gives 2.5. With no price at all the
                           // value itself becomes the price for quantity 1. A quantity that rounds
                           // to 0, e.g. 0.0004 at 2.60, clears tempBarcode.
                           decimal qty = Decimal.Zero;
                           if (itemPrice > decimal.Zero)
                           {
                              qty = Math.Round(value / itemPrice, 3);
                           }
                           else
                           {
                              qty = Decimal.One;
                              itemPrice = value;
                           }

                           if (qty > Decimal.Zero)
                           {
                              GlobalVars.SetGlobalPrice(itemPrice, false);
                              mainWindow.SetQuantity(StringUtils.StringToDouble(qty));
                           }
                           else
                           {
                              tempBarcode = null;
                           }
                        }
                        else
                        {
                           tempBarcode = null;
                        }
                     }
                  }
               }
            }

            // Last attempt: the attribute mask manager parses tmp into a barcode record, or leaves
            // tempBarcode null.
            if (tempBarcode == null)
            {
               tempBarcode = GlobalVars.ItemAttributeMaskManager.Parse(tmp);
            }

            //Product
            ItemBE itemBE;
            bool haveBarcodeBE;
            if (tempBarcode != null)
            {
               // The dictionary indexer throws if the record's item key is missing, which the
               // catch turns into false. Clone keeps the description changes below off the shared
               // item.
               itemBE = GlobalVars.GlobalDictionaryItems[tempBarcode.ItemKeyId.ToUpper()].Clone();
               haveBarcodeBE = true;
            }
            else
            {
               itemBE = null;
               haveBarcodeBE = false;
            }

            // A type 0 pack record multiplies the quantity. If a price is already set (or
            // flagged), that price is divided by the pack size, e.g. 12.00 over 6 gives 2.00 per
            // unit. Otherwise the price comes from happy hour, then from the item's price range
            // when UseItemPrice is set, and else from the barcode's RetailPrice.
            if (itemBE != null && tempBarcode.BarcodeType == 0 && tempBarcode.Quantity > decimal.Zero)
            {
               mainWindow.SetQuantity((StringUtils.StringToDouble(tempBarcode.Quantity)) * GlobalVars.GlobalQuantity);
               if (Math.Round((GlobalVars.GetGlobalPrice(out bool priceItemBarcode)), 8) > Decimal.Zero || priceItemBarcode)
               {
                  GlobalVars.SetGlobalPrice((GlobalVars.GetGlobalPrice(out _) / tempBarcode.Quantity), false);
               }
               else
               {
                  var validCalculation = true;
                  decimal PriceItemBarcode = tempBarcode.RetailPrice;
                  decimal happyHourPrice = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId);
                  if (happyHourPrice != (decimal)0.00)
                  {
                     PriceItemBarcode = happyHourPrice;
                  }
                  else if (tempBarcode.UseItemPrice)
                  {
                     switch (GlobalVars.GlobalPriceRange)
                     {
                        case 5:
                           PriceItemBarcode = itemBE.RetailPrice5;
                           break;
                        case 4:
                           PriceItemBarcode = itemBE.RetailPrice4;
                           break;
                        case 3:
                           PriceItemBarcode = itemBE.RetailPrice3;
                           break;
                        case 2:
                           PriceItemBarcode = itemBE.RetailPrice2;
                           break;
                        case 1:
                           PriceItemBarcode = itemBE.RetailPrice1;
                           break;
                        // A price range outside 1 to 5 leaves the global price untouched.
                        default:
                           validCalculation = false;
                           break;
                     }
                  }

                  if(validCalculation)
                     GlobalVars.SetGlobalPrice(PriceItemBarcode,false);
               }
               // The barcode description is appended, e.g. "Cola" with "Pack 6" gives "Cola Pack
               // 6"; if the item description already starts with it, the barcode description
               // replaces the item description instead.
               if (!string.IsNullOrEmpty(tempBarcode.Description) && !itemBE.Description.StartsWith(tempBarcode.Description, StringComparison.InvariantCultureIgnoreCase))
               {
                  itemBE.Description += " " + tempBarcode.Description;
               }
               else if (!string.IsNullOrEmpty(tempBarcode.Description))
               {
                  itemBE.Description = tempBarcode.Description;
               }
            }

            // Type 0 with a positive quantity and type 2 with a positive window quantity differ
            // only in the boolean passed to ITEM_N. Every other found item, including types 1 and
            // 3, takes the last branch.
            if (tempBarcode?.BarcodeType == 0 && tempBarcode.Quantity > decimal.Zero)
            {
               Application.Invoke((_, b) => ItemsSelectionWT.GetInstance().ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(),
                                                                  itemBE.KeyId, mainWindow, itemBE.Description, null, false, tempBarcode.ItemAttributeCode));
            }
            else if (tempBarcode?.BarcodeType == 2 && mainWindow.GetQuantity() > 0)
            {
               Application.Invoke((_, b) => ItemsSelectionWT.GetInstance().ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(),
                                                                  itemBE.KeyId, mainWindow, itemBE.Description, null, true, tempBarcode.ItemAttributeCode));
            }
            else if (itemBE != null)
            {
               Application.Invoke((_, b) => ItemsSelectionWT.GetInstance().ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(),
                                                                  itemBE.KeyId, mainWindow, itemBE.Description, null, false, tempBarcode ?.ItemAttributeCode));
            }

            // Reports whether a barcode record was found, not whether ITEM_N succeeded, since
            // ITEM_N runs later on the main loop.
            return haveBarcodeBE;
         }
         catch(Exception e)
         {
            Log.Write(e);
            return false;
         }
      }

      /// <summary>
      /// Public and static so other code can resolve a scanned code the same way. An exact type 0
      /// match against either the raw or the normalized code wins; otherwise, for codes of 12 or
      /// more characters, a type 1 record is matched on its first VBarcodeChars characters.
      /// </summary>
      public static (ItemBarcodeBE tempBarcode, string tmp) GetTempBarcode(string str)
      {
         str = str.ToUpper();
         string tmp = str.Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");
         ItemBarcodeBE tempBarcode = null;

         //Simple barcode
         tempBarcode = GlobalVars.GlobalListItemBarcodeBE.Find(o =>
                                          (o.Barcode.ToUpper() == tmp || o.Barcode.ToUpper() == str) &&
                                          o.BarcodeType == 0);

         //Weight barcode if it's not a Simple one
         if (tempBarcode == null && tmp.Length >= 12)
         {
            tempBarcode = GlobalVars.GlobalListItemBarcodeBE.Find(o =>
                                             (o.Barcode.ToUpper() + "       ").Substring(0, IniFile.VBarcodeChars) == tmp.Substring(0, IniFile.VBarcodeChars) &&
                                             o.BarcodeType == 1);
         }

         return (tempBarcode, tmp);
      }

      /// <summary>
      /// CustomerCard may list several cards separated by ';', e.g. "AB1;CD2" matches "cd2"; single
      /// cards are compared trimmed and case-insensitively. With fiendByKeyId an exact,
      /// case-sensitive KeyId match also counts. An entity with a null CustomerCard throws, and the
      /// exception is logged and returns false.
      /// </summary>
      private bool SearchCustomer(string str, bool fiendByKeyId = false)
      {
         if (str.Trim() == "")
         {
            return false;
         }

         try
         {
            Entity customer = null;

            if (fiendByKeyId)
            {
               customer = GlobalVars.GlobalListEntity.Find(o => (o.CustomerCard.Contains(";") ? o.CustomerCard.ToUpper().Trim().Split(';').Contains(str.ToUpper().Trim()) :
                                                            (o.CustomerCard.ToUpper().Trim() == str.ToUpper().Trim())) || o.KeyId == str);
            }
            else
            {
               customer = GlobalVars.GlobalListEntity.Find(o => o.CustomerCard.Contains(";") ? o.CustomerCard.ToUpper().Trim().Split(';').Contains(str.ToUpper().Trim()) :
                                                          o.CustomerCard.ToUpper().Trim() == str.ToUpper().Trim());
            }

            if (customer != null)
            {
               MainWindow.SetCustomer(customer);
               return true;
            }
            else
            {
               return false;
            }
         }
         catch (Exception e)
         {
            Log.Write(e);
            return false;
         }
      }

      /// <summary>
      /// The return value tells ProcessStringCode whether to stop. Colaborador, Entidade and Funcao
      /// always return true whatever their outcome. Artigo returns true only if an item was found,
      /// and Mesa only for an integer. MaskTypes.None and other unhandled types return false, so
      /// processing continues.
      /// </summary>
      private bool UseMaskTypeFunction(MaskTypes maskType, string stringCode)
      {
         bool valid = false;

         switch (maskType)
         {
            //Artiggo or barcode/plu
            case MaskTypes.Artigo:
               // Barcode is tried before PLU here, the reverse of SearchItem.
               if (SearchBarcode(stringCode) || SearchPLU(stringCode))
                  valid = true;
               break;

            //Table number
            case MaskTypes.Mesa:
               if (Int32.TryParse(stringCode, out int result))
               {
                  OpenTable(result.ToString());
                  valid = true;
               }
               else
               {
                  MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(44526));
               }

               break;

            //Employee Number
            case MaskTypes.Colaborador:
               SearchEmployee(stringCode, true);
               valid = true;
               break;

            //Customer number
            case MaskTypes.Entidade:
               SearchCustomer(stringCode, true);
               valid = true;
               break;

            //Execute a scripted function
            case MaskTypes.Funcao:
               if (!VerifyFunctions(stringCode))
               {
                  MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(44527));
               }
               valid = true;
               break;

            default:
               valid = false;
               break;
         }

         return valid;
      }

      /// <summary>
      /// Without a password the shortcut runs at once. Otherwise it runs later from the numeric
      /// keyboard's OK callback, and only if the MD5 of the typed number matches the stored hash.
      /// </summary>
      public void SearchCommand(KeyboardShortcutBE command)
      {
         if (command != null)
         {
            if (string.IsNullOrEmpty(command.Password))
            {
               ProgramFunctions(command);
            }
            else
            {
               GTKViewUtils.OpenNumericKeyboard(Language.Translate(66), mainWindow).OnOKClickedEvent += (double Value) =>
               {
                  if (Hash.CheckHash(Value.ToString(), command.Password, Hash.HashType.MD5))
                  {
                     ProgramFunctions(command);
                  }
                  else
                  {
                     MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2451));
                  }
               };
            }
         }
      }

      /// <summary>
      /// Shortcuts reuse the keyboard-button path, so they behave the same as pressing the
      /// function's button.
      /// </summary>
      private void ProgramFunctions(KeyboardShortcutBE command)
      {
         KeyboardFunctionStruct keyboardFunctionStruct = new KeyboardFunctionStruct();
         keyboardFunctionStruct.Parameter = command.Parameters;
         keyboardFunctionStruct.Function = command.CommandName;

         ItemsSelectionWT.GetInstance().ButtonClicked(keyboardFunctionStruct, System.EventArgs.Empty);
      }

      /// <summary>
      /// '?' becomes "(.)" and '*' becomes "(.+)", and those become the capture groups. Any 'A' in
      /// the mask is read as a non-digit class. Other regex characters pass through unescaped, so a
      /// '.' in a mask matches any character. Example: mask "M#*" gives "^M\d(.+)\b".
      /// </summary>
      private string GetRegexFromMask(string mask)
      {
         // digits-> \d
         // non-digit characters -> A
         // single character -> ?
         // percent sign -> \x25
         // anything -> *

         return "^" + mask.Replace("?", "(.)").Replace("*", "(.+)").Replace("#", "\\d").Replace("A", "[^0-9]").Replace("%", @"\x25") + @"\b";
      }

      /// <summary>
      /// Masks are tried in list order and the first match wins. An ExplicitValue mask must equal
      /// the whole input, ignoring case, and returns its MaskOrder as the result. A pattern mask
      /// returns its captured groups joined together, e.g. "M#*" on "m12345" gives "2345"; with no
      /// groups the result stays the original. Any exception, such as an invalid pattern, returns
      /// false with the original result.
      /// </summary>
      public bool ApplyBarcodeMasks(string original, out string result, out MaskTypes maskType)
      {
         result = original;
         maskType = MaskTypes.None;

         try
         {
            foreach (var mask in GlobalVars.GlobalBarcodeMasksList)
            {
               if (mask.ExplicitValue)
               {
                  if (!string.Equals(original, mask.Mask, StringComparison.CurrentCultureIgnoreCase))
                     continue;

                  result = mask.MaskOrder.ToString();
                  maskType = mask.MaskType;
                  return true;
               }

               Regex regex = new Regex(GetRegexFromMask(mask.Mask), RegexOptions.IgnoreCase);
               Match match = regex.Match(original);

               if (match.Success)
               {
                  if (match.Groups.Count > 1)
                  {
                     result = string.Empty;
                     for (int i = 1; i < match.Groups.Count; i++)
                     {
                        CaptureCollection cc = match.Groups[i].Captures;

                        for (int j = 0; j < cc.Count; j++)
                        {
                           result = result + cc[j].Value;
                        }
                     }
                  }
                  maskType = mask.MaskType;
                  return true;
               }
            }
         }
         catch
         {
            return false;
         }
         return false;
      }

      /// <summary>
      /// With modifier state 0 and group 0, the result is the key's unshifted keyval, whatever
      /// modifiers were held.
      /// </summary>
      public static uint GetKeyWithoutModifyers(ushort hardwareKeycode)
      {
         uint keyval;
         int effectiveGroup, level;
         ModifierType consumed;

         Keymap.Default.TranslateKeyboardState(hardwareKeycode, 0, 0,
                                               out keyval, out effectiveGroup,
                                               out level, out consumed);
         return keyval;
      }

      /// <summary>
      /// These static fields are shared by ShowRequestWindow and its key handler, so only one
      /// request window can be open at a time.
      /// </summary>
      static Dialog winReq = null;
      static string winReqResult = "";
      static EntryXD winReqInputEntry;

      /// <summary>
      /// Run blocks until the Enter handler destroys the dialog. The result is reset first, so
      /// closing the dialog any other way returns "" rather than a previous answer.
      /// </summary>
      public static string ShowRequestWindow(Gtk.Window parent, string message, int fontSize)
      {
         winReqResult = "";
         winReq = new Dialog(Constant.ApplicationName, parent, DialogFlags.Modal);
         // The default VBox is removed so that a Fixed container, holding the label and entry at
         // set coordinates, can be the dialog's only child.
         winReq.Remove(winReq.VBox);

         winReq.Decorated = false;
         winReq.Modal = true;
         winReq.TransientFor = parent;
         winReq.TypeHint = WindowTypeHint.Dialog;
         winReq.CanFocus = false;
         winReq.WidthRequest = 350;
         winReq.HeightRequest = 120;

         var fixedWR = new Fixed();
         SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWR, winReq.WidthRequest, winReq.HeightRequest);
         fixedWR.CanFocus = false;
         winReq.Add(fixedWR);

         //Título da Mensagem
         var lbl = new Label();
         lbl.LabelProp = message;
         SkinUtilsUI.Font.SetLabelFont(lbl, true, SkinUtilsUI.Font.FontSize.H1);
         lbl.Xalign = 0.5f;
         lbl.WidthRequest = 330;
         lbl.CanFocus = false;
         fixedWR.Put(lbl, 10, 10);

         //input
         winReqInputEntry = new EntryXD();
         winReqInputEntry.WidthRequest = 330;
         winReqInputEntry.HeightRequest = 50;
         winReqInputEntry.FontSize = 30;
         fixedWR.Put(winReqInputEntry, 10, 60);

         //Events
         winReq.KeyPressEvent += WinReq_KeyPressEvent;
         winReq.Focus = winReqInputEntry;
         winReq.ShowAll();
         winReq.Run();

         return winReqResult;
      }

      /// <summary>
      /// ConnectBefore makes this handler run before the default key handling of the dialog and
      /// entry.
      /// </summary>
      [GLib.ConnectBefore]
      static void WinReq_KeyPressEvent(object o, KeyPressEventArgs args)
      {
         if ((int)args.Event.Key == 65421 || (int)args.Event.Key == 65293) //Keyboard.Return
         {
            // The text is read before Destroy, since destroying the dialog also destroys the
            // entry; Destroy also ends the blocking Run.
            winReqResult = winReqInputEntry.Text;

            winReq.Destroy();
            winReq.Dispose();
         }
      }

      /// <summary>
      /// Functions are checked on the raw string; only after that is the code reduced to digits and
      /// passed through the masks. The employee search always runs next. The UnlimitedNumberTables
      /// and DirectBarcode settings then decide what follows. With neither setting on, nothing more
      /// happens after the employee search.
      /// </summary>
      public void ProcessStringCode(string stringCode)
      {
         if(VerifyFunctions(stringCode))
         {
            return;
         }
         var originalStringCode = stringCode;

         if (IniFile.TerminalConfiguration.ReadNumberOnly)
            stringCode = StringUtils.GetDigitsFromString(stringCode);

         int barcodeInt = -1;

         #region apply barcode masks
         if (GlobalVars.GlobalBarcodeMasksList.Count > 0)
         {
            // After a successful mask, barcodeInt holds the masked value, or 0 if it is not
            // numeric, since TryParse sets 0 on failure.
            if (ApplyBarcodeMasks(stringCode, out string maskedResult, out MaskTypes type))
            {
               stringCode = maskedResult;
               Int32.TryParse(maskedResult, out barcodeInt);
            }

            // Called even when no mask matched; type is then MaskTypes.None, which returns false
            // and lets processing continue.
            if (UseMaskTypeFunction(type, stringCode))
               return;
         }
         #endregion

         // Runs on the masked string; its result code picks the branch below.
         int intEmployeeResult = SearchEmployee(stringCode);

         if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
         {
            if (IniFile.TerminalConfiguration.ReadNumberOnly)
            {
               // The card number from GetCardNumber replaces any number taken from a mask.
               barcodeInt = Function.GetCardNumber(StringUtils.GetDigitsFromString(stringCode));
            }
            else
            {
               barcodeInt = Function.GetCardNumber(stringCode);
            }
            //Tentar fazer logo esta pesquisa, faz 2 pesquisas uma nos empregados e outra nas mesas
            //porque necessita de um código esta função não funciona sem cartões
            if (intEmployeeResult == 4)
            {
               Application.Invoke(delegate
               {
                  //Indica que o utilizador não está activo
                  MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
               });
            }
            else if (intEmployeeResult != 1)//Employee not found
            {
               //Try to find a table, if not found, try other functions
               if (barcodeInt != -1 && Function.ValidateCardPrefixAndSufix(stringCode))
               {
                  // In this mode every employee result other than 1 and 4 (including 0, 2, 3 and
                  // 5) tries a table first and then the other searches.
                  OpenTable(barcodeInt.ToString());
               }
               else
               {
                  // Used when no valid card number could be read for a table.
                  ProcessOtherFunctions(stringCode, originalStringCode);
               }
            }
         }
         else if (IniFile.TerminalConfiguration.DirectBarcode)
         {
            // In DirectBarcode mode only result 0 goes on to item and customer searches; codes 2
            // to 4 show a message, and 5 does nothing.
            switch (intEmployeeResult)
            {
               //Other check
               case 0:
                  {
                     ProcessOtherFunctions(stringCode, originalStringCode);
                     break;
                  }
               //Employee found
               case 1:
                  {
                     break;
                  }
               //Missing cashier number
               case 2:
                  {
                     Application.Invoke(delegate
                     {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
                     });
                     break;
                  }
               //Missing sales point
               case 3:
                  {
                     Application.Invoke(delegate
                     {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
                     });
                     break;
                  }
               //Inactive employee
               case 4:
                  {
                     Application.Invoke(delegate
                     {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
                     });
                     break;
                  }
               default:
                  break;
            }
         }
      }

      /// <summary>
      /// Barcode, PLU and customer are tried in that order. A code of "X" followed by an integer
      /// then sets the quantity, e.g. "X3" sends QNT_N with "3"; a bare "X" fails TryParse.
      /// Anything left is logged with both the original and the processed form, and a not-found
      /// message is shown.
      /// </summary>
      private void ProcessOtherFunctions(string stringCode, string originalStringCode)
      {
         if (SearchBarcode(stringCode))
            return;
         else if (SearchPLU(stringCode))
            return;
         else if (SearchCustomer(stringCode))
            return;

         //Verificar barcode de qt
         if (stringCode.StartsWith("X", StringComparison.CurrentCultureIgnoreCase) && int.TryParse(stringCode.Substring(1, stringCode.Length - 1), out int value))
         {
            KeyboardFunctionStruct keyboardFunction = new KeyboardFunctionStruct();
            keyboardFunction.Parameter = value.ToString();
            keyboardFunction.Function = "QNT_N";
            ItemsSelectionWT.GetInstance().ButtonClicked(keyboardFunction, EventArgs.Empty);
            return;
         }

         RalnoRa.Utils.Log.Write($"Barcode not found:{originalStringCode} Processed Barcode:{stringCode} ");

         // The message is posted to the GTK main loop, so this method returns before the dialog
         // appears.
         Application.Invoke(delegate
         {
            MessageDG.ShowUnexistentBarcode(mainWindow, Constant.ApplicationName, Language.Translate(44528));
         });
      }
   }
}
