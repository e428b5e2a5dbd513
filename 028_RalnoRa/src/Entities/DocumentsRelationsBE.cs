/*
 * Links one document, identified by type, series and number, to a related document given by the
 * same three values plus its key and creation date. The constructor hashes the all-default state,
 * and HasChanges re-hashes and compares. Setting any property to a non-default value, including
 * the two related auto-properties, is therefore reported as a change. Clone copies the snapshot
 * along with the data.
 */
using System;

namespace RalnoRa.Entities
{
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
      _initialHashCode = ComputeStateHash();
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
      if (_initialHashCode != this.ComputeStateHash())
        return true;
      return false;
    }

    /// <summary>
    /// Applies 17/31 multiply-and-add over all fields in declaration order, wrapping on overflow
    /// under unchecked. A null RelatedKeyId counts as 0. For example, Id 1 with everything else at
    /// its default starts with 17*31+1 = 528.
    /// </summary>
    private int ComputeStateHash()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + _id;
        hash = hash * 31 + _documentTypeId;
        hash = hash * 31 + _serieId;
        hash = hash * 31 + _number;
        hash = hash * 31 + _relatedDocumentTypeId;
        hash = hash * 31 + _relatedSerieId;
        hash = hash * 31 + _relatedNumber;
        hash = hash * 31 + (RelatedKeyId == null ? 0 : RelatedKeyId.GetHashCode());
        // Reads the auto-property, so a default creation date hashes the same as it did in the
        // constructor snapshot.
        hash = hash * 31 + RelatedCreationDate.GetHashCode();
        return hash;
      }
    }
    #endregion
  }
}
