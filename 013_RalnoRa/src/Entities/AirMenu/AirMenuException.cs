/*
 * Defines an exception that carries only a description message, and a nested exception type
 * derived from it, so callers can catch either one.
 */
using System;

namespace RalnoRa.Entities.AirMenu
{
    public class AirMenuException : Exception
    {
        public AirMenuException(string description)
            : base(description)
        {

        }


        public class AirMenuNotificationServiceException : AirMenuException
        {
            public AirMenuNotificationServiceException(string description)
                : base(description)
            {

            }
        }
    }
}
