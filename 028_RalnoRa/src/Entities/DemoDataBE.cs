/*
 * Plain holder for one demo dataset choice: its number, name, business model, XDProg value and tax
 * country region. There is no constructor logic, so every field starts at its type's default. The
 * properties read and write their fields with no checks or change tracking.
 */
using RalnoRa.Utils;
using RalnoRa.License;

namespace RalnoRa.Entities
{
  public class DemoDataBE
  {
    int _demoNumber;
    string _demoName;
    BusinessModel _businessModel;
    RalnoRa.License.XDProg _licenseType;
   
    TaxCountryRegion _taxCountryRegion;
    public DemoDataBE()
    {
    }

    #region Gets/Sets
    public string DemoName
    {
      get { return _demoName; }
      set { _demoName = value; }
    }

    public RalnoRa.Utils.BusinessModel BusinessModelDemo
    {
      get { return _businessModel; }
      set { _businessModel = value; }
    }

    public RalnoRa.License.XDProg XDProgram
    {
      get { return _licenseType; }
      set { _licenseType = value; }
    }

    public int DemoNumber
    {
      get { return _demoNumber; }
      set { _demoNumber = value; }
    }


    public RalnoRa.Utils.TaxCountryRegion TaxCountryRegion
    {
      get { return _taxCountryRegion; }
      set { _taxCountryRegion = value; }
    }
   
    #endregion
  }
}
