using System;
using Gtk;

namespace SytaRix
{
	public partial class ConfigurationWindow : Gtk.Window
	{
		private global::Gtk.VBox vbox2;

		private global::Gtk.HBox hbox3;

		private global::Gtk.Label lbConfigurationTitle;

		private global::Gtk.Notebook notebook1;

		private global::Gtk.Table table2;

		private global::Gtk.RadioButton rbMySQL;

		private global::Gtk.RadioButton rbSQLite;

		private global::Gtk.Label lbTab1;

		private global::Gtk.VBox vbox3;

		private global::Gtk.Table table1;

		private global::Gtk.Label lbPrinterItems;

		private global::Gtk.Label lbPrinterItems1;

		private global::Gtk.Label lbRefresh;

		private global::Gtk.Table table4;

		private global::Gtk.CheckButton chkIsShowingClosedRequests;

		private global::Gtk.CheckButton chkOrderDesc;

		private global::Gtk.CheckButton chkPlaySoundOnChanges;

		private global::Gtk.CheckButton chkSaveState;

		private global::Gtk.CheckButton chkSendMessage;

		private global::Gtk.CheckButton chkShowByOrders;

		private global::Gtk.Entry txtBoardsToExclude;

		private global::Gtk.Entry txtRefreshTime;

		private global::Gtk.Entry txtTerminal;

		private global::Gtk.Label lbtab2;

		private global::Gtk.Table table3;

		private global::Gtk.ColorButton cbBackground;

		private global::Gtk.ColorButton cbBoxColor;

		private global::Gtk.CheckButton chkFullScreen;

		private global::Gtk.ComboBox comboScreen;

		private global::Gtk.Label labelHeight;

		private global::Gtk.Label labelWidth;

		private global::Gtk.Label lbBackGroundColor;

		private global::Gtk.Label lbBorderColor;

		private global::Gtk.Label lbBorderColor3;

		private global::Gtk.SpinButton txtHeight;

		private global::Gtk.SpinButton txtWidth;

		private global::Gtk.Label lbtab3;

		private global::Gtk.HBox hbox2;

		private global::Gtk.Entry txtDatabaseURI;

		private global::Gtk.HBox hbox6;

		private global::Gtk.Entry txtMySqlHost;

		private global::Gtk.Entry txtMySqlPort;

		private global::Gtk.Entry txtMySqlUser;

		private global::Gtk.Entry txtMySqlPassword;

		private global::Gtk.Entry txtMySqlDatabaseName;

		private global::Gtk.Label label13;

		private global::Gtk.Label label14;

		private global::Gtk.Label label15;

		private global::Gtk.Label label16;

		private global::Gtk.Label label21;

		private global::Gtk.Button btnExitApplication;

		private global::Gtk.Button btnMySQLTest;

		private global::Gtk.Button button6;

		private global::Gtk.Label label7;

		private global::Gtk.HBox hbox4;

		private global::Gtk.Button btSave;

		private global::Gtk.Fixed fixed2;

		private global::Gtk.Label lblLicenseReference;

		private global::Gtk.Label lbversion;

