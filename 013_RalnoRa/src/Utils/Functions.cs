using System;
using System.IO;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The helpers the Gtk# programs around the POS share (entrance, card verification, tables
    /// overview, income monitor): their language, their log, the raw settings of xd.ini and the
    /// user's permissions. Not static, so that a program may reach it under a name of its own.
    /// </summary>
    public class Functions
    {
        /// <summary>The program's language, the one the core translates with.</summary>
        public static Languages Lang
        {
            get { return Localization.Language; }
            set { Localization.Language = value; }
        }

        public static void Log(Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
        }

        public static void Log(string message)
        {
            RalnoRa.Utils.Log.Write(message);
        }

        /// <summary>
        /// The value of a key of xd.ini ("KEY = value" lines, the key in any case), or null when
        /// the file or the key is missing.
        /// </summary>
        public static string LoadIni(string key)
        {
            string file = Constant.PathConfig + Constant.IniFile;
            if (!File.Exists(file))
                return null;
            foreach (string line in File.ReadAllLines(file))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(separator + 1).Trim();
            }
            return null;
        }

        /// <summary>
        /// Whether the user may do what the permission guards: an administrator may do all, the
        /// others what their user record allows.
        /// </summary>
        public static bool ValidatePermission(UserBE user, Permission permission)
        {
            if (user == null)
                return false;
            if (user.IsAdmin)
                return true;
            switch (permission)
            {
                case Permission.RegisterChange: return user.RegisterChange;
                case Permission.RegisterCancel: return user.RegisterCancel;
                case Permission.Transfers: return user.Transfers;
                case Permission.Supervisor: return user.Supervisor;
                case Permission.OpenDrawer: return user.OpenDrawer;
                case Permission.Discount: return user.Discount;
                case Permission.CloseAccount: return user.CloseAccount;
                case Permission.PartialPayments: return user.PartialPayments;
                case Permission.Navigate: return user.Navigate;
                case Permission.Manager: return user.Manager;
                default: return false;
            }
        }

        /// <summary>Whether the user's group grants the action (a key such as "xdpos_operations_discount").</summary>
        public static bool ValidatePermission(UserBE user, string actionKey)
        {
            return user != null && user.CheckActionPermission(actionKey);
        }
    }
}
