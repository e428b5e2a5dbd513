/*
 * Plain record pairing a phone number with a description and an integer Id; each property only
 * stores and returns its backing field, with no checks.
 */
namespace RalnoRa.Entities
{
    public class DeliveryBlackListBE
    {
        private int _id;
        private string _phone;
        private string _description;

        public DeliveryBlackListBE()
        {
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
