/*
 * Holds a manually issued document's series, number and creation date, with no logic.
 */
using System;

namespace RalnoRa.Entities
{
    public class ManualDocuments
    {
        #region Fields

        private int _serie;
        private int _number;
        private DateTime _creationDate;

        #endregion

        #region Constructors

        public ManualDocuments()
        {
        }

        /// <summary>
        /// The parameters share the fields' names and shadow them, so the body assigns through the
        /// properties; writing _serie = _serie here would assign the parameter to itself.
        /// </summary>
        public ManualDocuments(int _serie, int _number, DateTime _creationDate)
        {
            this.Serie = _serie;
            this.Number = _number;
            this.CreationDate = _creationDate;
        }

        #endregion

        #region Public Properties

        public int Serie
        {
            get { return _serie; }
            set { _serie = value; }
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        #endregion
    }
}
