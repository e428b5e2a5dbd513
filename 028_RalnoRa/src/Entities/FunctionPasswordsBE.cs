/*
 * Holds a function name with its password and reports edits by hashing both strings against a
 * snapshot taken in the constructor.
 */
namespace RalnoRa.Entities
{
  public class FunctionPasswordsBE
  {
    private int _initialHashCode;
    private string _function;
    private string _password;

    public FunctionPasswordsBE()
    {
      _initialHashCode = ComputeValueHash();
    }

    #region Get/Set

    public string Function
    {
      get { return _function; }
      set { _function = value; }
    }

    public string Password
    {
      get { return _password; }
      set { _password = value; }
    }
    #endregion
    /// <summary>
    /// Always returns a fixed five-bullet mask, whatever the password's length and even when none
    /// is set.
    /// </summary>
    public string InvisiblePassword
    {
        get { return "•••••"; }
    }

    public FunctionPasswordsBE Clone()
    {
      return (FunctionPasswordsBE)MemberwiseClone();
    }

    public bool HasChanges()
    {
      if (_initialHashCode != this.ComputeValueHash())
        return true;
      return false;
    }

    private int ComputeValueHash()
    {
      unchecked
      {
        // Null becomes empty before hashing, so switching between null and "" is not counted as a
        // change. The multiply by 397 and XOR then combine the two strings.
        int hash = (_function ?? string.Empty).GetHashCode();
        hash = (hash * 397) ^ (_password ?? string.Empty).GetHashCode();
        return hash;
      }
    }
  }
}
