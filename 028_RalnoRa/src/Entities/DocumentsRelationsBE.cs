using System;

namespace RalnoRa.Entities
{
  /// <summary>
  /// Links one document, identified by type, serie and number, to a related document identified the
  /// same way. RelatedKeyId and RelatedCreationDate describe the related document.
  /// </summary>
  public class DocumentsRelationsBE
  {
    private int _initialHashCode;
    private int _id;
    private int _documentTypeId;
    private int _serieId;
    private int _number;
    private int _relatedDocumentTypeId;
    private int _relatedSerieId;
    private int _relatedNumber;

    public DocumentsRelationsBE()
    {
      // The hash is captured once at construction. HasChanges compares against it.
      _initialHashCode = GetHashCode();
    }

        #region Get/Set

    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public int DocumentTypeId
    {
      get { return _documentTypeId; }
      set { _documentTypeId = value; }
    }

    public int SerieId
    {
      get { return _serieId; }
      set { _serieId = value; }
    }

    public int Number
    {
        get { return _number; }
        set { _number = value; }
    }
    

    public int RelatedDocumentTypeId
    {
      get { return _relatedDocumentTypeId; }
      set { _relatedDocumentTypeId = value; }
    }

    public int RelatedSerieId
    {
      get { return _relatedSerieId; }
      set { _relatedSerieId = value; }
    }

    public int RelatedNumber
    {
      get { return _relatedNumber; }
      set { _relatedNumber = value; }
    }

    public string RelatedKeyId
    {
      get;
      set;
    }

    public DateTime RelatedCreationDate
    {
      get;
      set;
    }
    #endregion

    #region Clone() and HasChanges()
    public DocumentsRelationsBE Clone()
    {
      return (DocumentsRelationsBE)MemberwiseClone();
    }

    /// <summary>
    /// Check if the is run on memory changes
    /// </summary>
    /// <returns></returns>
    public bool HasChanges()
    {
      if (_initialHashCode != this.GetHashCode())
        return true;
      return false;
    }
    #endregion
  }
}
