/*
 * Holds one row of tabular report data as thirty-three string cells, Column1 through Column33,
 * each backed by its own private field. The constructor sets every field to an empty string, so a
 * new frame reads as a blank row and no getter returns null unless a caller assigns null through a
 * setter. The properties are plain pass-throughs with no validation, trimming or length limit, so
 * whatever a caller stores is returned unchanged. Nothing in the class ties a column to a
 * particular meaning; callers decide which cell carries what.
 */
using System;

namespace RalnoRa.Entities {
    public class ReportFrame {

        /// <summary>
        /// Each field holds one cell and they are independent, so writing one column never affects
        /// another; there is no indexer, so code that fills the row by position has to name each
        /// property explicitly.
        /// </summary>
        private String _column1;
        private String _column2;
        private String _column3;
        private String _column4;
        private String _column5;
        private String _column6;
        private String _column7;
        private String _column8;
        private String _column9;
        private String _column10;
        private String _column11;
        private String _column12;
        private String _column13;
        private String _column14;
        private String _column15;
        private String _column16;
        private String _column17;
        private String _column18;
        private String _column19;
        private String _column20;
        private String _column21;
        private String _column22;
        private String _column23;
        private String _column24;
        private String _column25;
        private String _column26;
        private String _column27;
        private String _column28;
        private String _column29;
        private String _column30;
        private String _column31;
        private String _column32;
        private String _column33;

        /// <summary>
        /// Setting every field to an empty string rather than leaving the default null lets
        /// consumers concatenate or measure any cell without a null check; a column the caller
        /// never sets stays empty.
        /// </summary>
        public ReportFrame() {
            _column1 = "";
            _column2 = "";
            _column3 = "";
            _column4 = "";
            _column5 = "";
            _column6 = "";
            _column7 = "";
            _column8 = "";
            _column9 = "";
            _column10 = "";
            _column11 = "";
            _column12 = "";
            _column13 = "";
            _column14 = "";
            _column15 = "";
            _column16 = "";
            _column17 = "";
            _column18 = "";
            _column19 = "";
            _column20 = "";
            _column21 = "";
            _column22 = "";
            _column23 = "";
            _column24 = "";
            _column25 = "";
            _column26 = "";
            _column27 = "";
            _column28 = "";
            _column29 = "";
            _column30 = "";
            _column31 = "";
            _column32 = "";
            // A new column needs its assignment here as well as its field and property, otherwise
            // it would start as null while every other cell starts empty.
            _column33 = "";
        }

        #region getter/setter

        /// <summary>
        /// Column1 opens the run of identical pass-through properties: the getter returns the
        /// backing field as stored and the setter overwrites it, including with null, which the
        /// getter would then return as null.
        /// </summary>
        public String Column1 {
            get { return this._column1; }
            set { this._column1 = value; }
        }
        public String Column2 {
            get { return this._column2; }
            set { this._column2 = value; }
        }
        public String Column3 {
            get { return this._column3; }
            set { this._column3 = value; }
        }
        public String Column4 {
            get { return this._column4; }
            set { this._column4 = value; }
        }
        public String Column5 {
            get { return this._column5; }
            set { this._column5 = value; }
        }
        public String Column6 {
            get { return this._column6; }
            set { this._column6 = value; }
        }
        public String Column7 {
            get { return this._column7; }
            set { this._column7 = value; }
        }
        public String Column8 {
            get { return this._column8; }
            set { this._column8 = value; }
        }
        public String Column9 {
            get { return this._column9; }
            set { this._column9 = value; }
        }
        public String Column10 {
            get { return this._column10; }
            set { this._column10 = value; }
        }
        public String Column11 {
            get { return this._column11; }
            set { this._column11 = value; }
        }
        public String Column12 {
            get { return this._column12; }
            set { this._column12 = value; }
        }
        public String Column13 {
            get { return this._column13; }
            set { this._column13 = value; }
        }
        public String Column14 {
            get { return this._column14; }
            set { this._column14 = value; }
        }
        public String Column15 {
            get { return this._column15; }
            set { this._column15 = value; }
        }
        public String Column16 {
            get { return this._column16; }
            set { this._column16 = value; }
        }
        public String Column17 {
            get { return this._column17; }
            set { this._column17 = value; }
        }
        public String Column18 {
            get { return this._column18; }
            set { this._column18 = value; }
        }
        public String Column19 {
            get { return this._column19; }
            set { this._column19 = value; }
        }
        public String Column20 {
            get { return this._column20; }
            set { this._column20 = value; }
        }
        public String Column21 {
            get { return this._column21; }
            set { this._column21 = value; }
        }
        public String Column22 {
            get { return this._column22; }
            set { this._column22 = value; }
        }
        public String Column23 {
            get { return this._column23; }
            set { this._column23 = value; }
        }
        public String Column24 {
            get { return this._column24; }
            set { this._column24 = value; }
        }
        public String Column25 {
            get { return this._column25; }
            set { this._column25 = value; }
        }
        public String Column26 {
            get { return this._column26; }
            set { this._column26 = value; }
        }
        public String Column27 {
            get { return this._column27; }
            set { this._column27 = value; }
        }
        public String Column28 {
            get { return this._column28; }
            set { this._column28 = value; }
        }
        public String Column29 {
            get { return this._column29; }
            set { this._column29 = value; }
        }
        public String Column30 {
            get { return this._column30; }
            set { this._column30 = value; }
        }
        public String Column31 {
            get { return this._column31; }
            set { this._column31 = value; }
        }
        public String Column32 {
            get { return this._column32; }
            set { this._column32 = value; }
        }
        /// <summary>
        /// Column33 is the last cell; a row needing more than thirty-three values cannot be held
        /// without adding a field, a property and a constructor assignment together.
        /// </summary>
        public String Column33 {
            get { return this._column33; }
            set { this._column33 = value; }
        }

        #endregion
    }
}
