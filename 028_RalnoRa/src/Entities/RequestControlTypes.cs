/*
 * Kinds of input control for a request.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    #region enumerations
    public enum RequestControlTypes
    {
        Entry,
        ComboBox,
        DateCalendar,
        /// <summary>
        /// TimePicker is realised as a masked text box.
        /// </summary>
        TimePicker  //<=masked textbox
    }
    #endregion
}
