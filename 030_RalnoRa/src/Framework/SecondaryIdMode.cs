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
        RoomPcAndUser,
        /// <summary>One value per module (the primary id names it), shared by every user and terminal.</summary>
        XmlPerModule
    }
}
