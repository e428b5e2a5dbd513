/*
 * Countries with explicit, non-contiguous values, followed by aliases that share each base
 * member's value: English names, two-letter codes and tz-prefixed names. For example, PT, tz351
 * and Portugal all parse to 351. No member is 0, so default(CountryCode) is unnamed. Only the
 * first six members carry display names.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum CountryCode
    {
		[EnumDisplayName(30243)]
        Portugal=351, 
		[EnumDisplayName(30244)]
        Brasil=55, 
		[EnumDisplayName(30245)]
        ReinoUnido =44, 
		[EnumDisplayName(30246)]
        Mocambique =258, 
		[EnumDisplayName(30247)]
        Espanha=34,
		[EnumDisplayName(30248)]
		Angola=244,
		Italia = 39,
		France = 33,
		CaboVerde = 238,
		Luxemburgo = 352,
		WestTimor = 670,
		DominicanReplublic = 1809,
		Brazil = Brasil,
		BR = Brasil,
		Spain = Espanha,
		ES = Espanha,
		UnitedKingdom = ReinoUnido,
		GB = ReinoUnido,
		Italy = Italia,
		IT = Italia,
		PT = Portugal,
		tz351 = Portugal,
		AngolaNew = Angola,
		AO = Angola,
		tz244 = Angola,
		Mozambique = Mocambique,
		MozambiqueNew = Mocambique,
		MZ = Mocambique,
		tz258 = Mocambique
    }
}
