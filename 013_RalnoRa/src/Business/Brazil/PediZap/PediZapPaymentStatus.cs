/*
 * Yes/no flag whose wire values are Y and N, set by EnumMember.
 */
using System.Runtime.Serialization;

namespace RalnoRa.Business.Brazil.PediZap
{
	public enum PediZapPaymentStatus
	{
		[EnumMember(Value = "Y")]
		Yes,
		[EnumMember(Value = "N")]
		No
	}
}
