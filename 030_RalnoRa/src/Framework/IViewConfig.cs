using System.Linq;

namespace RalnoRa.Framework
{
    public interface IViewConfig
    {
      IView Iview { get; }
      object RootGroup { get; }
      EntityModelSettings DefaultSettings { get; }
      object ExtraFieldsPanel { get; }
      bool AllowIncludeReports { get; }
      object DockLayoutManager { get; }
      ViewModelBase ViewModelBase { get; }
      /// <summary>
      /// LoadSettings reloads everything unless a narrower mode is given.
      /// </summary>
      void SaveSettings();
      void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All);
      /// <summary>The id the view's settings are stored under (with UseViewId, instead of the view model's).</summary>
      string GetSettingsId();
      bool UseViewId { get; }
    }

    /// <summary>
    /// Values start at 1, so 0 is not a valid mode.
    /// </summary>
    public enum LoadSettingsMode
    {
        All = 1,
        RestoreDefault = 2,
        LayoutOnly = 3
    }
}
