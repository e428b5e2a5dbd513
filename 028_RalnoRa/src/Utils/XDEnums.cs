/*
 * Declares the enumerations and small interfaces of RalnoRa.Utils; none of it has a body that
 * runs. Each member's number is either written out or follows from its position: an unwritten
 * member is one more than the previous one, and the first is 0. Many names are aliases set equal
 * to an earlier member, so they compare equal and add no new value. Some members carry
 * EnumDisplayName with either a number or a literal text. The interfaces use some of these enums
 * in their signatures: IDataEvents takes a MessageType and returns a MessageResponse, and
 * ITreeView exposes a TreeDerivationMode.
 */
using System;
using System.Timers;
using System.Collections.Generic;

using System.Threading;
using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// The values are written out as 0 to 4. The aliases below add names, not values, so the enum
	/// still has exactly five distinct values.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum FacDocumentType
	{
		[EnumDisplayName(30270)] ORIGINAL = 0,
		[EnumDisplayName(30271)] DUPLICADO = 1,
		[EnumDisplayName(30272)] SEGUNDAVIA = 2,
		[EnumDisplayName(30273)] CANCELED = 3,
		[EnumDisplayName(10550)] COPY = 4,
		// The names the POS's A4 printing gives the same copies: a document printed the first time, again, on a
		// second-way series and cancelled.
		NORMAL = ORIGINAL,
		/// <summary>
		/// FINANCIAL_DOCUMENT is 1, the same value as DUPLICADO. A switch may hold only one case
		/// label per value, so cases on both names do not compile (duplicate case label).
		/// </summary>
		FINANCIAL_DOCUMENT = DUPLICADO,
		SEGVIA = SEGUNDAVIA,
		/// <summary>
		/// SEGVIA and ORIGINAL_SEGUNDA_VIA both equal 2. Enum.ToString on 2 may return any of the
		/// three names, so code that compares the text of a name, rather than the value, cannot
		/// count on which one it gets.
		/// </summary>
		ORIGINAL_SEGUNDA_VIA = SEGUNDAVIA,
		CANCELADA = CANCELED,
		CANCELED_FACTURE = CANCELED
	}

	/// <summary>
	/// No values are written, so members count from 0 in order: Documents is 0 and FunctionGDPR is
	/// 14. Inserting a member shifts the number of every member after it.
	/// </summary>
	public enum FunctionsMailling
	{
		Documents,
		DayClose,
		Mailing,
		Saft,
        ServiceOrder,
		Accounting,
		DocumentSending,
		FiscalDocumentsToCustomers,
		Invoice,
		NewPublicDocumentValidation,
		Notificacao_Documento,
		SendResumeEmail,
		SendResumeEmailShift,
		StatementMailing,
		FunctionGDPR
	}

	/// <summary>
	/// The first three values are in hex. Attrib_Formula = 3 continues the same run, so the four
	/// values are 0 to 3.
	/// </summary>
	public enum FormulaBaseEnum
	{
		[EnumDisplayName(36933)] XTimes = 0x00,
		[EnumDisplayName(36934)] XForY = 0x01,
		A = 0x02,
		Attrib_Formula = 3
	}

	/// <summary>
	/// No member has the value 0, so default(FilterCondition), as held by an unset field, is 0 with
	/// no name and Enum.IsDefined returns false for it. The values 1 and 3 leave 2 unnamed as well.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum FilterCondition
	{
		[EnumDisplayName(37717)] StartsWith = 1,
		[EnumDisplayName(37718)] Default = 3
	}

	/// <summary>
	/// Members count from 0: Undefined 0, DefaultReport 1, DynamicReport 2, DefaultChart 3,
	/// DynamicChart 4, DynamicPivotReport 5, ExtraTablesDynamicReport 6. The alias Tree is
	/// therefore 5 and adds no value.
	/// </summary>
	public enum GCReportType
	{
		Undefined,
		DefaultReport,
		DynamicReport,
		DefaultChart,
		DynamicChart,
		DynamicPivotReport,
		ExtraTablesDynamicReport,
		/// <summary>The pivot reports (their rows a tree of groups): the export screen's name.</summary>
		Tree = DynamicPivotReport
	}
	/// <summary>
	/// Values start at 1, so 0 is not a path. ManualScanned equals DigitalArchiveDocument (4), so
	/// both names are the same stored number.
	/// </summary>
	public enum GDPRConsentPaths
	{
		SMS = 1,
		OnDemandSite = 2,
		DigitalSignature = 3,
		DigitalArchiveDocument = 4,
		/// <summary>A signed paper form scanned into the digital archive (the POS's name).</summary>
		ManualScanned = DigitalArchiveDocument
	}
	/// <summary>
	/// The three members count from 0 by position, Unicast being 0 and the default.
	/// </summary>
	public enum Gateway
	{
		Unicast,
		Multicast,
		PC
	}
	/// <summary>
	/// The members count from 0 by position. Public, which has no display attribute, is 3.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum HoldingTaxTypes
	{
		[EnumDisplayName(30492)] Unknown,
		[EnumDisplayName(30493)] FinalConsumer,
		[EnumDisplayName(30494)] TaxableIva,
		Public
	}

	/// <summary>
	/// Cached has both a getter and a setter on the interface, so any holder of an ICachedViewModel
	/// can read and change the flag.
	/// </summary>
	public interface ICachedViewModel
	{
		bool Cached { get; set; }
	}
        
    /// <summary>
    /// Represents a class which supports validation logic.
    /// </summary>
    public interface IDataError
    {
        /// <summary>
        /// Only Error is settable through the interface. HasError and Warning are read-only to its
        /// users.
        /// </summary>
        bool HasError { get; }
        string Error { get; set; }
        /// <summary>A message that lets the row be kept (null or empty for none).</summary>
        string Warning { get; }
    }

	public interface IDataEvents
	{
		/// <summary>
		/// Takes one of the MessageType members below and returns a MessageResponse. NoResponse is
		/// that enum's first member, so it is also its default value (0).
		/// </summary>
		MessageResponse SendMessage(string title, string description, MessageType type);
		/// <summary>
		/// ProgressStart and ProgressFinish take no arguments and return nothing. They mark only a
		/// start and an end, and the interface has no member for a progress amount.
		/// </summary>
		void ProgressStart();
		void ProgressFinish();
	}
	
	public interface IDataOperationLog
	{
		/// <summary>
		/// EntityType and GetKeyId are read-only, while OperationFlags (a plain int, not an enum)
		/// and FullOperationLog can be set. GetKeyId is a delegate from any object to a string.
		/// </summary>
		Type EntityType { get; }
		int OperationFlags { get; set; }
		bool FullOperationLog { get; set; }
		Func<Object, string> GetKeyId { get; }
	}

	public interface ILogicUI
	{
		/// <summary>
		/// DemoDataBE is named with its full namespace because this file has no using for
		/// RalnoRa.Entities.
		/// </summary>
		RalnoRa.Entities.DemoDataBE GetDemoData();
	}
	/// <summary>
	/// A list can be emptied, filled one address at a time and counted through this interface. It
	/// offers no way to read back or search the addresses.
	/// </summary>
	public interface IMailAddressList
	{
		void Clear();
		void Add(String address);
		int Count { get; }
	}

	/// <summary>
	/// The two Send overloads differ only by the DateTime after the recipients. A call with just a
	/// layout and recipients, or with a string array in third place, binds to the first. In both,
	/// the attachment and copy arrays are optional and default to null.
	/// </summary>
	public interface IMailingEngine
	{	
		//Mandar para so um destinatario, opcionalmente com anexos
		bool Send(EngineLayout layout, string[] recipients, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null);

		//Mandar para so um destinatario, opcionalmente com anexos e uma data posterior a actual.
		bool Send(EngineLayout layout, string[] recipients, DateTime startDate, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null);

		/// <summary>
		/// The log comes back as a List&lt;String&gt;. The signature does not say whether it is a
		/// copy or when entries are added.
		/// </summary>
		List<String> GetLog();
	}

	public interface ISimpleView
	{
		void Show();
		void Hide();
		void Close();
	}
	
	/// <summary>
	/// Server, message and security settings are properties, while credentials go through
	/// SetCredencials and files through AddAttachment. HtmlBody has only a setter, so an HTML body
	/// cannot be read back through the interface.
	/// </summary>
	public interface ISmtpMailClient
	{
		Int32 Port { get; set; }
		String WorkingFolder { get; set; }
		String Host { get; set; }

		String Subject { get; set; }
		String Body { get; set; }
		String HtmlBody { set; }
		
		Int32 Timeout { get; set; }
		Boolean EnableSsl { get; set; }
		
		Boolean RequireReadNotification { get; set; }

		/// <summary>
		/// To, Cc and Bcc are typed as MailAddressList, not as the IMailAddressList interface
		/// declared above.
		/// </summary>
		MailAddressList To { get; set; }
		MailAddressList Cc { get; set; }
		MailAddressList Bcc { get; set; }
		String From { get; set; }

		void SetCredencials(string username, string password);

		void AddAttachment(string filename);

		void Send();
	}

	/// <summary>
	/// All four members are read-only. KeyFieldName and ParentFieldName are plain strings, and
	/// DerivationMode is one of the TreeDerivationMode members declared further down.
	/// </summary>
	public interface ITreeView
	{
		bool AllowTreeViewSearch { get; }
		String KeyFieldName { get; }
		String ParentFieldName { get; }
		TreeDerivationMode DerivationMode { get; }
	}


	/// <summary>
	/// The five one-letter members count 0 to 4 by position, so N is 0 and is the default value.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum InvoiceStatus
	{
		N,
		T,
		A,
		F,
		R
	}

	/// <summary>
	/// Item, ItemGroup and ItemCategory count 0 to 2 by position, Item being the default.
	/// </summary>
	public enum ItemContractDetailType
	{
		[EnumDisplayName(39607)] Item,
		[EnumDisplayName(39398)] ItemGroup,
		[EnumDisplayName(39349)] ItemCategory
	}

	/// <summary>
	/// FAMIX through ONLINE_PLATFORM are 0 to 4 by position. The aliases below only reuse those
	/// numbers: Default is 0, AdditionalPLU is 1, and ShowOnFastFood and MENUBIG are both 2.
	/// </summary>
	public enum ItemGroupVisibilityType
	{
		FAMIX,
		AUTOPLU,
		DELIVERY,
		DIGITAL_MENU,
		ONLINE_PLATFORM,

		// The names the POS's screens use: the item navigation, the extra PLU pages, and the
		// delivery screen's groups.
		Default = FAMIX,
		AdditionalPLU = AUTOPLU,
		ShowOnFastFood = DELIVERY,
		MENUBIG = DELIVERY
	}

	/// <summary>
	/// Entry (1) and Exit (2) combine numerically into EntryAndExit (3 = 1 | 2), but the enum has
	/// no Flags attribute. Other is 4, and every alias below maps to 1, 2 or 3, so the enum has no
	/// 0 member and its default value has no name.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ItemMovementType{
		[EnumDisplayName(39544)] Entry = 1,
		[EnumDisplayName(39545)] Exit = 2,
		[EnumDisplayName(39546)] EntryAndExit = 3,
		Other = 4,
		Output = Exit,
		SAIDA = Exit,
		Both = EntryAndExit,
		// The names the back office (RalnoRa.GC.Core) gives them.
		Incoming = Entry,
		Outgoing = Exit,
		OUTPUT = Exit,
		OutBound = Exit,
		Output_Sale = Exit,
		Batch = EntryAndExit
	}

    /// <summary>
    /// Never is an alias of Default, so a value of 0 reads as either name. KerbWeight and
    /// FixedWeightByVolume are 1 and 2.
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum ItemQuantityCalcMode
    {
        [EnumDisplayName(36808)] Default = 0,
        [EnumDisplayName(36809)] KerbWeight = 1,
        [EnumDisplayName(36810)] FixedWeightByVolume = 2,
        // The lines screens' name for the plain quantity (no calculation).
        Never = Default

    }

    /// <summary>
    /// Every ItemType value is written out, so the order of declaration does not decide the
    /// numbers. Named types run from 0 to 113. Contract and TaxFreeSurety use a literal text in
    /// EnumDisplayName instead of a number.
    /// </summary>
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum ItemType {
        [EnumDisplayName(30168)] Normal = 0,
		[EnumDisplayName(30169)] Weight = 1,
		[EnumDisplayName(30170)] Time = 2,
		[EnumDisplayName(30171)] Complement = 3,
		[EnumDisplayName(30172)] Menu = 4,
		[EnumDisplayName(30173)] Service = 5,
		[EnumDisplayName(30174)] Pizza = 6,
		[EnumDisplayName(30175)] PizzaSubtitle = 7,
		[EnumDisplayName(30176)] ComplementScreen = 8,
		[EnumDisplayName(30177)] Advance = 9,
		[EnumDisplayName(30178)] ShipmentCosts = 10,
		[EnumDisplayName(32161)] Fractionated = 11,
		[EnumDisplayName(32162)] comment = 12,
        [EnumDisplayName(37091)] ReturnablePackage = 13,
        [EnumDisplayName(37266)] InsuranceDeductible = 14,
        [EnumDisplayName(37323)] EcoTax = 15,
        [EnumDisplayName(12368)] CashIn = 16,
        [EnumDisplayName(12369)] CashOut = 17,
        [EnumDisplayName(39717)] Composite = 18,
        [EnumDisplayName("Contrato")] Contract = 19,
        /// <summary>
        /// The surety (deposit) charged on tax-free sales; it is added by the tax-free process only.
        /// </summary>
        [EnumDisplayName("Caução")] TaxFreeSurety = 20,
		/// <summary>
		/// From here on members carry no display attribute. The numbers continue one by one from 21
		/// to 106 with no gaps.
		/// </summary>
		AdvanceDelivery = 21,
		AttributeVariation = 22,
		BaseForComplement = 23,
		BaseForMenu = 24,
		BaseForOrder = 25,
		BaseForPizza = 26,
		BasePizza = 27,
		Beverage = 28,
		CALLONLY = 29,
		COMPOSTO_BOM = 30,
		Campaign = 31,
		CashWithdrawal = 32,
		CashierCreditOpenClosed = 33,
		CheckInHotel = 34,
		Combo = 35,
		ComplementOnly = 36,
		ComponentedArticle = 37,
		Composition = 38,
		CompoundItemComponet = 39,
		CompoundItemParent = 40,
		DYNAMIC_MENU = 41,
		Delivery2 = 42,
		DescriptiveText = 43,
		DigitalCoupon = 44,
		Equipament = 45,
		Family = 46,
		FractionatedDetail = 47,
		GiftCard = 48,
		INSUMO = 49,
		InformationComponentAndPrice = 50,
		Ingredient = 51,
		IngredientType = 52,
		Internal = 53,
		ItemAdvancement = 54,
		ItemContract = 55,
		LinkToGroupArticle = 56,
		LivreServeSe = 57,
		MenuCombo = 58,
		MenuCond = 59,
		MenuKeyboard = 60,
		MenuKeyboardOption = 61,
		MenuKeyboardPlate = 62,
		MenuPos = 63,
		MixedOrder = 64,
		Note = 65,
		Observation = 66,
		Offer = 67,
		OfferReason = 68,
		OldComposition = 69,
		OldGeneratedSubItemQuantity = 70,
		OldGeneratedSubItemType = 71,
		OldSubItemType = 72,
		OldSubQuantity = 73,
		PRODUCTIONPOINT = 74,
		ParticularItem = 75,
		PdaSubServices = 76,
		PizzaDensity = 77,
		PizzaPos = 78,
		PreparationLevel = 79,
		PriceNote = 80,
		ProductAttribute = 81,
		ProductFamilyPizza = 82,
		Quantity = 83,
		REFEICAO = 84,
		RELATEDPPITEM = 85,
		Recipe = 86,
		RecyclingComponentAndPrice = 87,
		ReferencedCreditNote = 88,
		SERVICOS = 89,
		Serie = 90,
		Set = 91,
		TableCoverCharge = 92,
		TypedObservation = 93,
		Wine = 94,
		closeProduct = 95,
		closemanual = 96,
		SetMenu = 97,
		SetPromotion = 98,
		Promotion = 99,
		Portion = 100,
		Booklet = 101,
		Reserve = 102,
		/// <summary>
		/// Entry (103) and Exit (104) are unrelated to ItemMovementType.Entry (1) and Exit (2).
		/// Casting a value from one enum to the other does not map these names.
		/// </summary>
		Entry = 103,
		Exit = 104,
		SubscriptionPeriod = 105,
		PromotionPrice = 106,
		/// <summary>
		/// Article, Product and PRODUTO are all 0 (Normal), MENU is 4 and Complements is 3. None of
		/// these aliases takes a number of its own.
		/// </summary>
		Article = Normal,
		Product = Normal,
		PRODUTO = Normal,
		MENU = Menu,
		Complements = Complement,
		/// <summary>
		/// Companion continues the count at 107 right after the aliases, which use up no numbers.
		/// ColoredProduct ends the named values at 113.
		/// </summary>
		Companion = 107,
		ServiceTax = 108,
		GrossGaming = 109,
		Minconsumo = 110,
		VendingMachine = 111,
		VendingMachineItem = 112,
		ColoredProduct = 113,
		// The goods kinds the item choosers of the production/purchase wizards offer are all
		// plain items here; their composed items are the composites.
		Sales = Normal,
		Merchandice = Normal,
		Purchase = Normal,
		ElectronicItems = Normal,
		/// <summary>
		/// Composed equals Composite, 18. The four names before it all equal Normal, 0.
		/// </summary>
		Composed = Composite
    }

	public enum ItemVisibility
	{
		/// <summary>
		/// FamilyDefined comes first, so it is 0 and is the default value of the type.
		/// </summary>
		[EnumDisplayName(38303)] FamilyDefined,
		[EnumDisplayName(38304)] Yes,
		[EnumDisplayName(38305)] No
	}

	/// <summary>
	/// Where an item is offered on the delivery screen (ItemBE.VisibleOnDelivery): on every order,
	/// on delivery orders, or not at all.
	/// </summary>
	public enum ItemVisibilityDelivery
	{
		/// <summary>
		/// Ambos is 0 and so the default. The three values are written out as 0, 1 and 2.
		/// </summary>
		Ambos = 0,
		Delivery = 1,
		None = 2
	}	

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum KeyOrientation{
		/// <summary>
		/// Values start at 1, so default(KeyOrientation) is 0 with no name.
		/// </summary>
		Horizontal = 1,
		HorizontalBottomToTop = 2,
		Vertical = 3,
		VerticalBottomToTop = 4
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum LicensesType{
		/// <summary>
		/// Two blocks of values: 1 to 3 and 10 to 12, each in Easy, Medium, Premium order. Numbers
		/// 4 to 9 and 0 have no name.
		/// </summary>
		XDRestEasy = 1,
		XDRestMedium = 2,
		XDRestPremium = 3,
		XDPosEasy = 10,
		XDPosMedium = 11,
		XDPosPremium = 12
	}

	public enum LocalInstrumentCode
	{
		/// <summary>
		/// CORE and B2B are the SEPA direct debit local instrument codes of those names. The
		/// numbers 0 and 1 belong to this enum only.
		/// </summary>
		CORE = 0,
		B2B = 1
	}

	public enum MailingType
	{
		/// <summary>
		/// NotDefined is 0, so an unset MailingType reads as NotDefined.
		/// </summary>
		NotDefined,
		HTML,
		SMS
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum MarginType{
		/// <summary>
		/// WeakMargin is 0 and so the default value.
		/// </summary>
		[EnumDisplayName(31903)] WeakMargin = 0,
		[EnumDisplayName(31904)] StrongMargin = 1
	}

	/// <summary>
	/// What a barcode mask reads. The values follow the POS's mask screen list (036
	/// BarcodeMaskConfigUI maps its combo index straight to them): none, item, table, user,
	/// customer, function, card, generic code (an item with attributes); supplier last.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum MaskTypes{
		NotSpecified = 0,
		Item = 1,
		Table = 2,
		User = 3,
		Customer = 4,
		Function = 5,
		Card = 6,
		GenericsCode = 7,
		Suplier = 8,
		/// <summary>
		/// Attribute is another name for GenericsCode (7). The Portuguese names below map one to
		/// one onto 1 to 5, and None is 0.
		/// </summary>
		Attribute = GenericsCode,
		Artigo = Item,
		Mesa = Table,
		Colaborador = User,
		Entidade = Customer,
		Funcao = Function,
		None = NotSpecified
	}

	public enum MeasureDirection{
		Horizontal,
		Vertical
	}

	public enum MessageResponse{
		/// <summary>
		/// NoResponse is 0, which is what an unset MessageResponse holds.
		/// </summary>
		NoResponse,
		Ok,
		Yes,
		No,
		Retry,
		Cancel
	}

	public enum MessageType{
		/// <summary>
		/// Error is the first member, so default(MessageType) is Error.
		/// </summary>
		Error,
		Question,
		Information,
		Exclamation,
		Success
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum MinimumStockWarningFlag
	{
		/// <summary>
		/// UseWarehouseSettings is 0 here and in NegativeStockPermissionFlag, with the same display
		/// argument 32003 in both. For 1 and 2 the two enums have different names and display
		/// arguments.
		/// </summary>
		[EnumDisplayName(32003)] UseWarehouseSettings = 0,
		[EnumDisplayName(32004)] Notify = 1,
		[EnumDisplayName(32005)] DontNotity = 2
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum MoveDirection{
		/// <summary>
		/// Values start at 1, so 0 has no name.
		/// </summary>
		[EnumDisplayName(30131)] Left = 1,
		[EnumDisplayName(30132)] Right = 2,
		[EnumDisplayName(30133)] Up = 3,
		[EnumDisplayName(30134)] Down = 4
	}

	public enum NFCeStatus
	{
		/// <summary>
		/// None is -1, so default(NFCeStatus) is Pending (0), not None. The value 7 has no name,
		/// and Denied is 8.
		/// </summary>
		None = -1,
		Pending = 0,
		Contingency = 1,
		Sent = 2,
		Canceled = 3,
		Unknown = 4,
		Archived = 5,
		ArchivedError = 6,
		/// <summary>Refused by the tax authority (BRFiscalDocumentStatus.NotAutorized).</summary>
		Denied = 8
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum NegativeStockPermissionFlag
	{
		[EnumDisplayName(32003)] UseWarehouseSettings = 0,
		[EnumDisplayName(32006)] Allowed = 1,
		[EnumDisplayName(32007)] NotAllowed = 2
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum OfferMethod
	{
		/// <summary>
		/// None (0) has five aliases, among them NONE, which differs only by case. Enum.Parse with
		/// ignoreCase matches either, and both give 0.
		/// </summary>
		[EnumDisplayName(30255)] None = 0,
		[EnumDisplayName(30256)] Manual = 1,
		[EnumDisplayName(30257)] Automatic = 2,
		/// <summary>
		/// DiretamenteVenda, FullOffer and ModifierOffer continue at 3, 4 and 5. OfferSystem equals
		/// Automatic (2), Regalo equals Manual (1), and all other aliases equal None.
		/// </summary>
		DiretamenteVenda = 3,
		FullOffer = 4,
		ModifierOffer = 5,
		NONE = None,
		NoOffer = None,
		WITHOUT_DISCOUNT = None,
		OfferSystem = Automatic,
		Regalo = Manual,
		// The entrance's entry-fee line (024 AlriMex), charged in full: no offer.
		IndividualOffer = None
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum OfferType
	{
		/// <summary>
		/// Null is 0, so an unset OfferType is Null.
		/// </summary>
		[EnumDisplayName(30258)] Null = 0,
		[EnumDisplayName(30259)] Regist = 1,
		[EnumDisplayName(30260)] Item = 2,
		All = 3,
		// The night club's offers (036 XConfigOfferSystemUI), stored by name like the others: by
		// days of the week, by the customer's nationality, and the ladies' night.
		Days_Of_The_Week = 4,
		Nationality = 5,
		Ladies_Night = 6
	}

	public enum OptionRecalcStock
	{
		/// <summary>
		/// Values start at 1, so default(OptionRecalcStock) has no name.
		/// </summary>
		RecalculationIntegrate=1,
		RecalculationAccumulated=2,
		LastAndAverageCostPrice=3,
		Batches=4,
		ItemIssues=5
	}

	public enum OptionRepeatItemStock
	{
		/// <summary>
		/// None is 0 and the default. AlwaysAsk ends the list at 5.
		/// </summary>
		None=0,
		ReplaceOldItem=1,
		AddQuantityToOldItem=2,
		AddQuantityToNewItem=3,
		UseMostRecent=4,
		AlwaysAsk = 5
	}
    public enum PDFSigningOption
    {
        /// <summary>
        /// All is 1 and FiscalOnly is 2, so 0 has no name.
        /// </summary>
        All = 1,
        FiscalOnly = 2
    }

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PageGeneratorOptions{
		/// <summary>
		/// The three options are 0 to 2, AUTOPLU being the default.
		/// </summary>
		AUTOPLU = 0,
		AUTOFAMI = 1,
		AUTOFAMIXPLUS = 2
	}

	public enum PasswordSelectionMode{
		NewInput,
		Verify,
		Change
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PaymentMechanism
	{
		/// <summary>
		/// Values are dense from 0 to 18, then jump to 22, 27, 28 and onwards to 59 with gaps. A
		/// number in a gap cast to this type gives a value with no name, for which Enum.IsDefined
		/// is false.
		/// </summary>
		[EnumDisplayName(30762)] NA = 0,
		[EnumDisplayName(30763)] CC = 1,
		[EnumDisplayName(30764)] CD = 2,
		[EnumDisplayName(30765)] CH = 3,
		[EnumDisplayName(30766)] CS = 4,
		[EnumDisplayName(30767)] LC = 5,
		[EnumDisplayName(30768)] MB = 6,
		[EnumDisplayName(30769)] NU = 7,
		[EnumDisplayName(30770)] PR = 8,
		[EnumDisplayName(30771)] TB = 9,
		[EnumDisplayName(30772)] TR = 10,
		[EnumDisplayName(30773)] CO = 11,
		[EnumDisplayName(30774)] DE = 12,
		[EnumDisplayName(30775)] OU = 13,
		[EnumDisplayName(32926)] RB = 14,
        [EnumDisplayName(39248)] CI = 15,
		MW = 16,
		PX = 17,
		TA = 18,
		CA = 22,
		CheckOrBillInOnlineRemittance = 27,
		ChecksInRemittance = 28,
		Deposit = 34,
		GiftCard = 36,
		GoldenCheque = 37,
		Hangtag = 38,
		MobileOnlinePayment = 41,
		ModeOfPaymentIssuedVoucher = 42,
		SISMatic = 46,
		VO = 49,
		VT = 50,
		VU = 51,
		Voucher = 52,
		nUReferencesInRemittance = 53,
		/// <summary>Guita (the back office's mobile wallet payment).</summary>
		GA = 54,
		/// <summary>Other payment paid with an issued voucher (the back office's voucher payment type).</summary>
		OT = 55,
		/// <summary>Multibanco on-line (bank details asked as for MB).</summary>
		MOW = 56,
		/// <summary>Customer credit (sent to the cashier account).</summary>
		CL = 57,
		/// <summary>Card payment handled by the payment terminal.</summary>
		CP = 58,
		/// <summary>Voucher card.</summary>
		VC = 59
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PaymentModeDayOfTheWeek
	{
		/// <summary>
		/// Sunday 0 through Saturday 6 follows the numbering of System.DayOfWeek. Casting between
		/// the two keeps the day: DayOfWeek.Friday (5) becomes Friday.
		/// </summary>
		[EnumDisplayName(31848)] Sunday = 0,
		[EnumDisplayName(31849)] Monday = 1,
		[EnumDisplayName(31850)] Tuesday = 2,
		[EnumDisplayName(31851)] Wednesday = 3,
		[EnumDisplayName(31852)] Thursday = 4,
		[EnumDisplayName(31853)] Friday = 5,
		[EnumDisplayName(31854)] Saturday = 6
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PaymentModeType
	{
		/// <summary>
		/// DaysAfterDate is 0 and so the default. ImmediatePayment, which has no display attribute,
		/// is 3.
		/// </summary>
		[EnumDisplayName(39868)] DaysAfterDate = 0,
		[EnumDisplayName(39869)] DayOfTheWeek = 1,
		[EnumDisplayName(39870)] DayOfTheMonthAfter = 2,
		ImmediatePayment = 3
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum PaymentTypeGroup
	{
		/// <summary>
		/// Cash is 0, and Currency and Undefined are aliases of it, so an unset value reads as
		/// Cash. OtherCards is 2, the same as Other.
		/// </summary>
		[EnumDisplayName(30135)] Cash = 0,
		[EnumDisplayName(30136)] Card = 1,
		[EnumDisplayName(30137)] Other = 2,
		// The names the POS's count screens use: the banknotes and coins of a currency are the
		// cash count (also the opening fund's, which belongs to no payment group of its own), and
		// the "others" of a cashier closing are the Other group beside the cards.
		Currency = Cash,
		Undefined = Cash,
		OtherCards = Other
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum PeriodicityType
	{
		/// <summary>
		/// Monthly is 3 here, but 2 in PeriodicityUnity and 1 in SimplePeriodicityType, although
		/// SimplePeriodicityType uses the same display argument 31864. Casting
		/// PeriodicityType.Monthly (3) to SimplePeriodicityType therefore gives an unnamed value,
		/// not Monthly.
		/// </summary>
		[EnumDisplayName(31862)] Daily = 1,
		[EnumDisplayName(31863)] Weekly = 2,
		[EnumDisplayName(31864)] Monthly = 3,
		[EnumDisplayName(31865)] Yearly = 4,
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum PeriodicityUnity
	{
		[EnumDisplayName(10338)] Daily = 1,
		[EnumDisplayName(31604)] Monthly = 2,
		[EnumDisplayName(35989)] Yearly = 3,
	}

    [TypeConverter(typeof(EnumTypeConverter))]
    public enum Permission
    {
        /// <summary>
        /// RegisterChange starts at 1, so 0 is not a permission. Values run to 32, and every alias
        /// below reuses one of 1 to 10.
        /// </summary>
        [EnumDisplayName(30158)] RegisterChange = 1,
        [EnumDisplayName(30159)] RegisterCancel = 2,
        [EnumDisplayName(30160)] Transfers = 3,
        [EnumDisplayName(30161)] Supervisor = 4,
        [EnumDisplayName(30162)] OpenDrawer = 5,
        [EnumDisplayName(30163)] Discount = 6,
        [EnumDisplayName(30164)] CloseAccount = 7,
        [EnumDisplayName(30165)] PartialPayments = 8,
        [EnumDisplayName(30166)] Navigate = 9,
        [EnumDisplayName(30167)] Manager = 10,
		INTERNO = 11,
		Add_TK = 12,
		AllMenus = 13,
		AllowVoidInvoice = 14,
		AppGeneralPermission = 15,
		ChangeAssignedAreaObject = 16,
		ConfigurationGeral = 17,
		Configure = 18,
		ConfigureSystem = 19,
		DeleteRecord = 20,
		FixedDiscountBySelectedSeries = 21,
		ForceCloseAccount = 22,
		Launch = 23,
		MobileDataEdition = 24,
		PrintReceipt = 25,
		RemoteConnections = 26,
		Remove_Board = 27,
		SalesGoodsOutflowDocument = 28,
		/// <summary>
		/// The digits in the name _1101 are not its number. Its value is 29, continuing the run.
		/// </summary>
		_1101 = 29,
		xcmfn_opt_mesaslotdown = 30,
		xcmfn_opt_mesaslotup = 31,
		EnableEditCardSeries = 32,
		/// <summary>
		/// ADMINISTRADOR, Admin, Administrator, Full_Control and ReadWriteAll all equal Manager
		/// (10). Checks against any of them match the same value.
		/// </summary>
		ALTERAR_PRECO = RegisterChange,
		ADMINISTRADOR = Manager,
		Admin = Manager,
		Administrator = Manager,
		Full_Control = Manager,
		ReadWriteAll = Manager,
		FECHAR_CONTA = CloseAccount,
		CanCloseAccount = CloseAccount,
		OrdersCloseAccount = CloseAccount,
		DISCOUNT = Discount,
		APPLY_DISCOUNT = Discount,
		CanApplyDiscount = Discount,
		Discounts = Discount,
		DiscountsInTable = Discount,
		DiscountOnBoards = Discount,
		OneTimeDiscount = Discount,
		DELETE_LINE = RegisterCancel,
		CanVoidOrders = RegisterCancel,
		OrdersVoid = RegisterCancel,
		CanTransfer = Transfers,
		OrdersTransfer = Transfers,
		xcmfn_opt_transfer = Transfers,
		xcmfn_opt_transfertable = Transfers,
		CanMakePartialPayments = PartialPayments,
		OrdersPartialpay = PartialPayments,
		CashManagement = OpenDrawer,
		/// <summary>
		/// CashOut here equals OpenDrawer (5). It has no link to ItemType.CashOut, which is 17.
		/// </summary>
		CashOut = OpenDrawer,
		Payment = CloseAccount,
		Cancel = RegisterCancel
    }

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PermissionTypes
	{
		/// <summary>
		/// AllUsers is 0 by position and so the default.
		/// </summary>
		AllUsers,
		CurrenUser,
		UserGroups
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PointsConfigCriteriaType
	{
		[EnumDisplayName(36923)] Header,
		[EnumDisplayName(36924)] DefaultDetailsWithItemSearchCriteria,
		[EnumDisplayName(36925)] DefaultDetailsWithFamilySearchCriteria,
		/// <summary>
		/// DetailItem and DetailItemGroup are 1 and 2, the same as the two default-details members.
		/// </summary>
		DetailItem = DefaultDetailsWithItemSearchCriteria,
		DetailItemGroup = DefaultDetailsWithFamilySearchCriteria
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PointsDiscountType
	{
		/// <summary>
		/// Values start at 1. Invoice is 1, and ByValue, Percentage, Value and
		/// SkipProductDiscountValue all equal Voucher (2). Tax is 3, and LoyaltySystem (4) has no
		/// alias.
		/// </summary>
		[EnumDisplayName(37079)] Immediate = 1,
		[EnumDisplayName(37080)] Voucher = 2,
		[EnumDisplayName(37107)] CheckingAccount = 3,
		LoyaltySystem = 4,
		Invoice = Immediate,
		ByValue = Voucher,
		Tax = CheckingAccount,
		// The back office's names: the points buy a voucher (worth the point system's tier), also
		// when a sale is paid with points.
		Percentage = Voucher,
		Value = Voucher,
		SkipProductDiscountValue = Voucher
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum Position{
		/// <summary>
		/// Left is 0 and so the default. Center is 4.
		/// </summary>
		[EnumDisplayName(30279)] Left = 0,
		[EnumDisplayName(30280)] Right = 1,
		[EnumDisplayName(30281)] Top = 2,
		[EnumDisplayName(30282)] Bottom = 3,
		[EnumDisplayName(30283)] Center = 4
	}

    [TypeConverter(typeof(EnumTypeConverter))]
    public enum PriceLines
	{
		/// <summary>
		/// PriceLines and PricePriceLines both number 0 to 5 with Line1 to Line5 on 1 to 5, so a
		/// cast between them keeps the line. Only the name of 0 differs: Undefined here, Default
		/// there.
		/// </summary>
		[EnumDisplayName(12333)] Undefined = 0,
		[EnumDisplayName(30487)] Line1 = 1,
		[EnumDisplayName(30488)] Line2 = 2,
		[EnumDisplayName(30489)] Line3 = 3,
		[EnumDisplayName(30490)] Line4 = 4,
		[EnumDisplayName(30491)] Line5 = 5
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PricePriceLines
	{
		[EnumDisplayName(36757)] Default = 0,
		[EnumDisplayName(36758)] Line1 = 1,
		[EnumDisplayName(36759)] Line2 = 2,
		[EnumDisplayName(36760)] Line3 = 3,
		[EnumDisplayName(36761)] Line4 = 4,
		[EnumDisplayName(36762)] Line5 = 5
	}

	public enum PrintLabelsCriteria
	{
		/// <summary>
		/// NoneCriteria is declared after the others, but its written value 0 makes it the default.
		/// The order of declaration does not change written values.
		/// </summary>
		DocumentsDetails = 1,
		ItemsCreatedIntervalDates = 2,
		ItemsTempPrices = 3,
		ItemsPromoPrices = 4,
		NoneCriteria = 0,
		/// <summary>The labels of a line follow the item's stock in the chosen warehouse.</summary>
		WarehouseQuantity = 5
	}

	public enum PrintLabelsEDocumentType
	{
		[EnumDisplayName(32253)] Sales = 0,
		[EnumDisplayName(32254)] Purchase = 1,
		/// <summary>
		/// Sales is 0 and Purchase 1. Stock is 3, and 2 has no name.
		/// </summary>
		Stock = 3
	}

	public enum PrintLabelsNumberPrint
	{
		/// <summary>
		/// FixedNumber is 0 and the default.
		/// </summary>
		FixedNumber,
		BasedOn
	}

	public enum ProductCategory{
		/// <summary>
		/// The six one-letter members count 0 to 5 by position. B, last and without a display
		/// attribute, is 5.
		/// </summary>
		[EnumDisplayName(32008)] M,
		[EnumDisplayName(32009)] P,
		[EnumDisplayName(32010)] A,
		[EnumDisplayName(32011)] S,
		[EnumDisplayName(32012)] T,
		B
	}

	public enum ProductionState
	{
		[EnumDisplayName(39762)] Standby = 0,
		[EnumDisplayName(39763)] Processing = 1,
		[EnumDisplayName(39764)] Finalized = 2,
		ToDo = Standby
	}
	
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PromoType
	{
		[EnumDisplayName(30129)] Item = 0,
		[EnumDisplayName(30130)] Family = 1
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QuantityDecimalsType
	{
		[EnumDisplayName(32093)] Default = 0,
		[EnumDisplayName(32094)] DefinedByUser = 1
	}

    [TypeConverter(typeof(EnumTypeConverter))]
    public enum RMAType
    {
        /// <summary>
        /// The display arguments are not in ascending order, but the values still count 0 to 2 by
        /// position.
        /// </summary>
        [EnumDisplayName(37458)] Undefined,
        [EnumDisplayName(37456)] Equipment,
        [EnumDisplayName(37457)] Component
    }

    public enum ReportCreationMode
    {
        /// <summary>
        /// View is 1 and Menu is 2, so 0 has no name.
        /// </summary>
        View = 1,
        Menu = 2
    }

    public enum ReportGroups
    {
        /// <summary>
        /// The groups count 0 to 8 in order, Sales being the default.
        /// </summary>
        Sales,
        Purchase,
        Stock,
        CheckingAccount,
        Accountancy,
        Treasury,
        UserTasks,
        SAT,
        Others
    }

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ReportType{
		/// <summary>
		/// The 47 members with a display attribute run from TotalPerDay 0 to TotalOfferByBar 46 by
		/// position. Inserting anywhere shifts every later number.
		/// </summary>
		[EnumDisplayName(30188)] TotalPerDay,
		[EnumDisplayName(30189)] TopTable,
		[EnumDisplayName(30190)] TopRegistryOpenHours,
		[EnumDisplayName(30191)] TopRegistryClosingHours,
		[EnumDisplayName(30192)] TopEmployeeOpening,
		[EnumDisplayName(30193)] TopEmployeeClosing,
		[EnumDisplayName(30194)] AverageCapacityTable,
		[EnumDisplayName(30195)] InvoiceResume,
		[EnumDisplayName(30196)] AverageConsumptionByHead,
		[EnumDisplayName(30197)] PLUTotalByYear,
		[EnumDisplayName(30198)] PLUTotalByMonth,
		[EnumDisplayName(30199)] TotalPerSone,
		[EnumDisplayName(30200)] TotalPerBar,
		[EnumDisplayName(30201)] TotalByGroup,
		[EnumDisplayName(30202)] PLUTotalByBar,
		[EnumDisplayName(30203)] TotalInvoices,
		[EnumDisplayName(30204)] TotalMoviments,
		[EnumDisplayName(30205)] TotalByTerminal,
		[EnumDisplayName(30206)] OpenTables,
		[EnumDisplayName(30207)] TotalOffer,
		[EnumDisplayName(30208)] ProfitReport,
		[EnumDisplayName(30209)] ServiceTaxReport,
		[EnumDisplayName(30210)] TotalPLU,
		[EnumDisplayName(30211)] TotalBySalesman,
		[EnumDisplayName(30212)] SalesBySalesman,
		[EnumDisplayName(30213)] CustomerBalance,
		[EnumDisplayName(30214)] CustomerSales,
		[EnumDisplayName(30215)] EmployeeChecking,
		[EnumDisplayName(30216)] TotalCustomerHoldingTaxes,
		[EnumDisplayName(30217)] TotalSigned,
		[EnumDisplayName(30218)] LiquidationWarning,
		[EnumDisplayName(30219)] AgeBalances,
		[EnumDisplayName(30220)] BalanceSheet,
		[EnumDisplayName(30221)] DeliveryByDeliveryMan,
		[EnumDisplayName(30222)] CustomerTotalSummary,
		[EnumDisplayName(30223)] CardExtract,
		[EnumDisplayName(30224)] SalesmanResume,
		[EnumDisplayName(30225)] AtDocCodes,
		[EnumDisplayName(30226)] ItemComposition,
		[EnumDisplayName(30227)] AnnulledMovementsByUser,
		[EnumDisplayName(30228)] TotalCashierByPaymentType,
		[EnumDisplayName(30229)] DescountByUser,
		[EnumDisplayName(30230)] ReopenTable,
		[EnumDisplayName(30231)] CurrentStock,
		[EnumDisplayName(30232)] TotalByPaymentType,
		[EnumDisplayName(30233)] CustomerDetailedBalance,
		[EnumDisplayName(30234)] TotalOfferByBar,
		/// <summary>
		/// From here there is no display attribute. InternalConsumptionByEmp is 47 and
		/// X_DUE_WARNING, the last, is 72.
		/// </summary>
		InternalConsumptionByEmp,
		InternalConsumptionDetail,
		CheckingByEmployee,
		TotDia,
		MovDia,
		MovAnul,
		TotalItemsByItemGroup,
		DeliveryReport,
		TotalUserCommission,
		CheckingByEmployeeGrouped,
		TotalByRP,
		DetailsByRP,
        BRSalesSat,
        ItemList,
		ANNOPRINT,
		Accounting,
		AnnulledMovementsReport,
		CanceledBillings,
		GDPR,
		MESAS_EN_USO,
		REPORTS_CUSTOMERS_EXTRACT,
		RecipeComposition,
		SalesmanConsulting,
		TOTALINVOICES,
		TotalMovements,
		X_DUE_WARNING

	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ResizeButton{
		[EnumDisplayName(30138)] IncreaseWidth = 1,
		[EnumDisplayName(30139)] DecreaseWidth = 2,
		[EnumDisplayName(30140)] IncreaseHeight = 3,
		[EnumDisplayName(30141)] DecreaseHeight = 4
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ResourcesTypes
	{
		/// <summary>
		/// The display names are literal texts, not numbers. The values count 0 to 3 by position.
		/// </summary>
		[EnumDisplayName("Todos")] All,
		[EnumDisplayName("Entidades")] Entity,
		[EnumDisplayName("Utilizadores")] User,
		[EnumDisplayName("Artigos")] Item

	}
    public enum RoundingTypeEnum{
		/// <summary>
		/// None is 0 and so the default.
		/// </summary>
		[EnumDisplayName(32258)] None = 0,
		[EnumDisplayName(32259)] MultipleOf = 1,
		[EnumDisplayName(32260)] EndingWith = 2
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SaftPTVersion
	{
		/// <summary>
		/// The number is one less than the last version digit: Version_1_01 is 0 and Version_1_04
		/// is 3.
		/// </summary>
		Version_1_01 = 0,
		Version_1_02 = 1,
		Version_1_03 = 2,
		Version_1_04 = 3

	}
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SalesmanDocConverterOption
	{
		/// <summary>
		/// Values start at 1, so 0 has no name.
		/// </summary>
		[EnumDisplayName(39887)] SalesmanCurrentDoc = 1,
		[EnumDisplayName(39888)] SalesmanOriginDoc = 2
	}

	public enum SatDllEnum
	{
		/// <summary>
		/// Values are written out, so their order here is not their numbering. Bematech, listed
		/// fourth, is 6. The fifteen members cover 0 to 14 exactly once each.
		/// </summary>
		Outros = 0,
		Dimep = 1,
		Nitere = 2,
		Bematech = 6,
		Tanca = 3,
		Gertec = 4,
		Epson = 5,
		Elgin = 7,
		Sweda = 8,
		Daruma = 9,
		ElginII = 10,
		ControlId = 11,
		EasySat = 12,
		SatClient = 13,
		VirtualSAT = 14
	}

	public enum ScaleFunctionId
	{
		/// <summary>
		/// Each function has a written value from 0 to 14, TestConnection being 0.
		/// </summary>
		TestConnection = 0,
		LoadPLUs = 1,
		ReadTickets = 2,
		LoadHeaders = 3,
		SaveHeaders = 4,
		LoadAdvertising = 5,
		SaveAdvertising = 6,
		SavePLU = 7,
		SavePLUKey = 8,
		SaveFamilies = 9,
		SaveTaxGroup = 10,
		SaveBarcode = 11,
		SaveSalesman = 12,
		Reset = 13,
		ReadFromDisplay = 14
	}

	public enum SchedulerRefresh{
		// Everything the scheduler shows (its appointments and resources).
		All = 0,
		Appointments = 1,
		Users = 2,
		Clients = 3,
		Items = 4,
		// The names the agenda's pipe messages carry (a clinic's clients are its patients; an entity's change is its account's).
		Appointment = Appointments,
		Patient = Clients,
		Account = Clients
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SclalePLUsPrices{
		/// <summary>
		/// The values 1 to 5 and the display arguments match SclalePLUsPricesOffer, which adds None
		/// as 0. A cast between the two keeps the price line.
		/// </summary>
		[EnumDisplayName(31857)] PLine1 = 1,
		[EnumDisplayName(31858)] PLine2 = 2,
		[EnumDisplayName(31859)] PLine3 = 3,
		[EnumDisplayName(31860)] PLine4 = 4,
		[EnumDisplayName(31861)] PLine5 = 5
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SclalePLUsPricesOffer{
		[EnumDisplayName(37278)] None = 0,
		[EnumDisplayName(31857)] PLine1 = 1,
		[EnumDisplayName(31858)] PLine2 = 2,
		[EnumDisplayName(31859)] PLine3 = 3,
		[EnumDisplayName(31860)] PLine4 = 4,
		[EnumDisplayName(31861)] PLine5 = 5
	}

	public enum SearchTypeEnum
	{
		/// <summary>
		/// MultiSelect equals List (0) and SingleSelect equals Individual (1).
		/// </summary>
		[EnumDisplayName(36931)] List = 0,
		[EnumDisplayName(36932)] Individual = 1,
		MultiSelect = List,
		SingleSelect = Individual
	}

	public enum SepaSequenceType
	{
		/// <summary>
		/// FRST and RCUR are the SEPA sequence type codes of those names. Their values are 1 and 3,
		/// and 2 has no name.
		/// </summary>
		FRST = 1,
		RCUR = 3
	}
	
	public enum SeriesDiscountType
	{
		/// <summary>
		/// The first six names and the card series names below overlap on 0 to 5. OfficialAndManual
		/// equals NormalCard, Manual equals InternalConsumptionCard, Official equals VIPCard,
		/// OfficialPrepayment equals PrepaidCard, Promotion equals Table, and CardPrepayment equals
		/// CardNumberByOrdinal. A value set through one name reads back as the other.
		/// </summary>
		NormalCard = 0,
		InternalConsumptionCard = 1,
		VIPCard = 2,
		PrepaidCard = 3,
		Table = 4,
		CardNumberByOrdinal = 5,
		// The card series screen's types are the indexes of its combo, in its order (SeriesDiscountUI
		// casts the combo's index to the type and back).
		OfficialAndManual = 0,
		Manual = 1,
		Official = 2,
		OfficialPrepayment = 3,
		Promotion = 4,
		CardPrepayment = 5,
		/// <summary>
		/// After 5 the values skip 6, then 11 to 14, then 19. The aliases from VipCard on reuse 0
		/// to 4 and 8 only.
		/// </summary>
		CardTypeManagement = 7,
		CheckingAccountCard = 8,
		CommercialMembers = 9,
		Discount = 10,
		PrepaidCardSimplified = 15,
		PrepaidCardValue = 16,
		PrepaidSimplifiedCard = 17,
		PriceLevelCard = 18,
		QTTProduct = 20,
		Year = 21,
		Prepagos_Pago_Servico = 22,
		PERSONNAL_CARD = 23,
		VipCard = VIPCard,
		VIPCards = VIPCard,
		PrePaidCard = PrepaidCard,
		PrepaidCards = PrepaidCard,
		Prepaid = PrepaidCard,
		Normal = NormalCard,
		Card = NormalCard,
		ClientCard = NormalCard,
		Tables = Table,
		Consumption = InternalConsumptionCard,
		CheckingAccountCards = CheckingAccountCard
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum Sex{
		/// <summary>
		/// Male is 0 and so the default.
		/// </summary>
		[EnumDisplayName(30241)] Male = 0,
		[EnumDisplayName(30242)] Female = 1
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SimplePeriodicityType
	{
		/// <summary>
		/// Monthly is 1 and Yearly is 2 here, not 3 and 4 as in PeriodicityType, although the
		/// display arguments are the same.
		/// </summary>
		[EnumDisplayName(31864)] Monthly = 1,
		[EnumDisplayName(31865)] Yearly = 2,
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum SourceBilling
	{
		/// <summary>
		/// The five one-letter members count 0 to 4 by position. SOPIntegration is written as 6, so
		/// 5 has no name.
		/// </summary>
		[EnumDisplayName(30962)] P,
		[EnumDisplayName(30963)] I,
		[EnumDisplayName(30964)] M,
		[EnumDisplayName(30965)] D,
        [EnumDisplayName(38869)] Z,
		SOPIntegration = 6,
		Order = 7,
		BillingPOS = 8,
		BillingWeb = 9,
		Count = 10,
		InventoryMoviments = 11,
		ProcurementProcesses = 12,
		Scale = 13,
		/// <summary>Documents made by the mobile sales app.</summary>
		MobileApp = 14,
		/// <summary>Documents made by the Ursus Scoobot integration (never printed by the back office).</summary>
		UrsusScoobot = 15,
		/// <summary>FGM pro forma documents (no print from the document view).</summary>
		FgmProForma = 16,
		/// <summary>Documents received through electronic invoicing.</summary>
		EInvoicing = 17,
		/// <summary>Documents of the commercial management POS (offered only with the GestãoComercial module).</summary>
		POS_XDGestComercial = 18
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum StockActivateOption
	{
		/// <summary>
		/// AllItems is 0 and so the default.
		/// </summary>
		AllItems = 0,
		ItemsWithoutFactsheet = 1,
		ItemsWithFactsheet = 2
	}

	public enum StockCalculusDefinition
	{
		[EnumDisplayName(39021)] DocumentType = 1,
		/// <summary>
		/// Detail has no written value, so it is 2, one after DocumentType. Valued and Quantity are
		/// 3 and 4.
		/// </summary>
		[EnumDisplayName(39022)] Detail,
		// The stock recalculation's rebuild: valued (quantities and values) or quantities only.
		Valued = 3,
		Quantity = 4
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SyncType
	{
		/// <summary>
		/// Network is 0 and Database is 1.
		/// </summary>
		[EnumDisplayName(31953)] Network = 0,
		[EnumDisplayName(4038)] Database = 1
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum TaskDurationType
	{
		/// <summary>
		/// Values start at 1, so 0 has no name.
		/// </summary>
		[EnumDisplayName(37606)] Minutes = 1,
		[EnumDisplayName(37607)] Hours = 2,
		[EnumDisplayName(37608)] Days = 3
	}

    [TypeConverter(typeof(EnumTypeConverter))]
	public enum TaxCountryRegion
	{
        /// <summary>
        /// PT has no display attribute, while the two regions carry literal hyphenated texts.
        /// </summary>
        PT = 0,
        [EnumDisplayName("PT-AC")] PTAC = 1,
		[EnumDisplayName("PT-MA")] PTMA = 2
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum TipoFecho{
		/// <summary>
		/// The nine members with display attributes are 1 to 9. Bill is 10, 11 has no name, and
		/// Invoice through PeriodicalDaily run 12 to 18.
		/// </summary>
		[EnumDisplayName(20080)] FDIA = 1,
		[EnumDisplayName(2078)] FTURNO = 2,
		[EnumDisplayName(2049)] CDIA = 3,
		[EnumDisplayName(20082)] CTURNO = 4,
		[EnumDisplayName(38399)] RFDIA = 5,
		[EnumDisplayName(38402)] CDIABAR = 6,
		[EnumDisplayName(38400)] CDIAEMPR = 7,
		[EnumDisplayName(38401)] CDIATERMINAL = 8,
		[EnumDisplayName(38924)] CSHOP = 9,
		Bill = 10,
		Invoice = 12,
		InvoiceReceipt = 13,
		Mensal = 14,
		OPENCASHU = 15,
		PEndingDays = 16,
		PeriodicalCash = 17,
		PeriodicalDaily = 18,
		Day = FDIA,
		Fecho_Dia = FDIA,
		DayMovement = FDIA,
		Shift = FTURNO,
		Fecho_Turno = FTURNO,
		Diario = FDIA,
		Fecho_Parcial_POS = CDIA,
		/// <summary>
		/// Turno is CDIAEMPR (7), not FTURNO (2) like Shift and Fecho_Turno. Cartao and
		/// Fecho_Parcial_Bar are both CDIABAR (6).
		/// </summary>
		Turno = CDIAEMPR,
		Cartao = CDIABAR,
		Fecho_Parcial_Turno = CTURNO,
		Fecho_Parcial_Bar = CDIABAR,
		Facho_Parcial_Colaborador = CDIAEMPR,
		Terminal = CDIATERMINAL
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum TotalMovementType{
		/// <summary>
		/// Online is 0 and Offline 1. Open is 3, and 2 has no name.
		/// </summary>
		[EnumDisplayName(30185)] Online = 0,
		[EnumDisplayName(30186)] Offline = 1,
        [EnumDisplayName(30187)] Open = 3
	}

	public enum TreeDerivationMode{
		/// <summary>
		/// The four modes count 0 to 3, Selfreference being the default.
		/// </summary>
		Selfreference,
		ChildNodesSelector,
		HierarchicalDataTemplate,
		NODE_SCHEMA
	}

	/// <summary>
	/// Which update message is read: AutoPen (UpdSetupOnly) the newest message of the update
	/// server, AutoUpdate (UpdFilesOnly) the one an unpacked package left beside its update files.
	/// </summary>
	public enum UpdateType{
		AutoPen,
		AutoUpdate,
		/// <summary>
		/// UpdSetupOnly and UpdFilesOnly are aliases of AutoPen (0) and AutoUpdate (1).
		/// </summary>
		UpdSetupOnly = AutoPen,
		UpdFilesOnly = AutoUpdate
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum UploadImage{
		/// <summary>
		/// Values start at 1, so 0 has no name.
		/// </summary>
		[EnumDisplayName(30142)] Color = 1,
		[EnumDisplayName(30143)] Icon = 2
	}

	public enum UserProfile
	{
		/// <summary>
		/// Both is 0. The members after it count on by position: User 1, Seller 2, None 3, and so
		/// on up to Kitchen 9. None is therefore not the default.
		/// </summary>
		[EnumDisplayName(38797)] Both = 0,
		[EnumDisplayName(38798)] User,
		[EnumDisplayName(38799)] Seller,
		None,
		ATDeveloper,
		Client,
		Nilvalue,
		Reseller,
		Supervisor,
		Kitchen
	}

	/// <summary>
	/// Angola: the VAT regime of the business. The settings screen lists the members in this order
	/// and stores the position, so the values stay 0, 1, 2, 3.
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum AOTaxRegime
	{
		[EnumDisplayName("Regime Não Sujeito")] RegimeNaoSujeito = 0,
		[EnumDisplayName("Regime Transitório")] RegimeTransitorio = 1,
		[EnumDisplayName("Regime Geral")] RegimeGeral = 2,
		[EnumDisplayName("Regime Simplificado")] RegimeSimplificado = 3
	}
}
