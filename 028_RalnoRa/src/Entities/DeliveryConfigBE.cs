/*
 * Plain record of delivery settings: a city, two display texts, an alert time, a price rules code,
 * six on/off flags and four banned CEP strings. Each property only stores and returns its backing
 * field, with no validation or conversion.
 */
namespace RalnoRa.Entities
{
    public partial class DeliveryConfigBE
    {
        private int id;
        private string city;
        private string fractionatedName;
        private string promotionText;
        /// <summary>
        /// Stored as a plain int; nothing here sets a unit or a range.
        /// </summary>
        private int alertTime;
        /// <summary>
        /// An int code whose values are not limited here.
        /// </summary>
        private int priceRules;
        private bool isShowPrice;
        private bool isBlockBlackList;
        private bool isShowDeliveryMan;
        private bool isFindByCep;
        private bool isShowSubitemsMenu;
        private bool isDefaultPizzaMode;
        /// <summary>
        /// The four BanCep slots are separate string fields, not a list, so a fifth one needs its
        /// own field and property.
        /// </summary>
        private string banCep1;
        private string banCep2;
        private string banCep3;
        private string banCep4;

        /// <summary>
        /// Leaves every field at its language default: null strings, zero numbers and false flags.
        /// </summary>
        public DeliveryConfigBE()
        {
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string FractionatedName
        {
            get { return fractionatedName; }
            set { fractionatedName = value; }
        }

        public string PromotionText
        {
            get { return promotionText; }
            set { promotionText = value; }
        }

        public int AlertTime
        {
            get { return alertTime; }
            set { alertTime = value; }
        }

        public int PriceRules
        {
            get { return priceRules; }
            set { priceRules = value; }
        }

        public bool IsShowPrice
        {
            get { return isShowPrice; }
            set { isShowPrice = value; }
        }

        public bool IsBlockBlackList
        {
            get { return isBlockBlackList; }
            set { isBlockBlackList = value; }
        }

        public bool IsShowDeliveryMan
        {
            get { return isShowDeliveryMan; }
            set { isShowDeliveryMan = value; }
        }

        public bool IsFindByCep
        {
            get { return isFindByCep; }
            set { isFindByCep = value; }
        }

        public bool IsShowSubitemsMenu
        {
            get { return isShowSubitemsMenu; }
            set { isShowSubitemsMenu = value; }
        }

        public bool IsDefaultPizzaMode
        {
            get { return isDefaultPizzaMode; }
            set { isDefaultPizzaMode = value; }
        }

        public string BanCep1
        {
            get { return banCep1; }
            set { banCep1 = value; }
        }

        public string BanCep2
        {
            get { return banCep2; }
            set { banCep2 = value; }
        }

        public string BanCep3
        {
            get { return banCep3; }
            set { banCep3 = value; }
        }

        public string BanCep4
        {
            get { return banCep4; }
            set { banCep4 = value; }
        }
    }
}
