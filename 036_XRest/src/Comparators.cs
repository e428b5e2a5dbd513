/*
 * Treats two reservations as equal when strings built from start hour, end hour, observations and
 * person count hash alike, so hash-based collections can deduplicate them.
 */
using System;
using RalnoRa.Entities;
using System.Collections.Generic;

namespace XRest
{
    public class Comparators
    {
        public class ReservationBEComparer : IEqualityComparer<ReservationBE>
        {
            public int GetHashCode(ReservationBE co)
            {
                // A null reservation hashes to zero instead of throwing.
                if (Object.ReferenceEquals(co, null)) return 0;

                return (co.StartHour.ToString()+co.EndHour.ToString()+co.Observations+co.NumberOfPersons.ToString()).GetHashCode();
            }

            public bool Equals(ReservationBE x1, ReservationBE x2)
            {
                // Equality rests on the two hash values alone, not on a field-by-field comparison.
                int Value1 = (x1.StartHour.ToString() + x1.EndHour.ToString() + x1.Observations + x1.NumberOfPersons.ToString()).GetHashCode();
                int Value2 = (x2.StartHour.ToString() + x2.EndHour.ToString() + x2.Observations + x2.NumberOfPersons.ToString()).GetHashCode();
                return Value1 == Value2;
            }
        }
    }
}
