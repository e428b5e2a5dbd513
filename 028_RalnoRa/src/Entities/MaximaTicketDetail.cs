/*
 * Models for records in a line-based text format. MaximaTicketDetail reads one space-separated
 * ticket record. MaximaHeader and MaximaAdvertising both build and read multi-line blocks whose
 * lines start "S <section> <index> ". Each class keeps its values in private fields behind plain
 * properties, and Parse writes those fields directly, returning false instead of throwing on bad
 * input. In the two block classes, the 8-character prefix written by GetMessage is what Parse
 * skips with Substring(8, 24), and Section is written but never read back.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One ticket record, filled either through its properties or through Parse, which on success
    /// overwrites every field except the Guid.
    /// </summary>
    public class MaximaTicketDetail
    {
        #region Members

        private Guid _guid;
        private string _destiny;
        private int _section;
        private int _ticketNumber;
        private int _salesman;
        private int _typeOperation;
        /// <summary>
        /// Holds the weight after Parse has scaled and signed it by operation type, not the raw
        /// token; _price likewise holds whole units converted from hundredths.
        /// </summary>
        private Decimal _weight;
        private Decimal _price;
        private int _import;
        private int _paidMode;
        private int _plu;
        private int _pluCode;
        private int _correlativeNumber;
        private int _minutes;
        private int _hour;
        private int _day;
        private int _month;
        private int _year;
        private bool _canceled;
        private int _tare;
        private int _tareType;

        #endregion

        public MaximaTicketDetail()
        {
            // A fresh Guid per instance; Parse never changes it, so a parsed record keeps the
            // identity it was created with.
            _guid = Guid.NewGuid();
        }

        #region Properties

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string Destiny
        {
            get { return _destiny; }
            set { _destiny = value; }
        }

        public int Section
        {
            get { return _section; }
            set { _section = value; }
        }

        public int TicketNumber
        {
            get { return _ticketNumber; }
            set { _ticketNumber = value; }
        }

        public int Salesman
        {
            get { return _salesman; }
            set { _salesman = value; }
        }

        public int TypeOperation
        {
            get { return _typeOperation; }
            set { _typeOperation = value; }
        }

        public Decimal Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        public Decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public int Import
        {
            get { return _import; }
            set { _import = value; }
        }

        public int PaidMode
        {
            get { return _paidMode; }
            set { _paidMode = value; }
        }

        public int Plu
        {
            get { return _plu; }
            set { _plu = value; }
        }

        public int PluCode
        {
            get { return _pluCode; }
            set { _pluCode = value; }
        }

        public int CorrelativeNumber
        {
            get { return _correlativeNumber; }
            set { _correlativeNumber = value; }
        }

        public int Minutes
        {
            get { return _minutes; }
            set { _minutes = value; }
        }

        public int Hour
        {
            get { return _hour; }
            set { _hour = value; }
        }

        public int Day
        {
            get { return _day; }
            set { _day = value; }
        }

        public int Month
        {
            get { return _month; }
            set { _month = value; }
        }

        public int Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public bool Canceled
        {
            get { return _canceled; }
            set { _canceled = value; }
        }

        public int Tare
        {
            get { return _tare; }
            set { _tare = value; }
        }

        public int TareType
        {
            get { return _tareType; }
            set { _tareType = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads one record of exactly 23 tokens separated by single spaces; tokens 17, 21 and 22
        /// are not read. It returns false on a wrong token count, and also on any conversion error,
        /// which is logged first; a null data string ends the same way through the caught
        /// exception.
        /// </summary>
        public bool Parse(string data)
        {
            try
            {
                // StringSplitOptions.None keeps empty tokens, so two spaces in a row add a token;
                // then either the count check fails or the empty token makes Convert.ToInt32
                // throw, and the method returns false.
                string[] splitLine = data.Split(new string[] { " " }, StringSplitOptions.None);

                if (splitLine.Length == 23)
                {
                    // Fields are assigned as each token converts; if a later token throws, the
                    // ones before it keep their new values even though the method returns false.
                    _destiny = splitLine[0];
                    _section = Convert.ToInt32(splitLine[1]);
                    _ticketNumber = Convert.ToInt32(splitLine[2]);
                    _salesman = Convert.ToInt32(splitLine[3]);
                    _typeOperation = Convert.ToInt32(splitLine[4]);

                    // Convert.ToDecimal parses with the current culture, so the decimal separator
                    // accepted in this token depends on the machine's settings.
                    decimal weight = Convert.ToDecimal(splitLine[5]);
                    // Scaling for a raw token of 1250: type 0 and any unlisted type give 1.25,
                    // type 7 gives -1.25, types 2 and 4 keep 1250, and types 3 and 5 give -1250.
                    if (_typeOperation == 0)
                    {
                        _weight = (weight / 1000);
                    }
                    else if (_typeOperation == 7)
                    {
                        _weight = (weight / 1000) * -1;
                    }
                    else if (_typeOperation == 2 || _typeOperation == 4)
                    {
                        _weight = weight;
                    }
                    else if (_typeOperation == 3 || _typeOperation == 5)
                    {
                        _weight = weight * -1;
                    }
                    else
                    {
                        _weight = (weight / 1000);
                    }

                    // The price token must be an integer count of hundredths: "1299" becomes
                    // 12.99, while "12.99" throws and the method returns false.
                    var price = Convert.ToInt32(splitLine[6]);
                    _price = (Decimal)price / 100;

                    _import = Convert.ToInt32(splitLine[7]);
                    _paidMode = Convert.ToInt32(splitLine[8]);
                    _plu = Convert.ToInt32(splitLine[9]);
                    _pluCode = Convert.ToInt32(splitLine[10]);
                    _correlativeNumber = Convert.ToInt32(splitLine[11]);
                    _minutes = Convert.ToInt32(splitLine[12]);
                    _hour = Convert.ToInt32(splitLine[13]);
                    _day = Convert.ToInt32(splitLine[14]);
                    _month = Convert.ToInt32(splitLine[15]);
                    _year = Convert.ToInt32(splitLine[16]);
                    // Token 17 is skipped; the cancel flag comes from token 18 through
                    // DbUtil.GetBoolean.
                    _canceled = Data.DbUtil.GetBoolean(splitLine[18]);
                    _tare = Convert.ToInt32(splitLine[19]);
                    _tareType = Convert.ToInt32(splitLine[20]);

                    return true;
                }

                // Reached when the split does not give exactly 23 tokens; nothing is logged and no
                // field is changed.
                return false;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return false;
            }
        }

        #endregion
    }

    public class MaximaHeader
    {
        #region Members

        private string _section;
        private string _headerTopLine1;
        private string _headerTopLine2;
        private string _headerTopLine3;
        private string _headerTopLine4;
        private string _headerBottomLine1;
        private string _headerBottomLine2;

        #endregion

        #region Properties

        [Utils.StringPadding('0', 2, true)]
        public string Section
        {
            get { return _section; }
            set { _section = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderTopLine1
        {
            get { return _headerTopLine1; }
            set { _headerTopLine1 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderTopLine2
        {
            get { return _headerTopLine2; }
            set { _headerTopLine2 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderTopLine3
        {
            get { return _headerTopLine3; }
            set { _headerTopLine3 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderTopLine4
        {
            get { return _headerTopLine4; }
            set { _headerTopLine4 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderBottomLine1
        {
            get { return _headerBottomLine1; }
            set { _headerBottomLine1 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string HeaderBottomLine2
        {
            get { return _headerBottomLine2; }
            set { _headerBottomLine2 = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// GetStringWithPadding receives property names as strings, so a renamed property must also
        /// be renamed in these literals.
        /// </summary>
        public string GetMessage()
        {
            // Each line is "S ", the section, a space, the two-digit line index, a space and the
            // text; with a 2-character section that prefix is 8 characters, which is where Parse
            // starts reading.
            string message = "S " + this.GetStringWithPadding("Section") + " 00 " + this.GetStringWithPadding("HeaderTopLine1") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 01 " + this.GetStringWithPadding("HeaderTopLine2") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 02 " + this.GetStringWithPadding("HeaderTopLine3") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 03 " + this.GetStringWithPadding("HeaderTopLine4") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 04 " + this.GetStringWithPadding("HeaderBottomLine1") + Environment.NewLine;
            // The last line has no trailing newline, so splitting the message gives exactly six
            // lines.
            message += "S " + this.GetStringWithPadding("Section") + " 05 " + this.GetStringWithPadding("HeaderBottomLine2");

            return message;
        }

        /// <summary>
        /// Expects at least six lines separated by "\r\n" or "\n", each at least 32 characters
        /// long; it takes characters 8 to 31 of each and ignores extra lines. Section is not read.
        /// Missing or short lines throw inside the try and give false without logging, and lines
        /// already assigned keep their new values.
        /// </summary>
        public bool Parse(string data)
        {
            try
            {
                string[] splitLine = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                _headerTopLine1 = splitLine[0].Substring(8, 24);
                _headerTopLine2 = splitLine[1].Substring(8, 24);
                _headerTopLine3 = splitLine[2].Substring(8, 24);
                _headerTopLine4 = splitLine[3].Substring(8, 24);
                _headerBottomLine1 = splitLine[4].Substring(8, 24);
                _headerBottomLine2 = splitLine[5].Substring(8, 24);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Four-line advertising block for one section, built and read like MaximaHeader but with line
    /// indexes 00 to 03.
    /// </summary>
    public class MaximaAdvertising
    {
        #region Members

        private string _section;
        private string _advertisingLine1;
        private string _advertisingLine2;
        private string _advertisingLine3;
        private string _advertisingLine4;

        #endregion

        #region Properties

        [Utils.StringPadding('0', 2, true)]
        public string Section
        {
            get { return _section; }
            set { _section = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string AdvertisingLine1
        {
            get { return _advertisingLine1; }
            set { _advertisingLine1 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string AdvertisingLine2
        {
            get { return _advertisingLine2; }
            set { _advertisingLine2 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string AdvertisingLine3
        {
            get { return _advertisingLine3; }
            set { _advertisingLine3 = value; }
        }

        [Utils.StringPadding(' ', 24, false)]
        public string AdvertisingLine4
        {
            get { return _advertisingLine4; }
            set { _advertisingLine4 = value; }
        }

        #endregion

        #region Public Methods

        public string GetMessage()
        {
            string message = "S " + this.GetStringWithPadding("Section") + " 00 " + this.GetStringWithPadding("AdvertisingLine1") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 01 " + this.GetStringWithPadding("AdvertisingLine2") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 02 " + this.GetStringWithPadding("AdvertisingLine3") + Environment.NewLine;
            message += "S " + this.GetStringWithPadding("Section") + " 03 " + this.GetStringWithPadding("AdvertisingLine4");

            return message;
        }

        /// <summary>
        /// Needs at least four lines of at least 32 characters; it takes characters 8 to 31 of
        /// each, leaves Section unchanged, and returns false without logging when a line is missing
        /// or too short.
        /// </summary>
        public bool Parse(string data)
        {
            try
            {
                string[] splitLine = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                _advertisingLine1 = splitLine[0].Substring(8, 24);
                _advertisingLine2 = splitLine[1].Substring(8, 24);
                _advertisingLine3 = splitLine[2].Substring(8, 24);
                _advertisingLine4 = splitLine[3].Substring(8, 24);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
