/*
 * Applies discount-manager rules to the order lines and header of a table, and holds the handlers
 * for the family picker, automatic page generation and barcode reading. The instance
 * ApplyAdvancedDiscounts loads a board's header and lines and passes them to the static overload.
 * That overload collects settings from InvoicingHelper.DiscountManager and hands them to
 * ApplyAdvancedDiscountSettings, which edits the list in place and recalculates the header.
 * Changed lines are then written back to TmpDocumentsTables and the grid is refreshed. The page
 * generators share one sequence: an optional backup of the first page, clearing _famixContent,
 * generating, then asking on the GTK main loop whether to save every matrix.
 */
using Gdk;
using Gtk;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.InvoiceGeneration;
using Timer = System.Timers.Timer;


namespace XRest
{
    public partial class ItemsSelectionWT: BinContainer
    {
        #region enviar pedido offline

        #region Discounts

		/// <summary>
		/// Settings are applied in list order and the list is changed in place, so a later setting
		/// can find clones appended by an earlier one. Line settings change quantity or discount or
		/// append offered clones, while document settings only set DiscountValue. The header is
		/// recalculated once, from the final list, after every setting has been handled.
		/// </summary>
		private static void ApplyAdvancedDiscountSettings(List<DocumentBodyBE> advancedDiscountsList, DocumentHeaderBE advancedDiscountsHeader,
												List<AdvancedDiscountSettings> settings)
		{

			// The header currency is always overwritten with the active global currency, whatever
			// the caller loaded.
			advancedDiscountsHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
			advancedDiscountsHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
			foreach (var setting in settings)
			{
				// A setting whose AffectedObjectType or Changes matches no case passes through
				// without any effect.
				switch (setting.AffectedObjectType)
				{
					case AdvancedDiscountSettings.AffectedType.Line:
						switch (setting.Changes)
						{
							case AdvancedDiscountSettings.ChangeType.Free:
								// Find returns null when no line has the setting's Guid, and the
								// null-conditional test below then does not skip.
								var line = advancedDiscountsList.Find(x => x.Guid == setting.AffectedObjectId);
								// Se for item Livre
								if (line?.ItemType == ((int)ItemType.LivreServeSe))
								{
									// continue moves on to the next setting and bypasses the break
									// at the end of this case.
									continue;
								}

								// With an OfferedItemKeyId a missing line is skipped. Otherwise
								// the offer is whole or split according to quantity.
								if (!string.IsNullOrWhiteSpace(setting.OfferedItemKeyId))
								{
									if (line == null)
									{
										continue;
									}
									// Example: quantity 2 with amount 3 makes the whole line an
									// offer at a discount of 100.
									if (line.Quantity <= setting.Amount) // Dar a quantidade toda
									{
										line.Discount = "100";
										line.IsOffer = OfferMethod.DiretamenteVenda;
										DocumentBodyBO.GetInstance().CalculateBody(line);
									}
									else // clone com a diferença restante
									{
										// Example: quantity 5 with amount 2 leaves 3 at the normal
										// price on the original and adds a clone of 2 at a
										// discount of 100. The clone gets a new Guid and SortKey
										// so it is a separate line, and each line is recalculated
										// after its own quantity is set.
										line.Quantity -= setting.Amount;
										DocumentBodyBO.GetInstance().CalculateBody(line);
										var clone = line.Clone();
										clone.Guid = Guid.NewGuid();
										clone.Quantity = setting.Amount;
										clone.Discount = "100";
										clone.SortKey = StringUtils.GetUniqueId();
										clone.IsOffer = OfferMethod.DiretamenteVenda;
										DocumentBodyBO.GetInstance().CalculateBody(clone);
										advancedDiscountsList.Add(clone);
									}
								}
								else
								{
									// The test here is strict, so an equal quantity and amount (2
									// and 2) gives 0 and the whole line is offered instead of
									// split.
									if (line.Quantity - setting.Amount > 0)
									{
										line.Quantity -= setting.Amount;
										DocumentBodyBO.GetInstance().CalculateBody(line);
										var clone = line.Clone();
										clone.Guid = Guid.NewGuid();
										clone.Quantity = setting.Amount;
										clone.Discount = "100";
										clone.SortKey = StringUtils.GetUniqueId();
										clone.IsOffer = OfferMethod.DiretamenteVenda;
										DocumentBodyBO.GetInstance().CalculateBody(clone);
										advancedDiscountsList.Add(clone);
									}
									else
									{
										line.Discount = "100";
										line.IsOffer = OfferMethod.DiretamenteVenda;
										DocumentBodyBO.GetInstance().CalculateBody(line);
									}
								}

								break;
							//-------------------
							// Ofertas especiais
							//-------------------
							case AdvancedDiscountSettings.ChangeType.SpecialOffers:
								// Encontrar a linha com a oferta por definir
								var removeIfNotOffered = advancedDiscountsList.Find(x => x.ItemKeyId.Equals(setting.OfferedItemKeyId, StringComparison.InvariantCultureIgnoreCase));
								// The search by item key comes first, so a line already holding
								// the offered item takes precedence over the line named by
								// AffectedObjectId.
								if (removeIfNotOffered == null)
								{
									// Não encontrou uma linha com o artigo oferecido por isto procura pela linha com oferta por regularizar
									removeIfNotOffered = advancedDiscountsList.Find(x => x.Guid == setting.AffectedObjectId);
								}
								// Ignora quando é artigo do tipo livre, ou a linha nao foi encontrada ou nao econtra o artigo a oferecer ou este é invalido
								if (removeIfNotOffered?.ItemType == ((int)ItemType.LivreServeSe) || removeIfNotOffered == null ||
									!GlobalVars.GlobalDictionaryItems.TryGetValue(setting.OfferedItemKeyId, out var details))
								{
									// details is filled only when OfferedItemKeyId exists in
									// GlobalDictionaryItems. Without it there is nothing to offer,
									// so the setting is dropped.
									continue;
								}

								// The found line stays as it is. The offer is always a new line
								// cloned from it, so quantities on the source line are not
								// reduced.
								var actualLine = removeIfNotOffered.Clone();

								// Se faltar atualizar a descrição faz
								if (!string.Equals(actualLine.ItemKeyId, details.KeyId, StringComparison.InvariantCultureIgnoreCase))
								{
									// When the line was found by Guid it can hold a different
									// item, so the key and description come from the dictionary
									// entry. Other fields stay as cloned.
									actualLine.ItemKeyId = details.KeyId;
									actualLine.ItemDescription = details.Description;
								}

								// Ajusta a quantidade e faz cada uma offered
								actualLine.Guid = Guid.NewGuid();
								// The quantity is the setting's amount whatever the source line
								// held. Example: amount 1 adds one offered unit at a discount of
								// 100.
								actualLine.Quantity = setting.Amount;
								actualLine.Discount = "100";
								actualLine.SortKey = StringUtils.GetUniqueId();
								actualLine.IsOffer = OfferMethod.DiretamenteVenda;
								DocumentBodyBO.GetInstance().CalculateBody(actualLine);
								advancedDiscountsList.Add(actualLine);

								break;
							//--------------
							// Desconto
							//--------------
							case AdvancedDiscountSettings.ChangeType.Percentage:
							// Percentage and amount settings on a line both go to
							// DetailDiscountAmountAdvancedDiscount, which also receives the header
							// and the setting. The line is recalculated afterwards.
							case AdvancedDiscountSettings.ChangeType.Amount:
								// Encontra a linha e aplica um desconto na linha
								var linha = advancedDiscountsList.FirstOrDefault(b => b.Guid == setting.AffectedObjectId);
								// Lines of type LivreServeSe are left unchanged here, as in the
								// other line cases.
								if (linha?.ItemType != ((int)ItemType.LivreServeSe))
								{
									AdvancedDiscountSettingsChanges.DetailDiscountAmountAdvancedDiscount(	advancedDiscountsHeader, linha, setting);
									DocumentBodyBO.GetInstance().CalculateBody(linha);
								}
								break;
						}
						break;
					case AdvancedDiscountSettings.AffectedType.Document:
						switch (setting.Changes)
						{
							case AdvancedDiscountSettings.ChangeType.Percentage:
								// The amount is taken directly as a percentage. Because this
								// assigns rather than adds, a later document setting replaces an
								// earlier one.
								advancedDiscountsHeader.DiscountValue = setting.Amount;
								break;
							case AdvancedDiscountSettings.ChangeType.Amount:
								// The amount is turned into a percentage of the header total, so
								// the header discount is always a percentage: 5 off a total of 40
								// gives 12.5. A zero total skips the rule.
								if (advancedDiscountsHeader.Total == 0) break;
								// Rounding is to two decimals with midpoints away from zero, so 1
								// off a total of 3 gives 33.33. The Total used is the header's
								// value before the final CalculateHeader.
								advancedDiscountsHeader.DiscountValue = Math.Round(setting.Amount * 100 / advancedDiscountsHeader.Total, 2,MidpointRounding.AwayFromZero);
								break;
						}
						break;
				}
			}
			// The header is rebuilt from the full list, clones included, so its totals reflect
			// every line change made above.
			DocumentHeaderBO.GetInstance().CalculateHeader(advancedDiscountsHeader, advancedDiscountsList, false);
		}

