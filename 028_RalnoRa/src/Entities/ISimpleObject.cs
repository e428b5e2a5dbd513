/*
 * Maps an object to a database table. TableName, FieldList and PrimaryKeys describe the table,
 * Fill loads the object from a DataRow, and GetValue reads one field by name.
 */
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public interface ISimpleObject
    {
        /// <summary>
        /// Browsable(false) hides these metadata properties from property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        string TableName
        {
            get;
        }

        [System.ComponentModel.Browsable(false)]
        string[] FieldList
        {
            get;
        }

        [System.ComponentModel.Browsable(false)]
        string[] PrimaryKeys
        {
            get;
        }

        void Fill(System.Data.DataRow dr);

        object GetValue(string field);


    }
}
