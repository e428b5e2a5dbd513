/*
 * Plain record of two integer codes and a description, with no logic; the values start at 0 and
 * null.
 */
namespace RalnoRa.Entities
{
    public class CestBE
    {
        public CestBE()
        {
        }

        public int Code
        {
            get;
            set;
        }

        public int NcmCode
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
