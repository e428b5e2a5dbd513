using System;

namespace RalnoRa.Exceptions
{
    /// <summary>A scale answered with a weight that had not settled yet; carries the weight read.</summary>
    public class UnstableWeightReadingException : Exception
    {
        public decimal Weight { get; }

        public UnstableWeightReadingException(decimal weight) : base("Unstable weight reading: " + weight)
        {
            Weight = weight;
        }
    }
}
