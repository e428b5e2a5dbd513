/*
 * The base of every screen's view model. It holds the screen's view id, and the CreateMenuButton
 * family registers DelegateCommands with CommandBroker under that id while building ribbon buttons
 * whose images ResourceManager resolves from names. It exposes delegates that the view and other
 * screens subscribe to, and links screens through DynamicBindingProvider so that a property of one
 * screen feeds another. On close, OnViewClosed drops the handlers, unregisters the commands unless
 * caching allows keeping them, and forces dependent screens closed through ClearLinks. Subclasses
 * supply the model, the presenter, the title, the menu and the CanExecute rule.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Resources;
using RalnoRa.Utils;

namespace RalnoRa.Framework;

public abstract class ViewModelBase : BindableBase, IDisposable
{
    private string _viewId;
    /// <summary>
    /// These are public delegate fields rather than events, so any code can invoke or replace them;
    /// this class clears them by assigning null.
    /// </summary>
    public EventHandler ViewLoaded;
    public EventHandler BaseModelUpdated;
    public EventHandler RefreshReport;
    public EventHandler RefreshData;
    public EventHandler ForceCommitEditing;
    public EventHandler EntityModelDataChanged;
    private EntityReportSettingsUpdate _reportSettings;
    public abstract Type ModelType { get; }
    public abstract string Title { get; }
    public abstract MenuGroups Menu { get; }
    /// <summary>The menu the screen's own ribbon is built from (its Menu).</summary>
    public MenuGroups RibbonMenu => Menu;
    /// <summary>
    /// The enabling rule for the commands created by CreateMenuButton, CreateCheckMenuButton,
    /// CreateSearchMenuButton and CreateSplitMenuButton; the overload that takes its own canExecute
    /// does not use it.
    /// </summary>
    protected abstract bool CanExecute(CommandParameter param);
    public ViewClosureRequestEventHandler ViewClosureRequest;

    /// <summary>The screen was opened locked on its entity (read only, no navigation to others).</summary>
    public bool LockView { get; set; }
    private bool _linked;
    private bool _isBeingEdited;
    private object _extraData;
    public abstract PresenterBase BasePresenter { get; }
    public abstract object BaseModel { get; }

    /// <summary>
    /// A screen's commands are registered under its view id: the type name until the screen sets
    /// its own.
    /// </summary>
    protected ViewModelBase()
    {
        _viewId = GetType().Name;
    }

    /// <summary>
    /// Performs the same cleanup as Dispose when the object is finalized.
    /// </summary>
    ~ViewModelBase()
    {
        // liberar memória
        base.Dispose();
        ViewLoaded = null;
        BaseModelUpdated = null;
        RefreshReport = null;
        RefreshData = null;
        ForceCommitEditing = null;
        EntityModelDataChanged = null;
        ViewClosureRequest = null;
    }

    /// <summary>
    /// Calls the base Dispose and drops the handlers of all seven delegate fields, including
    /// ViewClosureRequest, which OnViewClosed leaves in place.
    /// </summary>
    public void Dispose()
    {
        // liberar memória
        base.Dispose();
        ViewLoaded = null;
        BaseModelUpdated = null;
        RefreshReport = null;
        RefreshData = null;
        ForceCommitEditing = null;
        EntityModelDataChanged = null;
        ViewClosureRequest = null;
    }

    protected virtual void ViewModelBase_ViewLoaded(object sender, EventArgs e)
    {
        // nada, para submeter overrides on this (when needed)
    }

    public virtual bool CanReceivePresenter
    {
        get { return false; }
    }

    /// <summary>
    /// Invoked once the view has loaded; does nothing when there are no subscribers.
    /// </summary>
    public void OnViewLoaded()
    {
        if (ViewLoaded != null)
        {
            ViewLoaded(this, EventArgs.Empty);
        }
    }

    public virtual bool IsDirty()
    {
        return false;
    }

    protected virtual bool IsBeingEdited
    {
        get { return _isBeingEdited; }
        set { _isBeingEdited = value; }
    }

    /// <summary>
    /// Lets a subclass ask the view to reload its data; nothing happens when no view has
    /// subscribed.
    /// </summary>
    protected void RaiseRefreshData()
    {
        if (RefreshData != null)
        {
            RefreshData(this, new EventArgs());
        }
    }

    /// <summary>
    /// Lets a subclass ask the view to commit pending edits; without subscribers this does nothing.
    /// </summary>
    protected void RaiseForceCommitEditing()
    {
        if (ForceCommitEditing != null)
        {
            ForceCommitEditing(this, new EventArgs());
        }
    }

    /// <summary>
    /// The key used for command registration and for closure requests. A subclass that sets it must
    /// do so before creating buttons, because each button registers under the id current at that
    /// moment, and OnViewClosed unregisters only under the current id.
    /// </summary>
    public string ViewId
    {
        get { return _viewId; }
        protected set { _viewId = value; }
    }

    public bool Linked
    {
        get { return _linked; }
        // Raises PropertyChanged on every assignment, even when the value is unchanged; ClearLinks
        // resets the field directly and raises nothing.
        internal set
        {
            _linked = value;
            RaisePropertyChanged("Linked");
        }
    }

    public object ExtraData
    {
        get { return _extraData; }
        set { _extraData = value; }
    }

    public bool SupportsDigitalArchive { get; set; }

    public virtual MenuGroups EntityListExtraMenu
    {
        get { return null; }
    }

    /// <summary>
    /// Wraps the action text in a new CommandParameter and hands it to the protected overload.
    /// </summary>
    public virtual MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command)
    {
        return CreateMenuButton(key, caption, new CommandParameter(action), smallIcon, icon, command);
    }

    /// <summary>
    /// Registers a DelegateCommand under ViewId, keyed by the button key and enabled through
    /// CanExecute, then builds the button with both image names resolved.
    /// </summary>
    protected virtual MenuButton CreateMenuButton(string key, string caption, CommandParameter commandParameter, string smallIcon, string icon, Action<CommandParameter> command)
    {
        DelegateCommand<CommandParameter> menuCommand = new DelegateCommand<CommandParameter>(key, command, CanExecute);
        // This changes the parameter that was passed in, so a CommandParameter shared between
        // several buttons ends up carrying the key of the last one.
        commandParameter.CommandId = key;
        CommandBroker.RegisterViewCommand(ViewId, menuCommand);
        MenuButton menu = new MenuButton(key, caption, key, commandParameter)
        {
            SmallIcon = ResourceManager.GetImage(smallIcon),
            Icon = ResourceManager.GetImage(icon),
        };

        return menu;
    }

    /// <summary>
    /// A button with its images already resolved and its own enabling rule instead of CanExecute.
    /// </summary>
    protected virtual MenuButton CreateMenuButton(string key, string caption, CommandParameter commandParameter, Uri smallIcon, Uri icon, Action<CommandParameter> command, Func<CommandParameter, bool> canExecute)
    {
        // Same registration as the overload above, but the images arrive as URIs and are used
        // unchanged.
        commandParameter.CommandId = key;
        CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, command, canExecute));
        return new MenuButton(key, caption, key, commandParameter) { SmallIcon = smallIcon, Icon = icon };
    }

    /// <summary>A check button of the view's ribbon; isChecked binds its state to a property of the view model.</summary>
    protected virtual CheckMenuButton CreateCheckMenuButton(string key, string caption, CommandParameter commandParameter, string smallIcon, string icon, Action<CommandParameter> command, BindingOperation isChecked)
    {
        // Same registration as CreateMenuButton; CanExecute decides when the command is enabled.
        commandParameter.CommandId = key;
        CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, command, CanExecute));
        return new CheckMenuButton(key, caption, key, commandParameter, isChecked) { SmallIcon = ResourceManager.GetImage(smallIcon), Icon = ResourceManager.GetImage(icon) };
    }

    /// <summary>
    /// A ribbon search box: its text is bound through editValue (editWidth wide, 150 when 0) and the
    /// command runs the search with the action.
    /// </summary>
    protected virtual SearchMenuButton CreateSearchMenuButton(string key, string caption, string action, string smallIcon, string icon, double editWidth, BindingOperation editValue, Action<CommandParameter> command, string hint = null)
    {
        DelegateCommand<CommandParameter> menuCommand = new DelegateCommand<CommandParameter>(key, command, CanExecute);
        CommandParameter commandParameter = new CommandParameter(action) { CommandId = key };
        CommandBroker.RegisterViewCommand(ViewId, menuCommand);
        return new SearchMenuButton(key, caption, key, commandParameter, editWidth, editValue, hint)
        {
            SmallIcon = ResourceManager.GetImage(smallIcon),
            Icon = ResourceManager.GetImage(icon),
        };
    }

    /// <summary>
    /// A split button with no main command: the parameter and the command are both null, so
    /// HaveMainButton stays unset, although a command is still registered under the key.
    /// </summary>
    protected virtual SplitMenuButton CreateSplitMenuButton(string key, string caption, string smallIcon, string icon, List<MenuButton> buttons)
    {
        return CreateSplitMenuButton(key, caption, (CommandParameter)null, smallIcon, icon, null, buttons);
    }

    protected virtual SplitMenuButton CreateSplitMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command, List<MenuButton> buttons)
    {
        return CreateSplitMenuButton(key, caption, new CommandParameter(action), smallIcon, icon, command, buttons);
    }

    protected virtual SplitMenuButton CreateSplitMenuButton(string key, string caption, CommandParameter commandParameter, string smallIcon, string icon, Action<CommandParameter> command, List<MenuButton> buttons)
    {
        SplitMenuButton menu = new SplitMenuButton(key, caption, key, commandParameter);
        menu.CommandID = key;
        menu.SmallIcon = ResourceManager.GetImage(smallIcon);
        menu.Icon = ResourceManager.GetImage(icon);
        // Only a supplied command makes the split button's own face a main button; the dropdown
        // items are added either way.
        if (command != null)
        {
            menu.HaveMainButton = true;
        }
        DelegateCommand<CommandParameter> menuCommand = new DelegateCommand<CommandParameter>(key, command, CanExecute);
        CommandBroker.RegisterViewCommand(ViewId, menuCommand);
        // The items keep the order of the list.
        foreach (MenuButton button in buttons)
        {
            menu.Items.Add(button);
        }

        return menu;
    }

    /// <summary>
    /// ViewClosed runs first, while handlers and links are still in place. Then six handlers are
    /// dropped and ViewClosureRequest is kept. Commands are unregistered unless caching allows
    /// keeping them, and ClearLinks closes dependent screens last.
    /// </summary>
    public void OnViewClosed()
    {
        ViewClosed();
        ViewLoaded = null;
        BaseModelUpdated = null;
        RefreshReport = null;
        RefreshData = null;
        ForceCommitEditing = null;
        EntityModelDataChanged = null;
        // Without a cache delegate the commands are always unregistered; when the delegate returns
        // true for this screen, they stay registered under ViewId.
        if ((AllowCacheST.AllowCacheDelegate == null) || (!AllowCacheST.AllowCacheDelegate(this)))
        {
            CommandBroker.UnregisterViewCommands(ViewId);
        }
        ClearLinks();
    }

    public virtual void ViewClosed()
    {
        // nothing
    }

    public bool AllowEntityReports { get; protected set; }
    public bool AllowMultipleInstances { get; protected set; }

    /// <summary>
    /// Closes when forced or when CanCloseRecord agrees. The handler is invoked once and then
    /// dropped, so a later request returns true without notifying anyone. Returns false only when
    /// an unforced request is refused.
    /// </summary>
    public bool RaiseViewClosureRequest(bool forceClosure = false)
    {
        if (forceClosure || CanCloseRecord())
        {
            if (ViewClosureRequest != null)
            {
                ViewClosureRequest(this, new ViewClosureRequestEventArgs(ViewId));
                ViewClosureRequest = null;
            }
            return true;
        }
        return false;
    }

    public virtual bool CanCloseRecord()
    {
        return true;
    }

    public virtual bool CanBeClosed
    {
        get { return true; }
    }

    public virtual Type ModelKeyType
    {
        get { return null; }
    }

    public virtual bool EntityIsBeingEdited(object KeyId)
    {
        return false;
    }

    public virtual string ModelKeyString
    {
        get { return ""; }
    }

    public virtual string ColumnGenerator
    {
        get { return null; }
    }

    /// <summary>
    /// Binds SourceProperty on this screen to TargetPropertyPath on Target through
    /// DynamicBindingProvider; the generic overload also passes typeof(T).
    /// </summary>
    public void LinkTo(ViewModelBase Target, string SourceProperty, string TargetPropertyPath, bool permanent = false)
    {
        DynamicBindingProvider.CreateBinding(this, SourceProperty, Target, TargetPropertyPath, permanent);
    }

    public void LinkTo<T>(ViewModelBase Target, string SourceProperty, string TargetPropertyPath, bool permanent = false) where T : class
    {
        DynamicBindingProvider.CreateBinding(this, SourceProperty, Target, TargetPropertyPath, typeof(T), permanent);
    }

    /// <summary>
    /// Links the whole screen to Target rather than a single property.
    /// </summary>
    public void LinkTo(ViewModelBase Target, bool permanent = false)
    {
        DynamicBindingProvider.CreateBinding(this, Target, permanent);
    }

    /// <summary>
    /// Dependent screens are captured before RemoveBinding runs, and each is then force-closed,
    /// which bypasses its CanCloseRecord check.
    /// </summary>
    public void ClearLinks()
    {
        _linked = false;
        List<ViewModelBase> dependentViews = DynamicBindingProvider.GetDependentViews(this);
        DynamicBindingProvider.RemoveBinding(this);
        foreach (ViewModelBase viewModelBase in dependentViews)
        {
            viewModelBase.RaiseViewClosureRequest(true);
        };
    }

    /// <summary>The shown entity may be deleted (an entity screen asks its scripts).</summary>
    public virtual FunctionResponse ValidateDeletion()
    {
        return new FunctionResponse(true);
    }

    public virtual void BaseSetModel(object model)
    {
        // nothing
    }

    private object _masterViewData;

    /// <summary>
    /// The record of the screen this one is linked to (LinkTo(..., "MasterViewData")): the screen shows it, as
    /// BaseSetModel does.
    /// </summary>
    public object MasterViewData
    {
        get { return _masterViewData; }
        set
        {
            // The value is stored before BaseSetModel runs, so an override that reads
            // MasterViewData already sees the new value.
            _masterViewData = value;
            BaseSetModel(value);
        }
    }

    public virtual object MasterLink
    {
        set
        {
            // nothing
        }
    }

    public virtual bool AllowEntityModel
    {
        get { return false; }
    }

    public virtual void ApplyEntityModel(EntityModel entityModel)
    {
        // EntityData is deserialized with Json.NET without a target type, so for a JSON object
        // BaseSetModel receives a JObject, which an override must convert itself.
        BaseSetModel(JsonConvert.DeserializeObject(entityModel.EntityData));
    }

    public EntityReportSettingsUpdate ReportSettings
    {
        get { return _reportSettings; }
        set { _reportSettings = value; }
    }

    public virtual bool SupportsPrinting
    {
        get { return true; }
    }

    public virtual bool SupportsExporting
    {
        get { return true; }
    }
}
