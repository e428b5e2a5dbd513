/*
 * Holds the settings for one database server: host, credentials, port and database name, plus
 * terminal, server type and active flag.
 */
namespace RENRELOR.MultiCompany.Entities;

public class ServerConfigData
{
    public string ServerName { get; set; }
    public string Description { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public int Port { get; set; }
    public string DataBaseName { get; set; }
    public int Terminal { get; set; }
    public int ServerType { get; set; }
    public bool IsActive { get; set; }
}
