/*
 * Describes how a detail area of a view is shown. GridDetailDescriptor shows it as a grid whose
 * columns come from a model type or are given directly, and CardDetailDescriptor shows it as a
 * card drawn from a data template named by URI and key. Both derive from DetailDescriptor, report
 * their kind through DetailDescriptorType and supply their own Clone. GridDetailDescriptorSettings
 * holds a grid's filter text, applied filter and visible column names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public class GridDetailDescriptor : DetailDescriptor
    {
        #region static

        public static string DefaultModel = "default";

        #endregion

        #region fields

        private Type _modelType;
        private string _appliedFilter;
        private bool _useGeneratorStyleWithWidth = false;
        private ObservableCollection<Column> _columns;

        #endregion

        #region constructors

        /// <summary>
        /// Chains first to the column-list constructor with the columns read from modelType, so the
        /// columns and base fields are set before the flag and model type are stored.
        /// </summary>
        public GridDetailDescriptor(String bindingFieldName, Type modelType, string header,bool useGeneratorStyleWithWidth=false)
            : this(bindingFieldName, modelType.GetColumns(), header)
        {
            _useGeneratorStyleWithWidth = useGeneratorStyleWithWidth;
            _modelType = modelType;
        }

        public GridDetailDescriptor(String bindingFieldName, ObservableCollection<Column> columns, string header = null)
            : base(bindingFieldName, header)
        {
            _columns = columns;
        }

        #endregion

        #region properties
        public Type ModelType
        {
            get { return _modelType; }
            set { _modelType = value; }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; ModelType and
        /// UseGeneratorStyleWithWidth raise nothing.
        /// </summary>
        public string AppliedFilter
        {
            get { return _appliedFilter; }
            set { _appliedFilter = value; OnPropertyChanged("AppliedFilter"); }
        }

        public bool UseGeneratorStyleWithWidth
        {
            get { return _useGeneratorStyleWithWidth; }
            set { _useGeneratorStyleWithWidth = value; }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
            set { _columns = value; OnPropertyChanged("Columns"); }
        }

        #endregion

        #region overrides
        /// <summary>
        /// MemberwiseClone shares every field with the original, then Columns is replaced by a new
        /// collection of cloned Column objects, so adding, removing or editing columns on the copy
        /// leaves the original's list alone. Going through the Columns setter raises
        /// PropertyChanged on the copy.
        /// </summary>
        public override object Clone()
        {
            GridDetailDescriptor clonedObject = (GridDetailDescriptor)this.MemberwiseClone();
            List<Column> clon = this.Columns.Select(objEntity => (Column)objEntity.Clone()).ToList();
            clonedObject.Columns = new ObservableCollection<Column>(clon);
            return clonedObject;
        }

        public override DetailDescriptorTypes DetailDescriptorType
        {
            get { return DetailDescriptorTypes.Grid; }
        }

        #endregion
    }

    public class CardDetailDescriptor : DetailDescriptor
    {
        #region constructors

        public CardDetailDescriptor(String bindingFieldName, string dataTemplateUri, string dataTemplateKey, string header = null)
            : base(bindingFieldName, header)
        {

            DataTemplateUri = dataTemplateUri;
            DataTemplateKey = dataTemplateKey;
        }

        #endregion

        #region overrides
        /// <summary>
        /// A memberwise copy, so every field, including the template URI and key held by the base,
        /// is shared with the original.
        /// </summary>
        public override object Clone()
        {
            return (CardDetailDescriptor)this.MemberwiseClone();
            
        }

        public override DetailDescriptorTypes DetailDescriptorType
        {
            get { return DetailDescriptorTypes.Card; }
        }

        #endregion
    }

    public class GridDetailDescriptorSettings : ICloneable
    {
        #region fields
        private string _filterDesc;
        private string _appliedFilter;
        private List<string> _visibleColumns;
        #endregion

        public GridDetailDescriptorSettings()            
        {
            
        }

        public string FilterDesc
        {
            get { return _filterDesc; }
            set { _filterDesc = value; }
        }

        public string AppliedFilter
        {
            get { return _appliedFilter; }
            set { _appliedFilter = value; }
        }

        public List<string> VisibleColumns
        {
            get { return _visibleColumns; }
            set { _visibleColumns = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// Shallow copy: VisibleColumns still points at the same list, so a name added through one
        /// copy shows up in the other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
