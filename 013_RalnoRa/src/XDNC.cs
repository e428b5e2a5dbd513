using System;
using System.Collections.Generic;

namespace RalnoRa
{
    namespace Data
    {
        /// <summary>
        ///  Enum que unifica as versões das dbscripts para serem usadas na db_xd_updates
        /// </summary>
        public enum DbScriptRunFromVersion : int
        {
            /// <summary>
            /// The enum is int-backed, so the number is what identifies a member. Renaming a member
            /// keeps its meaning, but renumbering one changes it. From here on the values rise
            /// strictly in declaration order, and no two members share a value.
            /// </summary>
            Version201735 = 2244,

            /// <summary>
            /// The value jumps by 5 from 2244 while the name's digits rise by 4. The values cannot
            /// be worked out from the names; each number is simply listed.
            /// </summary>
            Version201739 = 2249,

            /// <summary>
            /// Here the value and the name's digits both rise by 3 (2249 to 2252 and 39 to 42).
            /// This matches only by chance and does not hold across the enum.
            /// </summary>
            Version201742 = 2252,

            Version201743 = 2253,

            Version201744 = 2254,

            Version201746 = 2256,

            Version201747 = 2257,

            Version201748 = 2258,

            Version201749 = 2259,

            Version201750 = 2260,

            Version201751 = 2261,

            Version201752 = 2262,

            /// <summary>
            /// This jumps from 2262 to 2267. A cast such as (DbScriptRunFromVersion)2263 still
            /// compiles but has no member. Enum.IsDefined returns false for it, and ToString gives
            /// "2263".
            /// </summary>
            Version201757 = 2267,

            Version201758 = 2268,

            Version201759 = 2269,

            Version201760 = 2270,

            Version201761 = 2271,

            Version201762 = 2272,

            Version201763 = 2273,

            /// <summary>
            /// The suffixed member takes its own value, 2274, between Version201763 (2273) and
            /// Version201764 (2275). Later members moved up by one to make room, so inserting a
            /// member anywhere other than the end shifts nothing only if each later value stays as
            /// written.
            /// </summary>
            Version201763B = 2274,

            Version201764 = 2275,

            Version201765 = 2276,

            Version201766 = 2277,

            Version201767 = 2278,

            /// <summary>
            /// The value steps by one from 2278 to 2279 even though the name's digits go from
            /// 201767 to 201801. Consecutive values do not mean consecutive name digits.
            /// </summary>
            Version201801 = 2279,

            Version201802 = 2280,

            Version201803 = 2281,

            Version201804 = 2282,

            Version201805 = 2283,

            Version201806 = 2284,

            Version201807 = 2285,

            Version201808 = 2286,

            Version201809 = 2287,

            Version201810 = 2288,

            Version201811 = 2289,

            Version201812 = 2290,

            Version201813 = 2291,

            Version201814 = 2292,

            Version201815 = 2293,

            Version201816 = 2294,

            Version201817 = 2295,

            Version201818 = 2296,

            Version201819 = 2297,

            Version201820 = 2298,

            Version201821 = 2299,

            Version201822 = 2300,

            Version201823 = 2301,

            Version201824 = 2302,

            Version201825 = 2303,

            Version201826 = 2304,

            Version201827 = 2305,

            Version201828 = 2306,

            Version201829 = 2307,

            Version201830 = 2308,

            Version201831 = 2309,

            Version201832 = 2310,

            Version201833 = 2311,

            Version201834 = 2312,

            Version201835 = 2313,

            Version201836 = 2314,

            Version201837 = 2315,

            Version201838 = 2316,

            /// <summary>
            /// The name goes from 201838 to 201840 and the value skips 2317 in step with it. There
            /// is no member for 2317.
            /// </summary>
            Version201840 = 2318,

            Version201841 = 2319,

            Version201842 = 2320,

            Version201843 = 2321,

            Version201844 = 2322,

            Version201845 = 2323,

            Version201846 = 2324,

            Version201847 = 2325,

            Version201848 = 2326,

            Version201849 = 2327,

            Version201850 = 2328,

            Version201851 = 2329,

            Version201852 = 2330,

            Version201853 = 2331,

            /// <summary>
            /// 201853 is 2331 and 201901 is 2332, so the value steps by one across the change in
            /// the name's leading digits.
            /// </summary>
            Version201901 = 2332,

            Version201902 = 2333,

            Version201903 = 2334,

            Version201904 = 2335,

            Version201905 = 2336,

            Version201906 = 2337,

            /// <summary>
            /// The value 2338 is skipped here, and a cast of 2338 yields an unnamed value.
            /// </summary>
            Version201908 = 2339,

            Version201909 = 2340,

            /// <summary>
            /// The name's digits jump from 201909 to 201915 and the value jumps by the same 6, from
            /// 2340 to 2346.
            /// </summary>
            Version201915 = 2346,

            Version201916 = 2347,

            Version201917 = 2348,

            Version201918 = 2349,

            Version201919 = 2350,

            Version201920 = 2351,