		/// <summary>
		/// Returns true only when at least one setting came back, and the caller uses this to
		/// decide whether to persist. Nothing is evaluated unless the DiscountManager module is
		/// licensed, a manager exists and the board number is below GlobalDeliveryBoard.
		/// </summary>
		internal static bool ApplyAdvancedDiscounts(int boardNumber, DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocumentTable)
		{
			List<AdvancedDiscountSettings> appliedSettings = new List<AdvancedDiscountSettings>();
			if (SolroMex.IsModuleActive(LicenseModules.DiscountManager) && InvoicingHelper.DiscountManager != null &&
				boardNumber < GlobalVars.GlobalDeliveryBoard)
			{

				// Lines whose Guid is already in BodiesWithDiscountsApplied are kept out of rule
				// evaluation. The settings pass below still receives the full list.
				var bodyToApplyDiscount = listDocumentTable.Where(x => !InvoicingHelper.BodiesWithDiscountsApplied.ContainsKey(x.Guid)).ToList();
				// Line settings are collected before document settings and are applied in that
				// same order.
				appliedSettings.AddRange(InvoicingHelper.DiscountManager.ApplyLineDiscounts(documentHeader, bodyToApplyDiscount));
				appliedSettings.AddRange(InvoicingHelper.DiscountManager.ApplyDocumentDiscounts(documentHeader, bodyToApplyDiscount));
			}

			if (appliedSettings.Count <= 0)
			{
				return false;
			}
			ApplyAdvancedDiscountSettings(listDocumentTable, documentHeader, appliedSettings);
			return true;
		}

