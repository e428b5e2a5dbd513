using System;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;

namespace  XRest
{
    /// <summary>
    /// Widget de coluna para DataGridList para ambiente restaurante
    /// </summary>
    public  class XDctrListViewColumn
    {

        /// <summary>
        /// Internal key of the column, separate from the caption the user sees.
        /// </summary>
        private string _columnName;
        private Gtk.TreeViewColumn _column;
        /// <summary>
        /// Type of the column's values, used when choosing how to sort the column.
        /// </summary>
        private Type _dataType;



        /// <summary>
        /// Nome da Coluna em string
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName
        {
            set
            {
                _columnName = value;
            }
            get
            {
                return _columnName;
            }
        }

        /// <summary>
        /// Nome da coluna visto pelo usuario
        /// </summary>
        /// <value>The column caption.</value>
        public string ColumnCaption
        {
            set
            {
                // The caption is stored in the GTK column title, so Column must be assigned before
                // the caption is read or written. Otherwise a NullReferenceException is thrown.
                _column.Title = value;
            }
            get
            {
                return _column.Title;
            }
        }

        /// <summary>
        /// Controle que controla a coluna no Treeview
        /// </summary>
        /// <value>The column.</value>
        public Gtk.TreeViewColumn Column
        {
            set
            {
                _column = value;
            }
            get
            {
                return _column;
            }

        }

        /// <summary>
        /// Tipo de dado, será utilizado na ordenação de colunas
        /// </summary>
        /// <value>The tipo.</value>
        public Type DataType
        {
            set
            {
                _dataType = value;
            }
            get
            {
                return _dataType;
            }

        }
        /// <summary>
        /// Construtor em branco da classe
        /// </summary>
        public XDctrListViewColumn()
        {
        }

    }

}