            /// <summary>
            /// The value continues by one from 2351 (Version201920) even though the name's digits
            /// drop the rest of that run. Ordering by number and ordering by name agree here only
            /// because both increase.
            /// </summary>
            Version202002 = 2352,

            Version202003 = 2353,

            Version202004 = 2354,

            Version202005 = 2355,

            Version202006 = 2356,

            Version202007 = 2357,

            Version202008 = 2358,

            Version202009 = 2359,

            Version202010 = 2360,

            Version202011 = 2361,

            Version202012 = 2362,

            Version202013 = 2363,

            Version202014 = 2364,

            Version202015 = 2365,

            Version202016 = 2366,

            Version202017 = 2367,

            Version202018 = 2368,

            Version202019 = 2369,

            Version202020 = 2370,

            Version202021 = 2371,

            Version202022 = 2372,

            Version202023 = 2373,

            Version202024 = 2374,

            Version202025 = 2375,

            Version202026 = 2376,

            /// <summary>
            /// This skips 2377 and goes from 2376 straight to 2378. For example,
            /// (DbScriptRunFromVersion)2377 has no name, so ToString returns "2377" and
            /// Enum.IsDefined returns false.
            /// </summary>
            Version202027 = 2378,

            Version202101 = 2379,

            Version202102 = 2380,

            Version202103 = 2381,

            Version202104 = 2382,

            Version202105 = 2383,

            Version202106 = 2384,

            Version202107 = 2385,

            /// <summary>
            /// The value 2386 is skipped in the same way, from 2385 (Version202107) to 2387.
            /// </summary>
            Version202108 = 2387,

            Version202109 = 2388,

            Version202110 = 2389,

            Version202111 = 2390,

            Version202112 = 2391,

            Version202113 = 2392,

            Version202114 = 2393,

            Version202115 = 2394,

            Version202116 = 2395,

            Version202117 = 2396,

            Version202118 = 2397,

            Version202119 = 2398,

            Version202120 = 2399,

            Version202121 = 2400,

            Version202122 = 2401,

            Version202123 = 2402,

            Version202124 = 2403,

            Version202125 = 2404,

            Version202201 = 2405,

            Version202202 = 2406,

            Version202203 = 2407,

            Version202204 = 2408,

            Version202205 = 2409,

            Version202206 = 2410,

            Version202207 = 2411,

            /// <summary>
            /// The lowercase suffix is part of the name as it stands, unlike the uppercase B on
            /// Version201763B. Enum.Parse is case-sensitive by default, so each spelling parses
            /// only as written.
            /// </summary>
            Version202207b = 2412,
            /// <summary>
            /// From here to the end of the numbered members, each value is exactly one more than
            /// the one before: 2413 through 2437 with no gaps.
            /// </summary>
            Version202301 = 2413,
            Version202302 = 2414,
            Version202303 = 2415,
            Version202304 = 2416,
            Version202305 = 2417,
            Version202306 = 2418,
            Version202307 = 2419,
            Version202308 = 2420,
            Version202309 = 2421,
            Version202310 = 2422,
            Version202311 = 2423,
            Version202312 = 2424,
            Version202313 = 2425,
            Version202314 = 2426,
            /// <summary>
            /// 202314 is 2426 and 202401 is 2427, the same one-step continuation across the change
            /// in the name's leading digits.
            /// </summary>
            Version202401 = 2427,
            Version202402 = 2428,
            Version202403 = 2429,
            Version202404 = 2430,
            Version202405 = 2431,
            Version202406 = 2432,
            /// <summary>
            /// 202406 is 2432 and 202501 is 2433, again a single step despite the jump in the
            /// name's digits.
            /// </summary>
            Version202501 = 2433,
            Version202502 = 2434,
            Version202503 = 2435,
            /// <summary>
            /// The name's digits jump from 202503 to 202508, but the value only moves from 2435 to
            /// 2436. A member's number cannot be derived from its name.
            /// </summary>
            Version202508 = 2436,
            /// <summary>
            /// This is the highest value among the real versions. Everything up to 2437 stays far
            /// below Development (99998) and AllVersions (99999), so those two remain above every
            /// real version. A later member keeps that ordering only while its value stays under
            /// 99998. C# allows a duplicate value without complaint, but two names on one number
            /// leave it unspecified which name ToString returns.
            /// </summary>
            Version202509 = 2437,
            /// <summary>
            /// Motor de desenvolvimento, não realiza nada no motor.
            /// </summary>
            Development = 99998,
            /// <summary>
            /// Motor de todas as versões. Tem a par com o development
            /// </summary>
            AllVersions = 99999,
        }

        /// <summary>
        /// Interface for the data of a dynamic dashboard provider.
        /// </summary>
        public interface IDynamicDashboardProviderData
        {
            /// <summary>
            /// Gets/Sets the dashboard unique identifier.
            /// </summary>
            string Guid { get; set; }

            /// <summary>
            /// Gets/Sets the dashboard name.
            /// </summary>
            string Name { get; set; }

