/*
 * Operator record that BizerbaSendOperatorsFunction builds, one per employee, for the operator
 * file. Every flag is a BizerbaYesNo, and that function sets them all to No except PriceOverwrite.
 */
namespace RalnoRa.Scales
{
    public class BizerbaOperator
    {
        public BizerbaStatus Status { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public BizerbaYesNo DiscountFlag { get; set; }
        public BizerbaYesNo CancellationFlag { get; set; }
        public BizerbaYesNo State { get; set; }
        public BizerbaYesNo PersonalDiscount { get; set; }
        public BizerbaYesNo Drawer { get; set; }
        public BizerbaYesNo Password { get; set; }
        public BizerbaYesNo PrioritOverwrite { get; set; }
        public BizerbaYesNo PriceOverwrite { get; set; }
        public BizerbaYesNo TrainingMode { get; set; }
        public string Title { get; set; }
    }
}
