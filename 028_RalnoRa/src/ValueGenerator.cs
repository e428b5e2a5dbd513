using System;

namespace RalnoRa
{
    public static class ValueGenerator
    {
        /// <summary>
        /// Joins hour, minute, second and millisecond of one reading of the clock, the last three
        /// padded, so 9:05:07.042 gives 90507042. The largest value, 235959999, fits in Int32.
        /// </summary>
        public static int GetUniqueId()
        {
            string id = "";
            DateTime now = DateTime.Now;
            
            string hour = now.Hour.ToString();
            string min = now.Minute.ToString("00");
            string sec = now.Second.ToString("00");
            string ms = now.Millisecond.ToString("000");

            id = hour + min + sec + ms;

            return Convert.ToInt32(id);
        }
    }
}