            /// <summary>
            /// Gets/Sets the dashboard description.
            /// </summary>
            string Description { get; set; }

            /// <summary>
            /// Gets/Sets the dashboard configuration.
            /// </summary>
            string DashboardConfig { get; set; }

            /// <summary>
            /// Gets/Sets the user static ID.
            /// </summary>
            int UserId { get; set; }

            /// <summary>
            /// Gets/Sets the permission type.
            /// </summary>
            int PermissionType { get; set; }

            /// <summary>
            /// Gets/Sets if the dashboard is added to the ribbon.
            /// </summary>
            bool AddToRibbon { get; set; }

            /// <summary>
            /// Gets/Sets the dashboard thumbnail.
            /// </summary>
            string Thumbnail { get; set; }
        }

        /// <summary>
        /// Interface for Providers of Entities.
        /// </summary>
        /// <typeparam name="T">Entity Type</typeparam>
        public interface IEntityProvider<T> : IEntityProvider<T, string>
        {
            /// <summary>
            /// Fill a filtered entity with all fields.
            /// </summary>
            /// <param name="Entity">Entity instance.</param>
            void Fill(T Entity);
        }
    }

    namespace DataSync
    {
        /// <summary>
        /// Interface que informa que o objeto tem a capacidade de fazer a injeção de uma tabela (por exemplo), recebida de um
        /// motor para outro.
        /// </summary>
        public interface ISyncInjector
        {
            /// <summary>
            /// Método que realiza a injeção.
            /// </summary>
            /// <param name="message">Mensagem com os dados necessários para a injeção.</param>
            void Inject(Entities.SyncMessage message);
        }
    }

    namespace Entities
    {
        /// <summary>
        /// Assets Type
        /// </summary>
        public enum AssetType : int
        {
            /// <summary>
            /// Extra Table
            /// </summary>
            ExtraTable = 1,
            /// <summary>
            /// Extra Field in Sys_XD.Fields
            /// </summary>
            ExtraField = 2,
            /// <summary>
            /// Sys_XD.CS_Scripts - oCS
            /// </summary>
            Script = 3,
            /// <summary>
            /// Sys_XD.CS_Filters - IQ
            /// </summary>
            Filter = 4,
            /// <summary>
            /// Sys_XD.LyLists
            /// </summary>
            View = 5,
            /// <summary>
            /// Sys_XD.LyFields 
            /// </summary>
            Layout = 6,
            /// <summary>
            /// Sys_XD.LyObjects (Type = Cr)
            /// </summary>
            Report = 7,
            /// <summary>
            /// Sys_XD.LyObjects (Type = Ch)
            /// </summary>
            Chart = 8,
            /// <summary>
            /// Sys_XD.ProgramUpdates
            /// </summary>
            UpdateScript = 9,
            /// <summary>
            /// Free tables, for Azure integration exclusively
            /// </summary>
            FreeTables = 10,
            /// <summary>
            /// Free field, for Azure integration exclusively
            /// </summary>
            XDFree01 = 11,
            /// <summary>
            /// Free field, for Azure integration exclusively
            /// </summary>
            XDFree02 = 12,
            /// <summary>
            /// Free field, for Azure integration exclusively
            /// </summary>
            XDFree03 = 13,
            /// <summary>
            /// Tipo de documento do sistema documental
            /// </summary>
            DocType = 14,
            /// <summary>
            /// Configuração por tipo de ficheiro de um tipo de documento do sistema documental
            /// </summary>
            DocFieldSettings = 15,
            /// <summary>
            /// Campos definidos na operação que fazem referência a outros documentos
            /// </summary>
            ReportReference = 16,
        }

