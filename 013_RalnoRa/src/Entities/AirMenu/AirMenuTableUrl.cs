/*
 * Holds a table id paired with a URL string, using settable properties and an empty constructor.
 */
namespace RalnoRa.Entities.AirMenu
{
    public class AirMenuTableUrl
    {
        public AirMenuTableUrl()
        {

        }


        public int TableId
        {
            get;
            set;
        }


        public string Url
        {
            get;
            set;
        }
    }
}
