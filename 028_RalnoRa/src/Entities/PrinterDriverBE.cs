/*
 * Pairs a printer driver's integer id with its description, as a plain holder with no defaults or
 * logic.
 */
namespace RalnoRa.Entities
{
    public class PrinterDriverBE
    {
        #region Fields

        private int _id;
        private string _description;

        #endregion

        #region Constructors

        public PrinterDriverBE()
        {
        }

        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        #endregion
    }
}