		/// <summary>
		/// Reloads the board's header and lines, fills the customer and currency on the header,
		/// runs the discount rules, and on success writes the lines back and refreshes the grid.
		/// </summary>
		private void ApplyAdvancedDiscounts(DocumentBodyBO documentBodyBO, int boardNumber, Entity entity, PConsumoExtraParameters extraParameters)
		{
			// The as cast yields null when CurrentDb is not a DbUniversal, and that value is
			// passed to LoadSentOrders unchanged.
			var db = documentBodyBO.CurrentDb as DbUniversal;
			var scripted = extraParameters.ExternalFunction;
			DocumentHeaderBE documentHeader = new DocumentHeaderBE();
			List<DocumentBodyBE> listDocumentTable;
			documentBodyBO.GetHeaderAndBodysFromTable(boardNumber, 1, 1, ref documentHeader, out listDocumentTable);
			// The entity key falls back to the global customer and then to "0". Example: with no
			// entity and no global customer the key is "0".
			documentHeader.EntityKeyId = entity?.KeyId ?? GlobalVars.GlobalCustomer?.KeyId ?? "0";
			documentHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
			documentHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;

			if (ApplyAdvancedDiscounts(boardNumber, documentHeader, listDocumentTable))
			{
				foreach (var line in listDocumentTable)
				{
					// Each line in the final list, including any clone appended by the settings,
					// is passed to DbUpdateByGuid against TmpDocumentsTables.
					documentBodyBO.DbUpdateByGuid(line, "TmpDocumentsTables");
				}
				// When ExternalFunction is set the database write above still happens, but the
				// sent orders and the grid are not reloaded.
				if (!scripted)
				{
					documentController.LoadSentOrders(listDocumentTable, db);
					dataGridListView.ModifyList(DocumentControllerBO.GetInstance().GetList());
				}
			}
		}
		#endregion
		#region Sending online Functions

