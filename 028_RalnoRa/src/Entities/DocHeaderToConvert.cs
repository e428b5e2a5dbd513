using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Class used to Convert Documents UI to Save
	/// </summary>

	public class DocHeaderToConvert<T> : DocHeaderToConvert where T : ItemTransactionDocument
    {
        public DocHeaderToConvert(T doc)
        {
            this._doc = doc;
        }

		public override ItemTransactionDocument Document
		{
			get{ return this._doc;}
		}

	

		T _doc; 

		bool? _isChecked = false;

        List<DocHeaderToConvert<T>> _relatedDocs;

        public T Doc
        {
            get { return _doc; }
            protected set {_doc = value;}
        }

        public override Type DocType
        {
            get { return typeof(T); }
        }

		[ColumnWidth(25)]
        public override bool? IsChecked
        {
			get { return _isChecked; }
            set 
			{
                if (!string.IsNullOrEmpty(Validate) && Validate != Language.Translate(33451) && Validate != Language.Translate(33452))
                {
                    _isChecked = false;
                }
                else
                {
                    _isChecked = value;
                }


                if (_isChecked != null)
                {
                    if (_doc.Details != null && _doc.Details.Count > 0)
                    {
                        for (int i = 0; i < _doc.Details.Count; i++)
                        {
                            _doc.Details[i].IsChecked = _isChecked ?? false;
                            _doc.Details[i] = _doc.Details[i].Clone();
                        }
                    }
                }
            }
        }

        public override bool? SetIsChecked
        {
            set { _isChecked = value; }
        }

        public List<DocHeaderToConvert<T>> RelatedDocuments
        {
            get
            {
                if (this._relatedDocs == null)
                {
                    this._relatedDocs = new List<DocHeaderToConvert<T>>();
                }
                return this._relatedDocs;
            }
           set 
            {
                this._relatedDocs = value;
            }
        }
		
        public DocHeaderToConvert<T> Clone(bool withDetails = false)
        {
            DocHeaderToConvert<T> entity = (DocHeaderToConvert<T>)MemberwiseClone();

            entity.Doc = (T)Doc.Clone(withDetails);

            return entity;
        }
    }
}
