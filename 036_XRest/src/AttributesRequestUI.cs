/*
 * Asks the user for batch and serial number data on document lines that still lack it. The
 * constructor picks the lines whose item needs a batch whose quantity is missing or differs from
 * the line, or whose serial numbers are incomplete. It clones those lines into a working list and
 * builds one row of widgets for each. The suggest button fills empty batches from stock lists. OK
 * checks the working list through AttributesRequestManager and highlights the first failing entry;
 * on success it copies batches and serial lists into the global dictionaries and onto the caller's
 * matching lines, then closes. Widgets are found again by names built from each line's Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gdk;
using Gtk;
using Constant = RalnoRa.Utils.Constant;

namespace XRest
{
	public class AttributesRequestUI : CommonFormUI
	{
		/// <summary>
		/// Callers read this after construction. It is false when no line needs input, when the
		/// automatic fill passed validation, or after a failed OK.
		/// </summary>
		public bool ShowWindow { get; set; }
		/// <summary>
		/// Working clones that the widgets edit; the caller's lines change only when OK succeeds.
		/// </summary>
		private List<DocumentBodyBE> _bodyList;
		/// <summary>
		/// The caller's list as passed in; OK finds lines here by Guid and copies the results onto
		/// them.
		/// </summary>
		private List<DocumentBodyBE> _preservedBodyList;
		/// <summary>
		/// One entry per working line, keyed by its Guid; Dictionary.Add throws if the same Guid is
		/// added twice.
		/// </summary>
		private Dictionary<Guid, Dictionary<string, object>> _values;
		private XConfigDocumentsTypesBE _documentType;
		private VBox _mainVBox;
		/// <summary>
		/// Set by FormButtonOK_Clicked; the constructor reads it after running OK automatically.
		/// </summary>
		private bool _itemBatchIsValid;

		public AttributesRequestUI (Gtk.Window parent,
		                            List<DocumentBodyBE> bodyList,
		                            int board,
		                            int user,
		                            XConfigDocumentsTypesBE documentType = null,
		                            bool useAutoFill = false) : base (parent, 850, 630, Language.Translate (42503), Language.Translate (42503))
		{
			ShowWindow = true;

			// With no document type given, the type is resolved from the board and the user.
			if (documentType == null) {
				this._documentType = DocumentControllerBO.GetInstance ().GetDocumentTypeObjectToApply (board, user);
			} else {
				this._documentType = documentType;
			}

			_preservedBodyList = bodyList;
			_bodyList = new List<DocumentBodyBE> ();
			_values = new Dictionary<Guid, Dictionary<string, object>> ();

			bool showBatchAndSerialNumberAtSameTime = false;
			for (int i = 0; i < bodyList.Count; i++) {
				// The indexer throws KeyNotFoundException if the line's item key is not in the
				// global item dictionary.
				BatchType batchType = GlobalVars.GlobalDictionaryItems [bodyList [i].ItemKeyId].BatchType;
				SerialNumberType serialNumberType = GlobalVars.GlobalDictionaryItems [bodyList [i].ItemKeyId].SerialNumberType;

				if (batchType != null && (bodyList [i].ItemBatch == null || bodyList [i].Quantity != bodyList [i].ItemBatch.Quantity) ||
				    serialNumberType != null && !ValidateSerialNumberFields (bodyList [i])) {
					// Automatic handling is possible only when batches are mandatory and the batch
					// type auto-fills on output movements.
					if (_documentType.BatchesRequest == ExtraInfoRequestType.Mandatory && batchType != null) {
						if (batchType.UseAutoFill && batchType.MovementType == ItemMovementType.Output) {
							showBatchAndSerialNumberAtSameTime = true;
						}
					}
					// Cloned so that cancelling leaves the caller's lines untouched.
					_bodyList.Add (bodyList [i].Clone ());
				}
			}

			// Nothing to ask, so no widgets are built and the caller should not show the window.
			if (_bodyList.Count == 0) {
				ShowWindow = false;
				return;
			}

			// Must run before MyBuild, which uses Content, FormButtonOK and ContentButtons from
			// the base form.
			base.Initialize (CommonFormUI.FormType.OkCancelForm, true);
			MyBuild ();

			// Automatic path: suggest batches, then press OK in code; the window is shown only if
			// the batch check fails, so the user can fix it.
			if (showBatchAndSerialNumberAtSameTime & useAutoFill && !_documentType.ForceAskBatches) {
				SugestedButton_Clicked (null);
				// This call sets _itemBatchIsValid; on success it also responds Accept and
				// destroys the window.
				FormButtonOK_Clicked (null);
				if (!_itemBatchIsValid) {
					this.ShowAll ();
				} else {
					ShowWindow = false;
				}
			} else {
				this.ShowAll ();
			}
		}

		//Quantidade informada corresponde a quantidade de números de série
		private bool ValidateSerialNumberFields (DocumentBodyBE body)
		{
			if (body.ListItemSerialNumber == null) {
				return false;
			} else {
				// Count is compared with the decimal quantity, so a fractional quantity such as
				// 2.5 never matches and the line counts as incomplete.
				if (body.ListItemSerialNumber.Count != body.Quantity) {
					return false;
				} else {
					foreach (ItemSerialNumber item in body.ListItemSerialNumber) {
						if (string.IsNullOrEmpty (item.Identifier1)) {
							return false;
						}
						// Identifiers 2 and 3 are required only when the serial number type uses
						// them.
						if (item.SerialNumberType.UseIdentifier2 && string.IsNullOrEmpty (item.Identifier2)) {
							return false;
						}
						if (item.SerialNumberType.UseIdentifier3 && string.IsNullOrEmpty (item.Identifier3)) {
							return false;
						}
					}
					return true;
				}
			}
		}

		private void MyBuild ()
		{
			this.Content.Spacing = 0;
			FormButtonOK.CanFocus = true;

			ScrolledWindow _scroolEnterpriseRegisters = new ScrolledWindow ();
			_scroolEnterpriseRegisters = new ScrolledWindow ();
			_scroolEnterpriseRegisters.Name = "ScroolBarLarge";
			_scroolEnterpriseRegisters.SetPolicy (PolicyType.Automatic, PolicyType.Automatic);
			// A VBox cannot scroll by itself, so it sits in a Viewport inside the ScrolledWindow.
			Viewport viewPort = new Viewport ();
			_scroolEnterpriseRegisters.Add (viewPort);
			this.Content.Add (_scroolEnterpriseRegisters);

			_mainVBox = new VBox (false, 3);
			viewPort.Add (_mainVBox);

			//SHOW ATTRIBUTE OPTIONS
			foreach (DocumentBodyBE body in _bodyList) {
				VBox newBodyItem = GetNewBatchRequestItem (body);
				// Each working line gets a row in the order of _bodyList.
				if (newBodyItem != null) {
					_mainVBox.PackStart (newBodyItem, false, true, 0);
				}
			}

			XDctrButtonWT sugestedButton = new XDctrButtonWT ();
			sugestedButton.Text = Language.Translate (39668);
			sugestedButton.Clicked += SugestedButton_Clicked;

			// The suggest button is added only when some line has a batch; GetNewBatchRequestItem
			// has already created batches for batch-typed lines unless batches are inhibited.
			if (_bodyList.Any (x => x.ItemBatch != null)) {
				this.ContentButtons.PackEnd (sugestedButton, false, false, 5);
			}
		}

		/// <summary>
		/// For each line whose batch has no KeyId, it loads candidate batches, may add an unlimited
		/// unknown batch and subtracts what lines with chosen batches already use. It then selects
		/// the first batch whose stock covers the line's quantity. useControlDictionary keeps the
		/// remaining quantity of each batch Guid picked during this click, so later lines see the
		/// reduced amount.
		/// </summary>
		private void SugestedButton_Clicked (XDctrButtonWT button)
		{
			//preencher os batchs sugeridos.
			Dictionary<Guid, decimal> useControlDictionary = new Dictionary<Guid, decimal> ();
			foreach (DocumentBodyBE body in this._bodyList) {
				if (body.ItemBatch != null && string.IsNullOrEmpty (body.ItemBatch.KeyId)) //Quer dizer que exige lotes, pois, tem ItemBatch criado, mas sem KeyId informado
                {
					ItemBatchProvider itemBatchProvider;
					ItemBE item = null;
					if (GlobalVars.GlobalDictionaryItems.ContainsKey (body.ItemKeyId)) {
						GlobalVars.GlobalDictionaryItems.TryGetValue (body.ItemKeyId, out item);
					} else {
						item = new ItemBE ();
					}
					// The provider flag is true only for stock-controlled items while online.
					itemBatchProvider = new ItemBatchProvider (item.StockControl && !GlobalVars.IsOffline);

					List<ItemBatch> itemBatchList = new List<ItemBatch> ();
					// For stock-controlled output movements only batches with positive quantity
					// are kept, unless offline, where every batch is kept.
					if (item.StockControl && body.ItemBatch.BatchType.MovementType == ItemMovementType.Output) {
						itemBatchList = itemBatchProvider.GetList (body.ItemBatch.ItemKeyId, body.ItemBatch.AttributeCode, body.OriginWarehouse, false).FindAll (x => x.Quantity > 0 || GlobalVars.IsOffline);
					} else {
						itemBatchList = itemBatchProvider.GetList (body.ItemBatch.ItemKeyId, body.ItemBatch.AttributeCode, body.OriginWarehouse, false);
					}

					WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault (x => x.Id == body.OriginWarehouse);
					// The unknown batch is offered only when the origin warehouse auto-fills
					// batches.
					if (warehouse != null && warehouse.AutoFillBatches) {
						bool allowNegativeStock = false;
						// NegativeStockPermission 1 forces allowing and 2 forces denying; any
						// other value falls back to the warehouse setting.
						if (item != null && item.NegativeStockPermission == 1) {
							allowNegativeStock = true;
						} else if (item != null && item.NegativeStockPermission == 2) {
							allowNegativeStock = false;
						} else {
							allowNegativeStock = warehouse.AllowNegativeStock;
						}

						if (allowNegativeStock) {
							// The unknown batch is taken out and added again at the end, so real
							// batches are tried first. If the list lacks it, it is fetched from
							// the provider, or built in memory as a last resort.
							ItemBatch unknownBatch = itemBatchList.FirstOrDefault (x => x.KeyId == Constant.UnknownBatchKeyId);
							if (unknownBatch != null) {
								itemBatchList.Remove (unknownBatch);
							}

							if (unknownBatch == null) {
								unknownBatch = itemBatchProvider.GetUnknownBatch (body.ItemBatch.ItemKeyId, body.ItemBatch.AttributeCode, Constant.UnknownBatchKeyId);
							}

							if (unknownBatch == null) {
								unknownBatch = new ItemBatch () {
									Guid = Guid.NewGuid (),
									ItemKeyId = body.ItemBatch.ItemKeyId,
									KeyId = Constant.UnknownBatchKeyId,
									AttributeCode = body.ItemBatch.AttributeCode,
									WarehouseId = body.OriginWarehouse,
									BatchType = item.BatchType,
									SystemEntryDate = DateTime.Now
								};
							}

							// int.MaxValue makes the unknown batch cover any line quantity.
							unknownBatch.Quantity = int.MaxValue;
							itemBatchList.Add (unknownBatch);
						}
					}

					//Checks the selected batchs and the remaining quantity on document body
					foreach (DocumentBodyBE tmpBody in this._bodyList) {
						// Lines that already have a batch reduce its stock, matched by batch and
						// item key ignoring case. Example: stock 10 and a line of 4 leave 6. A
						// line of 10 or more removes the batch from the list.
						if (tmpBody.ItemBatch != null && !string.IsNullOrEmpty (tmpBody.ItemBatch.KeyId)) {
							ItemBatch batch = itemBatchList.FirstOrDefault (x => x.KeyId.Equals (tmpBody.ItemBatch.KeyId, StringComparison.InvariantCultureIgnoreCase) &&
							                                                     x.ItemKeyId.Equals (tmpBody.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
							if (batch != null) {
								if (tmpBody.Quantity < batch.Quantity) {
									batch.Quantity -= tmpBody.Quantity;
								} else {
									itemBatchList.Remove (batch);
								}
							}
						}
					}

					// Rows name their batch widget "ItemBatchObjectUI" followed by the line Guid.
					ItemBatchObjectUI itemBatchObjectUI = (ItemBatchObjectUI)WidgetUtil.GetElementByName (this._mainVBox, "ItemBatchObjectUI" + body.Guid);
					if (itemBatchObjectUI != null) {
						for (int j = 0; j < itemBatchList.Count; j++) {
							ItemBatch itemBatch = itemBatchList [j];
							// A batch fits if it is unused in this click and its stock covers the
							// line, or if its tracked remainder does. Example: stock 10 and two
							// lines of 6: the first takes it and leaves 4, so the second moves on
							// to the next batch.
							if ((!useControlDictionary.ContainsKey (itemBatch.Guid) && itemBatch.Quantity >= body.Quantity) ||
							    (useControlDictionary.ContainsKey (itemBatch.Guid) && useControlDictionary [itemBatch.Guid] >= body.Quantity)) {
								itemBatchObjectUI.BatchSelected (itemBatch);
								if (!useControlDictionary.ContainsKey (itemBatch.Guid)) {
									decimal remaing = itemBatch.Quantity - body.Quantity;
									useControlDictionary.Add (itemBatch.Guid, remaing);
								} else {
									useControlDictionary [itemBatch.Guid] -= body.Quantity;
								}
								// Only the first fitting batch is selected.
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one row for a line: description with attributes, quantity, a batch widget and one
		/// serial widget per unit. It also changes the line itself. It creates or resizes its batch
		/// and pads its serial list, which the validations in FormButtonOK_Clicked later read.
		/// </summary>
		private VBox GetNewBatchRequestItem (DocumentBodyBE body)
		{
			BatchType batchType = GlobalVars.GlobalDictionaryItems [body.ItemKeyId].BatchType;
			SerialNumberType serialNumberType = GlobalVars.GlobalDictionaryItems [body.ItemKeyId].SerialNumberType;

			VBox result = new VBox (false, 3);
			result.BorderWidth = 5;

			// Registers the line in _values; a second row for the same Guid would throw here.
			_values.Add (body.Guid, new Dictionary<string, object> ());

			HBox principalHBox = new HBox (false, 3);
			principalHBox.Spacing = 10;
			result.PackStart (principalHBox, false, false, 0);

			//ITEM DESCRIPTION AND QUANTITY
			Label label = GetNewLabel (body.ItemDescription, 100, fontSize: SkinUtilsUI.Font.FontSize.H3);
			label.Wrap = true;
			label.Yalign = 0.5f;
			principalHBox.PackStart (label, false, false, 0);

			if (body.AttributesInfo != null && body.AttributesInfo.Attributes != null && body.AttributesInfo.Attributes.Count > 0) {
				string attributesDescription = body.AttributesInfo.Attributes.GetDescription (false);
				// Semicolons are stripped from the attribute description shown under the item
				// name.
				attributesDescription = attributesDescription.Replace (";", "");
				label.Text += "\n" + attributesDescription;
			}

			Label quantityLabel = GetNewLabel ("x " + string.Format ("{0}:", body.QuantityStringN3), 30, fontSize: SkinUtilsUI.Font.FontSize.H3);
			quantityLabel.Yalign = 0.5f;
			quantityLabel.Xalign = 0.0f;
			principalHBox.PackStart (quantityLabel, false, false, 0);

			HBox valueControlsHBox = new HBox (false, 3);
			principalHBox.PackStart (valueControlsHBox, true, true, 0);

			//ITENS
			ItemBatchObjectUI itemBatchObjectUI = null;

			// The batch widget is omitted when the document type inhibits batch requests.
			if (batchType != null && _documentType.BatchesRequest != ExtraInfoRequestType.Inhibited) {
				if (body.ItemBatch == null) {
					body.ItemBatch = new ItemBatch () {
						Guid = Guid.NewGuid (),
						ItemKeyId = body.ItemKeyId,
						BatchType = batchType,
						Quantity = body.Quantity,
						AttributeCode = body.AttributesInfo != null ? ItemAttributeElement.GetKey (body.AttributesInfo.Attributes) : null
					};

					// New batches default their expiration and production dates to now when the
					// type uses them.
					if (body.ItemBatch.BatchType.HasExpirationDate) {
						body.ItemBatch.ExpirationDate = DateTime.Now;
					}

					if (body.ItemBatch.BatchType.HasProductionDate) {
						body.ItemBatch.ProductionDate = DateTime.Now;
					}
				} else {
					// An existing batch is set to the line quantity so the batch and the line
					// agree.
					body.ItemBatch.Quantity = body.Quantity;
				}

				if (body.ItemBatch != null && body.ItemBatch.BatchType != null) {
					itemBatchObjectUI = new ItemBatchObjectUI (this, body, _documentType);

					if (itemBatchObjectUI != null) {
						// When serial widgets share the row, the batch widget gets a fixed scaled
						// width; otherwise it expands.
						if (serialNumberType != null) {
							itemBatchObjectUI.WidthRequest = ViewUtils.scale (300);
							valueControlsHBox.PackStart (itemBatchObjectUI, false, false, 0);
						} else {
							valueControlsHBox.PackStart (itemBatchObjectUI, true, true, 0);
						}
					}
				}
			}
			if (serialNumberType != null && _documentType.SerialNumbersRequest != ExtraInfoRequestType.Inhibited) {
			    //lista de seriais x qtd de seriais
				var listSerialNumberVBox = new VBox ();

				valueControlsHBox.PackStart (listSerialNumberVBox, true, true, 0);

				if (body.ListItemSerialNumber == null) {
					body.ListItemSerialNumber = new List<ItemSerialNumber> ();
				}

				// The loop runs while i is below the decimal quantity, so 3 gives widgets 0–2 and
				// 2.5 also gives 3 widgets.
				for (int i = 0; i < body.Quantity; i++) {
					// Existing serial entries are reused; only missing positions get new ones, and
					// entries beyond the quantity are kept but get no widget.
					if (body.ListItemSerialNumber.Count <= i) {
						// New serial entries point at the line's batch Guid, or Guid.Empty without
						// a batch.
						body.ListItemSerialNumber.Add (new ItemSerialNumber () {
							Guid = Guid.NewGuid (),
							ItemKeyId = body.ItemKeyId,
							SerialNumberType = serialNumberType,
							IsNew = true,
							BatchGuid = body.ItemBatch != null ? body.ItemBatch.Guid : Guid.Empty,
							AttributeCode = body.AttributesInfo != null ? ItemAttributeElement.GetKey (body.AttributesInfo.Attributes) : null
						});
					}
					// The key "<line Guid>.<index>" is what ClearBatchValidationColor looks up,
					// prefixed with "SerialNumberObjectUI.".
					var serialNumberObject = new SerialNumberObjectUI (this, body.Guid.ToString() + "." + i.ToString(), body.ListItemSerialNumber[i], _documentType);
					if (itemBatchObjectUI != null) {
						// Every serial widget of the line hears the batch widget's changes.
						itemBatchObjectUI.BatchChanged += serialNumberObject.OnBatchChangedHandler;
					}
					listSerialNumberVBox.PackStart (serialNumberObject, true, true, 0);
					listSerialNumberVBox.PackStart (new HSeparator (), false, false, 0);
				}
			}
			result.PackStart (new HSeparator (), true, true, 0);

			return result;
		}

		/// <summary>
		/// Clears old highlights, validates serial numbers and batches, and marks failures. Only
		/// when both pass does it publish the results and accept.
		/// </summary>
		public override void FormButtonOK_Clicked (XDctrButtonWT button)
		{
			ClearBatchValidationColor ();

			Focus = FormButtonOK;

			//VALIDATION
			var feedBackManager = new AttributesRequestManager ();
			Tuple<string, string> batchBodyErrors, serialNumberBodyErrors;
			// Both checks run even if the first fails, so both kinds of error can be marked in one
			// press.
			bool isSerialNumberValid = feedBackManager.ValidateItemSerialNumbers (_bodyList, _documentType, out serialNumberBodyErrors);
			if (!isSerialNumberValid) {
				this.SetSerialNumberValidationColor (serialNumberBodyErrors);
			}

			_itemBatchIsValid = feedBackManager.ValidateItemBatch (_bodyList, _documentType, out batchBodyErrors);
			if (!_itemBatchIsValid) {
				this.SetBatchValidationColor (batchBodyErrors);
			}

			// Returning here skips Destroy, so the window stays open for correction.
			if (!isSerialNumberValid || !_itemBatchIsValid) {
				ShowWindow = false;
				return;
			}

			//it needs to re-set manually here. GlobalDictionaryItemBatchs and GlobalDictionaryItemSerialNumbers are mapped by DocumentBodyEntryBO - one item with multiple serialnumbers
			//That object is the one used for validation above, and GlobalDictionaryItemBatchs and GlobalDictionaryItemSerialNumbers needs to be update with the informations
			for (int i = 0; i < _bodyList.Count; i++) {
				if (_bodyList [i].ListItemSerialNumber != null) {
					// Remove-then-add replaces any earlier entry stored under this line Guid.
					if (GlobalVars.GlobalDictionaryItemSerialNumbers.ContainsKey (_bodyList [i].Guid)) {
						GlobalVars.GlobalDictionaryItemSerialNumbers.Remove (_bodyList [i].Guid);
					}
					GlobalVars.GlobalDictionaryItemSerialNumbers.Add (_bodyList [i].Guid, _bodyList [i].ListItemSerialNumber);

					//This is actually the one, preserved list, the one sent to System.Action<List<DocumentBodyBE>> actionToRun. It's not serialnumber, it's items. The list may have repeated elements. 
					_preservedBodyList.First (x => x.Guid == _bodyList [i].Guid).ListItemSerialNumber = _bodyList [i].ListItemSerialNumber;
				}

				// Batches are published the same way as serial lists: into the global dictionary
				// and onto the caller's line with the same Guid.
				if (_bodyList [i].ItemBatch != null) {
					if (GlobalVars.GlobalDictionaryItemBatchs.ContainsKey (_bodyList [i].Guid)) {
						GlobalVars.GlobalDictionaryItemBatchs.Remove (_bodyList [i].Guid);
					}
					GlobalVars.GlobalDictionaryItemBatchs.Add (_bodyList [i].Guid, _bodyList [i].ItemBatch);
					//This is actually the one, preserved list, the one sent to System.Action<List<DocumentBodyBE>> actionToRun. It's not Batch, it's items. The list may have repeated elements. 
					_preservedBodyList.First (x => x.Guid == _bodyList [i].Guid).ItemBatch = _bodyList [i].ItemBatch;
				}
			}

			// Accept is sent, the items grid reconnects its data, and the window is destroyed.
			Respond (ResponseType.Accept);
			XRest.ItemsSelectionWT.GetInstance ().dataGridListView.ReConnectData ();
			this.Destroy ();
		}

		public override void Keyboard_OnEnterKeyPress ()
		{
			// Enter is forwarded only when the focused EntryXD's fourth ancestor is a batch or
			// serial widget; other focus targets ignore Enter.
			if (Focus != null && Focus.GetType () == typeof(EntryXD) && Focus.Parent != null && Focus.Parent.Parent != null && Focus.Parent.Parent.Parent != null && Focus.Parent.Parent.Parent.Parent != null) {
				if (Focus.Parent.Parent.Parent.Parent.GetType () == typeof(ItemBatchObjectUI)) {
					(Focus.Parent.Parent.Parent.Parent as ItemBatchObjectUI).Keyboard_EnterEvent ();
				} else if (Focus.Parent.Parent.Parent.Parent.GetType () == typeof(SerialNumberObjectUI)) {
					(Focus.Parent.Parent.Parent.Parent as SerialNumberObjectUI).Keyboard_EnterEvent (Focus as EntryXD);
				}
			}
		}

		#region Messagem de validação
		/// <summary>
		/// Resets every batch and serial entry to a white background with no tooltip before the
		/// next validation marks errors.
		/// </summary>
		private void ClearBatchValidationColor ()
		{
			foreach (DocumentBodyBE body in _bodyList) {
				//BATCH
				BatchType batchType = GlobalVars.GlobalDictionaryItems [body.ItemKeyId].BatchType;
				if (batchType != null) {
					// The batch entry is named by the line Guid alone, inside the widget named
					// "ItemBatchObjectUI" plus that Guid.
					ItemBatchObjectUI itemBatchObject = (ItemBatchObjectUI)WidgetUtil.GetElementByName (_mainVBox, "ItemBatchObjectUI" + body.Guid.ToString ());
					if (itemBatchObject != null) {
						EntryXD comboboxEntry = (EntryXD)WidgetUtil.GetElementByName (itemBatchObject.Child, body.Guid.ToString ());
						if (comboboxEntry != null) {
							comboboxEntry.BackgroundColor = new Color (255, 255, 255);
							comboboxEntry.HasTooltip = false;
						}
					}
				}

				//SERIAL NUMBER
				SerialNumberType serialNumberType = GlobalVars.GlobalDictionaryItems [body.ItemKeyId].SerialNumberType;
				if (serialNumberType != null) {
					for (int i = 0; i < body.Quantity; i++) {
						string keyId = body.Guid.ToString () + "." + i.ToString ();
						SerialNumberObjectUI itemSnObject = (SerialNumberObjectUI)WidgetUtil.GetElementByName (_mainVBox, "SerialNumberObjectUI." + keyId);
						if (itemSnObject != null) {
							foreach (var item in body.ListItemSerialNumber) {
								// Serial entries are named "<line Guid>.<index>" with "_1", "_2"
								// or "_3" for each identifier.
								EntryXD entry1 = (EntryXD)WidgetUtil.GetElementByName (itemSnObject.Child, keyId + "_1");
								if (entry1 != null) {
									entry1.BackgroundColor = new Color (255, 255, 255);
									entry1.HasTooltip = false;
								}
								if (serialNumberType.UseIdentifier2) {
									EntryXD entry2 = (EntryXD)WidgetUtil.GetElementByName (itemSnObject.Child, keyId + "_2");
									if (entry2 != null) {
										entry2.BackgroundColor = new Color (255, 255, 255);
										entry2.HasTooltip = false;
									}
								}
								if (serialNumberType.UseIdentifier3) {
									EntryXD entry3 = (EntryXD)WidgetUtil.GetElementByName (itemSnObject.Child, keyId + "_3");
									if (entry3 != null) {
										entry3.BackgroundColor = new Color (255, 255, 255);
										entry3.HasTooltip = false;
									}
								}

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Item1 names the failing serial entry and Item2 holds the tooltip message. The part
		/// before the first underscore is the widget key, e.g. "g.2_1" gives "g.2".
		/// </summary>
		private void SetSerialNumberValidationColor (Tuple<string, string> bodyErrors)
		{
			if (bodyErrors != null) {
				string bodyGuid = bodyErrors.Item1.Split ('_') [0];
				SerialNumberObjectUI itemSnObject = (SerialNumberObjectUI)WidgetUtil.GetElementByName (_mainVBox, "SerialNumberObjectUI." + bodyGuid);
				if (itemSnObject != null) {
					EntryXD entryError = (EntryXD)WidgetUtil.GetElementByName (itemSnObject.Child, bodyErrors.Item1);
					if (entryError != null) {
						entryError.HasTooltip = true;
						entryError.TooltipText = bodyErrors.Item2;
						// The failing entry turns red and takes focus, so the user lands on it.
						entryError.BackgroundColor = new Color (200, 20, 20);
						Focus = entryError;
					}
				}
			}
		}

		/// <summary>
		/// Item1 is the line Guid, which names both the batch widget (with the prefix) and its
		/// entry; Item2 is the message.
		/// </summary>
		private void SetBatchValidationColor (Tuple<string, string> bodyErrors)
		{
			if (bodyErrors != null) {
				ItemBatchObjectUI itemBatchObject = (ItemBatchObjectUI)WidgetUtil.GetElementByName (_mainVBox, "ItemBatchObjectUI" + bodyErrors.Item1);
				if (itemBatchObject != null) {
					EntryXD batchErrorEntry = (EntryXD)WidgetUtil.GetElementByName (itemBatchObject.Child, bodyErrors.Item1);
					if (batchErrorEntry != null) {
						batchErrorEntry.HasTooltip = true;
						batchErrorEntry.TooltipText = bodyErrors.Item2;
						batchErrorEntry.BackgroundColor = new Color (200, 20, 20);
						Focus = batchErrorEntry;
					}
				}
			}
		}
		#endregion
	}
}
