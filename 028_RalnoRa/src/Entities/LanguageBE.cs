/*
 * Holds a language choice as an integer id, a description and a path to its icon, with no
 * validation and no defaults beyond null strings and zero.
 */
namespace RalnoRa.Entities
{
    public class LanguageBE
    {
        #region Fields
        private int _id;
        private string _description;
        private string _iconPath;
        #endregion
        #region Constructors
        public LanguageBE()
        { }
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

        public string IconPath
        {
            get { return _iconPath; }
            set { _iconPath = value; }
        }
        #endregion
    }
}