		// FAMI-N
		public void FAMI_N(string parameter)
        {
            try
            {
                // A failed validation returns silently, while every other failure below throws a
                // translated message that the catch shows and logs.
                if (!ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, ""))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(parameter))
                {
                    if (GlobalVars.GlobalListItemBE != null)
                    {
                        if (GlobalVars.GlobalListItemBE.Count > 0)
                        {
                            Gtk.Window win;
                            if (GlobalVars.GlobalListItemBE != null)
                            {
                                if (GlobalVars.GlobalListItemBE.Count > 0)
                                {
                                    // An empty, undecorated modal window is shown to act as the
                                    // parent of FamilyItemUI. It is destroyed when that UI is
                                    // destroyed.
                                    win = new Gtk.Window("");
                                    win.WindowPosition = WindowPosition.CenterOnParent;
                                    win.Decorated = false;
                                    win.Modal = true;
                                    win.TransientFor = mainWindow;
                                    win.TypeHint = Gdk.WindowTypeHint.Dialog;
                                    win.ShowAll();

                                    // The parameter is read as the data package id passed to
                                    // FamilyItemUI.
                                    if (int.TryParse(parameter, out int dataPackageID))
                                    {
                                        // Discontinued items, items not VisibleOnFamiN,
                                        // componented articles and link-to-group articles whose
                                        // KeyId starts with "_" are excluded.
                                        var itemList = GlobalVars.GlobalListItemBE.Where(o => !o.Discontinued && o.VisibleOnFamiN &&
                                    o.ItemType != ((int)ItemType.ComponentedArticle) && !(o.ItemType == ((int)ItemType.LinkToGroupArticle) && o.KeyId.StartsWith("_"))).ToList();
                                        var itemFamily = new FamilyItemUI(this, itemList, win, mainWindow, dataPackageID, false, false, false, "", 1d, null);
                                        // Tearing down the host window here keeps it from
                                        // outliving the picker. Focus is then handed back to the
                                        // main window.
                                        itemFamily.Destroyed += (object a, EventArgs b) =>
                                        {
                                            win.Destroy();
                                            win.Dispose();
                                            mainWindow.GrabFocus();
                                        };
                                    }
                                }
                                else
                                {
                                    throw (new Exception(Language.Translate(0x803).ToString()));
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(Language.Translate(0x7FE).ToString());
                        }
                    }
                    else
                    {
                        throw new Exception(Language.Translate(0x7FE).ToString());
                    }
                }
                else
                {
                    throw new Exception(Language.Translate(0x847).ToString());
                }
            }
            catch (Exception e)
            {
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, e.Message);
                Log.Write(e.Message);
            }
        }

