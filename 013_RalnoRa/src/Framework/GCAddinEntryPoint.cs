using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// What a back-office plug-in offers the host: its command (title, icons, the view model it
    /// opens) and the views it registers.
    /// </summary>
    public abstract class GCAddinEntryPoint
    {
        public virtual string Id { get; set; }

        public virtual string Title { get; set; }

        /// <summary>Icon of 16 x 16 pixels.</summary>
        public virtual Uri Icon16 { get; set; }

        /// <summary>Icon of 32 x 32 pixels.</summary>
        public virtual Uri Icon32 { get; set; }

        /// <summary>The view model the command opens, if any.</summary>
        public virtual Type ViewModelType { get; set; }

        public virtual bool UseMenuGroup { get; set; }

        public virtual DelegateCommand<CommandParameter> ExecuteCommand { get; set; }

        public abstract void RegisterViews(IViewManager manager);
    }
}