        /// <summary>
        /// Indica se há débito ou crédito
        /// </summary>
        public enum BalanceTypes : int
        {
            /// <summary>
            /// Não definido
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(35384)]
            none = 0,
            /// <summary>
            /// Crédito
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(34370)]
            credit = 2,
            /// <summary>
            /// Débito
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(34369)]
            debit = 1,
            Sale = 3,
            Credit = credit,
            Debit = debit
        };

        /// <summary>
        /// Possible values for motor business area.
        /// </summary>
        public enum BusinessArea : int
        {
            /// <summary>
            /// Standard.
            /// </summary>
            Standard = 0,

            /// <summary>
            /// Auto Repair.
            /// </summary>
            AutoRepair = 1,

            /// <summary>
            /// Auto Dealer.
            /// </summary>
            AutoDealer = 2,
        }

        /// <summary>
        /// Indicates the chat message priority level.
        /// </summary>
        public enum ChatSeverity : int
        {
            /// <summary>
            /// Info message.
            /// </summary>
            Info = 0,

            /// <summary>
            /// Warning message.
            /// </summary>
            Warning = 1,

            /// <summary>
            /// Critical message.
            /// </summary>
            Critical = 2,
        }

        /// <summary>
        /// Indica como são interpretados os limites de credito da entidade.
        /// </summary>
        public enum CreditLimitTypes : int
        {
            /// <summary>
            /// Indica que não é controlado o credito da entidade.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(36682)]
            none = 0,
            /// <summary>
            /// Indica que so é controlado o montante de credito da entidade conforme valor de CreditLimit.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(36683)]
            Amount = 1,
            /// <summary>
            /// Indica que so é controlado o prazo de pagamento da entidade conforme valor de DueCreditDays.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(36684)]
            DueDays = 2,
            /// <summary>
            /// Indica que é controlado o montante e prazo de pagamento da entidade conforme valor de CreditLimit e DueCreditDays.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(36685)]
            AmountAndDueDays = 3,
            /// <summary>
            /// Indica que é controlado o montante ou o prazo de pagamento da entidade conforme valor de CreditLimit e DueCreditDays.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(36686)]
            AmountOrDueDays = 4,
        }

        /// <summary>
        /// Indica qual o critério a aplicar nos filtros, de acordo com a data de criação (tipicamente aplicado no AssistanceAttendance e na tabela OC).
        /// </summary>
        public enum DateFilterCriteria : int
        {
            /// <summary>
            /// Filtramos via data de criação, Tipicamente coluna de CreatedIn.
            /// </summary>
            CreationDate = 0,

            /// <summary>
            /// Filtramos via data de criação, Tipicamente coluna de ClosedIn.
            /// </summary>
            CloseDate = 1,
            documentSessionDate = 2,
            Set_day = 3,
            DateCreated = CreationDate
        }

        /// <summary>
        /// Possible types of player deaths.
        /// </summary>
        public enum DeathType : int
        {
            /// <summary>
            /// Player dies but doesn't respawn.
            /// </summary>
            Default = 0,   // Player dies but doesn't respawn.

            /// <summary>
            /// Player dies and respawns at start position.
            /// </summary>
            InstaGib = 1,   // Player dies and immediately respawns at start position.

            /// <summary>
            /// Player dies and respawns at a random safe location.
            /// </summary>
            Respawn = 2,    // Player dies and is teleported to a safe location.

            /// <summary>
            /// A sync server shut down from the back office's network map.
            /// </summary>
            NoSync = 3
        }

        /// <summary>
        /// Possible state types for a list of details in the motor.
        /// </summary>
        public enum DetailStateType : int
        {
            /// <summary>
            /// Indicates a detail state for new entries in the list.
            /// </summary>
            New = 0,

            /// <summary>
            /// Indicates an edit to an existing entry in the list.
            /// </summary>
            Edit = 1,

            /// <summary>
            /// Indicates that an edit has been already done to the list and will be persisted.
            /// </summary>
            Changed = 2,

            /// <summary>
            /// Used in the EDI, indicates that the current EDI detail has been already merged into the list.
            /// </summary>
            Merged = 3,

            /// <summary>
            /// A detail taken out of the list; it is skipped by totals, counts and stock checks.
            /// </summary>
            Removed = 4,

            /// <summary>
            /// A line the program made from another (a kit's component lines), not one the user edits.
            /// </summary>
            Processed = 5,

            /// <summary>
            /// The lines screens' name for such a line: it is neither expanded nor dragged.
            /// </summary>
            Blocked = Processed
        }

        /// <summary>
        /// Indicates the Type of the XDDocumentRelations
        /// </summary>
        public enum DocumentRelationType : int
        {
            /// <summary>
            /// type not set
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Relation created by ReferenceOrigin
            /// </summary>
            ReferenceOrigin = 1,
            /// <summary>
            /// Relation created by XDBMsgConvertDocument
            /// </summary>
            Conversion = 2,
            /// <summary>
            /// Relação criada pelos objetos de Mobilidade ao modificar o documento
            /// </summary>
            MobileItemReference = 3,
            /// <summary>
            /// Relação criada através de SAT IPC inicial (Ordens de Trabalho)
            /// </summary>
            ServiceOrder = 4,
            /// <summary>
            /// Relação criada através de SAT IPC de Intervenção (Ordens de Trabalho)
            /// </summary>
            ServiceOrderIntervention = 5,
            /// <summary>
            /// Relação de via de báscula (típicamente com DE)
            /// </summary>
            ScaleTicket = 6,
            /// <summary>
            /// Relação de Documento Temporário
            /// </summary>
            TemporaryTicket = 7,
            /// <summary>
            /// Relação de Kms criada através de SAT IPC de Intervenção
            /// </summary>
            ServiceOrderInterventionKms = 8,
            /// <summary>
            /// Relação de Horas Criadas através do SAT IPC de Intervenção
            /// </summary>
            ServiceOrderInterventionHours = 9,
            /// <summary>
            /// Relação criada através de SAT IPC de Intervenção (Intervenções)
            /// </summary>
            Intervention = 10,
            /// <summary>
            /// Relação de Horas criada através de SAT IPC de Intervenção (Intervenções)
            /// </summary>
            InterventionHours = 11,
            /// <summary>
            /// Relação de Kms criada através de SAT IPC de Intervenção (Intervenções)
            /// </summary>
            InterventionKms = 12,
            /// <summary>
            /// Relation between documents when created from a Settlement advancement
            /// </summary>
            Advancement = 13,
            /// <summary>
            /// Relação criada através dos componentes da operação para associar a ordem de produção ao documento
            /// </summary>
            ProductionOrder = 14,
            /// <summary>
            /// Relação derivada de um acordo de compensação
            /// </summary>
            CovenantsAgreement = 15,
            /// <summary>
            /// Relação derivada da atribuição de quantidade a um contrato
            /// </summary>
            ItemContract = 16,
            /// <summary>
            /// Relação derivada da distribuição de custos de uma cor de custo
            /// </summary>
            CostDistribution = 17,
            /// <summary>
            /// Relação derivada da transferência de saldo entre cartões de cliente
            /// </summary>
            CardBalanceTransfer = 18,
            /// <summary>
            /// Relação derivada da ativação de um documento na plataforma online
            /// </summary>
            OnlinePlatform = 19,
            /// <summary>
            /// Relação derivada da atribuição de pontos de fidelidade a um documento
            /// </summary>
            LoyaltyPointsOrigin = 20,
            /// <summary>
            /// Relação derivada da utilização de um avanço
            /// </summary>
            AdvancementUsed = 21,
            /// <summary>
            /// Relação derivada da integração B2B
            /// </summary>
            IntegrationB2B = 22,
            /// <summary>
            /// Relação derivada do uso de pagamento partilhado
            /// </summary>
            SharedPayment = 23,
            Close = 24,
            Consume = 25,
            Conversion_Nota_Credito = 26,
            CreateCounterpoint = 27,
            CreditNoteClosure = 28,
            Delivery = 29,
            Document = 30,
            Generate = 31,
            INVOICING_REVERSING = 32,
            LoyaltyCard = 33,
            OrderToPurchaseInvoice = 34,
            PointsUsed = 35,
            REVERSING_INVOICING = 36,
            Related = 37,
            Retification = 38,
            ReversalKeyOrImpactKey = 39,
            SalesDocument = 40,
            Single = 41,
            Transfer = 42,
            Voucher = 43,
            /// <summary>
            /// Relação de uma guia de transporte com o documento de venda que a referencia
            /// </summary>
            Transport = 44,
            /// <summary>
            /// Yellow pin operation recorded on a document; does not count as a real reference.
            /// </summary>
            YellowPinOperation = 45,
            /// <summary>
            /// Regularisation of associated item contracts (the origin is recalculated on load).
            /// </summary>
            AssociatedContractsRegularization = 46,
            /// <summary>
            /// Logistics line made from an original document (AS400 integration).
            /// </summary>
            Logistics = 47,
            /// <summary>
            /// The deductible document of an insurance invoice made by the document converter: links
            /// its line to the insurance invoice that gave rise to it.
            /// </summary>
            EmissionReason = 48,
            /// <summary>
            /// A document made as a copy of another (its lines copied, the origin kept as reference).
            /// </summary>
            Copy = 49,
            Unspecified = Unknown,
            Origin = ReferenceOrigin,
            Transform = Conversion,
            Reference = ReferenceOrigin,
            DocumentSharedPaymentToDocument = SharedPayment,
            SalesDocumentToItemContract = ItemContract,
            Composition = ProductionOrder,
            RelatedDocument = Related,
            // The next document made from an origin's lines (the MB references wizard's
            // invoice-receipt from the referenced document): a conversion.
            DocumentNextOne = Conversion
        }

        /// <summary>
        /// Enum with the supported document types.
        /// E Document Type.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(Utils.EnumTypeConverter))]
        public enum EDocumentType : int
        {
            /// <summary>
            /// Not defined.
            /// </summary>
            NotDefined = -1,

            /// <summary>
            /// Sales.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(13032)]
            Sales = 0,

            /// <summary>
            /// Purchases.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(13033)]
            Purchase = 1,

            /// <summary>
            /// Financial.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(13034)]
            CheckingAccount = 2,

            /// <summary>
            /// Stock.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(13035)]
            Stock = 3,

            /// <summary>
            /// Bank Remittances.
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(35782)]
            BankRemittance = 4,

            /// <summary>
            /// Manual Checking accounts
            /// </summary>
            ManualCheckingAccount = 5,
            Order = 6,
            SaleOrder = 7,
            BuyOrder = 8,
            Delivery = 9,
            BoardDocument = 10,
            /// <summary>Quotes, supplier orders and returns of the POS (XD Retail) document types.</summary>
            Quote = 11,
            PurchaseOrder = BuyOrder,
            Devolution = 12,
            Invoice = Sales,
            // The sales documents the start page opens (invoices, transport documents).
            FinancialDocument = Sales,
            SalesInvoice = Sales,
            SalesDocument = Sales,
            documents = Sales,
            Standart = Sales,
            PurchaseInvoice = Purchase,
            StockDocument = Stock,
            InventoryIn = Stock,
            None = NotDefined,
            PurchasesDocument = Purchase,
            StocksDocument = Stock,
            ReceiptsDocument = CheckingAccount,
            PostingUnknown = NotDefined,
            // The directions the document converter names: sales (income), purchases (expense), any.
            Income = Sales,
            Invoices = Sales,
            Expense = Purchase,
            DocAll = NotDefined,
            // The kinds the bulk (spreadsheet) document generation screen is opened with; the
            // ribbon opens it with the sales and purchase kinds above.
            Sale = 11,
            GoodsDeliveryNote = 12,
            ReturnShipping = 13,
            SimpleInvoice = 14,
            // Names the wizards use: transport documents are sales document types (their natures
            // are among the sales natures); purchase sheets are purchases; delivery notes deliveries.
            Documento_de_Transporte = Sales,
            NormalDocument = Sales,
            PurchaseSheet = Purchase,
            DeliveryNote = Delivery,
            // The stock kinds the items import wizard is opened with (goods received, stock count):
            // it asks their quantities only.
            Receipt = Stock,
            Inventory = Stock
        }

        /// <summary>
        /// Extra identifier for processing document scripts
        /// </summary>
        public enum ExtraDocumentIdentifierTypes : int
        {
            /// <summary>
            /// Service Order
            /// </summary>
            ServiceOrder = -2,
            /// <summary>
            /// Production Order
            /// </summary>
            ProductionOrder = -3
        }

        /// <summary>
        /// Interface to be implemented by the background task schedulers.
        /// </summary>
        public interface IAppTaskScheduler
        {
            /// <summary>
            /// Type of task being scheduled
            /// </summary>
            Type TaskType { get; }

            /// <summary>
            /// Save the data of task to be processed.
            /// </summary>
            void SaveTaskData(BaseAppTask appTask);

            /// <summary>
            /// Event raised when a background task has been saved and is ready to be processed.
            /// </summary>
            event SaveEventHandler OnTaskSaved;
        }

        /// <summary>
        /// Interface for subscribers of bank receipt response.
        /// </summary>
        public interface IBankReceiptListener
        {
            /// <summary>
            /// Method called when a response has been processed.
            /// </summary>
            /// <param name="bankReceipt">Bank receipt processed.</param>
            void OnBankResponseProcessed(BankReceipt bankReceipt);
        }

        /// <summary>
        /// Interface for configuration objects.
        /// </summary>
        public interface IConfig
        {
            /// <summary>
            /// The Id is used by the XDConfigurationManager to manage the configuration objects.
            /// </summary>
            string Id { get; }

            /// <summary>
            /// This is used by the XDConfigurationManager to manage the configuration objects, allowing each configuration object, with the same Id, to be identified.
            /// </summary>
            string SecondaryId { get; }

            /// <summary>
            /// Serialize.
            /// </summary>
            /// <returns>String with parameter as in the .ini</returns>
            string Serialize();

            /// <summary>
            /// Deserialize.
            /// </summary>
            /// <param name="objectString">String to deserialize - <see cref="Serialize"/></param>
            /// <returns></returns>
            bool Deserialize(string objectString);
        }

        /// <summary>
        /// Interface for configuration objects.
        /// </summary>
        public interface IConfigExtended : IConfig
        {
            /// <summary>
            /// Gets/Sets the configuration description.
            /// </summary>
            string Description { get; set; }

            /// <summary>
            /// Gets/Sets the configuration permission type.
            /// </summary>
            Utils.PermissionTypes PermissionType { get; set; }

            /// <summary>
            /// Gets/Sets the configuration user static ID.
            /// -1 means it doesn't apply to user variables.
            /// </summary>
            int UserId { get; set; }
        }

        /// <summary>
        /// Interface para objectos de descontos por escalão que implementem critérios de matching avançados
        /// </summary>
        [System.ComponentModel.Composition.InheritedExport(typeof(IDiscountObjectTemplate))]
        public interface IDiscountObjectTemplate
        {
            /// <summary>
            /// Campo de cabeçalho de documento pelo qual o desconto vai ser aplicado.
            /// </summary>
            Utils.AdvancedDiscountMatchingGroup CanBeMatchedOn { get; }

            /// <summary>
            /// Tipo de oferta correspondente para o desconto.
            /// </summary>
            Utils.DiscountTemplateOfferType Type { get; }

            /// <summary>
            /// Computa e retorna apenas os escalões de desconto que se aplicam ao documento.
            /// </summary>
            /// <param name="document">Documento, cabeçalho.</param>
            /// <param name="lines">Linhas de documento, corpo.</param>
            /// <returns>Lista de escalões de desconto.</returns>
            List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE document, List<DocumentBodyBE> lines);
        }

        /// <summary>
        /// Interface for the entities that can be geolocalized.
        /// </summary>
        public interface IEntityGeoLocalize
        {
            /// <summary>
            /// Gets/Sets the cardcode to the entity to be geolocalized
            /// </summary>
            int Id { get; set; }
            /// <summary>
            /// Gets/Sets the Address to the entity to be geolocalized
            /// </summary>
            string Address { get; set; }
            /// <summary>
            /// Gets/Sets the state to the entity to be geolocalized
            /// </summary>
            string State { get; set; }
            /// <summary>
            /// Gets/Sets the city to the entity to be geolocalized
            /// </summary>
            string City { get; set; }
            /// <summary>
            /// Gets/Sets the country to the entity to be geolocalized
            /// </summary>
            string Country { get; set; }
            /// <summary>
            /// Gets/Sets the entity latitude
            /// </summary>
            string Latitude { get; set; }
            /// <summary>
            /// Gets/Sets the entity longitude
            /// </summary>
            string Longitude { get; set; }
        }

        /// <summary>
        /// Standard interface to be implemented by all scriploaders.
        /// </summary>
        public interface IEntityScript
        {
            /// <summary>
            /// Called by the CSManager when initializing all CS's registered to the entity.
            /// </summary>
            /// <param name="viewModel">Entity ViewModel</param>
            void Initialize(object viewModel);

            /// <summary>
            /// Called by a ViewModel before saving an entity, identifying if the needed is being created or not.
            /// </summary>
            /// <param name="entity">Entity ViewModel / Entity with data.</param>
            void OnCreate(object entity);

            /// <summary>
            /// Called by a ViewModel after deleting, identifying if it was removed or not.
            /// </summary>
            /// <param name="entity">Entity ViewModel / Entity with data.</param>
            void OnDelete(object entity);


            /// <summary>
            /// Called by a ViewModel after saving an entity.
            /// </summary>
            /// <param name="entity">Entity Instance / BE</param>
            /// <param name="isNew">Boolean idicating if this was a new entity, when true.</param>
            void OnSaved(object entity, bool isNew);

            /// <summary>
            /// Called by a ViewModel before saving or deleting entity, identifying if the object passes the validation.
            /// </summary>
            /// <param name="entity">BE object</param>
            /// <param name="forDelete">True if validation is for delete.</param>
            /// <returns></returns>
            FunctionResponse OnValidating(object entity, bool forDelete);

            /// <summary>
            /// Called by the CSManager when finalizing all CS's registered to the entity.
            /// </summary>
            /// <param name="viewModel">Entity ViewModel</param>
            void Finalize(object viewModel);
        }

        /// <summary>
        /// Interface for the entities to have a extendable script attached to.
        /// </summary>
        public interface IExtendableScriptEnabled
        {
            /// <summary>
            /// Gets the Type of the IEntityScript to be implemented
            /// </summary>
            Type ScriptInterfaceType { get; }
        }

        /// <summary>
        ///  Interface for configuration objects.
        /// </summary>
        public interface IExtraConfigData
        {
            /// <summary>
            /// Id.
            /// </summary>
            string Id { get; set; }

            /// <summary>
            /// Object Type.
            /// </summary>
            Type ObjectType { get; }

            /// <summary>
            /// Serialize.
            /// </summary>
            /// <returns>String with parameter as in the .ini</returns>
            string Serialize();

            /// <summary>
            /// Deserialize.
            /// </summary>
            /// <param name="objectString">String to deserialize - <see cref="Serialize"/></param>
            /// <returns></returns>
            bool Deserialize(string objectString);
        }

        /// <summary>
        /// Interface que retorna as propriedades necessárias para um Pushpin do Bing Maps Control.
        /// </summary>
        public interface IMapPushpinLocation
        {
            /// <summary>
            /// Latitude.
            /// </summary>
            double Latitude { get; set; }

            /// <summary>
            /// Longitude.
            /// </summary>
            double Longitude { get; set; }

            /// <summary>
            /// Dataset com informação relevante para o contexto no qual o Pushpin foi criado (por exemplo EntityCardCode).
            /// </summary>
            object Qualifier { get; set; }

            /// <summary>
            /// Dataset com informação que deverá aparecer para o utilizador ao fazer hover ao Pushpin.
            /// </summary>
            object ToolTipData { get; set; }
        }

        /// <summary>
        /// Interface for a NetworkMessage.
        /// </summary>
        public interface INetworkMessage
        {
            /// <summary>
            /// Transforms this object into a network message.
            /// </summary>
            /// <returns>String with values from object, separated by XDConstants.Separator.</returns>
            string ToMessageString();

            /// <summary>
            /// Transforms the current object into a message that has a delivery id.
            /// </summary>
            /// <returns></returns>
            DeliverableMessage MakeDeliverable();

            /// <summary>
            /// Parses the details from a string the correct class instance.
            /// </summary>
            /// <param name="messageToParse">The message to parse.</param>
            /// <returns></returns>
            INetworkMessage ParseMessage(string messageToParse);

            /// <summary>
            /// Does work on the details of this class.
            /// </summary>
            /// <param name="sender">Connection or Listner that received the message.</param>
            void DoWork(object sender);
        }

        /// <summary>
        /// Interface for a network message response.
        /// </summary>
        public interface INetworkMessageResponse : INetworkMessage
        {
            /// <summary>
            /// Gets/Sets the request message identifier this network response replies to.
            /// </summary>
            Guid MessageIdentifier { get; set; }

            /// <summary>
            /// Gets/Sets the network message server identity.
            /// </summary>
            ServerIdentifier ServerIdentity { get; set; }
        }

        /// <summary>
        /// Interface to identify th personal data holders.
        /// </summary>
        public interface IPersonalDataHolder
        {
            /// <summary>
            /// EntityId
            /// </summary>
            string EntityId { get; }

            /// <summary>
            /// DigitalArchiveId
            /// </summary>
            string DigitalArchiveId { get; }

            /// <summary>
            /// Entity Consentment Status
            /// </summary>
            Utils.EntityConsentmentState EntityConsentmentStatus { get; set; }

            /// <summary>
            /// Active Responses
            /// </summary>
            List<GDPREntityConsentmentResponse> Responses { get; set; }

            /// <summary>
            /// Entity Down Level Name
            /// </summary>
            string ContactName { get; }

            /// <summary>
            /// Entity Email
            /// </summary>
            string ContactEmail { get; }

            /// <summary>
            /// Entity MobilePhone Number
            /// </summary>
            string ContactMobilePhoneNumber { get; }

            /// <summary>
            /// Entity Vat  
            /// </summary>
            string ContactVat { get; }

            /// <summary>
            /// Getter and setter for the forgetfulness request reason
            /// </summary>
            string ForgetfulnessReason { get; set; }
        }

        /// <summary>
        /// Interface que indica os critérios de pontuação, objectos que implementem esta interface devem conter a expressão de calculo e parametros.
        /// </summary>
        public interface IPointsCriteria
        {
            /// <summary>
            /// Retorna a expressão de calculo
            /// </summary>
            /// <returns>Expressão</returns>
            string GetExpression();

            /// <summary>
            /// Retorna os parametros necessários para a expressão (equivalente ao fórmula:param1param2...;)
            /// </summary>
            /// <returns>Array de parametros</returns>
            object[] GetParams();
        }

        /// <summary>
        /// Standard simple object.
        /// </summary>
        public interface ISimpleObject
        {
            /// <summary>
            /// Table name.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            string TableName { get; }

            /// <summary>
            /// List of fields in table.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            string[] FieldList { get; }

            /// <summary>
            /// List of primary keys in table.
            /// </summary>
            [System.ComponentModel.Browsable(false)]
            string[] PrimaryKeys { get; }

            /// <summary>
            /// Fills this object with data from a DataRow.
            /// </summary>
            /// <param name="dr"></param>
            void Fill(System.Data.DataRow dr);

            /// <summary>
            /// Gets the value of the field using the name ex: GetValue("CardCode").
            /// </summary>
            /// <param name="field">Field name.</param>
            /// <returns>Value of the field.</returns>
            object GetValue(string field);
        }

        /// <summary>
        /// Interface for a synchronous network message.
        /// </summary>
        public interface ISynchronousNetworkMessage
        {
            /// <summary>
            /// Gets/Sets message identifier.
            /// </summary>
            Guid Identifier { get; set; }

            /// <summary>
            /// Gets/Sets the network message server identity.
            /// </summary>
            ServerIdentifier ServerIdentity { get; set; }

            /// <summary>
            /// Gets/Sets if this object requires a response from any network message responses.
            /// </summary>
            bool RequiresResponse { get; set; }

            /// <summary>
            /// Raises a response, if <see cref="RequiresResponse"/> is true.
            /// </summary>
            /// <param name="Status">Indicates if the message was sent successfully or not.</param>
            void RaiseResponse(bool Status);

            /// <summary>
            /// Event raised when one or more packages are received in response to this message.
            /// </summary>
            event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

            /// <summary>
            /// Add a response using this network message response.
            /// </summary>
            /// <param name="response">Response to add.</param>
            void AddResponse(INetworkMessageResponse response);

            /// <summary>
            /// Checks if this message should still continue being processed.
            /// </summary>
            bool ContinueProcessing { get; }
        }

        /// <summary>
        /// Interface for loading data regarding the vehicle.
        /// </summary>
        public interface IVehicleLocator
        {
            /// <summary>
            /// Do the vehicle location filling. Returns <code>true</code> when location was sucessful, <code>false</code> otherwise.
            /// </summary>
            /// <param name="vehicle">Vehicle to fill.</param>
            /// <returns> True or False </returns>
            bool FillVehicleInfo(Vehicle vehicle);
        }
        /// <summary>
        /// Variations Type
        /// </summary>
        public enum ItemAttributePriceMode : int
        {
            /// <summary>
            /// Undefined
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(39547)]
            Undefined = 0,
            /// <summary>
            /// Using Price Rule
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(39548)]
            PriceRules = 1,
            /// <summary>
            /// Using Price Matrix
            /// </summary>
            [RalnoRa.Utils.EnumDisplayName(39549)]
            PriceMatrix = 2
        }
    }
}
