/*
 * Holds the four scale display values as strings, either set directly or cut by Parse out of a
 * fixed-width text.
 */
using System;

namespace RalnoRa.Entities
{
    public class MaximaDisplay
    {
        private string _weight;
        private string _price;
        private string _import;
        private string _plu;

        public MaximaDisplay()
        {

        }
        
        public string Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        public string Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public string Import
        {
            get { return _import; }
            set { _import = value; }
        }

        public string Plu
        {
            get { return _plu; }
            set { _plu = value; }
        }

        /// <summary>
        /// Reads fixed positions and inserts a comma as the decimal mark. Weight comes from
        /// characters 13 to 18 split 3+3, price from 19 to 24 and import from 25 to 30 split 4+2,
        /// and PLU from 31 to 34. For example, "001250" at position 13 becomes "001,250". Any
        /// exception, such as null or too-short input, returns false, but fields assigned before
        /// the failure stay changed.
        /// </summary>
        public bool Parse(string data)
        {
            bool success;
            try
            {
                _weight = data.Substring(13, 3) + "," + data.Substring(16, 3);
                _price = data.Substring(19, 4) + "," + data.Substring(23, 2);
                _import = data.Substring(25, 4) + "," + data.Substring(29, 2);
                _plu = data.Substring(31, 4);
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }
    }
}