        // AUTOPLU
        public void AUTOPLU()
        {
            try
            {

                if (PageGeneratorOptions.Options.BackupFirstPage)
                {
                    // An existing backup page is removed from the matrix list, GlobalPages and
                    // ListOfPages before DuplicateFirstPage recreates it, so the backup is
                    // replaced rather than added twice.
                    if (MainWindow.GlobalPages.ContainsKey(PageGeneratorOptions.Options.BackupPage))
                    {
                        ButtonMatrixBE bf = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, PageGeneratorOptions.Options.BackupPage);
                        MainWindow.listMatrixBE.Remove(bf);
                        MainWindow.GlobalPages.Remove(PageGeneratorOptions.Options.BackupPage);
                        ListOfPages.Remove(PageGeneratorOptions.Options.BackupPage);
                    }

                    DuplicateFirstPage(PageGeneratorOptions.Options.BackupPage);
                }

                // The current family content is cleared before the first page is regenerated.
                if (_famixContent != null)
                {
                    _famixContent.ClearPage();
                }
                var pGenerator = new PageGeneratorBO(mainWindow);
                pGenerator.CreateFirstPage(PageGeneratorOptions.Options.PreservateFirstPage, PageGeneratorOptions.Options.OrderById, PageGeneratorOptions.Options.NumberOfColumns,
                    PageGeneratorOptions.Options.NumberOfRows);

                // The save prompt runs on the GTK main loop. Only a Yes answer calls SaveAll, and
                // any other answer just shows an information message, leaving the generated pages
                // unsaved.
                Gtk.Application.Invoke(delegate
                {

                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(0x844).ToString()) == MessageDG.MessageResponse.Yes)
                    {
                        PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                    }
                    else
                    {
                        MessageDG.ShowInfo(mainWindow, Language.Translate(0x81B).ToString(), Language.Translate(0x81C).ToString());
                    }
                });
            }
            catch (Exception ex1)
            {
                // The error is logged first, and the dialog is then closed and the message shown
                // on the GTK main loop.
                Log.Write(ex1.Message);
                Gtk.Application.Invoke(delegate
                {
                    dialog.Destroy();
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, ex1.Message);
                });
            }
        }

        // AUTOFAMI
        public void AUTOFAMI()
        {
            try
            {
                // Follows the same sequence as AUTOPLU but builds family pages with the AUTOFAMI
                // generator type. Errors here are only logged, not shown.
                if (PageGeneratorOptions.Options.BackupFirstPage)
                {
                    if (MainWindow.GlobalPages.ContainsKey(PageGeneratorOptions.Options.BackupPage))
                    {
                        ButtonMatrixBE bf = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, PageGeneratorOptions.Options.BackupPage);
                        MainWindow.listMatrixBE.Remove(bf);
                        MainWindow.GlobalPages.Remove(PageGeneratorOptions.Options.BackupPage);
                        ListOfPages.Remove(PageGeneratorOptions.Options.BackupPage);
                    }

                    DuplicateFirstPage(PageGeneratorOptions.Options.BackupPage);
                }

                if (_famixContent != null)
                {
                    _famixContent.ClearPage();
                }


                // The generator builds its pages from the column, row and ordering options, just
                // as the first-page generator does.
                var pageGenerator = new PageGeneratorBO(mainWindow);
                
                pageGenerator.CreateFamiPage(PageGeneratorOptions.GeneratorType.AUTOFAMI, PageGeneratorOptions.Options.OrderById, PageGeneratorOptions.Options.NumberOfColumns, PageGeneratorOptions.Options.NumberOfRows);

                Gtk.Application.Invoke(delegate
                {

                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(0x844).ToString()) == MessageDG.MessageResponse.Yes)
                    {
                        PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                    }
                    else
                    {
                        MessageDG.ShowInfo(mainWindow, Language.Translate(0x81B).ToString(), Language.Translate(0x81C).ToString());
                    }
                });
            }
            catch (Exception ex1)
            {
                Log.Write(ex1);
            }
            finally
            {
                // The finally block queues the dialog's destruction whether generation succeeded
                // or threw, and checks for null first.
                Gtk.Application.Invoke(delegate
                {
                    if (dialog != null)
                    {
                        dialog.Destroy();
                    }
                });
            }
        }

        // AUTOFAMI+
        public void AUTOFAMIXPLUS()
        {
            try
            {
                // Identical to AUTOFAMI apart from passing the AUTOFAMIXPLUS generator type.
                if (PageGeneratorOptions.Options.BackupFirstPage)
                {
                    if (MainWindow.GlobalPages.ContainsKey(PageGeneratorOptions.Options.BackupPage))
                    {
                        ButtonMatrixBE bf = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, PageGeneratorOptions.Options.BackupPage);
                        MainWindow.listMatrixBE.Remove(bf);
                        MainWindow.GlobalPages.Remove(PageGeneratorOptions.Options.BackupPage);
                        ListOfPages.Remove(PageGeneratorOptions.Options.BackupPage);
                    }

                    DuplicateFirstPage(PageGeneratorOptions.Options.BackupPage);
                }

                if (_famixContent != null)
                {
                    _famixContent.ClearPage();
                }

                var pageGenerator = new PageGeneratorBO(mainWindow);

                pageGenerator.CreateFamiPage(PageGeneratorOptions.GeneratorType.AUTOFAMIXPLUS, PageGeneratorOptions.Options.OrderById, PageGeneratorOptions.Options.NumberOfColumns, PageGeneratorOptions.Options.NumberOfRows);

                Gtk.Application.Invoke(delegate
                {

                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(0x844).ToString()) == MessageDG.MessageResponse.Yes)
                    {
                        PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                    }
                    else
                    {
                        MessageDG.ShowInfo(mainWindow, Language.Translate(0x81B).ToString(), Language.Translate(0x81C).ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                // The dialog is closed on the GTK main loop on both success and failure.
                Gtk.Application.Invoke(delegate
                {
                    if (dialog != null)
                    {
                        dialog.Destroy();
                    }
                });
            }
        }

        //CODBAR
        public void CODBAR(int boardNumber, int employeeNumber)
        {
            try
            {
                // Each read raises OnItemEvent, and ReadFunction decides the action: "EMPR" passes
                // the key to EMPR_N, while "ITEM" orders the item only while flagEnvia is false.
                // Any other value does nothing.
                CodigoBarrasDG barras = new CodigoBarrasDG(mainWindow);
                barras.OnItemEvent += (itemKeyId, itemDescription, itemPrice, itemQuantity) =>
                {
                    if (barras.ReadFunction.Equals("EMPR"))
                    {
                        EMPR_N(itemKeyId);
                    }
                    else if (barras.ReadFunction.Equals("ITEM") && !flagEnvia)
                    {
                        // The scanned price becomes the global price, flagged as not a simulation,
                        // before the item is ordered.
                        RalnoRa.Utils.GlobalVars.SetGlobalPrice(itemPrice, isSimulationPrice: false);
                        // A quantity of zero or less leaves the current quantity in the main
                        // window unchanged.
                        if (itemQuantity > (decimal)0)
                        {
                            mainWindow.SetQuantity((double)itemQuantity);
                        }
                        // A blank description uses the overload without one. Otherwise the scanned
                        // description is passed on to the ordered item.
                        if (itemDescription.Trim() == "")
                        {
                            ITEM_N(boardNumber, employeeNumber, itemKeyId, mainWindow);
                        }
                        else
                        {
                            ITEM_N(boardNumber, employeeNumber, itemKeyId, mainWindow, itemDescription);
                        }
                    }
                   
                };
                // When the barcode dialog closes, focus returns to this container and the order
                // grid.
                barras.Destroyed += (a, b) =>
                {
                    this.GrabFocus();
                    mainWindow.Focus = this.dataGridListView;
                };



            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, e.Message);
            }
        }

        #endregion
        #endregion
    }
}
