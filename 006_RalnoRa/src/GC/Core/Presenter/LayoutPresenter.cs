/*
 * Manages stored report and label layouts by forwarding reads and writes to a LayoutProvider and
 * telling subscribers about each change. Lookup by Guid checks the built-in base layout list first
 * and then the provider, while the lookups by entity type read only the base list. Most write
 * methods call the provider first and then Notify, which passes the change to every attached
 * subscriber that lists Layout among its types. Many of them catch provider errors, show a
 * translated message and return false or null instead of throwing. Static factories build internal
 * layouts from bundled resource files, taking the file extension from the content type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.License;
using RalnoRa.Resources;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.Presenter
{
    public partial class LayoutPresenter : PresenterBase<Layout>, IProvider
    {
        /// <summary>
        /// A new Guid per instance, so each presenter has its own key apart from any other
        /// instance.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        private LayoutProvider _provider = new LayoutProvider();
        /// <summary>
        /// Filled by Attach, which skips a subscriber whose SubscriberKey is already present; read
        /// by Notify.
        /// </summary>
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        /// <summary>
        /// Layout is the only type this provider announces.
        /// </summary>
        private List<Type> _providingTypes = new List<Type> { typeof(Layout) };


        /// <summary>
        /// Registers with SubscriberManager on creation; the finalizer below detaches the same
        /// instance.
        /// </summary>
        public LayoutPresenter()
        {
            RalnoRa.Framework.SubscriberManager.Attach(this);
        }

        ~LayoutPresenter()
        {
            RalnoRa.Framework.SubscriberManager.Detach(this);
        }

        /// <summary>
        /// LoadFullData is not passed on; the provider's full list is returned either way.
        /// </summary>
        public override List<Layout> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        /// <summary>
        /// Built-in layouts win over stored ones with the same Guid. SingleOrDefault throws if two
        /// base layouts share a Guid.
        /// </summary>
        public Layout GetLayout(Guid guid)
        {
            var result = LayoutProvider.BaseLayoutList.SingleOrDefault(x => x.Guid == guid);

            if (result == null)
            {
                result = _provider.Select(guid);
            }

            return result;
        }

        /// <summary>
        /// Only LayoutTypes.ListAndLabel is looked up. On error the message is shown and null is
        /// returned, so callers must handle null.
        /// </summary>
        public Layout GetDefaultLayout(string path)
        {
            try
            {
                return _provider.GetDefaultLayout(path, LayoutTypes.ListAndLabel);
            }
            catch (Exception e)
            {
                // The translated prefix is joined directly to the exception text to form the
                // message body.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36200), Language.Translate(36201) + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Internal layouts, the ones built by the factories below, can never be deleted; any other
        /// value is left to the base rule.
        /// </summary>
        public override bool CanDelete(object value)
        {
            if (value is Layout && (value as Layout).Internal)
                return false;

            return base.CanDelete(value);
        }

        /// <summary>
        /// Returns the first base layout marked as default for the type, or null; the provider is
        /// not searched.
        /// </summary>
        public Layout GetLayout(Type modelType)
        {
            var result = LayoutProvider.BaseLayoutList.FirstOrDefault(x => x.EntityType == modelType && x.IsDefault);
            return result;
        }

        /// <summary>
        /// Like the overload above, but also requires the given LayoutType.
        /// </summary>
        public Layout GetLayout(Type modelType, LayoutTypes layoutType)
        {
            var result = LayoutProvider.BaseLayoutList.FirstOrDefault(x => x.EntityType == modelType && x.IsDefault == true && x.LayoutType == layoutType);
            return result;
        }

        /// <summary>
        /// Matches on ContentType, the project kind such as List, Label or Card, rather than on
        /// LayoutType.
        /// </summary>
        public Layout GetLayout(Type modelType, LayoutProjectType layoutProjectType)
        {
            var result = LayoutProvider.BaseLayoutList.FirstOrDefault(x => x.EntityType == modelType && x.IsDefault == true && x.ContentType == layoutProjectType);
            return result;
        }

        /// <summary>
        /// Content is rewound to the start so the provider reads the whole stream. Streams filled
        /// by CreateTextLayout are left at their end by CopyTo.
        /// </summary>
        public override bool Save(Layout value, bool isNew)
        {
            if (value != null && value.Content != null)
            {
                if (value.Content.Position != 0)
                {
                    value.Content.Position = 0;
                }
            }
            // isNew picks Insert or Update, and the matching Create or Update notice follows only
            // after the provider call returns.
            if (isNew)
            {
                _provider.Insert(value);
                Notify(typeof(Layout), value, NotifyingAction.Create);
            }
            else
            {
                _provider.Update(value);
                Notify(typeof(Layout), value, NotifyingAction.Update);
            }

            // Layouts whose Path starts with this prefix also appear in the main window's
            // user-task printing group, so that group is rebuilt after the save.
            if (value.Path.StartsWith("UserTasksDataSet."))
            {
                Core.ViewModel.MainWindowViewModel.RefreshTasksUserPrintingGroup();
            }

            return true;
        }

        /// <summary>
        /// LastChange is stamped in UTC before the write. If the write throws, the previous value
        /// is restored so the object still matches what is stored, and false is returned without
        /// showing a message.
        /// </summary>
        public bool UpdateLayoutName(Layout value)
        {
            var currentDate = value.LastChange;
            try
            {
                value.LastChange = DateTime.UtcNow;
                _provider.UpdateLayoutName(value);
                Notify(typeof(Layout), value, NotifyingAction.Update);
                return true;
            }
            catch
            {
                value.LastChange = currentDate;
                return false;
            }
        }

        /// <summary>
        /// Makes this layout the default and clears the flag on every other non-internal default in
        /// allLayouts with the same Path and LayoutType. Example: with A and B both default for one
        /// path and type, passing B stores B, notifies B, then sets A.IsDefault to false and stores
        /// A. Each cleared layout is notified before its flag changes.
        /// </summary>
        public bool SetDefaultvalue(Layout layout, ref ObservableCollection<Layout> allLayouts)
        {
            try
            {
                _provider.SetDefaultValue(layout);
                Notify(typeof(Layout), layout, NotifyingAction.Update);
                foreach (var _layout in allLayouts.Where(x => (x.Guid != layout.Guid) && x.Path == layout.Path && x.LayoutType == layout.LayoutType && x.IsDefault == true && x.Internal == false))
                {
                    if (_layout.IsDefault)
                        Notify(typeof(Layout), _layout, NotifyingAction.Update);

                    _layout.IsDefault = false;
                    _provider.SetDefaultValue(_layout);
                }
                return true;
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36202), Language.Translate(36203) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the setters below, this one sends no notice to subscribers.
        /// </summary>
        public bool SetHashTag(Layout layout)
        {
            try
            {
                _provider.SetHashTag(layout);
                return true;
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36202), Language.Translate(36204) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores the layout's inactive state through the provider and notifies subscribers only
        /// when that succeeds.
        /// </summary>
        public bool SetInactive(Layout layout)
        {
            try
            {
                _provider.SetInactive(layout);
                Notify(typeof(Layout), layout, NotifyingAction.Update);
                return true;
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36202), Language.Translate(36204) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as SetInactive: provider call first, then an Update notice, with errors
        /// shown and reported as false.
        /// </summary>
        public bool SetMultipleJobPrinting(Layout layout)
        {
            try
            {
                _provider.SetMultipleJobPrinting(layout);
                Notify(typeof(Layout), layout, NotifyingAction.Update);
                return true;
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36202), Language.Translate(36204) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same order as Save: provider call, Delete notice, then the printing-group refresh for
        /// user-task paths.
        /// </summary>
        public override bool Delete(Layout value)
        {
            _provider.Delete(value);
            Notify(typeof(Layout), value, NotifyingAction.Delete);

            if (value.Path.StartsWith("UserTasksDataSet."))
            {
                Core.ViewModel.MainWindowViewModel.RefreshTasksUserPrintingGroup();
            }

            return true;
        }

        /// <summary>
        /// LoadFullData is ignored here as well.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        /// <summary>
        /// Returns only the layouts stored under the given path; LoadFullData is passed on together
        /// with four fixed true arguments.
        /// </summary>
        public List<Layout> GetAll(string path, bool LoadFullData = false)
        {
            return _provider.GetLayoutsForPath(path, LoadFullData, true, true, true, true);
        }

        /// <summary>
        /// The cast uses as, so a value that is not a Layout arrives as null.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save(value as Layout, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete(value as Layout);
        }

        /// <summary>
        /// Deletes by path only; no notice is sent and the printing group is not refreshed.
        /// </summary>
        public void Delete(string layoutPath)
        {
            _provider.Delete(layoutPath);
        }

        /// <summary>
        /// The provider loads the stored content into the layout and may replace the reference,
        /// hence ref.
        /// </summary>
        public void FillContent(ref Layout value)
        {
            _provider.FillContent(ref value);
        }

        /// <summary>
        /// Decides whether a layout may be opened in the designer. With newButton set and no
        /// layout, it returns true at once.
        /// </summary>
        internal bool ValidateLayout(Layout value, bool newButton = false)
        {
            bool buildLayout = true;
            string message = "";
            if (newButton && value == null)
                return true;


            // Checks run in order and the first match wins. Example: an existing layout that is
            // Closed gets message 36203 even when it is also Internal.
            if (!newButton && value.Closed)
            {
                message = Language.Translate(36203);
                buildLayout = false;
            }
            else if (newButton && value.Closed)
            {
                message = Language.Translate(36204);
                buildLayout = false;
            }
            else if (!newButton && value.Internal)
            {
                message = Language.Translate(36205);
                buildLayout = false;
            }

            if (!buildLayout)
            {
                // With a debugger attached, the warning is still shown but the layout is allowed
                // anyway.
                if (Debugger.IsAttached)
                    buildLayout = true;

                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36206), message);
            }

            // Content is loaded lazily, only for layouts that pass and have none yet.
            if (buildLayout && value.Content == null)
            {
                FillContent(ref value);
            }

            return buildLayout;
        }

        /// <summary>
        /// Provider errors become a warning and a false result; no subscribers are notified.
        /// </summary>
        internal bool DeleteAll(List<Layout> layoutList)
        {
            try
            {
                _provider.DeleteAll(layoutList);
                return true;
            }
            catch (Exception exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36209), Language.Translate(36210) + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Same handling as the list overload, but selects the layouts by path.
        /// </summary>
        internal bool DeleteAll(string path)
        {
            try
            {
                _provider.DeleteAll(path);
                return true;
            }
            catch (Exception exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36209), Language.Translate(36210) + exception.Message);
                return false;
            }
        }


        /// <summary>
        /// Public entry for built-in layouts: marked default, never inactive, with the PathType
        /// enum passed on as its integer value.
        /// </summary>
        public static Layout NewLayout(Guid guid, string name, string filename, Type entityType, LayoutPathType pathType, LayoutProjectType contentType, string resourceFilePath)
        {
            return CreateLayout(guid, name, filename, entityType, (int)pathType, contentType, isDefault: true, resourceFilePath: resourceFilePath);
        }

        /// <summary>
        /// Every layout built here is Internal, so CanDelete refuses it and ValidateLayout rejects
        /// it outside the new-button case.
        /// </summary>
        private static Layout CreateLayout(Guid guid, string name, string filename, Type entityType, int PathType, LayoutProjectType contentType = LayoutProjectType.List, bool? inactive = null, bool isDefault = true, string resourceFilePath = null)
        {
            Layout layout = Layout.NewResourceLayout();
            layout.CreationUser = new RalnoRa.Entities.UserBE() { Name = "RalnoRa" };
            layout.CreationDate = DateTime.Now;
            layout.LastChange = DateTime.Now;
            layout.Internal = true;
            layout.ContentType = contentType;

            if (!inactive.HasValue)
            {
                layout.Inactive = false;
            }
            else
            {
                layout.Inactive = inactive.Value;
            }

            // A given resource path is used as a prefix of the file name; without one the file
            // name stands alone.
            string path = resourceFilePath ?? string.Empty;

            // With a debugger attached and no explicit resource path, layouts are read from the
            // source tree three levels above the working directory. Example: a working directory
            // of C:\src\App\bin\Debug gives C:\src\RalnoRa.Resources\Layouts\<IniFile.Lang>\. If
            // no folder exists for that language, the "pt" folder is used.
            if (Debugger.IsAttached && string.IsNullOrWhiteSpace(resourceFilePath))
            {
                path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.FullName + @"\RalnoRa.Resources\Layouts\" + IniFile.Lang + @"\";
                if (!Directory.Exists(path))
                    path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.FullName + @"\RalnoRa.Resources\Layouts\" + "pt" + @"\";
            }
            layout.Guid = guid;
            layout.Name = name;
            layout.ResourceFilePath = path + filename;
            layout.EntityType = entityType;
            // PathType 0 to 3 picks which layout path the entity type supplies; any other value
            // leaves Path unset.
            if (PathType == 0)
                layout.Path = layout.EntityType.GetLayoutPath();
            else if (PathType == 1)
                layout.Path = layout.EntityType.GetReportsLayoutPath();
            else if (PathType == 2)
                layout.Path = layout.EntityType.GetListingsLayoutPath();
            else if (PathType == 3)
                layout.Path = layout.EntityType.GetOthersLayoutPath();

            layout.IsDefault = isDefault;
            layout.Closed = false;

            // The resource name is the file name up to its last dot, so "Card.v2.crd" gives
            // "Card.v2". A name with no dot makes Substring throw.
            string report = filename.Substring(0, filename.LastIndexOf('.'));
            // The lookup extension comes from contentType, not from the file name. Label uses .lbl
            // with a .lbv preview, Report uses .crd with .crv, and anything else uses .lst with
            // .lsv. So "BusinessAccountLedgerCard.crd" is found only because it is created as
            // LayoutProjectType.Card.
            string typeReport = ".lst";
            string typeReportPreview = ".lsv";
            if (contentType == LayoutProjectType.Label)
            {
                typeReport = ".lbl";
                typeReportPreview = ".lbv";
            }
            else if (contentType == LayoutProjectType.Card)
            {
                typeReport = ".crd";
                typeReportPreview = ".crv";
            }

            // A failed resource load is only written to the console; the layout is still returned,
            // without the content or thumbnail that failed.
            try
            {
                layout.Content = ResourceManager.GetReport(report, typeReport);
                layout.Thumbnail = ResourceManager.GetReportThumbnail(report, typeReportPreview);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return layout;
        }

        /// <summary>
        /// Differs from CreateLayout: it sets LayoutType, defaults to Card and non-default, takes
        /// the extension from ext, always uses a .png thumbnail, and switches to the source-tree
        /// path whenever a debugger is attached.
        /// </summary>
        private static Layout CreateTextLayout(Guid guid, string name, string filename, Type entityType, int PathType, LayoutTypes layoutType, LayoutProjectType contentType = LayoutProjectType.Card, bool isDefault = false, string ext = "xdl", bool? inactive = null)
        {
            Layout layout = Layout.NewResourceLayout();
            layout.CreationUser = new RalnoRa.Entities.UserBE() { Name = "RalnoRa" };
            layout.CreationDate = DateTime.Now;
            layout.LastChange = DateTime.Now;
            layout.Internal = true;
            layout.ContentType = contentType;
            layout.LayoutType = layoutType;

            if (!inactive.HasValue)
            {
                layout.Inactive = false;
            }
            else
            {
                layout.Inactive = inactive.Value;
            }

            string path = "";
            if (Debugger.IsAttached)
            {
                path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.FullName + @"\RalnoRa.Resources\Layouts\" + IniFile.Lang + @"\";
                if (!Directory.Exists(path))
                    path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.Parent.FullName + @"\RalnoRa.Resources\Layouts\" + "pt" + @"\";
            }

            layout.Guid = guid;
            layout.Name = name;
            layout.ResourceFilePath = path + filename;
            layout.EntityType = entityType;
            if (PathType == 0)
                layout.Path = layout.EntityType.GetLayoutPath();
            else if (PathType == 1)
                layout.Path = layout.EntityType.GetReportsLayoutPath();
            else if (PathType == 2)
                layout.Path = layout.EntityType.GetListingsLayoutPath();
            else if (PathType == 3)
                layout.Path = layout.EntityType.GetOthersLayoutPath();

            layout.IsDefault = isDefault;
            layout.Closed = false;

            string report = filename.Substring(0, filename.LastIndexOf('.'));
            string typeReport = "." + ext;

            try
            {
                // Resources are copied into new MemoryStreams, so a null result from
                // ResourceManager leaves an empty stream instead of null. CopyTo leaves each
                // stream positioned at its end.
                layout.Content = new MemoryStream();
                ResourceManager.GetReport(report, typeReport)?.CopyTo(layout.Content);
                layout.Thumbnail = new MemoryStream();
                ResourceManager.GetReportThumbnail(report, ".png")?.CopyTo(layout.Thumbnail);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return layout;
        }

        public string ProviderKey
        {
            get { return _providerKey; }
        }

        /// <summary>
        /// The setter casts to List, so assigning any other IList implementation throws
        /// InvalidCastException.
        /// </summary>
        public IList<ISubscriber> Subscribers
        {
            get { return _subscribers; }
            set { _subscribers = (List<ISubscriber>)value; }
        }

        public IEnumerable<Type> ProvidingTypes
        {
            get { return _providingTypes; }
        }

        /// <summary>
        /// Only subscribers whose SubscribingTypes contain the given type receive the call; the
        /// list is walked in attach order.
        /// </summary>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            foreach (ISubscriber _subscriber in _subscribers)
            {
                if (_subscriber.SubscribingTypes.Contains(notifyingType))
                {
                    _subscriber.Update(notifyingType, entity, action);
                }
            }
        }

        /// <summary>
        /// Duplicates are detected by SubscriberKey, so a second object with the same key is
        /// ignored.
        /// </summary>
        public void Attach(ISubscriber subscriber)
        {
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Remove uses the subscriber's Equals, not SubscriberKey, so only a matching instance is
        /// removed.
        /// </summary>
        public void Detach(ISubscriber subscriber)
        {
            _subscribers.Remove(subscriber);
        }
    }
}