		private global::Gtk.Button btClose;

		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			// Widget SytaRix.ConfigurationWindow
			this.Name = "SytaRix.ConfigurationWindow";
			this.Title = global::Mono.Unix.Catalog.GetString("ConfigurationWindow");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Decorated = false;
			// Container child SytaRix.ConfigurationWindow.Gtk.Container+ContainerChild
			this.vbox2 = new global::Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			this.vbox2.BorderWidth = ((uint)(10));
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox3 = new global::Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			// Container child hbox3.Gtk.Box+BoxChild
			this.lbConfigurationTitle = new global::Gtk.Label();
			this.lbConfigurationTitle.Name = "lbConfigurationTitle";
			this.lbConfigurationTitle.LabelProp = global::Mono.Unix.Catalog.GetString("<b>Configurações</b>");
			this.lbConfigurationTitle.UseMarkup = true;
			this.hbox3.Add(this.lbConfigurationTitle);
			global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.lbConfigurationTitle]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			this.vbox2.Add(this.hbox3);
			global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox3]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.notebook1 = new global::Gtk.Notebook();
			this.notebook1.CanFocus = true;
			this.notebook1.Name = "notebook1";
			this.notebook1.CurrentPage = 2;
			// Container child notebook1.Gtk.Notebook+NotebookChild
			this.table2 = new global::Gtk.Table(((uint)(2)), ((uint)(3)), false);
			this.table2.Name = "table2";
			this.table2.RowSpacing = ((uint)(6));
			this.table2.ColumnSpacing = ((uint)(6));
			this.table2.BorderWidth = ((uint)(10));
			// Container child table2.Gtk.Table+TableChild
			this.btnMySQLTest = new global::Gtk.Button();
			this.btnMySQLTest.CanFocus = true;
			this.btnMySQLTest.Name = "btnMySQLTest";
			this.btnMySQLTest.UseUnderline = true;
			this.btnMySQLTest.Label = global::Mono.Unix.Catalog.GetString("Testar ligação");
			this.table2.Add(this.btnMySQLTest);
			global::Gtk.Table.TableChild w4 = ((global::Gtk.Table.TableChild)(this.table2[this.btnMySQLTest]));
			w4.TopAttach = ((uint)(1));
			w4.BottomAttach = ((uint)(2));
			w4.LeftAttach = ((uint)(2));
			w4.RightAttach = ((uint)(3));
			w4.XOptions = global::Gtk.AttachOptions.Fill;
			w4.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.button6 = new global::Gtk.Button();
			this.button6.CanFocus = true;
			this.button6.Name = "button6";
			this.button6.UseUnderline = true;
			this.button6.Label = global::Mono.Unix.Catalog.GetString("Testar ligação");
			this.table2.Add(this.button6);
			global::Gtk.Table.TableChild w5 = ((global::Gtk.Table.TableChild)(this.table2[this.button6]));
			w5.LeftAttach = ((uint)(2));
			w5.RightAttach = ((uint)(3));
			w5.XOptions = global::Gtk.AttachOptions.Fill;
			w5.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.hbox2 = new global::Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2.Gtk.Box+BoxChild
			this.label7 = new global::Gtk.Label();
			this.label7.Name = "label7";
			this.label7.Xalign = 1F;
			this.label7.LabelProp = global::Mono.Unix.Catalog.GetString("L:");
			this.hbox2.Add(this.label7);
			global::Gtk.Box.BoxChild w6 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.label7]));
			w6.Position = 0;
			w6.Expand = false;
			w6.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.txtDatabaseURI = new global::Gtk.Entry();
			this.txtDatabaseURI.CanFocus = true;
			this.txtDatabaseURI.Name = "txtDatabaseURI";
			this.txtDatabaseURI.Text = global::Mono.Unix.Catalog.GetString("URI");
			this.txtDatabaseURI.IsEditable = true;
			this.txtDatabaseURI.InvisibleChar = '●';
			this.hbox2.Add(this.txtDatabaseURI);
			global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.txtDatabaseURI]));
			w7.Position = 1;
			this.table2.Add(this.hbox2);
			global::Gtk.Table.TableChild w8 = ((global::Gtk.Table.TableChild)(this.table2[this.hbox2]));
			w8.LeftAttach = ((uint)(1));
			w8.RightAttach = ((uint)(2));
			w8.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.hbox6 = new global::Gtk.HBox();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			// Container child hbox6.Gtk.Box+BoxChild
			this.label13 = new global::Gtk.Label();
			this.label13.Name = "label13";
			this.label13.Xalign = 1F;
			this.label13.LabelProp = global::Mono.Unix.Catalog.GetString("SP:");
			this.hbox6.Add(this.label13);
			global::Gtk.Box.BoxChild w9 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.label13]));
			w9.Position = 0;
			w9.Expand = false;
			w9.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtMySqlHost = new global::Gtk.Entry();
			this.txtMySqlHost.WidthRequest = 100;
			this.txtMySqlHost.CanFocus = true;
			this.txtMySqlHost.Name = "txtMySqlHost";
			this.txtMySqlHost.IsEditable = true;
			this.txtMySqlHost.InvisibleChar = '●';
			this.hbox6.Add(this.txtMySqlHost);
			global::Gtk.Box.BoxChild w10 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.txtMySqlHost]));
			w10.Position = 1;
			// Container child hbox6.Gtk.Box+BoxChild
			this.label16 = new global::Gtk.Label();
			this.label16.Name = "label16";
			this.label16.Xalign = 1F;
			this.label16.LabelProp = global::Mono.Unix.Catalog.GetString("P:");
			this.hbox6.Add(this.label16);
			global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.label16]));
			w11.Position = 2;
			w11.Expand = false;
			w11.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtMySqlPort = new global::Gtk.Entry();
			this.txtMySqlPort.WidthRequest = 40;
			this.txtMySqlPort.CanFocus = true;
			this.txtMySqlPort.Name = "txtMySqlPort";
			this.txtMySqlPort.IsEditable = true;
			this.txtMySqlPort.InvisibleChar = '●';
			this.txtMySqlPort.Xalign = 1F;
			this.hbox6.Add(this.txtMySqlPort);
			global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.txtMySqlPort]));
			w12.Position = 3;
			// Container child hbox6.Gtk.Box+BoxChild
			this.label14 = new global::Gtk.Label();
			this.label14.Name = "label14";
			this.label14.Xalign = 1F;
			this.label14.LabelProp = global::Mono.Unix.Catalog.GetString("U:");
			this.hbox6.Add(this.label14);
			global::Gtk.Box.BoxChild w13 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.label14]));
			w13.Position = 4;
			w13.Expand = false;
			w13.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtMySqlUser = new global::Gtk.Entry();
			this.txtMySqlUser.WidthRequest = 40;
			this.txtMySqlUser.CanFocus = true;
			this.txtMySqlUser.Name = "txtMySqlUser";
			this.txtMySqlUser.IsEditable = true;
			this.txtMySqlUser.InvisibleChar = '●';
			this.hbox6.Add(this.txtMySqlUser);
			global::Gtk.Box.BoxChild w14 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.txtMySqlUser]));
			w14.Position = 5;
			// Container child hbox6.Gtk.Box+BoxChild
			this.label15 = new global::Gtk.Label();
			this.label15.Name = "label15";
			this.label15.Xalign = 1F;
			this.label15.LabelProp = global::Mono.Unix.Catalog.GetString("S:");
			this.hbox6.Add(this.label15);
			global::Gtk.Box.BoxChild w15 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.label15]));
			w15.Position = 6;
			w15.Expand = false;
			w15.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtMySqlPassword = new global::Gtk.Entry();
			this.txtMySqlPassword.WidthRequest = 40;
			this.txtMySqlPassword.CanFocus = true;
			this.txtMySqlPassword.Name = "txtMySqlPassword";
			this.txtMySqlPassword.IsEditable = true;
			this.txtMySqlPassword.Visibility = false;
			this.txtMySqlPassword.InvisibleChar = '●';
			this.hbox6.Add(this.txtMySqlPassword);
			global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.txtMySqlPassword]));
			w16.Position = 7;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtMySqlDatabaseName = new global::Gtk.Entry();
			this.txtMySqlDatabaseName.WidthRequest = 100;
			this.txtMySqlDatabaseName.CanFocus = true;
			this.txtMySqlDatabaseName.Name = "txtMySqlDatabaseName";
			this.txtMySqlDatabaseName.IsEditable = true;
			this.txtMySqlDatabaseName.InvisibleChar = '●';
			this.hbox6.Add(this.txtMySqlDatabaseName);
			global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.txtMySqlDatabaseName]));
			w17.PackType = global::Gtk.PackType.End;
			w17.Position = 8;
			// Container child hbox6.Gtk.Box+BoxChild
			this.label21 = new global::Gtk.Label();
			this.label21.Name = "label21";
			this.label21.Xalign = 1F;
			this.label21.LabelProp = global::Mono.Unix.Catalog.GetString("BD:");
			this.hbox6.Add(this.label21);
			global::Gtk.Box.BoxChild w18 = ((global::Gtk.Box.BoxChild)(this.hbox6[this.label21]));
			w18.PackType = global::Gtk.PackType.End;
			w18.Position = 9;
			w18.Expand = false;
			w18.Fill = false;
			this.table2.Add(this.hbox6);
			global::Gtk.Table.TableChild w19 = ((global::Gtk.Table.TableChild)(this.table2[this.hbox6]));
			w19.TopAttach = ((uint)(1));
			w19.BottomAttach = ((uint)(2));
			w19.LeftAttach = ((uint)(1));
			w19.RightAttach = ((uint)(2));
			w19.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.rbMySQL = new global::Gtk.RadioButton(global::Mono.Unix.Catalog.GetString("MySQL"));
			this.rbMySQL.Name = "rbMySQL";
			this.rbMySQL.Active = true;
			this.rbMySQL.DrawIndicator = true;
			this.rbMySQL.UseUnderline = true;
			this.rbMySQL.Group = new global::GLib.SList(global::System.IntPtr.Zero);
			this.table2.Add(this.rbMySQL);
			global::Gtk.Table.TableChild w20 = ((global::Gtk.Table.TableChild)(this.table2[this.rbMySQL]));
			w20.TopAttach = ((uint)(1));
			w20.BottomAttach = ((uint)(2));
			w20.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table2.Gtk.Table+TableChild
			this.rbSQLite = new global::Gtk.RadioButton(global::Mono.Unix.Catalog.GetString("SQLite"));
			this.rbSQLite.Name = "rbSQLite";
			this.rbSQLite.DrawIndicator = true;
			this.rbSQLite.UseUnderline = true;
			this.rbSQLite.Group = this.rbMySQL.Group;
			this.table2.Add(this.rbSQLite);
			global::Gtk.Table.TableChild w21 = ((global::Gtk.Table.TableChild)(this.table2[this.rbSQLite]));
			w21.YOptions = global::Gtk.AttachOptions.Fill;
			this.notebook1.Add(this.table2);
			// Notebook tab
			this.lbTab1 = new global::Gtk.Label();
			this.lbTab1.Name = "lbTab1";
			this.lbTab1.LabelProp = global::Mono.Unix.Catalog.GetString("Ligação de dados");
			this.notebook1.SetTabLabel(this.table2, this.lbTab1);
			this.lbTab1.ShowAll();
			// Container child notebook1.Gtk.Notebook+NotebookChild
			this.vbox3 = new global::Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild
			this.table1 = new global::Gtk.Table(((uint)(4)), ((uint)(2)), false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = ((uint)(6));
			this.table1.ColumnSpacing = ((uint)(6));
			this.table1.BorderWidth = ((uint)(10));
			// Container child table1.Gtk.Table+TableChild
			this.lbPrinterItems = new global::Gtk.Label();
			this.lbPrinterItems.Name = "lbPrinterItems";
			this.lbPrinterItems.Xalign = 0F;
			this.lbPrinterItems.LabelProp = global::Mono.Unix.Catalog.GetString("Artigos com impressoras \r\nde cozinha (Ex.: 1,2,20): ");
			this.table1.Add(this.lbPrinterItems);
			global::Gtk.Table.TableChild w22 = ((global::Gtk.Table.TableChild)(this.table1[this.lbPrinterItems]));
			w22.XOptions = global::Gtk.AttachOptions.Fill;
			w22.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table1.Gtk.Table+TableChild
			this.lbPrinterItems1 = new global::Gtk.Label();
			this.lbPrinterItems1.Name = "lbPrinterItems1";
			this.lbPrinterItems1.Xalign = 0F;
			this.lbPrinterItems1.LabelProp = global::Mono.Unix.Catalog.GetString("Mesas a excluir (Ex.: 1,2,20): ");
			this.table1.Add(this.lbPrinterItems1);
			global::Gtk.Table.TableChild w23 = ((global::Gtk.Table.TableChild)(this.table1[this.lbPrinterItems1]));
			w23.TopAttach = ((uint)(2));
			w23.BottomAttach = ((uint)(3));
			w23.XOptions = global::Gtk.AttachOptions.Fill;
			w23.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table1.Gtk.Table+TableChild
			this.lbRefresh = new global::Gtk.Label();
			this.lbRefresh.Name = "lbRefresh";
			this.lbRefresh.Xalign = 0F;
			this.lbRefresh.LabelProp = global::Mono.Unix.Catalog.GetString("Atualização (em segundos):");
			this.table1.Add(this.lbRefresh);
			global::Gtk.Table.TableChild w24 = ((global::Gtk.Table.TableChild)(this.table1[this.lbRefresh]));
			w24.TopAttach = ((uint)(1));
			w24.BottomAttach = ((uint)(2));
			w24.XOptions = global::Gtk.AttachOptions.Fill;
			w24.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table1.Gtk.Table+TableChild
			this.table4 = new global::Gtk.Table(((uint)(3)), ((uint)(2)), false);
			this.table4.Name = "table4";
			this.table4.RowSpacing = ((uint)(6));
			this.table4.ColumnSpacing = ((uint)(6));
			// Container child table4.Gtk.Table+TableChild
			this.chkIsShowingClosedRequests = new global::Gtk.CheckButton();
			this.chkIsShowingClosedRequests.CanFocus = true;
			this.chkIsShowingClosedRequests.Name = "chkIsShowingClosedRequests";
			this.chkIsShowingClosedRequests.Label = global::Mono.Unix.Catalog.GetString("Não apagar pedidos (se conta fechada)");
			this.chkIsShowingClosedRequests.DrawIndicator = true;
			this.chkIsShowingClosedRequests.UseUnderline = true;
			this.table4.Add(this.chkIsShowingClosedRequests);
			global::Gtk.Table.TableChild w25 = ((global::Gtk.Table.TableChild)(this.table4[this.chkIsShowingClosedRequests]));
			w25.TopAttach = ((uint)(1));
			w25.BottomAttach = ((uint)(2));
			w25.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table4.Gtk.Table+TableChild
			this.chkOrderDesc = new global::Gtk.CheckButton();
			this.chkOrderDesc.CanFocus = true;
			this.chkOrderDesc.Name = "chkOrderDesc";
			this.chkOrderDesc.Label = global::Mono.Unix.Catalog.GetString("Ordenação Descendente");
			this.chkOrderDesc.DrawIndicator = true;
			this.chkOrderDesc.UseUnderline = true;
			this.table4.Add(this.chkOrderDesc);
			global::Gtk.Table.TableChild w26 = ((global::Gtk.Table.TableChild)(this.table4[this.chkOrderDesc]));
			w26.TopAttach = ((uint)(2));
			w26.BottomAttach = ((uint)(3));
			w26.LeftAttach = ((uint)(1));
			w26.RightAttach = ((uint)(2));
			w26.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table4.Gtk.Table+TableChild
			this.chkPlaySoundOnChanges = new global::Gtk.CheckButton();
			this.chkPlaySoundOnChanges.CanFocus = true;
			this.chkPlaySoundOnChanges.Name = "chkPlaySoundOnChanges";
			this.chkPlaySoundOnChanges.Label = global::Mono.Unix.Catalog.GetString("Sinalizar com Som");
			this.chkPlaySoundOnChanges.DrawIndicator = true;
			this.chkPlaySoundOnChanges.UseUnderline = true;
			this.table4.Add(this.chkPlaySoundOnChanges);
			global::Gtk.Table.TableChild w27 = ((global::Gtk.Table.TableChild)(this.table4[this.chkPlaySoundOnChanges]));
			w27.TopAttach = ((uint)(1));
			w27.BottomAttach = ((uint)(2));
			w27.LeftAttach = ((uint)(1));
			w27.RightAttach = ((uint)(2));
			w27.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table4.Gtk.Table+TableChild
			this.chkSaveState = new global::Gtk.CheckButton();
			this.chkSaveState.CanFocus = true;
			this.chkSaveState.Name = "chkSaveState";
			this.chkSaveState.Label = global::Mono.Unix.Catalog.GetString("Guardar estado");
			this.chkSaveState.DrawIndicator = true;
			this.chkSaveState.UseUnderline = true;
			this.table4.Add(this.chkSaveState);
			global::Gtk.Table.TableChild w28 = ((global::Gtk.Table.TableChild)(this.table4[this.chkSaveState]));
			w28.LeftAttach = ((uint)(1));
			w28.RightAttach = ((uint)(2));
			w28.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table4.Gtk.Table+TableChild
			this.chkSendMessage = new global::Gtk.CheckButton();
			this.chkSendMessage.CanFocus = true;
			this.chkSendMessage.Name = "chkSendMessage";
			this.chkSendMessage.Label = global::Mono.Unix.Catalog.GetString("Enviar mensagens X64");
			this.chkSendMessage.DrawIndicator = true;
			this.chkSendMessage.UseUnderline = true;
			this.table4.Add(this.chkSendMessage);
			global::Gtk.Table.TableChild w29 = ((global::Gtk.Table.TableChild)(this.table4[this.chkSendMessage]));
			w29.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table4.Gtk.Table+TableChild
			this.chkShowByOrders = new global::Gtk.CheckButton();
			this.chkShowByOrders.CanFocus = true;
			this.chkShowByOrders.Name = "chkShowByOrders";
			this.chkShowByOrders.Label = global::Mono.Unix.Catalog.GetString("Visualizar por Pedidos");
			this.chkShowByOrders.DrawIndicator = true;
			this.chkShowByOrders.UseUnderline = true;
			this.table4.Add(this.chkShowByOrders);
			global::Gtk.Table.TableChild w30 = ((global::Gtk.Table.TableChild)(this.table4[this.chkShowByOrders]));
			w30.TopAttach = ((uint)(2));
			w30.BottomAttach = ((uint)(3));
			w30.YOptions = global::Gtk.AttachOptions.Fill;
			this.table1.Add(this.table4);
			global::Gtk.Table.TableChild w31 = ((global::Gtk.Table.TableChild)(this.table1[this.table4]));
			w31.TopAttach = ((uint)(3));
			w31.BottomAttach = ((uint)(4));
			w31.LeftAttach = ((uint)(1));
			w31.RightAttach = ((uint)(2));
			w31.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table1.Gtk.Table+TableChild
			this.txtBoardsToExclude = new global::Gtk.Entry();
			this.txtBoardsToExclude.WidthRequest = 30;
			this.txtBoardsToExclude.CanFocus = true;
			this.txtBoardsToExclude.Name = "txtBoardsToExclude";
			this.txtBoardsToExclude.IsEditable = true;
			this.txtBoardsToExclude.InvisibleChar = '●';
			this.table1.Add(this.txtBoardsToExclude);
			global::Gtk.Table.TableChild w32 = ((global::Gtk.Table.TableChild)(this.table1[this.txtBoardsToExclude]));
			w32.TopAttach = ((uint)(2));
			w32.BottomAttach = ((uint)(3));
			w32.LeftAttach = ((uint)(1));
			w32.RightAttach = ((uint)(2));
			w32.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table1.Gtk.Table+TableChild
			this.txtRefreshTime = new global::Gtk.Entry();
			this.txtRefreshTime.WidthRequest = 30;
			this.txtRefreshTime.CanFocus = true;
			this.txtRefreshTime.Name = "txtRefreshTime";
			this.txtRefreshTime.IsEditable = true;
			this.txtRefreshTime.InvisibleChar = '●';
			this.table1.Add(this.txtRefreshTime);
			global::Gtk.Table.TableChild w33 = ((global::Gtk.Table.TableChild)(this.table1[this.txtRefreshTime]));
			w33.TopAttach = ((uint)(1));
			w33.BottomAttach = ((uint)(2));
			w33.LeftAttach = ((uint)(1));
			w33.RightAttach = ((uint)(2));
			w33.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table1.Gtk.Table+TableChild
			this.txtTerminal = new global::Gtk.Entry();
			this.txtTerminal.WidthRequest = 30;
			this.txtTerminal.CanFocus = true;
			this.txtTerminal.Name = "txtTerminal";
			this.txtTerminal.IsEditable = true;
			this.txtTerminal.InvisibleChar = '●';
			this.table1.Add(this.txtTerminal);
			global::Gtk.Table.TableChild w34 = ((global::Gtk.Table.TableChild)(this.table1[this.txtTerminal]));
			w34.LeftAttach = ((uint)(1));
			w34.RightAttach = ((uint)(2));
			w34.YOptions = global::Gtk.AttachOptions.Fill;
			this.vbox3.Add(this.table1);
			global::Gtk.Box.BoxChild w35 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.table1]));
			w35.Position = 0;
			w35.Expand = false;
			w35.Fill = false;
			this.notebook1.Add(this.vbox3);
			global::Gtk.Notebook.NotebookChild w36 = ((global::Gtk.Notebook.NotebookChild)(this.notebook1[this.vbox3]));
			w36.Position = 1;
			// Notebook tab
			this.lbtab2 = new global::Gtk.Label();
			this.lbtab2.Name = "lbtab2";
			this.lbtab2.LabelProp = global::Mono.Unix.Catalog.GetString("Pedidos");
			this.notebook1.SetTabLabel(this.vbox3, this.lbtab2);
			this.lbtab2.ShowAll();
			// Container child notebook1.Gtk.Notebook+NotebookChild
			this.table3 = new global::Gtk.Table(((uint)(6)), ((uint)(2)), false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = ((uint)(6));
			this.table3.ColumnSpacing = ((uint)(6));
			this.table3.BorderWidth = ((uint)(10));
			// Container child table3.Gtk.Table+TableChild
			this.cbBackground = new global::Gtk.ColorButton();
			this.cbBackground.CanFocus = true;
			this.cbBackground.Events = global::Gdk.EventMask.ButtonMotionMask | global::Gdk.EventMask.ButtonPressMask | global::Gdk.EventMask.ButtonReleaseMask;
			this.cbBackground.Name = "cbBackground";
			this.table3.Add(this.cbBackground);
			global::Gtk.Table.TableChild w37 = ((global::Gtk.Table.TableChild)(this.table3[this.cbBackground]));
			w37.LeftAttach = ((uint)(1));
			w37.RightAttach = ((uint)(2));
			w37.XOptions = global::Gtk.AttachOptions.Fill;
			w37.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table3.Gtk.Table+TableChild
			this.cbBoxColor = new global::Gtk.ColorButton();
			this.cbBoxColor.CanFocus = true;
			this.cbBoxColor.Events = global::Gdk.EventMask.ButtonMotionMask | global::Gdk.EventMask.ButtonPressMask | global::Gdk.EventMask.ButtonReleaseMask;
			this.cbBoxColor.Name = "cbBoxColor";
			this.table3.Add(this.cbBoxColor);
			global::Gtk.Table.TableChild w38 = ((global::Gtk.Table.TableChild)(this.table3[this.cbBoxColor]));
			w38.TopAttach = ((uint)(1));
			w38.BottomAttach = ((uint)(2));
			w38.LeftAttach = ((uint)(1));
			w38.RightAttach = ((uint)(2));
			w38.XOptions = global::Gtk.AttachOptions.Fill;
			w38.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.chkFullScreen = new global::Gtk.CheckButton();
			this.chkFullScreen.CanFocus = true;
			this.chkFullScreen.Name = "chkFullScreen";
			this.chkFullScreen.Label = global::Mono.Unix.Catalog.GetString("Utilizar ecrã completo");
			this.chkFullScreen.DrawIndicator = true;
			this.chkFullScreen.UseUnderline = true;
			this.table3.Add(this.chkFullScreen);
			global::Gtk.Table.TableChild w39 = ((global::Gtk.Table.TableChild)(this.table3[this.chkFullScreen]));
			w39.TopAttach = ((uint)(3));
			w39.BottomAttach = ((uint)(4));
			w39.XOptions = global::Gtk.AttachOptions.Fill;
			w39.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.comboScreen = global::Gtk.ComboBox.NewText();
			this.comboScreen.Name = "comboScreen";
			this.table3.Add(this.comboScreen);
			global::Gtk.Table.TableChild w40 = ((global::Gtk.Table.TableChild)(this.table3[this.comboScreen]));
			w40.TopAttach = ((uint)(2));
			w40.BottomAttach = ((uint)(3));
			w40.LeftAttach = ((uint)(1));
			w40.RightAttach = ((uint)(2));
			w40.XOptions = global::Gtk.AttachOptions.Fill;
			w40.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table3.Gtk.Table+TableChild
			this.labelHeight = new global::Gtk.Label();
			this.labelHeight.Name = "labelHeight";
			this.labelHeight.Xalign = 0F;
			this.labelHeight.LabelProp = global::Mono.Unix.Catalog.GetString("Altura da Janela:");
			this.table3.Add(this.labelHeight);
			global::Gtk.Table.TableChild w41 = ((global::Gtk.Table.TableChild)(this.table3[this.labelHeight]));
			w41.TopAttach = ((uint)(5));
			w41.BottomAttach = ((uint)(6));
			w41.XOptions = global::Gtk.AttachOptions.Fill;
			w41.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table3.Gtk.Table+TableChild
			this.labelWidth = new global::Gtk.Label();
			this.labelWidth.Name = "labelWidth";
			this.labelWidth.Xalign = 0F;
			this.labelWidth.LabelProp = global::Mono.Unix.Catalog.GetString("Largura da Janela:");
			this.table3.Add(this.labelWidth);
			global::Gtk.Table.TableChild w42 = ((global::Gtk.Table.TableChild)(this.table3[this.labelWidth]));
			w42.TopAttach = ((uint)(4));
			w42.BottomAttach = ((uint)(5));
			w42.XOptions = global::Gtk.AttachOptions.Fill;
			w42.YOptions = global::Gtk.AttachOptions.Fill;

			// Container child table3.Gtk.Table+TableChild
			this.lbBackGroundColor = new global::Gtk.Label();
			this.lbBackGroundColor.Name = "lbBackGroundColor";
			this.lbBackGroundColor.Xalign = 0F;
			this.lbBackGroundColor.LabelProp = global::Mono.Unix.Catalog.GetString("Cor de fundo:");
			this.table3.Add(this.lbBackGroundColor);
			global::Gtk.Table.TableChild w43 = ((global::Gtk.Table.TableChild)(this.table3[this.lbBackGroundColor]));
			w43.XOptions = global::Gtk.AttachOptions.Fill;
			w43.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.lbBorderColor = new global::Gtk.Label();
			this.lbBorderColor.Name = "lbBorderColor";
			this.lbBorderColor.Xalign = 0F;
			this.lbBorderColor.LabelProp = global::Mono.Unix.Catalog.GetString("Cor de caixas:");
			this.table3.Add(this.lbBorderColor);
			global::Gtk.Table.TableChild w44 = ((global::Gtk.Table.TableChild)(this.table3[this.lbBorderColor]));
			w44.TopAttach = ((uint)(1));
			w44.BottomAttach = ((uint)(2));
			w44.XOptions = global::Gtk.AttachOptions.Fill;
			w44.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.lbBorderColor3 = new global::Gtk.Label();
			this.lbBorderColor3.Name = "lbBorderColor3";
			this.lbBorderColor3.Xalign = 0F;
			this.lbBorderColor3.LabelProp = global::Mono.Unix.Catalog.GetString("Utilizar o Monitor :");
			this.table3.Add(this.lbBorderColor3);
			global::Gtk.Table.TableChild w45 = ((global::Gtk.Table.TableChild)(this.table3[this.lbBorderColor3]));
			w45.TopAttach = ((uint)(2));
			w45.BottomAttach = ((uint)(3));
			w45.XOptions = global::Gtk.AttachOptions.Fill;
			w45.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.txtHeight = new global::Gtk.SpinButton(1D, 5000D, 1D);
			this.txtHeight.CanFocus = true;
			this.txtHeight.Name = "txtHeight";
			this.txtHeight.Adjustment.PageIncrement = 10;
			this.txtHeight.ClimbRate = 1;
			this.txtHeight.Numeric = true;
			this.txtHeight.Value = 768;
			this.table3.Add(this.txtHeight);
			global::Gtk.Table.TableChild w46 = ((global::Gtk.Table.TableChild)(this.table3[this.txtHeight]));
			w46.TopAttach = ((uint)(5));
			w46.BottomAttach = ((uint)(6));
			w46.LeftAttach = ((uint)(1));
			w46.RightAttach = ((uint)(2));
			w46.XOptions = global::Gtk.AttachOptions.Fill;
			w46.YOptions = global::Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.txtWidth = new global::Gtk.SpinButton(1D, 5000D, 1D);
			this.txtWidth.CanFocus = true;
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Adjustment.PageIncrement = 10;
			this.txtWidth.ClimbRate = 1;
			this.txtWidth.Numeric = true;
			this.txtWidth.Value = 1024;
			this.table3.Add(this.txtWidth);
			global::Gtk.Table.TableChild w47 = ((global::Gtk.Table.TableChild)(this.table3[this.txtWidth]));
			w47.TopAttach = ((uint)(4));
			w47.BottomAttach = ((uint)(5));
			w47.LeftAttach = ((uint)(1));
			w47.RightAttach = ((uint)(2));
			w47.XOptions = global::Gtk.AttachOptions.Fill;
			w47.YOptions = global::Gtk.AttachOptions.Fill;
			this.notebook1.Add(this.table3);
			global::Gtk.Notebook.NotebookChild w48 = ((global::Gtk.Notebook.NotebookChild)(this.notebook1[this.table3]));
			w48.Position = 2;
			// Notebook tab
			this.lbtab3 = new global::Gtk.Label();
			this.lbtab3.Name = "lbtab3";
			this.lbtab3.LabelProp = global::Mono.Unix.Catalog.GetString("Estilos");
			this.notebook1.SetTabLabel(this.table3, this.lbtab3);
			this.lbtab3.ShowAll();
			this.vbox2.Add(this.notebook1);
			global::Gtk.Box.BoxChild w49 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.notebook1]));
			w49.Position = 1;
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox4 = new global::Gtk.HBox();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			// Container child hbox4.Gtk.Box+BoxChild
			this.btSave = new global::Gtk.Button();
			this.btSave.CanFocus = true;
			this.btSave.Name = "btSave";
			this.btSave.UseUnderline = true;
			// Container child btSave.Gtk.Container+ContainerChild
			global::Gtk.Alignment w50 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w51 = new global::Gtk.HBox();
			w51.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w52 = new global::Gtk.Image();
			w52.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("SytaRix.resources.save.png");
			w51.Add(w52);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w54 = new global::Gtk.Label();
			w54.LabelProp = global::Mono.Unix.Catalog.GetString("Guardar");
			w54.UseUnderline = true;
			w51.Add(w54);
			w50.Add(w51);
			this.btSave.Add(w50);
			this.hbox4.Add(this.btSave);
			global::Gtk.Box.BoxChild w58 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.btSave]));
			w58.Position = 0;
			w58.Expand = false;
			w58.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.fixed2 = new global::Gtk.Fixed();
			this.fixed2.Name = "fixed2";
			this.fixed2.HasWindow = false;
			this.hbox4.Add(this.fixed2);
			global::Gtk.Box.BoxChild w59 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.fixed2]));
			w59.Position = 1;
			// Container child hbox4.Gtk.Box+BoxChild
			this.lblLicenseReference = new global::Gtk.Label();
			this.lblLicenseReference.Name = "lblLicenseReference";
			this.lblLicenseReference.LabelProp = global::Mono.Unix.Catalog.GetString("Licenciado a: ");
			this.hbox4.Add(this.lblLicenseReference);
			global::Gtk.Box.BoxChild w60 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.lblLicenseReference]));
			w60.Position = 2;
			w60.Expand = false;
			w60.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.lbversion = new global::Gtk.Label();
			this.lbversion.Name = "lbversion";
			this.lbversion.LabelProp = global::Mono.Unix.Catalog.GetString("- Versão 2013");
			this.hbox4.Add(this.lbversion);
			global::Gtk.Box.BoxChild w61 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.lbversion]));
			w61.Position = 3;
			w61.Expand = false;
			w61.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.btClose = new global::Gtk.Button();
			this.btClose.CanFocus = true;
			this.btClose.Name = "btClose";
			this.btClose.UseUnderline = true;
			// Container child btClose.Gtk.Container+ContainerChild
			global::Gtk.Alignment w62 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w63 = new global::Gtk.HBox();
			w63.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w64 = new global::Gtk.Image();
			w64.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("SytaRix.resources.exit.png");
			w63.Add(w64);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w66 = new global::Gtk.Label();
			w66.LabelProp = global::Mono.Unix.Catalog.GetString("Fechar");
			w66.UseUnderline = true;
			w63.Add(w66);
			w62.Add(w63);
			this.btClose.Add(w62);
			this.hbox4.Add(this.btClose);
			global::Gtk.Box.BoxChild w70 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.btClose]));
			w70.Position = 4;
			w70.Expand = false;
			w70.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.btnExitApplication = new global::Gtk.Button();
			this.btnExitApplication.CanFocus = true;
			this.btnExitApplication.Name = "btnExitApplication";
			this.btnExitApplication.UseUnderline = true;
			// Container child btnExitApplication.Gtk.Container+ContainerChild
			global::Gtk.Alignment w71 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w72 = new global::Gtk.HBox();
			w72.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w73 = new global::Gtk.Image();
			w73.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("SytaRix.resources.exit.png");
			w72.Add(w73);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w75 = new global::Gtk.Label();
			w75.LabelProp = global::Mono.Unix.Catalog.GetString("Sair da aplicação");
			w75.UseUnderline = true;
			w72.Add(w75);
			w71.Add(w72);
			this.btnExitApplication.Add(w71);
			this.hbox4.Add(this.btnExitApplication);
			global::Gtk.Box.BoxChild w79 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.btnExitApplication]));
			w79.Position = 5;
			w79.Expand = false;
			w79.Fill = false;
			this.vbox2.Add(this.hbox4);
			global::Gtk.Box.BoxChild w80 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox4]));
			w80.Position = 2;
			w80.Expand = false;
			w80.Fill = false;
			this.Add(this.vbox2);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 726;
			this.DefaultHeight = 331;
			this.labelHeight.Hide();
			this.labelWidth.Hide();
			this.txtHeight.Hide();
			this.txtWidth.Hide();
			this.Show();
			this.button6.Clicked += new global::System.EventHandler(this.OnButton6Clicked);
			this.btnMySQLTest.Clicked += new global::System.EventHandler(this.OnBtnMySQLTestClicked);
			this.btSave.Clicked += new global::System.EventHandler(this.OnSaveClicked);
			this.btClose.Clicked += new global::System.EventHandler(this.OnbtCloseClicked);
			this.btnExitApplication.Clicked += new global::System.EventHandler(this.OnBtnExitApplicationClicked);
		}
	}
}
