using System.ComponentModel;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Values are international dialing codes, e.g. Portugal 351 and Brasil 55. The last three
    /// members have no display text.
    /// </summary>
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
		CaboVerde = 238
    }
}
