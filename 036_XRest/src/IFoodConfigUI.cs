/*
 * Shows a dialog that edits and saves the per-terminal IFoodConfig: the activation flag, the
 * merchant id, the price line, the new-order sound, auto-accept with pre-bill printing, and a grid
 * that maps IFood payment type, method and brand to local payment ids. The constructor builds the
 * widgets, loads the saved record through ConfigProvider, and takes the running IFoodManager from
 * DeliveryExtenderManager.UIExtenders. When that manager is active, the constructor polls the
 * merchant's open or closed state every 25 seconds. Saving an activated config first runs a
 * connection test on a background task, then saves and restarts the manager or offers an
 * application restart. Work on background threads sends its widget updates back to the GTK thread
 * with Application.Invoke.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Timers;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.IFood;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.IO;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Framework;
using XRest.UI_Forms;

namespace XRest
{
	public class IFoodConfigUI : CommonFormUI
	{
		#region Properties

		/// <summary>
		/// Terminal number; its string form is written into SecondaryId, which picks the config
		/// record that is loaded and saved.
		/// </summary>
		private int _terminal;

		/// <summary>
		/// Created only when the manager is active at construction; stopped and disposed when the
		/// dialog is destroyed.
		/// </summary>
		private System.Timers.Timer _statusTimer;
		private Gtk.Label lbStatus;
		private CheckButton _cbActivate;
		private XDctrButtonWT _btOpen;
		private XDctrButtonWT _btClose;

		private EntryXD _txtMerchantId;
		/// <summary>
		/// Runs the connection test without saving (ValidateMerchant(false)).
		/// </summary>
		private XDctrButtonWT _merchantTest = new XDctrButtonWT(ButtonType.Check, "Testar")
		{
			HeightRequest = ViewUtils.scaleHeight(25),
			Image = new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathStyleImageIcon + "transfers.png", 22, 22, true)
		};
		/// <summary>
		/// Holds at most one child: the spinner, the ok image or the not-ok image. An empty
		/// container means the current merchant id is untested, and ValidateMerchant uses that to
		/// decide whether to test again.
		/// </summary>
		private Bin _merchantTestResult = new BinContainer()
		{
			WidthRequest = ViewUtils.scaleHeight(25),
			HeightRequest = ViewUtils.scaleHeight(25)
		};

		private EventBox _imgSpinner = new EventBox()
		{
			Child = new Image(new Gdk.PixbufAnimation(RalnoRa.Utils.Constant.PathImageCommonControls + "spinnerMini.gif"))
			{
				WidthRequest = ViewUtils.scaleHeight(25),
				HeightRequest = ViewUtils.scaleHeight(25),
			},
			Sensitive = false,
		};
		/// <summary>
		/// ValidateMerchant compares against this instance by reference to reuse an earlier
		/// successful test.
		/// </summary>
		private Image _imgOk = new Image(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "button_ok.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25), true));
		private Image _imgNotOk = new Image(new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "cross.png", ViewUtils.scaleHeight(25), ViewUtils.scaleHeight(25), true));

		private CheckButton _cbBeepOnNewOrder;
		private CheckButton _cbAutoAccept;
		private CheckButton _cbPrintScontaInAutoAccept;
		private XDctrGridView<IFoodPaymentMatch> _paymentsMatchGrid;
		private ComboBoxXD _cbPriceLine;

		private XDctrButtonWT _btUploadItems;

		private XDctrButtonWT _customizeSound;

		/// <summary>
		/// Lookup tables for the grid formatters; codes not found in them are shown as stored.
		/// </summary>
		private Dictionary<string, string> _paymentTypes = IFoodPaymentMatchTranslation.GetTypes();
		private Dictionary<string, string> _paymentMethods = IFoodPaymentMatchTranslation.GetMethods();

		private IFoodManager _iFoodManager;
		private WaitingWT _waiting;

		/// <summary>
		/// Loaded at construction and edited in place: AddPayment changes PaymentsMatch and the
		/// sound selector changes CustomSoundInfo before SaveConfig persists everything.
		/// </summary>
		private IFoodConfig _ifoodConfig;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Build must run before LoadConfig, which writes into the widgets Build creates. The
		/// manager lookup must precede StartUpdateStatus, which reads _iFoodManager.
		/// </summary>
		public IFoodConfigUI(Window parentForm, int terminal) : base(parentForm, 800, 700, "IFoodConfigUI", "IFood")
		{
			_terminal = terminal;

			Initialize(CommonFormUI.FormType.OkCancelForm, true);

			Build();
			LoadConfig();

			// Null when no "IFood" extender is registered; status polling and the upload button
			// then stay off.
			_iFoodManager = DeliveryExtenderManager.UIExtenders.ContainsKey("IFood") ? (IFoodManager) DeliveryExtenderManager.UIExtenders["IFood"].Extender : null;
			StartUpdateStatus();

			ShowAll();
		}

		#endregion Constructors

		#region Private Methods

		private void Build()
		{
			FormButtonOK.Text = "Gravar";

			var MainHBox = new HBox();

			_cbActivate = GetNewCheckBox("Ativar", -1, true, false);
			MainHBox.PackStart(_cbActivate, false, false, 1);

			lbStatus = GetNewLabel("", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			lbStatus.WidthRequest = ViewUtils.scale(150);
			lbStatus.Text = "Estado: Desativo";

			_btOpen = new XDctrButtonWT(ButtonType.Save, "Abrir Restaurante")
			{
				WidthRequest = ViewUtils.scale(190),
				HeightRequest = ViewUtils.scaleHeight(25),
				Image = new Gdk.Pixbuf(Constant.PathImageControls + "ok.png", 22, 22, true)
			};
			// Both buttons stay disabled until UpdateStatus reports a merchant status.
			_btOpen.Sensitive = false;
			_btOpen.Clicked += delegate
			{
				BtOpenClose_Clicked(IFoodAvailabilityStatus.AVAILABLE);
			};

			_btClose = new XDctrButtonWT(ButtonType.Help, "Fechar Restaurante")
			{
				WidthRequest = ViewUtils.scale(190),
				HeightRequest = ViewUtils.scaleHeight(25),
				Image = new Gdk.Pixbuf(Constant.PathImageControls + "cancel.png", 22, 22, true)
			};
			_btClose.Sensitive = false;
			_btClose.Clicked += delegate
			{
				BtOpenClose_Clicked(IFoodAvailabilityStatus.UNAVAILABLE);
			};

			MainHBox.PackEnd(_btClose, false, false, 5);
			MainHBox.PackEnd(_btOpen, false, false, 5);
			MainHBox.PackEnd(lbStatus, false, false, 0);

			Frame frameCredentials = new Frame("Credenciais");
			// Styles the frame's caption when the frame exposes it as a child label.
			if (frameCredentials.Children.Length > 0)
			{
				SkinUtilsUI.Font.SetLabelFont(frameCredentials.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			}

			Gtk.VBox container = new VBox()
			{
				BorderWidth = 5,
			};

			var hb = new HBox();

			Label _txtMerchantIdLb = GetNewLabel("MerchantId", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			_txtMerchantId = GetNewEntryText("", 320, 100, true);
			_imgSpinner.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));

			hb.PackStart(_txtMerchantIdLb, false, false, 5);
			hb.PackStart(_txtMerchantId, false, false, 5);
			hb.PackStart(_merchantTestResult, false, false, 5);
			hb.PackStart(_merchantTest, false, false, 5);

			// Editing the id discards the previous test result, so the next save or test contacts
			// the service again.
			_txtMerchantId.Changed += delegate
			{
				if (_merchantTestResult.Child != null)
				{
					_merchantTestResult.Remove(_merchantTestResult.Child);
				}
			};

			_merchantTest.Clicked += delegate
			{
				ValidateMerchant(false);
			};

			container.PackStart(hb, false, false, 5);

			frameCredentials.Add(container);

			Content.PackStart(MainHBox, false, false, 1);

			Content.PackStart(frameCredentials, false, false, 1);

			Frame frameOptions = new Frame("Opções: ");
			if (frameOptions.Children.Length > 0)
			{
				SkinUtilsUI.Font.SetLabelFont(frameOptions.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			}

			Gtk.VBox containerOptions = new VBox()
			{
				BorderWidth = 5,
			};

			var hb2 = new HBox();

			var lblIfoodPriceLine = new Label(Language.Translate(30467));
			lblIfoodPriceLine.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lblIfoodPriceLine);

			hb2.PackStart(lblIfoodPriceLine, false, false, 0);

			_cbPriceLine = new ComboBoxXD(new string[] { "1", "2", "3", "4", "5" });
			_cbPriceLine.Active = 0;
			hb2.PackStart(_cbPriceLine, false, false, 10);

			containerOptions.PackStart(hb2, false, false, 5);

			var customSoundHBox = new HBox();
			_customizeSound = new XDctrButtonWT(ButtonType.Edit, "Personalizar som")
			{
				HeightRequest = ViewUtils.scaleHeight(25),
				Image = new Gdk.Pixbuf(Constant.PathImageControls + "edit.png", 22, 22, true)
			};

			_cbBeepOnNewOrder = GetNewCheckBox("Aviso sonoro ao receber novos pedidos.", 280, true, false);
			// The sound can only be customised while the beep option is checked.
			_cbBeepOnNewOrder.Toggled += delegate
			{
				_customizeSound.Sensitive = _cbBeepOnNewOrder.Active;
			};

			customSoundHBox.PackStart(_cbBeepOnNewOrder, false, false, 5);

			_customizeSound.Clicked += delegate
			{
				// Custom sound needs mplayer. On Windows the message names a tools folder two
				// directory levels above the current directory.
				if (!AlertSystem.IsMplayerAvailable())
				{
					string msgData1 = String.Empty;
					if (Platform.IsWindows)
					{
						msgData1 = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. O mesmo é normalmente distribuido com a instalação do software XD em " + String.Format("{0}{1}tools{2}mplayer.", System.IO.Path.GetFullPath(System.IO.Path.Combine("..", "..")), System.IO.Path.DirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar) + " Deve assegurar que o mplayer está presente na pasta em questão antes de configurar audio personalizado.";
					}
					else
					{
						msgData1 = "O leitor de multimédia 'mplayer' não foi detectado no seu sistema. É necessário instalar o mplayer para configurar audio personalizado. Pode instalar o mesmo a partir da consola/terminal executando o comando 'sudo apt-get install mplayer'.";
					}

					MessageDispatcher.Show(msgData1, Constant.ApplicationName, MessageButton.Ok, MessageImage.Info);
					return;
				}

				var customSoundUI = new CustomSoundSelectorUI(this, "IFOOD_SOUND");
				// The chosen media goes only into the in-memory config; it is written to storage
				// only if the dialog is later saved.
				customSoundUI.Updated += delegate
				{
					if (_ifoodConfig != null)
					{
						_ifoodConfig.CustomSoundInfo = customSoundUI.MediaInfo;
					}
				};
				customSoundUI.MediaInfo = _ifoodConfig?.CustomSoundInfo;
			};

			customSoundHBox.PackStart(_customizeSound, false, false, 5);

			containerOptions.PackStart(customSoundHBox, false, false, 5);

			var acceptHBox = new HBox();
			_cbAutoAccept = GetNewCheckBox("Aceitar pedidos automaticamente", 280, true, false);
			_cbPrintScontaInAutoAccept = GetNewCheckBox("Imprimir Pré-Conta quando aceitar um pedido automaticamente", -1, true, false);
			// Printing the pre-bill only applies to auto-accepted orders, so it starts disabled.
			_cbPrintScontaInAutoAccept.Sensitive = false;
			// Every toggle clears the print option. LoadConfig therefore sets auto-accept before
			// the print flag, or the loaded print value would be wiped.
			_cbAutoAccept.Toggled += delegate
			{
				_cbPrintScontaInAutoAccept.Sensitive = _cbAutoAccept.Active;
				_cbPrintScontaInAutoAccept.Active = false;
			};

			acceptHBox.PackStart(_cbAutoAccept, false, false, 5);
			acceptHBox.PackStart(_cbPrintScontaInAutoAccept, true, true, 5);

			containerOptions.PackStart(acceptHBox, true, true, 5);

			frameOptions.Add(containerOptions);

			Content.PackStart(frameOptions, false, false, 1);

			//Menu
			_btUploadItems = new XDctrButtonWT(ButtonType.Arrow)
			{
				Image = new Gdk.Pixbuf(Constant.PathImageTables + "arrow_up.png", 32, 32, true)
			};
			_btUploadItems.Text = "Cadastrar Produtos";
			// Enabled by StartUpdateStatus only if the manager reports it is authenticated.
			_btUploadItems.Sensitive = false;

			ContentButtons.PackStart(new Dummie(), false, false, 5);
			ContentButtons.PackStart(_btUploadItems, false, false, 0);

			_btUploadItems.Clicked += BtUploadItems_Clicked;

			Label paymentMatchLb = GetNewLabel("\"Match\" de pagamentos permitidos:", -1, 0.0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			paymentMatchLb.WidthRequest = ViewUtils.scale(230);
			var btRegisterPayment = new XDctrButtonWT(ButtonType.New, "Adicionar pagamento")
			{
				WidthRequest = ViewUtils.scale(195),
				HeightRequest = ViewUtils.scaleHeight(25),
				Image = new Gdk.Pixbuf(Constant.PathImageControls + "white_add.png", 22, 22, true)
			};
			btRegisterPayment.Clicked += AddPayment;
			var btDeletePayment = new XDctrButtonWT(ButtonType.Remove, "Remover selecionado")
			{
				WidthRequest = ViewUtils.scale(195),
				HeightRequest = ViewUtils.scaleHeight(25),
				Image = new Gdk.Pixbuf(Constant.PathImageControls + "white_remove.png", 22, 22, true)
			};
			btDeletePayment.Clicked += RemovePayment;

			var paymentMatchHb = new HBox();
			paymentMatchHb.PackStart(paymentMatchLb, false, false, 0);
			paymentMatchHb.PackStart(btRegisterPayment, false, false, 5);
			paymentMatchHb.PackStart(btDeletePayment, false, false, 0);

			Content.PackStart(paymentMatchHb, false, false, 1);

			// The first three columns show IFood codes through the formatters below. Only the
			// PaymentId column sets CanEdit, offering local payments as "id-description" (id 4
			// described "Cash" shows "4-Cash").
			var paymentsGridDef = new List<XDctrGridViewColumn.Settings>();
			paymentsGridDef.Add(new XDctrGridViewColumn.Settings("IFoodPaymentType", typeof(string), true, false)
			{
				Caption = "Onde",
				Formatter = PaymentTypeDisplayFormat
			});
			paymentsGridDef.Add(new XDctrGridViewColumn.Settings("IFoodPaymentMethod", typeof(string), true, false)
			{
				Caption = "Forma",
				Formatter = PaymentMethodDisplayFormat
			});
			paymentsGridDef.Add(new XDctrGridViewColumn.Settings("IFoodPaymentBrand", typeof(string), true, false)
			{
				Caption = "Bandeira",
				Formatter = PaymentBrandDisplayFormat
			});
			paymentsGridDef.Add(new XDctrGridViewColumn.Settings("PaymentId", typeof(int), true, false)
			{
				Caption = "Pagamento",
				Values = GlobalVars.GlobalListPaymentType.ToDictionary(x => (object) x.Id, y => y.Id + "-" + y.Description),
				CanEdit = true
			});

			// Created without rows; LoadConfig or AddPayment supplies the list.
			_paymentsMatchGrid = new XDctrGridView<IFoodPaymentMatch>(null, null, paymentsGridDef, false, false);

			Content.PackStart(_paymentsMatchGrid, true, true, 1);

			// Busy overlay shown around the upload and open/close work.
			_waiting = new WaitingWT(MainFixed);
		}

		/// <summary>
		/// If the store has no record, p.Get returns false and the widgets keep the defaults set in
		/// Build, while _ifoodConfig keeps only the terminal id.
		/// </summary>
		private void LoadConfig()
		{
			ConfigProvider p = new ConfigProvider();

			if (_ifoodConfig == null)
			{
				_ifoodConfig = new IFoodConfig()
				{
					SecondaryId = _terminal.ToString()
				};
			}

			if (p.Get(_ifoodConfig))
			{
				_cbActivate.Active = _ifoodConfig.Active;
				_txtMerchantId.Text = _ifoodConfig.MerchantId;
				_cbBeepOnNewOrder.Active = _ifoodConfig.BeepOnNewOrder;
				_customizeSound.Sensitive = _ifoodConfig.BeepOnNewOrder;
				_cbAutoAccept.Active = _ifoodConfig.AutoAccept;
				_cbPrintScontaInAutoAccept.Active = _ifoodConfig.PrintScontaInAutoAccept;
				_paymentsMatchGrid.SetSource(_ifoodConfig.PaymentsMatch);
				_cbPriceLine.Active = _ifoodConfig.PriceLine - 1;
			}
		}
		/// <summary>
		/// Reads IsAuthenticated once to enable upload. Polling starts only if the manager is
		/// active; otherwise the label stays "Desativo" with both buttons disabled.
		/// </summary>
		private void StartUpdateStatus()
		{
			if (_iFoodManager != null)
			{
				var authenticated = _iFoodManager.IsAuthenticated;
				_btUploadItems.Sensitive = authenticated;
				if (_iFoodManager.IsActive)
				{
					// Immediate first check so the label does not wait for the first timer tick.
					UpdateStatus();

					_statusTimer = new System.Timers.Timer();
					_statusTimer.AutoReset = true;
					_statusTimer.Interval = 25000;
					// Elapsed fires on a thread-pool thread, which is why UpdateStatus marshals
					// its widget changes through Application.Invoke.
					_statusTimer.Elapsed += delegate
					{
						UpdateStatus();
					};
					_statusTimer.Enabled = true;

					// Stops polling so no status call touches widgets of a destroyed dialog.
					Destroyed += delegate
					{
						_statusTimer.Stop();
						_statusTimer.Dispose();
					};
				}
			}
		}

		/// <summary>
		/// Queries the merchant on the calling thread, then applies the result on the GTK thread.
		/// Null disables both buttons; true (open) enables only Close; false enables only Open.
		/// </summary>
		private void UpdateStatus()
		{
			bool? status = _iFoodManager.IsActive ? _iFoodManager.GetMerchantStatus() : null;

			Application.Invoke(delegate
			{
				if (status == null)
				{
					_btOpen.Sensitive = false;
					_btClose.Sensitive = false;
					lbStatus.Text = "Estado: Desativo";
				}
				else
				{
					_btOpen.Sensitive = !status.Value;
					_btClose.Sensitive = status.Value;
					lbStatus.Text = status.Value ? "Estado: Aberto" : "Estado: Fechado";
				}
			});
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			base.FormButtonExit_Clicked(button);
		}

		/// <summary>
		/// An activated config must pass the merchant test before saving; a deactivated one is
		/// saved without contacting the service.
		/// </summary>
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			if (_cbActivate.Active)
			{
				ValidateMerchant(true);
			}
			else
			{
				SaveConfig();
			}
		}

		/// <summary>
		/// With save set, saving happens only after a passing test. A result image left from an
		/// earlier test is reused until the id is edited, so repeated saves do not retest.
		/// </summary>
		private void ValidateMerchant(bool save)
		{
			if (String.IsNullOrWhiteSpace(_txtMerchantId.Text))
			{
				MessageDG.ShowExclamation(this, "IFOOD", "Necessário definir o MerchantId.\nPara obter o merchantId entre em contacto com a ifood.");
				return;
			}

			// No result shown yet: lock the inputs and dialog buttons, show the spinner and run
			// TestConnection on a thread-pool task.
			if (_merchantTestResult.Child == null)
			{
				_txtMerchantId.Sensitive = false;
				_merchantTest.Sensitive = false;
				FormButtonOK.Sensitive = false;
				FormButtonExit.Sensitive = false;

				if (_merchantTestResult.Child != null)
				{
					_merchantTestResult.Remove(_merchantTestResult.Child);
				}
				_merchantTestResult.Add(_imgSpinner);
				_merchantTestResult.ShowAll();

				new System.Threading.Tasks.Task(delegate
				{
					bool result = IFoodManager.TestConnection(_txtMerchantId.Text);
					// Swaps the spinner for the ok or not-ok image and unlocks the inputs on the
					// GTK thread before acting on the result.
					Application.Invoke(delegate
					{
						if (_merchantTestResult.Child != null)
						{
							_merchantTestResult.Remove(_merchantTestResult.Child);
						}
						if (result)
						{
							_merchantTestResult.Add(_imgOk);
						}
						else
						{
							_merchantTestResult.Add(_imgNotOk);
						}
						_merchantTestResult.ShowAll();

						_txtMerchantId.Sensitive = true;
						_merchantTest.Sensitive = true;
						FormButtonOK.Sensitive = true;
						FormButtonExit.Sensitive = true;

						if (save)
						{
							if (result)
							{
								SaveConfig();
							}
							else
							{
								MessageDG.ShowExclamation(this, "IFOOD", "Falha de autenticação com a ifood.\nVerifique o MerchantId.");
							}
						}
					});
				}).Start();
			}
			else
			{
				// Reuses the earlier result; the dialog buttons are locked while a test runs, so
				// here the child is the ok or not-ok image and only ok allows saving.
				if (save)
				{
					if (_merchantTestResult.Child == _imgOk)
					{
						SaveConfig();
					}
					else
					{
						MessageDG.ShowExclamation(this, "IFOOD", "Falha de autenticação com a ifood.\nVerifique o MerchantId.");
					}
				}
			}
		}

		/// <summary>
		/// A failed save or a declined confirmation leaves the dialog open with nothing changed.
		/// Any exception is logged and shown.
		/// </summary>
		private void SaveConfig()
		{
			try
			{
				// Confirmation is asked only when auto-accept is being turned on (checked now,
				// false in the stored config); answering No aborts before anything is copied.
				if (_cbAutoAccept.Active && _cbAutoAccept.Active != _ifoodConfig.AutoAccept)
				{
					if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(45857) + "\n\n" + Language.Translate(45858) + "\n    " + Language.Translate(45860) + "\n    " + Language.Translate(45861)) == MessageDG.MessageResponse.No)
					{
						return;
					}
				}

				// Copies every widget value into the config object; PaymentsMatch and
				// CustomSoundInfo were already updated in place.
				_ifoodConfig.SecondaryId = _terminal.ToString();
				_ifoodConfig.Active = _cbActivate.Active;
				_ifoodConfig.MerchantId = _txtMerchantId.Text;
				_ifoodConfig.BeepOnNewOrder = _cbBeepOnNewOrder.Active;
				_ifoodConfig.AutoAccept = _cbAutoAccept.Active;
				_ifoodConfig.PrintScontaInAutoAccept = _cbPrintScontaInAutoAccept.Active;
				_ifoodConfig.PriceLine = Convert.ToInt32(_cbPriceLine.ActiveText);


				ConfigProvider p = new ConfigProvider();

				if (!p.Save(_ifoodConfig))
				{
					MessageDG.ShowError(this, $"IFood", "Erro ao gravar configuração.");
				}
				else
				{
					// A running manager is restarted with the new settings; without one the user
					// is offered an application restart.
					if (_iFoodManager != null)
					{
						_iFoodManager.RestartManager();
					}
					else
					{
						Restart();
					}
					// Closes the dialog after a successful save, whatever the answer to the
					// restart prompt.
					Destroy();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, $"IFood", ex.Message);
			}
		}

		/// <summary>
		/// Gate for upload and open/close: the on-screen id and activation must match the saved
		/// config, a merchant id must be saved, and the manager must be authenticated.
		/// </summary>
		private bool ValidateConfig()
		{
			if (_txtMerchantId.Text != _ifoodConfig.MerchantId || _cbActivate.Active != _ifoodConfig.Active)
			{
				MessageDG.ShowExclamation(this, "IFOOD", "Grave as configurações antes de continuar!");
				return false;
			}

			if (String.IsNullOrEmpty(_ifoodConfig.MerchantId))
			{
				MessageDG.ShowExclamation(this, "IFOOD", "Necessário definir o MerchantId.\nPara obter o merchantId entre em contacto com a ifood.");
				return false;
			}

			// testa a autenticação com a ifood
			if (!_iFoodManager.IsAuthenticated)
			{
				MessageDG.ShowExclamation(this, "IFOOD", "Falha de autenticação com a ifood.\nVerifique o MerchantId.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only one upload runs at a time, tracked by IFoodManager.UploadProcessId. The
		/// confirmation warns that online menu entries absent locally will be deleted.
		/// </summary>
		private void BtUploadItems_Clicked(XDctrButtonWT button)
		{
			if (BackgroundProcessManager.Exists(IFoodManager.UploadProcessId))
			{
				MessageDispatcher.Show("O processo de cadastrar produtos já está a decorrer.", "Cadastrar Produtos", MessageButton.Ok, MessageImage.Info);
				return;
			}

			if (!ValidateConfig())
			{
				return;
			}

			if (MessageDG.ShowQuestionYesNo(this, "IFood", "Ao executar esta função todos as familias, artigos e detalhes associados que estejam presentes no seu cardápio IFood online e não façam parte do software XD serão eliminados.\nDeseja continuar?") == MessageDG.MessageResponse.Yes)
			{
				_waiting.Start();
				new System.Threading.Thread(() =>
				{
					bool error = false;
					List<ItemBE> itemsList = null;
					try
					{
						if (GlobalVars.GlobalListItemBE != null && GlobalVars.GlobalListItemGroups != null)
						{
							// Joins items to their groups and keeps items that are not
							// discontinued, have no attributes, and whose key neither starts with
							// "_" nor equals "9018". An item must also be online itself (1), or be
							// 0 and belong to an online family. Results are ordered by
							// description, so an item with 0 in an online family is uploaded.
							itemsList = GlobalVars.GlobalListItemBE.Join(GlobalVars.GlobalListItemGroups, item => item.GroupId, family => family.Id, (item, family) => new { item = item, family = family }).Where(a => !a.item.Discontinued && !a.item.KeyId.StartsWith("_") && !a.item.AttributeInfo.HasAttributes && !a.item.KeyId.Equals("9018") && (a.item.AvailableOnline == 1 || (a.item.AvailableOnline == 0 && a.family.AvailableOnline))).OrderBy(a => a.item.Description).Select(a => a.item).ToList();
						}
					}
					catch
					{
						// Any failure while selecting items is reported as one generic error.
						error = true;
					}

					// The overlay is stopped before the messages and before UploadMenu, which then
					// runs on this same background thread.
					_waiting.Stop();

					if (error)
					{
						MessageDispatcher.Show("Ocorreu um erro a selecionar os produtos para cadastrar.", "Cadastrar Produtos", MessageButton.Ok, MessageImage.Error);
						return;
					}

					if (itemsList == null || itemsList.Count == 0)
					{
						MessageDispatcher.Show("Não existem  produtos para cadastrar.", "Cadastrar Produtos", MessageButton.Ok, MessageImage.Info);
						return;
					}

					_iFoodManager.UploadMenu(itemsList);
				}).Start();
			}
		}

		/// <summary>
		/// Requires a validated, saved and active config. Both buttons are disabled and the status
		/// change runs on a new thread, which then refreshes the status label through UpdateStatus.
		/// </summary>
		private void BtOpenClose_Clicked(IFoodAvailabilityStatus newStatus)
		{
			if (ValidateConfig())
			{
				if (!_ifoodConfig.Active)
				{
					MessageDG.ShowError(this, "IFood", "Não pode atualizar o estado do restaurante se não tiver a configuração ativa.");
					return;
				}

				// Both buttons stay disabled until UpdateStatus sets them again from the merchant
				// status.
				_btOpen.Sensitive = _btClose.Sensitive = false;
				_waiting.Start();

				new System.Threading.Thread(() =>
				{
					bool status = _iFoodManager.UpdateMerchantStatus(newStatus, string.Empty);
					Log.Write(string.Format("IFOOD: Restaurante colocado {0} - {1}", newStatus, status));
					UpdateStatus();

					_waiting.Stop();

					if (status)
					{
						// A status change that succeeded while the manager is no longer
						// authenticated leads to the restart prompt, shown on the GTK thread.
						if (_iFoodManager == null || (_iFoodManager != null && !_iFoodManager.IsAuthenticated))
						{
							Application.Invoke(delegate
							{
								Restart();
							});

							return;
						}
					}
					else
					{
						MessageDispatcher.Show("Erro ao atualizar estado do restaurante.", "IFood", MessageButton.Ok, MessageImage.Error);
					}
				}).Start();
			}
		}

		/// <summary>
		/// The dialog receives the current list; PaymentMatch stays null when nothing is chosen.
		/// After adding, the list is re-sorted by type, then method, then brand, and the grid is
		/// reloaded from it.
		/// </summary>
		private void AddPayment(XDctrButtonWT button)
		{
			var ui = new IFoodConfigNewPaymentUI(this, _ifoodConfig.PaymentsMatch);
			if (ui.PaymentMatch != null)
			{
				_ifoodConfig.PaymentsMatch.Add(ui.PaymentMatch);
				_ifoodConfig.PaymentsMatch = _ifoodConfig.PaymentsMatch.OrderBy(x => x.IFoodPaymentType).ThenBy(x => x.IFoodPaymentMethod).ThenBy(x => x.IFoodPaymentBrand).ToList();
				_paymentsMatchGrid.SetSource(_ifoodConfig.PaymentsMatch);
			}
		}

		private void RemovePayment(XDctrButtonWT button)
		{
			_paymentsMatchGrid.RemoveSelectedRow();
		}

		/// <summary>
		/// The prompt says "iniciar" when Activate is checked and "terminar" otherwise; answering
		/// No leaves the application running with the old service state.
		/// </summary>
		private void Restart()
		{
			string op = "iniciar";

			if (!_cbActivate.Active)
			{
				op = "terminar";
			}

			if (MessageDG.ShowQuestionYesNo(this, "IFOOD", "Para " + op + " o serviço IFOOD é necessário reniciar a aplicação.\nPretende reiniciar?") == MessageDG.MessageResponse.Yes)
			{
				Shutdown.RestartXD();
			}
		}

		/// <summary>
		/// Null cells stay null; codes missing from _paymentTypes are shown unchanged.
		/// </summary>
		private string PaymentTypeDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
		{
			if (line["IFoodPaymentType"] == null) { return null; }
			string key = line["IFoodPaymentType"].ToString();
			if (!_paymentTypes.ContainsKey(key))
			{
				return key;
			}
			else
			{
				return _paymentTypes[key];
			}
		}

		private string PaymentMethodDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
		{
			if (line["IFoodPaymentMethod"] == null) { return null; }
			string key = line["IFoodPaymentMethod"].ToString();
			// An empty method is shown as "<Qualquer>", meaning the match is not limited to one
			// method.
			if (string.Empty.Equals(key))
			{
				return "<Qualquer>";
			}
			else if (!_paymentMethods.ContainsKey(key))
			{
				return key;
			}
			else
			{
				return _paymentMethods[key];
			}
		}

		private string PaymentBrandDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
		{
			if (line["IFoodPaymentBrand"] == null) { return null; }
			// An empty brand is likewise shown as "<Qualquer>"; any other brand text is shown as
			// stored.
			if (string.Empty.Equals(line["IFoodPaymentBrand"]))
			{
				return "<Qualquer>";
			}
			else
			{
				return line["IFoodPaymentBrand"].ToString();
			}
		}

		#endregion Private Methods
	}
}
