/*
 * Maps a numeric scale type code to a new scale object, creating a fresh instance on every call. A
 * code not listed yields null, so callers must check the result before using it.
 */
namespace RalnoRa.PosDevices.CheckoutScales
{
    public static class WeightCheckoutScaleFactory
    {
        #region Operations
        /// <summary>
        /// Codes run from 1 to 44 with gaps at 8 and 30. Those two codes, and any code outside the
        /// range, fall through to null.
        /// </summary>
        public static WeightCheckoutScale Create(int type)
        {
            switch (type)
            {
                case 1:
                    return new Asep30();
                case 2:
                    return new Ruby();
                case 3:
                    return new Prix3Light();
                case 4:
                    return new Prix3();
                case 5:
                    return new DibaG();
                case 6:
                    return new HoneyWell();
                case 7:
                    return new MedinesPti();
                // Code 8 has no case.
                case 9:
                    return new B0Checkout();
                case 10:
                    return new Aviator7000();
                case 11:
                    return new PC100();
                case 12:
                    return new RubyDelta();
                case 13:
                    return new DibaG310();
                case 14:
                    return new UWEAM15K();
                case 15:
                    return new MedinesPtiType0();
                case 16:
                    return new DataValueCO1();
                case 17:
                    return new DS700E();
                case 18:
                    return new Tissot();
                case 19:
                    return new PDII();
                case 20:
                    return new GramXFOC();
                case 21:
                    return new RubyLCD();
                case 22:
                    return new RubyBA50();
                // Code 23 creates GenericScale, whose port settings and request sequence come from
                // IniFile rather than from the class.
                case 23:
                    return new GenericScale();
                case 24:
                    return new Ruby200S();
                case 25:
                    return new Filizola(); 
                // Codes 26 and 27 both create Minerva, so the two codes behave the same.
                case 26:
                    return new Minerva();
                case 27:
                    return new Minerva();
                case 28:
                    return new KingshipKSP30();
                case 29:
                    return new CASErPLUS();
                // Code 30 has no case.
                case 31:
                    return new GRAMZFOC();
                case 32:
                    return new RubyRK100();
                case 33:
                    return new TISA();
                case 34:
                    return new Continuous();
                case 35:
                    return new ToledoProtocol();
                case 36:
                    return new TISA2();
                case 37:
                    return new ToledoProtocol2();
                case 38:
                    return new DibalGSeries();
                case 39:
                    return new BizerbaCS300();
                case 40:
                    return new B0CheckoutContinuousMode();
                case 41:
                    return new DibalGSeriesTisa();
                case 42:
                    return new HoneyWell2();
                case 43:
                    // Code 43 creates Baxtran, which sends the item price with every request.
                    return new Baxtran();
                case 44:
                    return new Zenith1005CK();
            }
            return null;
        }
        #endregion
    }
}
