using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;

namespace RalnoRa.Entities.XDSoba;

/// <summary>
/// Reads and writes the table-ordering settings through the generic config store.
/// </summary>
public class XDSobaConfigurationProvider : IEntityProvider<XDSobaConfiguration>
{
    private readonly ConfigProvider _configProvider;

    public XDSobaConfigurationProvider()
    {
        _configProvider = new ConfigProvider();
    }

    public bool Delete(XDSobaConfiguration entity) => _configProvider.Delete(entity);

    /// <summary>
    /// Looks the entry up by entity.Id, which is always the same constant, so this reloads the
    /// single stored configuration. A missing entry leaves the entity as it is.
    /// </summary>
    public void Fill(XDSobaConfiguration entity)
    {
        var stored = Get(entity.Id);
        if (stored != null) entity.CopyFrom(stored);
    }

    /// <summary>
    /// Returns null when nothing has been saved yet.
    /// </summary>
    public XDSobaConfiguration Get() => _configProvider.GetAll<XDSobaConfiguration>(XDSobaConfiguration.IConfigId).FirstOrDefault();

    public XDSobaConfiguration Get(string primaryKey)
    {
        return _configProvider.GetAll<XDSobaConfiguration>(primaryKey).FirstOrDefault();
    }

    public List<XDSobaConfiguration> GetAll() => _configProvider.GetAll<XDSobaConfiguration>();

    public bool Save(XDSobaConfiguration entity, bool isNew) => _configProvider.Save(entity, isNew);
}
