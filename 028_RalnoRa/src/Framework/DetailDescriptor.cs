/*
 * Abstract base describing one detail view: the bound field name, its header and an optional data
 * template location. Changes to Header and BindingFieldName are reported through
 * INotifyPropertyChanged. Subclasses report their kind through DetailDescriptorType and supply
 * their own Clone.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.Framework
{
    public abstract class DetailDescriptor : ICloneable,INotifyPropertyChanged
    {
        private string _id;
        private string _header;
        private string _bindingFieldName;
        private string _dataTemplateUri;
        private string _dataTemplateKey;

        #region FastMVVM
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion FastMVVM

        public enum DetailDescriptorTypes
        {
            Grid = 1,
            Extrafields = 2,
            Card = 3,
        }
        /// <summary>
        /// Each instance gets a fresh GUID string as Id, so two descriptors built with the same
        /// arguments still differ. Header defaults to null.
        /// </summary>
        public DetailDescriptor(string bindingFieldName, string header = null)
        {
            _id = Guid.NewGuid().ToString();
            _bindingFieldName = bindingFieldName;
            _header = header;
        }

        /// <summary>
        /// Setting Id, DataTemplateUri or DataTemplateKey raises no PropertyChanged, unlike Header
        /// and BindingFieldName, so bound views do not see those changes.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }
        public string BindingFieldName
        {
            get
            {
                return _bindingFieldName;
            }
            set
            {
                _bindingFieldName = value;
                OnPropertyChanged("BindingFieldName");
            }
        }

        public string DataTemplateUri
        {
            get
            {
                return _dataTemplateUri;
            }
            set
            {
                _dataTemplateUri = value;
            }
        }

        public string DataTemplateKey
        {
            get
            {
                return _dataTemplateKey;
            }
            set
            {
                _dataTemplateKey = value;
            }
        }

        public abstract DetailDescriptorTypes DetailDescriptorType { get; }

        public void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed after the null check
            // cannot make the call run on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public abstract object Clone();
    }
}
