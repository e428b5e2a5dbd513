using System;

namespace RalnoRa
{
    public static class ValueGenerator
    {
        /// <summary>
        /// Joins unpadded hour, minute, second and millisecond, so 9:05:07.042 gives 95742. The
        /// largest value, 235959999, fits in Int32.
        /// </summary>
        public static int GetUniqueId()
        {
            string id = "";
            
            string hour = DateTime.Now.Hour.ToString();
            string min = DateTime.Now.Minute.ToString();
            string sec = DateTime.Now.Second.ToString();
            string ms = DateTime.Now.Millisecond.ToString();

            id = hour + min + sec + ms;

            return Convert.ToInt32(id);
        }
    }
}
