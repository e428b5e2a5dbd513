/*
 * Backs a test screen: it builds a cached menu whose buttons are tied to commands registered for
 * this view, holds five sample Test rows for a grid, and offers several test actions. FindDocument
 * turns the DocKeyId, DocSerie and DocNumber inputs into a payment reference and publishes it
 * through Hash. getUrlFileBunker encrypts three document values into a query-string link. The
 * terminal test starts a purchase and gathers its receipts and outcome through event handlers.
 * Test is the row type with error reporting and change notification, obj is its nested value, and
 * LinkPayload carries the link's values into JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Web;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class TestViewModel : ViewModelBase
    {
        private ObservableCollection<Column> _columns = typeof(Test).GetColumns();

        /// <summary>
        /// Inputs read by FindDocument; these auto-properties raise no change notification.
        /// </summary>
        public string DocKeyId { get; set; }
        public string DocSerie { get; set; }
        public string DocNumber { get; set; }

        private string _hash;
        /// <summary>
        /// Holds the text built by FindDocument, or null after a failure; its setter notifies
        /// bindings.
        /// </summary>
        public string Hash
        {
            get { return this._hash; }
            set
            {
                this._hash = value;
                base.RaisePropertyChanged("Hash");
            }
        }

        /// <summary>
        /// Filled by the receipt handler during a terminal purchase and cleared before each new
        /// one.
        /// </summary>
        private String merchantReceipt = "";
        private String customerReceipt = "";

        public TestViewModel()
        {
            // The list is built once here; it is a plain List, so replacing it through the setter
            // notifies nothing.
            this._testList = this.MakeData();
        }

        private List<Test> _testList;

        public List<Test> TestList
        {
            get { return _testList; }
            set { _testList = value; }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public override Type ModelType
        {
            get { return typeof(Test); }
        }

        public override string Title
        {
            get { return "Test"; }
        }

        private MenuGroups _menu;
        /// <summary>
        /// Built on the first read and cached in _menu, so the commands below are registered with
        /// the view only once. The test buttons group is added as an item and the close group is
        /// set as LastItem of the same container.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (this._menu == null)
                {
                    MenuGroup buttonsGroup = new MenuGroup("TestButtonsGroup", "Teste de botões");
                    buttonsGroup.Items.Add(this.CreateCustomPopupMenuButton("asdawe", "RalnoRa.GC.Views.CustomControls.TestPopupContent", ExecuteSomething, "32x32/panel_config.png", new BindingOperation(this, "PopupEditValue", ModeOfBinding.TwoWay), EditValueValidate, this.CanExecute));
                    buttonsGroup.Items.Add(this.CreateMenuButton("CCCCC", "CCCCC", "DDDDD", "32x32/panel_config.png", "32x32/panel_config.png", TestCalcStockThings));
                    MenuGroup closeGroup = new MenuGroup("CloseGroup", Language.Translate(30429));
                    closeGroup.Items.Add(this.CreateMenuButton("close", String.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", this.CloseView));
                    MenuGroup groups = new MenuGroup();
                    groups.Items.Add(buttonsGroup);
                    groups.LastItem = closeGroup;
                    _menu = new MenuGroups();
                    _menu.Caption = this.ModelType.GetClassDisplayName();
                    _menu.Items.Add(groups);
                }
                return _menu;
            }
        }

        /// <summary>
        /// Takes the first document counter returned by the provider, so an empty result fails at
        /// the index. It sends a checks operation for that counter and shows the counter's
        /// description above the result message.
        /// </summary>
        private void TestCalcStockThings(RalnoRa.Framework.CommandParameter obj)
        {
            RalnoRa.Data.DocumentCounterProvider docCounter = new RalnoRa.Data.DocumentCounterProvider();
            var docCtrs = docCounter.GetAll();
            XConfigDocumentsCountersBE DocCounter = docCtrs[0];
            SeriesCommunicationResp resp = new RalnoRa.Entities.SeriesCommunicationWebService()
                .SubmiteOperation(SeriesCommunicationOperation.ChecksOperations, DocCounter);
            MessageDispatcher.Show(DocCounter.DocumentDescriptionHolder + "\n" + resp.InfoResultOper.MsgResultOper);
        }

        /// <summary>
        /// The button and the command share the key: the button carries it in its CommandParameter,
        /// and the command is registered under it for this view's ViewId, which is how a click
        /// reaches execute and canExecute.
        /// </summary>
        private CustomPopupMenuButton CreateCustomPopupMenuButton(string key, string contentType, Action<CommandParameter> execute, string icon, BindingOperation editValue, Func<object, string> editValueValidate, Func<CommandParameter, Boolean> canExecute)
        {
            CustomPopupMenuButton button = new CustomPopupMenuButton(key, contentType, icon, key, new CommandParameter(key), editValue, editValueValidate);
            RalnoRa.Framework.DelegateCommand<CommandParameter> command = new RalnoRa.Framework.DelegateCommand<CommandParameter>(key, execute, canExecute);
            RalnoRa.Framework.CommandBroker.RegisterViewCommand(ViewId, command);
            return button;
        }

        private string _popupEditValue;

        public string PopupEditValue
        {
            get { return _popupEditValue; }
            set { this._popupEditValue = value; }
        }

        /// <summary>
        /// Returns null when the value passes and a message when it fails. Only the exact string
        /// "abc" passes, since Equals on a string compares ordinally, so "ABC" or a null value gets
        /// the message that the value must be abc.
        /// </summary>
        private string EditValueValidate(object value)
        {
            if (value != null && value.Equals("abc")) return null;
            return "O valor tem que ser abc";
        }

        private void ExecuteSomething(CommandParameter param)
        {
            System.Console.WriteLine("execute: " + param.Action);
        }

        protected virtual void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Every command wired by this class is always enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return _test; }
        }

        private Test _test;


        /// <summary>
        /// Five sample rows; "def" and "fgh" have a non-empty Error, so only those two report
        /// HasError as true.
        /// </summary>
        private List<Test> MakeData()
        {
            return new List<Test>()
            {
                new Test(){Name = "abc", Numerator = new obj() { Id = "12", Num = 23}},
                new Test(){Name = "def", Numerator = new obj() { Id = "35", Num = 37}, Error = "asd"},
                new Test(){Name = "fgh", Numerator = new obj() { Id = "42", Num = 65}, Error = "vgbn"},
                new Test(){Name = "ijk", Numerator = new obj() { Id = "32", Num = 48}, Error=null},
                new Test(){Name = "lmn", Numerator = new obj() { Id = "13", Num = 27}},
            };
        }

        private ObservableCollection<Column> MakeColumns()
        {
            return new ObservableCollection<Column>()
            {
                new Column(){FieldName = "Numerator.Id", FieldCaption = "Numerador"},
                new Column(){FieldName = "Name", FieldCaption = "Nome" }
            };
        }

        // Metodo para teste de função
        public MBReference FindDocument()
        {
            MBReference mbRef = null;
            try
            {
                // Convert returns 0 for a null string, so unset inputs still reach the generator
                // as zeros; text that is not a number throws FormatException and lands in the
                // catch.
                mbRef = MBReferenceGenerator.GetInstance().Generate(Convert.ToInt32(DocKeyId), Convert.ToInt32(DocSerie), Convert.ToDecimal(DocNumber));
                // The field is set directly, and the single notification after the try and catch
                // covers both outcomes. For example, entity 123, reference 456 and amount 7 give
                // "123 456 7".
                this._hash = mbRef.Entity + " " + mbRef.Reference + " " + mbRef.Amount;
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show(ex.Message);
                this._hash = null;
            }
            base.RaisePropertyChanged("Hash");
            return mbRef;
        }

        public string getUrlFileBunker(string docKeyId, string docSerie, string docNumber)
        {
            // JObject.FromObject serializes the payload's public Item1, Item2 and Item3
            // properties.
            String dataStr = Newtonsoft.Json.Linq.JObject.FromObject(new LinkPayload<string, string, string>(docKeyId, docSerie, docNumber)).ToJson();

            // PadLeft only lengthens: a shorter string gets '0' characters in front until it is 32
            // long, and a longer one is kept as is.
            String keyStr = "ENCRYPTION_KEY_PLACEHOLDER".PadLeft(32, '0');
            Byte[] dataBytes = Encoding.Default.GetBytes(dataStr);

            System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
            aes.KeySize = 256;
            // A 256-bit block makes GenerateIV produce a 32-byte IV. Zero padding fills the data
            // out to a multiple of 32 bytes, so a 50-byte JSON payload becomes 64 bytes of
            // ciphertext.
            aes.BlockSize = 256;
            aes.Padding = System.Security.Cryptography.PaddingMode.Zeros;
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Key = Encoding.Default.GetBytes(keyStr);
            aes.GenerateIV();
            // The IV travels after the ciphertext behind a fixed marker, so a reader has to split
            // on that marker to recover it.
            String IVstr = "-[--IV-[-" + Encoding.Default.GetString(aes.IV);
            System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            dataStr = Encoding.Default.GetString(encryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length)) + IVstr;
            dataBytes = Encoding.Default.GetBytes(dataStr);

            // converter em Base 64
            dataStr = Convert.ToBase64String(dataBytes);
            // Base64 output can hold '+', '/' and '=', which the URL encoding escapes so the value
            // survives as a query parameter.
            dataStr = HttpUtility.UrlEncode(dataStr);

            return "http://bunker.example/bunker.php?hash=" + dataStr;
        }

        public void TestIngenico()
        {
            try
            {
                // Both handlers are attached before Purchase so that events raised during the
                // purchase are caught.
                TPAIngenico ing = new TPAIngenico(null);
                ing.RequestFinalCommunication += new EventHandler<TpaMachineFinalCommunicationEventArgs>(ing_RequestFinalCommunication);
                ing.RequestReceiptCommunication += new EventHandler<TpaMachineReceiptCommunicationEventArgs>(ing_RequestReceiptCommunication);

                // Receipts from an earlier purchase are cleared so that only this purchase's
                // receipts remain afterwards.
                merchantReceipt = "";
                customerReceipt = "";
                ing.Purchase(3.6M);

            }
            catch (Exception error)
            {
                // Any exception thrown while setting up or starting the purchase is shown as a
                // warning instead of leaving the method.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Operação não Concluida", error.Message);
            }
        }

        /// <summary>
        /// Stores each receipt by type; null arguments and other receipt types are ignored, and a
        /// later receipt of the same type replaces the earlier one.
        /// </summary>
        void ing_RequestReceiptCommunication(object sender, TpaMachineReceiptCommunicationEventArgs e)
        {
            if (e != null)
            {
                if (e.Type == TPAReceiptType.Merchant)
                {
                    this.merchantReceipt = e.Receipt;
                }
                else if (e.Type == TPAReceiptType.Customer)
                {
                    this.customerReceipt = e.Receipt;
                } 
            }
        }

        /// <summary>
        /// Shows the terminal's message as a completion notice on success and as a warning
        /// otherwise; null arguments are ignored.
        /// </summary>
        void ing_RequestFinalCommunication(object sender, TpaMachineFinalCommunicationEventArgs e)
        {
            if (e != null)
            {
                if (e.Successfully)
                {
                    MessageDispatcher.ViewMessage("Operação Concluida", e.Message);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Operação não Concluida", e.Message);
                }
            }
        }

    }

    /// <summary>
    /// Grid row type; only Error raises change notifications, while setting Numerator or Name
    /// notifies nothing.
    /// </summary>
    public class Test : IDataError, INotifyPropertyChanged{

        private obj _numerator;
        /// <summary>
        /// In the sample data the expression "[Numerator.Num]&lt;=30" holds for the rows with Num
        /// 23 and 27.
        /// </summary>
        [DisplayNameLocalized(333)]
        [ObjectDisplayPropertyCellTemplate("Num")]
        [ConditionFormat("Numerator.Num",
                                     "[Numerator.Num]<=30",
                                     "Red")]
        public obj Numerator
        {
            get
            {
                return _numerator;
            }
            set
            {
                _numerator = value;
            }
        }

        private string _name;

        [DisplayName("sem nome")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private string _error;
        /// <summary>
        /// True only when Error is neither null nor empty.
        /// </summary>
        public bool HasError
        {
            get
            {
                return String.IsNullOrEmpty(_error) ? false : true;
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                // HasError is derived from this field, so it is announced together with Error to
                // keep bound indicators in step.
                _error = value;
                RaisePropertyChanged("Error");
                RaisePropertyChanged("HasError");
            }
        }

        public string Warning { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(String propertyName) {

            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Plain holder for the Id and number that a Test row shows through its Numerator.
    /// </summary>
    public class obj
    {
        private String _id;
        public String Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private Int32 _num;
        public Int32 Num
        {
            get { return _num; }
            set { _num = value; }
        }
    }
    /// <summary>Three values of a link's payload (getUrlFileBunker: the document's type, series and number).</summary>
    public class LinkPayload<T1, T2, T3>
    {
        /// <summary>
        /// Values are stored in the given order, which sets the order of Item1, Item2 and Item3 in
        /// the serialized JSON.
        /// </summary>
        public LinkPayload(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
    }
}
