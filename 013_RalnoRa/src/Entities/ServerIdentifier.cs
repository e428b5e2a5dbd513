/*
 * Identifies a running instance by IP, Pid, port, terminal, license, database and user.
 * Browsable(false) hides most properties from property grids, and only TerminalId, DatabaseName
 * and User appear there, read-only, under one localized category. The constructor reads its
 * defaults from GlobalVars.GlobalXConfigBE when an instance is made. Copy overwrites every
 * property with another instance's values.
 */
#region

using System;
using System.ComponentModel;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.Entities
{
    public class ServerIdentifier
    {
        [Browsable(false)]
        public string IP { get; set; }

        [Browsable(false)]
        public int Pid { get; set; }

        [Browsable(false)]
        public int Port { get; set; }

        [ReadOnly(true)]
        [CategoryLocalized(35561)]
        [DisplayNameLocalized(35562)]
        [PropertyGridDisplayNameLocalized(35562)]
        public int TerminalId { get; set; }

        [Browsable(false)]
        public string LicenseIdentification { get; set; }

        [ReadOnly(true)]
        [CategoryLocalized(35561)]
        [DisplayNameLocalized(35563)]
        [PropertyGridDisplayNameLocalized(35563)]
        public string DatabaseName { get; set; }

        [Browsable(false)]
        public string DatabaseServer { get; set; }

        [Browsable(false)]
        public int UserId { get; set; }

        [Browsable(false)]
        public string DeviceType { get; set; }

        [ReadOnly(true)]
        [CategoryLocalized(35561)]
        [DisplayNameLocalized(35564)]
        [PropertyGridDisplayNameLocalized(35564)]
        public string User { get; set; }

        [Browsable(false)]
        public string LicenseVAT { get; set; }

        [Browsable(false)]
        public Guid DatabaseIdentifier { get; set; }

        /// <summary>
        /// DeviceType starts as "Desktop" and LicenseVAT as empty rather than null; the Guid and
        /// port are value copies of the configuration at construction, so later configuration
        /// changes do not reach existing instances.
        /// </summary>
        public ServerIdentifier()
        {
            DeviceType = "Desktop";
            LicenseVAT = string.Empty;
            DatabaseIdentifier = GlobalVars.GlobalXConfigBE.DatabaseIdentifier;
            Port = GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultNetworkPort;
        }


        /// <summary>
        /// Assigns each property from source in place, so existing references to this object see
        /// the new values; a null source throws NullReferenceException on the first read.
        /// </summary>
        public void Copy(ServerIdentifier source)
        {
            IP = source.IP;
            Pid = source.Pid;
            Port = source.Port;
            TerminalId = source.TerminalId;
            LicenseIdentification = source.LicenseIdentification;
            DatabaseName = source.DatabaseName;
            DatabaseServer = source.DatabaseServer;
            UserId = source.UserId;
            DeviceType = source.DeviceType;
            User = source.User;
            LicenseVAT = source.LicenseVAT;
            DatabaseIdentifier = source.DatabaseIdentifier;
        }
    }
}
