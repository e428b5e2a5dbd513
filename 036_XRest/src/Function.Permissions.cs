using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    public static partial class Function
    {
        /// <summary>
        /// Whether the employee may do the action. The POS's own actions (the "xdpos..." keys of
        /// GlobalVars.GlobalXDPosActions) are allowed unless the employee's group has a row for them (UserGroupUI
        /// stores the unticked ones); other keys are allowed when the group has them. An administrator may do all.
        /// </summary>
        public static bool ValidatePermission(UserBE user, string actionKey)
        {
            if (user == null || string.IsNullOrEmpty(actionKey))
                return false;
            if (user.IsAdmin)
                return true;
            if (actionKey.StartsWith("xdpos", StringComparison.Ordinal))
            {
                UserGroupBE group = GlobalVars.GlobalListEmployeeGroup?.FirstOrDefault(g => g.Id == user.GroupId);
                return group == null || group.Permissions == null || !group.Permissions.ContainsKey(actionKey);
            }
            return user.CheckActionPermission(actionKey);
        }

        public static bool ValidatePermission(int employeeId, string actionKey)
        {
            return ValidatePermission(GetEmployee(employeeId), actionKey);
        }

        /// <summary>
        /// The operations of the permission list are the actions "xdpos_operations_NAME" of the POS's tree
        /// (Permission.RegisterCancel is "xdpos_operations_registercancel").
        /// </summary>
        public static bool ValidatePermission(UserBE user, Permission permission)
        {
            return ValidatePermission(user, PermissionActionKey(permission));
        }

        public static bool ValidatePermission(int employeeId, Permission permission)
        {
            return ValidatePermission(GetEmployee(employeeId), permission);
        }

        public static bool ValidatePermissionOpenReports(int employeeId)
        {
            return ValidatePermission(employeeId, "xdpos_reports");
        }

        public static bool ValidatePermissionConfigPage(int employeeId)
        {
            return ValidatePermission(employeeId, "xdpos_configpage");
        }

        public static bool ValidatePermissionOpenConfigurations(int employeeId)
        {
            return ValidatePermission(employeeId, "xdpos_config");
        }

        public static bool ValidatePermissionExternalExe(int employeeId)
        {
            return ValidatePermission(employeeId, "xdpos_externalexe");
        }

        public static bool ValidatePermissionEditPages(int employeeId)
        {
            return ValidatePermission(employeeId, "xdpos_editpages");
        }

        /// <summary>
        /// Reads the groups again and gives each employee the actions its group allows (see ValidatePermission).
        /// </summary>
        public static void ReloadUserPermissions()
        {
            GlobalVars.LoadListEmployeeGroup();
            if (GlobalVars.GlobalXDPosActions == null)
                GlobalVars.LoadXDPosUserActions();
            if (GlobalVars.GlobalListEmployee == null)
                return;
            foreach (UserBE user in GlobalVars.GlobalListEmployee)
                user.ReloadPermissions(GlobalVars.GlobalXDPosActions);
        }

        /// <summary>
        /// The session's day (XConfig's SessionDate) at the clock's time of day; the clock's date and time when
        /// there is no configuration.
        /// </summary>
        public static DateTime GetSessionDateTime(XConfigBE xConfig = null)
        {
            if (xConfig == null)
                xConfig = GlobalVars.GlobalXConfigBE;
            DateTime now = DateTime.Now;
            if (xConfig == null)
                return now;
            return xConfig.SessionDate.Date + now.TimeOfDay;
        }

        /// <summary>
        /// The skin's font at the given size, scaled to the screen's height.
        /// </summary>
        public static Pango.FontDescription GetFont(int size)
        {
            return Pango.FontDescription.FromString(SkinBO.GetInstance().SkinBE.SkinFontName + " " + ViewUtils.scaleHeight(size));
        }

        /// <summary>The skin's font at the given size, in bold when asked.</summary>
        public static Pango.FontDescription GetFont(int size, bool bold)
        {
            Pango.FontDescription font = GetFont(size);
            if (bold)
                font.Weight = Pango.Weight.Bold;
            return font;
        }

        /// <summary>
        /// Breaks the label's text (markup kept) into lines that fit its width, measured in the given font.
        /// </summary>
        public static void StringWraper(Gtk.Label label, System.Drawing.Font font)
        {
            int width = label.WidthRequest > 0 ? label.WidthRequest : label.Allocation.Width;
            if (width > 1)
                label.LabelProp = StringWraper(label.LabelProp, width, font);
        }

        /// <summary>
        /// The text broken into lines no wider than width pixels in the given font: at spaces, and inside a word
        /// longer than a line. Line breaks already in the text stay; markup tags take no width.
        /// </summary>
        public static string StringWraper(string text, int width, System.Drawing.Font font)
        {
            if (string.IsNullOrEmpty(text) || width <= 0)
                return text;
            var lines = new System.Collections.Generic.List<string>();
            using (var bitmap = new System.Drawing.Bitmap(1, 1))
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                Func<string, float> measure = t => graphics.MeasureString(System.Text.RegularExpressions.Regex.Replace(t, "<[^>]*>", string.Empty), font).Width;
                foreach (string paragraph in text.Replace("\r", string.Empty).Split('\n'))
                {
                    string line = string.Empty;
                    foreach (string word in paragraph.Split(' '))
                    {
                        string candidate = line.Length == 0 ? word : line + " " + word;
                        if (measure(candidate) <= width)
                        {
                            line = candidate;
                            continue;
                        }
                        if (line.Length > 0)
                            lines.Add(line);
                        line = word;
                        while (line.Length > 1 && measure(line) > width)
                        {
                            int fit = line.Length - 1;
                            while (fit > 1 && measure(line.Substring(0, fit)) > width)
                                fit--;
                            lines.Add(line.Substring(0, fit));
                            line = line.Substring(fit);
                        }
                    }
                    lines.Add(line);
                }
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// The width (in the base 1024x768 units of the button) that a button's text keeps for itself beside its
        /// image: a fifth of the button, a tenth when it has no text.
        /// </summary>
        public static int GetCropSizeWidth(int buttonWidth, string text)
        {
            return string.IsNullOrEmpty(text) ? buttonWidth / 10 : buttonWidth / 5;
        }

        /// <summary>
        /// The height a button's text keeps for itself above or below its image: a fifth of the button per line of
        /// text, at most half of it; a tenth when it has no text.
        /// </summary>
        public static int GetCropSizeHeight(int buttonHeight, string text)
        {
            if (string.IsNullOrEmpty(text))
                return buttonHeight / 10;
            int lines = text.Split('\n').Length;
            return Math.Min(buttonHeight / 2, lines * buttonHeight / 5);
        }

        /// <summary>A name no other call gives: the prefix and a new unique number.</summary>
        public static string GetUniqueName(string prefix)
        {
            return prefix + StringUtils.GetUniqueId();
        }

        /// <summary>
        /// The names (without ".png") of the images a button can show: for Icon the item images (the user's and
        /// the style's), for Color the button backgrounds; each name once, in order.
        /// </summary>
        public static List<string> ReadImageFiles(UploadImage type)
        {
            string[] folders = type == UploadImage.Icon
                ? new[] { Constant.PathUserItems, Constant.PathStyleImageIcon }
                : new[] { Constant.PathUserButtons, Constant.PathStyleImageColor };
            return folders.Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.png"))
                .Select(Path.GetFileNameWithoutExtension)
                .Distinct()
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>Whether the file is a picture the screens can load (png, jpg, jpeg, gif, bmp).</summary>
        public static bool ValidateImageExtension(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();
            return extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".gif" || extension == ".bmp";
        }

        /// <summary>The discount of that percentage on the total, rounded to the currency's decimal places.</summary>
        public static decimal CalculateDiscountValue(decimal total, decimal percentage)
        {
            int decimals = GlobalVars.GlobalActualCurrency?.DecimalPlaces ?? 2;
            return Math.Round(total * percentage / 100, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The price the item sells at for a price of its own (a happy hour's, a price line's): with addTax, the
        /// price plus the item's main tax in the configured region; rounded to the currency's decimal places.
        /// </summary>
        public static decimal GetRetailPrice(ItemBE item, decimal price, bool addTax, DbUniversal context = null)
        {
            decimal retail = price;
            if (addTax && item != null)
            {
                decimal tax = new TaxCodeProvider(context ?? Db.CurrentDatabase).GetPrimaryTaxValue(item.Tax1, GlobalVars.GlobalXConfigBE?.RegionId ?? 0);
                retail = price * (1 + tax / 100);
            }
            int decimals = GlobalVars.GlobalActualCurrency?.DecimalPlaces ?? 2;
            return Math.Round(retail, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A picture's size made to fit inside the box, keeping its proportions (never enlarged).
        /// </summary>
        public static Gdk.Size PictureResize(Gdk.Size size, Gdk.Size box)
        {
            double ratio = Math.Min(1.0, Math.Min((double)box.Width / size.Width, (double)box.Height / size.Height));
            return new Gdk.Size(Math.Max(1, (int)(size.Width * ratio)), Math.Max(1, (int)(size.Height * ratio)));
        }

        /// <summary>When the profiler's current timing block started (Profile with resetTimer).</summary>
        public static DateTime ProfilerTime;

        private static UserBE GetEmployee(int employeeId)
        {
            return GlobalVars.GlobalListEmployee?.FirstOrDefault(u => u.Id == employeeId);
        }

        private static string PermissionActionKey(Permission permission)
        {
            switch (permission)
            {
                case Permission.RegisterChange: return "xdpos_operations_registerchange";
                case Permission.RegisterCancel: return "xdpos_operations_registercancel";
                case Permission.Transfers: return "xdpos_operations_transfers";
                case Permission.Supervisor: return "xdpos_operations_supervisor";
                case Permission.OpenDrawer: return "xdpos_operations_opendrawer";
                case Permission.Discount: return "xdpos_operations_discount";
                case Permission.CloseAccount: return "xdpos_operations_closeaccount";
                case Permission.PartialPayments: return "xdpos_operations_partialpayments";
                case Permission.Navigate: return "xdpos_operations_navigate";
                case Permission.Manager: return "xdpos_operations_manager";
                default: return "xdpos_operations_" + Enum.GetName(typeof(Permission), permission).ToLowerInvariant();
            }
        }
    }
}
