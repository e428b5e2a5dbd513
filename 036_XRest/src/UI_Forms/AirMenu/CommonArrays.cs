/*
 * Static lookup lists: nine comma-separated entries pairing a number with a locale tag, nine
 * country names and five enterprise type keys. LocalesCode builds a new array on every read.
 */
namespace XRest.UI_Forms.AirMenu
{
    public static class CommonArrays
    {
        public static string[] LocalesCode
        {
            get
            {
                return new string[] { "244,pt_AO", "55,pt_BR", "238,pt", "34,es_ES", "33,fr_FR", "351,pt_PT", "44,en_GB", "258,pt_MZ", "352,fr_LU" };
            }
        }

        public static string[] Locales = { "Angola", "Brasil", "Cabo Verde", "Espanha", "França", "Portugal", "Reino Unido", "Moçambique", "Luxemburgo" };

        public static string[] EnterpriseTypes = { "restaurant", "hotel", "delivery", "golf", "other" };
    }
}
