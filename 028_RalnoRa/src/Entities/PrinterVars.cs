/*
 * Holds one named string value as a mutable name and value pair; the parameterless constructor
 * leaves both null until the properties are set.
 */
namespace RalnoRa.Entities
{
    public class PrinterVars
    {
        private string _varName;
        private string _varValue;

        public PrinterVars()
        {
        }

        public PrinterVars(string varName, string varValue) 
        {
            this._varName = varName;
            this._varValue = varValue;
        }

        public string VarName
        {
            get { return this._varName; }
            set { this._varName = value; }
        }

        public string VarValue
        {
            get { return this._varValue; }
            set { this._varValue = value; }
        }
    }
}
