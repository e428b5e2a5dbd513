/*
 * Pairs a numeric flow value with its description, and the two-argument constructor assigns both
 * through the properties.
 */
namespace RalnoRa.Entities
{
  public class FlowBE
  {
    int flowValue;
    string flowDescription;

    public FlowBE()
    {
    }

    public FlowBE(int _value, string _description)
    {
      this.FlowValue = _value;
      this.FlowDescription = _description;
    }

    public int FlowValue
    {
      get { return flowValue; }
      set { flowValue = value; }
    }

    public string FlowDescription
    {
      get { return flowDescription; }
      set { flowDescription = value; }
    }
  }
}
