using System;

namespace RalnoRa.Exceptions
{
    /// <summary>An online service needs an active protection (maintenance) contract, which has expired.</summary>
    public class ActiveProtectionExpiredException : Exception
    {
        public ActiveProtectionExpiredException() : base("The active protection contract has expired.") { }
    }
}
