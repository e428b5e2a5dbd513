/*
 * An attribute for enum fields whose display name is given directly, or, with the int constructor,
 * obtained through Localization.Language.Translate; the Description property reports that name.
 */
namespace RalnoRa.Utils
{
    using System;
    using System.ComponentModel;

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumDisplayNameAttribute : DescriptionAttribute
    {
        public EnumDisplayNameAttribute(int displayName)
        {
            DisplayName = Localization.Language.Translate(displayName);
        }

        public EnumDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }

        public override string Description
        {
            get
            {
                return DisplayName;
            }
        }
    }
}
