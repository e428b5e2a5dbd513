using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request entry that draws nothing: the dialog runs its rule over the other entries when OK is
    /// pressed and stays open while the rule answers false.
    /// </summary>
    public class RequestItemValidator : BaseRequestItem
    {
        public RequestItemValidator(Func<BaseRequestItem[], bool> validate) : base(string.Empty)
        {
            Validate = validate;
        }

        public Func<BaseRequestItem[], bool> Validate { get; set; }
    }
}
