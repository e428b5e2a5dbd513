using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Selects which kind of value serves as the secondary id.
    /// </summary>
    public enum SecondaryIdMode
    {
        Type,
        User,
        Terminal,
        /// <summary>One value per terminal (room PC) and user.</summary>
        RoomPcAndUser
    }
}
