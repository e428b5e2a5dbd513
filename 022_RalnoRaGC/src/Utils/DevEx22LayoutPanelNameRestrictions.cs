using DevExpress.Xpf.Docking;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Ограничение, паддинговое название в конфиге, с версией DevEx22.<br/>
    /// Теперь они требуют в контейнерах выстраивать структуру наименования делят на 3 части, разделяя их через "_" (создаст issues нужно обновить проект)<br/>
    /// этот класс добавляет приставку для всех guid <br/>
    /// За дополнительной инфо к DevExpress 22.1.4 https://supportcenter.devexpress.com/ticket/details/t1081745/layoutcontrol-gets-blocked-when-using-layoutpanelnamerestrictions-in-devexpress-version-22-1-4
    /// </summary>
    public static class DevEx22LayoutPanelNameRestrictions
    {
        /// <summary>
        /// Rewrites every GUID panel name in the saved layout to the form "lp_" plus five
        /// underscore-joined groups; a layout that was already converted has no GUID-shaped name
        /// left, so running it twice changes nothing.
        /// </summary>
        public static void ApplyToSettings(this EntityModelSettings ems)
        {
            //Приводим к удобному формату
            string baseLayout = Encoding.UTF8.GetString(Convert.FromBase64String(ems.LayoutManagerString));

            //Добавляем префикс к каждому Guid содержащемуся в строке "<property name="Name">...</property>"
            baseLayout = Regex.Replace(baseLayout, "(<property name=\"Name\">)[({]?([a-fA-F0-9]{8})[-]?([a-fA-F0-9]{4})[-]?([a-fA-F0-9]{4})[-]?([a-fA-F0-9]{4})[-]?([a-fA-F0-9]{12})[})]?(</property>)", "$1lp_$2_$3_$4_$5_$6$7", RegexOptions.IgnoreCase);

            //Сохраняем в формат base64
            ems.LayoutManagerString = Convert.ToBase64String(Encoding.UTF8.GetBytes(baseLayout));
        }

        /// <summary>
        /// Reverses GetPanelNameFromGuid: "lp_1a2b3c4d_aaaa_bbbb_cccc_0123456789ab" becomes
        /// "1a2b3c4d-aaaa-bbbb-cccc-0123456789ab"; a name that is not in that form makes Guid.Parse
        /// throw FormatException.
        /// </summary>
        public static Guid GetGuidFromName(this LayoutPanel layoutPanel)
        {
            return Guid.Parse(layoutPanel.Name.Replace("lp_", "").Replace("_", "-"));
        }

        /// <summary>
        /// Same conversion as GetGuidFromName, but a panel whose name is not a prefixed GUID
        /// returns false instead of throwing.
        /// </summary>
        public static Boolean TryGetGuidFromName(this LayoutPanel layoutPanel, out Guid guid)
        {
            return Guid.TryParse(layoutPanel.Name.Replace("lp_", "").Replace("_", "-"), out guid);
        }

        public static void SetNameFromGuid(this LayoutPanel layoutPanel, Guid guid)
        {
            layoutPanel.Name = GetPanelNameFromGuid(guid.ToString());
        }

        public static void SetNameFromGuid(this LayoutPanel layoutPanel, string guid)
        {
            layoutPanel.Name = GetPanelNameFromGuid(guid);
        }

        /// <summary>
        /// Expects the hyphenated "D" form; braces or parentheses in the input stay in the name and
        /// make the name unreadable by GetGuidFromName.
        /// </summary>
        public static string GetPanelNameFromGuid(string guid)
        {
            return $"lp_{guid.Replace("-", "_")}";
        }
    }
}
