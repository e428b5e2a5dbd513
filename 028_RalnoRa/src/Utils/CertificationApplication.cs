/*
 * Applications with explicit numbers. Unknown is 0, so it is the default value.
 */
namespace RalnoRa.Utils
{
    public enum CertificationApplication
    {
		[EnumDisplayName("XDRest\\Disco")]
        XDRest_Disco = 1522,
		[EnumDisplayName ("XDPos")]
        XDPos = 1523,

		[EnumDisplayName ("XDGC")]
		XDGC = 2123,
		
		[EnumDisplayName ("Desconhecido")]
		Unknown=0
    }
}
