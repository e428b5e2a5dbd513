/*
 * Keeps the current UserBE in one static field, which any code can read or replace through
 * CurrentUser.
 */
using System.Net.NetworkInformation;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public static class SystemSettings
    {
        private static UserBE _currentUser;
        public static UserBE CurrentUser
        {
            get => _currentUser;
            set => _currentUser = value;
        }
    }
}
