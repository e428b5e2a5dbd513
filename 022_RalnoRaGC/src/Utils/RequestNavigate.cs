/*
 * Gives WPF TextBlocks clickable behaviour through two attached properties. Setting Link wires a
 * click handler that reads the block's Tag. String tags turn the Text into a web, mail, Facebook,
 * LinkedIn or Skype URI for Process.Start. EntityLinkGridData and EntityLinkValueData tags go to
 * EntityLinkComposer, which works out an entity type plus either a key or an entity object and
 * passes them to ShowEntityLink. Setting LinkData instead stores the value in Tag and raises
 * LinkDataClick on click. Both paths share Tag as their only state, and GetPropertyValue reads
 * dotted property paths off grid rows during entity resolution.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Diagnostics;
using System.Net.Mail;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Reflection;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Views;
using System.Data;
using Newtonsoft.Json;

namespace RalnoRa.GC.Utils
{
    public static class RequestNavigate
    {
        /// <summary>
        /// Attached string property whose change callback only wires the click handler. Setting it
        /// to null or empty later returns early and leaves any handler already attached in place.
        /// </summary>
        public static readonly DependencyProperty Link = DependencyProperty.RegisterAttached("Link", typeof(string), typeof(RequestNavigate), new PropertyMetadata
        {
            PropertyChangedCallback = new PropertyChangedCallback(OnTextChanged)
        });

        /// <summary>
        /// Attached property whose value is copied into the TextBlock's Tag. OnClick reads that
        /// same Tag, so on a block with both properties set, the data object's ToString decides
        /// what OnClick does.
        /// </summary>
        public static readonly DependencyProperty LinkData = DependencyProperty.RegisterAttached("LinkData", typeof(object), typeof(RequestNavigate), new PropertyMetadata
        {
            PropertyChangedCallback = new PropertyChangedCallback(OnDataChanged)
        });

        /// <summary>
        /// Plain public delegate field, not an event: assigning with = replaces every handler
        /// already added. OnDocumentClick invokes it with the block's Tag as LinkData.
        /// </summary>
        public static EventHandler<RequestNavigateLinkDataEventArgs> LinkDataClick;

        /// <summary>
        /// The agenda's scheduler view, set by the program that shows it (019).
        /// </summary>
        public static RalnoRa.UI.Views.SchedulerView SchedulerView { get; set; }

        public static string GetLink(DependencyObject d)
        {
            return d.GetValue(Link) as string;
        }
        public static void SetLink(DependencyObject d, string value)
        {
            d.SetValue(Link, value);
        }

        public static object GetLinkData(DependencyObject d)
        {
            return d.GetValue(LinkData);
        }
        public static void SetLinkData(DependencyObject d, object value)
        {
            d.SetValue(LinkData, value);
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string link = string.Empty;
            if (e.NewValue != null)
                link = e.NewValue as string;

            if (string.IsNullOrEmpty(link))
                return;

            TextBlock target = d as TextBlock;
            if (target == null)
                return;

            // Removing before adding keeps exactly one OnClick subscription when the property
            // changes several times. Delegates built from the same static method compare equal,
            // and removing one that was never added does nothing.
            target.MouseLeftButtonDown -= new MouseButtonEventHandler(OnClick);
            target.MouseLeftButtonDown += new MouseButtonEventHandler(OnClick);
        }

        static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object data = e.NewValue;
            if (data == null)
                return;

            TextBlock target = d as TextBlock;
            if (target == null)
                return;

            // Tag is the channel OnDocumentClick reads at click time; the data is not kept
            // anywhere else.
            target.Tag = data;

            // Same remove-then-add pattern as OnTextChanged, so repeated data changes never raise
            // LinkDataClick more than once per click.
            target.MouseLeftButtonDown -= new MouseButtonEventHandler(OnDocumentClick);
            target.MouseLeftButtonDown += new MouseButtonEventHandler(OnDocumentClick);
        }

        /// <summary>
        /// Acts only when both Tag and Text are set. Tag.ToString() is matched against fixed keys:
        /// the five URI kinds, or the full type names of the two entity-link data classes; anything
        /// else does nothing.
        /// </summary>
        static void OnClick(object sender, RoutedEventArgs e) {
            TextBlock target = sender as TextBlock;

            if (target.Tag != null && !string.IsNullOrEmpty(target.Text)) {
                string url = null;
                string tag = target.Tag.ToString();

                switch (tag) {
                    case "Url":
                        url = url_composer(target.Text);
                        break;
                    case "MailTo":
                        url = mailTo_composer(target.Text);
                        break;
                    case "Facebook":
                        url = facebook_composer(target.Text);
                        break;
                    case "LinkedIn":
                        url = linkedin_composer(target.Text);
                        break;
                    case "Skype":
                        url = skype_composer(target.Text);
                        break;
                    case "RalnoRa.GC.Utils.EntityLinkGridData":
                    case "RalnoRa.GC.Utils.EntityLinkValueData":
                        // Entity links open their view inside EntityLinkComposer, so url stays
                        // null for them and they never reach Process.Start below.
                        EntityLinkComposer(target);
                        break;
                    default:
                        break;
                }

                // A composer returns null when it fails, and that case is skipped. Any exception
                // from Process.Start, for example when no program handles the scheme, is
                // swallowed, so the click simply does nothing.
                if ((tag == "Url" || tag == "MailTo" || tag == "Facebook" || tag == "LinkedIn" || tag == "Skype") && url != null) {
                    try {
                        Process.Start(url);
                    }
                    catch {
                    }
                }
            }
        }

        static void OnDocumentClick(object sender, RoutedEventArgs e)
        {
            TextBlock target = sender as TextBlock;

            // Both a Tag value and at least one subscriber are needed; otherwise the click is
            // ignored.
            if (target.Tag != null && LinkDataClick != null)
                LinkDataClick(sender, new RequestNavigateLinkDataEventArgs { LinkData = target.Tag });
        }

        static string url_composer(string url)
        {
            try
            {
                if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    url = "http://" + url;

                return url;
            }
            catch
            {
                return null;
            }
        }

        static string mailTo_composer(string email)
        {
            try
            {
                // The MailAddress instance is built only to validate the text; it throws on a
                // malformed, empty or null address, and that case returns null.
                var testEmail = new MailAddress(email);

                return "mailto:" + email;
            }
            catch
            {
                return null;
            }
        }

        static string facebook_composer(string facebook)
        {
            try
            {
                if (!StringUtils.Contains(facebook, "facebook.com", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (facebook.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        facebook = facebook.Replace("https://", "https://www.facebook.com/");
                    else
                        facebook = facebook.Replace("http://", "https://www.facebook.com/");
                }

                return facebook;
            }
            catch
            {
                return null;
            }
        }

        static string linkedin_composer(string linkedin)
        {
            try
            {
                if (!StringUtils.Contains(linkedin, "linkedin.com", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!StringUtils.Contains(linkedin, "/pub/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (linkedin.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                            linkedin = linkedin.Replace("https://", "https://www.linkedin.com/pub/");
                        else
                            linkedin = linkedin.Replace("http://", "https://www.linkedin.com/pub/");
                    }
                    else
                    {
                        if (linkedin.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                            linkedin = linkedin.Replace("https://", "https://www.linkedin.com/");
                        else
                            linkedin = linkedin.Replace("http://", "https://www.linkedin.com/");
                    }
                }

                return linkedin;
            }
            catch
            {
                return null;
            }
        }

        static string skype_composer(string skype)
        {
            try
            {
                // "jdoe", for example, gives "skype:jdoe?call"; the text is inserted without
                // escaping.
                return string.Format("skype:{0}?call", skype);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fills entityType and then either keyIdValue or entity from the block's Tag. At the end,
        /// a key takes precedence over an entity object, and a missing type stops the method
        /// without opening anything. Exceptions from GetPropertyValue or Guid parsing are not
        /// caught here.
        /// </summary>
        static void EntityLinkComposer(TextBlock text_block)
        {
            Type entityType = null;
            object keyIdValue = null;
            object entity = null;
            bool lockView = false;

            if (text_block.Tag is EntityLinkGridData)
            {
                EntityLinkGridData grid_data = (EntityLinkGridData)text_block.Tag;

                // The grid column's Tag carries an attribute that picks the behaviour: entity
                // link, PIT/RMA link or custom action. A column with any other Tag opens nothing.
                if (((ColumnBase)grid_data.Column).Tag is EntityLinkCellTemplateAttribute)
                {
                    EntityLinkParameters parameters = (EntityLinkParameters)((EntityLinkCellTemplateAttribute)((ColumnBase)grid_data.Column).Tag).Parameters;
                    XConfigDocumentsTypesBE document_type = null;
                    // LockView is passed on only when an entity object is shown; views opened by
                    // key ignore it.
                    lockView = parameters.LockView;

                    Type more_type = parameters.EntityLinkType;
                    // A type named by a row field is consulted only when the attribute sets no
                    // fixed type. Non-string values are ignored, and Type.GetType returns null for
                    // a name it cannot resolve.
                    if (!string.IsNullOrEmpty(parameters.EntityLinkTypeField) && more_type == null)
                    {
                        object type = GetPropertyValue(grid_data.Row, parameters.EntityLinkTypeField);
                        string type_str = type as string;
                        if (type_str != null && !string.IsNullOrEmpty(type_str))
                            more_type = Type.GetType(type.ToString());
                    }

                    if (more_type != null)
                    {
                        if (more_type == typeof(Document))
                        {
                            // For Document, the concrete entity type comes from the document-type
                            // configuration, read here as a KeyId string from a DataRowView column.
                            if (!string.IsNullOrEmpty(parameters.DocumentTypeField) && parameters.DocumentFieldType == DocTypeField.KeyId && grid_data.Row is DataRowView)
                            {
                                DataRowView data_row = (DataRowView)grid_data.Row;
                                // IndexOf returns -1 for a missing column, which leaves
                                // doc_type_value null. A DBNull cell is not null and turns into an
                                // empty string, which normally matches no KeyId.
                                int col_index = data_row.Row.Table.Columns.IndexOf(parameters.DocumentTypeField);
                                string doc_type_value = null;
                                if (col_index >= 0 && data_row.Row[col_index] != null)
                                    doc_type_value = data_row.Row[col_index].ToString();

                                if (doc_type_value != null)
                                    document_type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == doc_type_value);

                                if (document_type != null)
                                {
                                    // The mapping checks in order: InvoiceType "DCP", then "CC",
                                    // then the DocumentType categories. A configuration matching
                                    // none of them leaves entityType null unless a later step sets
                                    // it.
                                    if (document_type.InvoiceType.Equals("DCP"))
                                        entityType = typeof(PointsDiscountDocument);
                                    else if (document_type.InvoiceType.Equals("CC"))
                                        entityType = typeof(ManualCheckingAccount);
                                    else if (document_type.DocumentType == (int)EDocumentType.Sales || document_type.DocumentType == (int)EDocumentType.Delivery || document_type.DocumentType == (int)EDocumentType.Order)
                                        entityType = typeof(ItemTransactionDocument);
                                    else if (document_type.DocumentType == (int)EDocumentType.ReceiptsDocument)
                                        entityType = typeof(ReceiptDocument);
                                }
                            }
                        }
                        else
                            entityType = more_type;
                    }
                    else if (!string.IsNullOrEmpty(parameters.DocumentTypeField))
                    {
                        // Without a row there is nothing to read, so the click ends silently.
                        if (grid_data.Row == null)
                            return;

                        object doc_type = GetPropertyValue(grid_data.Row, parameters.DocumentTypeField);

                        string documentType = null;
                        if(doc_type != null)
                            documentType = doc_type.ToString();

                        if (!string.IsNullOrEmpty(documentType))
                        {
                            switch (parameters.DocumentFieldType)
                            {
                                case DocTypeField.KeyId:
                                    // With KeyId the field holds the configuration KeyId string;
                                    // with Id it holds the numeric Id.
                                    document_type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == documentType);
                                    break;
                                case DocTypeField.Id:
                                    // A non-numeric value fails TryParse and leaves document_type
                                    // null, so no type is resolved from it.
                                    int docTypeId = -1;
                                    if (int.TryParse(documentType, out docTypeId))
                                        document_type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docTypeId);

                                    break;
                                default:
                                    break;
                            }

                            // Same mapping as in the Document branch above; the two must stay
                            // consistent.
                            if (document_type != null)
                            {
                                if (document_type.InvoiceType.Equals("DCP"))
                                    entityType = typeof(PointsDiscountDocument);
                                else if (document_type.InvoiceType.Equals("CC"))
                                    entityType = typeof(ManualCheckingAccount);
                                else if (document_type.DocumentType == (int)EDocumentType.Sales || document_type.DocumentType == (int)EDocumentType.Delivery || document_type.DocumentType == (int)EDocumentType.Order)
                                    entityType = typeof(ItemTransactionDocument);
                                else if (document_type.DocumentType == (int)EDocumentType.ReceiptsDocument)
                                    entityType = typeof(ReceiptDocument);
                            }
                        }
                    }

                    // The key source is chosen in this order: EntityField, then KeyIdField, then
                    // SerieIdField with NumberField, then the Link value. Only the first one
                    // configured is used.
                    if (!string.IsNullOrEmpty(parameters.EntityField))
                    {
                        object entity_object = GetPropertyValue(grid_data.Row, parameters.EntityField);

                        if (entity_object != null)
                        {
                            // An object already of the resolved type is shown as it is. A string
                            // is read as JSON into entityType; a parse failure leaves entity null.
                            // Values of any other type are ignored.
                            if (entityType == entity_object.GetType())
                                entity = entity_object;
                            else if (entity_object is string)
                            {
                                try
                                {
                                    entity = JsonConvert.DeserializeObject(entity_object.ToString(), entityType);
                                }
                                catch { }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(parameters.KeyIdField))
                    {
                        // For these three link types, the key is read only from a DataRowView when
                        // the field type is Guid or Id; in other setups keyIdValue stays null.
                        if (parameters.EntityLinkType == typeof(Document) || parameters.EntityLinkType == typeof(ServiceOrder) 
                            || parameters.EntityLinkType == typeof(ProductionOrder))
                        {
                            if (!string.IsNullOrEmpty(parameters.DocumentTypeField) && grid_data.Row is DataRowView
                                && (parameters.DocumentFieldType == DocTypeField.Guid || parameters.DocumentFieldType == DocTypeField.Id))
                            {
                                DataRow data_row = ((DataRowView)grid_data.Row).Row;
                                int col_index = data_row.Table.Columns.IndexOf(parameters.KeyIdField);
                                string keyIdValue_str = null;
                                if (col_index >= 0 && data_row[col_index] != null)
                                    keyIdValue_str = data_row[col_index].ToString();

                                // entityType here comes from the earlier resolution step. Service
                                // and production orders keep the raw column text as their key.
                                if (entityType == typeof(ServiceOrder) || entityType == typeof(ProductionOrder))
                                {
                                    keyIdValue = keyIdValue_str;
                                }
                                else if (!string.IsNullOrEmpty(keyIdValue_str))
                                {
                                    int keyIdValue_int;
                                    // With Id, a numeric text becomes an int key; with Guid, the
                                    // string is kept unless the switch below converts it.
                                    if (parameters.DocumentFieldType == DocTypeField.Id && int.TryParse(keyIdValue_str, out keyIdValue_int))
                                        keyIdValue = keyIdValue_int;

                                    // The switch compares the DocumentTypeField setting itself
                                    // with class names, and the match overrides entityType. For
                                    // example, "ItemTransactionDocument" with Guid looks up the
                                    // numeric Id for that Guid, and new Guid throws on malformed
                                    // text.
                                    switch (parameters.DocumentTypeField)
                                    {
                                        case nameof(ItemTransactionDocument):
                                            entityType = typeof(ItemTransactionDocument);

                                            if (parameters.DocumentFieldType == DocTypeField.Guid)
                                                keyIdValue = new SalesDocumentProvider().GetId(new Guid(keyIdValue_str));
                                            break;
                                        case nameof(ReceiptDocument):
                                            entityType = typeof(ReceiptDocument);
                                            break;
                                        case nameof(PointsDiscountDocument):
                                            entityType = typeof(PointsDiscountDocument);

                                            if (parameters.DocumentFieldType == DocTypeField.Guid)
                                                keyIdValue = new PointsDiscountDocumentProvider().GetId(new Guid(keyIdValue_str));
                                            break;
                                        case nameof(ManualCheckingAccount):
                                            entityType = typeof(ManualCheckingAccount);

                                            if (parameters.DocumentFieldType == DocTypeField.Guid)
                                                keyIdValue = new ManualCheckingAccountProvider().GetId(new Guid(keyIdValue_str));
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        else
                            keyIdValue = GetPropertyValue(grid_data.Row, parameters.KeyIdField);
                    }
                    else if (!string.IsNullOrEmpty(parameters.SerieIdField) && !string.IsNullOrEmpty(parameters.NumberField))
                    {
                        object series = null;
                        object number = null;
                        bool from_row = false;

                        // KeyId reads series and number from DataRowView columns; other rows, or
                        // other field types, fall back to property paths.
                        if (parameters.DocumentFieldType == DocTypeField.KeyId)
                        {
                            // Only a DataRowView can supply the columns; any other row falls back
                            // to property paths below.
                            DataRowView data_row = grid_data.Row as DataRowView;
                            if (data_row != null)
                            {
                                from_row = true;
                                DataRow row = data_row.Row;
                                int col_index_0 = row.Table.Columns.IndexOf(parameters.SerieIdField);
                                int col_index_1 = row.Table.Columns.IndexOf(parameters.NumberField);
                                // Both columns must exist. If either is missing, series and number
                                // stay null, and because from_row is already true, no
                                // property-path fallback runs.
                                if (col_index_0 >= 0 && row[col_index_0] != null && col_index_1 >= 0 && row[col_index_1] != null)
                                {
                                    series = row[col_index_0];
                                    number = row[col_index_1];
                                }
                            }
                        }

                        if (!from_row)
                        {
                            series = GetPropertyValue(grid_data.Row, parameters.SerieIdField);
                            number = GetPropertyValue(grid_data.Row, parameters.NumberField);
                        }

                        int s = 0;
                        int n = 0;

                        // Both values must parse as int. For example, series "3" and number "120"
                        // with ItemTransactionDocument give GetDocumentGuid(document_type.Id, 3,
                        // 120).
                        if (series != null && number != null && int.TryParse(series.ToString(), out s) && int.TryParse(number.ToString(), out n))
                        {
                            // Document lookups need document_type from the earlier resolution.
                            // Service and production orders are tested against the configured
                            // EntityLinkType, not the resolved entityType.
                            if (entityType.InheritsFrom(typeof(Document)) && document_type != null)
                            {
                                if (entityType == typeof(ItemTransactionDocument))
                                    keyIdValue = new SalesDocumentProvider().GetDocumentGuid(document_type.Id, s, n);
                                else if (entityType == typeof(ReceiptDocument))
                                    keyIdValue = new ReceiptDocumentProvider().GetId(document_type.Id, s, n);
                                else if (entityType == typeof(PointsDiscountDocument))
                                    keyIdValue = new PointsDiscountDocumentProvider().GetId(document_type.Id, s, n);
                                else if (entityType == typeof(ManualCheckingAccount))
                                    keyIdValue = new ManualCheckingAccountProvider().GetId(document_type.Id, s, n);
                            }
                            else if (parameters.EntityLinkType == typeof(ServiceOrder))
                                keyIdValue = new ServiceOrderProvider().GetGuid(s, n);
                            else if (parameters.EntityLinkType == typeof(ProductionOrder))
                                keyIdValue = new ProductionOrderProvider().GetGuid(s, n);
                        }
                    }
                    else
                    {
                        // Fallback when no field is configured: the Link value is converted to the
                        // column's field type, so "42" in an int column becomes 42. If conversion
                        // fails, the raw value is kept.
                        object link = text_block.GetValue(Link);
                        try
                        {
                            keyIdValue = Convert.ChangeType(link, ((ColumnBase)grid_data.Column).FieldType);
                        }
                        catch { keyIdValue = link; }
                    }
                }
                else if (((ColumnBase)grid_data.Column).Tag is PITorRMALinkCellTemplateAttribute)
                {
                    // Here Parameters holds a Type and the grid row itself is the entity; only
                    // Intervention and RMA are handled in this branch.
                    PITorRMALinkCellTemplateAttribute parameters = (PITorRMALinkCellTemplateAttribute)((ColumnBase)grid_data.Column).Tag;
                    entityType = (Type)parameters.Parameters;
                    entity = grid_data.Row;

                    if (entityType == typeof(Entities.Intervention))
                    {
                        Type viewViewModelType;
                        ViewFactory viewFactory = ViewFactoryService.GetServiceFromEntity(entityType, out viewViewModelType);

                        if (viewFactory != null && viewViewModelType != null)
                        {
                            // The view model is built with the constructor arguments false and the
                            // negated extraData flag. It is used only when its Presenter property,
                            // read by reflection, is set.
                            ViewModelBase viewModel = (ViewModelBase)Activator.CreateInstance(viewViewModelType, false, !grid_data.extraData);
                            if (viewModel != null && (PresenterBase)viewViewModelType.GetProperty("Presenter").GetValue(viewModel) != null)
                            {
                                viewModel.BaseSetModel(entity);
                                // A new view is created when both the view model and the user's
                                // preferences allow multiple instances, or when no view with this
                                // ViewId exists; otherwise the existing view is shown with the
                                // entity.
                                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
                                    || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                                {
                                    var newView = viewFactory.CreateOrAppendView(viewModel);
                                    viewFactory.ViewManager.ShowNewView(entity, newView);
                                }
                                else
                                    viewFactory.ViewManager.ShowView(viewModel.ViewId, entity);
                            }
                        }
                    }
                    else if (entityType == typeof(RMA))
                    {
                        // The row is cast to RMA and shown in a modal dialog; ShowDialog blocks
                        // until the dialog closes.
                        new RMADialogView(new RMADialogViewArguments(new Core.ViewModel.RMAViewModel(false, !grid_data.extraData))
                        {
                            RMA = (RMA)entity
                        }).ShowDialog();
                    }
                }
                else if (((ColumnBase)grid_data.Column).Tag is CustomColumnActionCellTemplateAttribute)
                {
                    // The custom action receives the row, and the return stops the method so no
                    // entity view opens afterwards.
                    CustomColumnActionCellTemplateAttribute parameters = (CustomColumnActionCellTemplateAttribute)((ColumnBase)grid_data.Column).Tag;

                    if (parameters.Parameters is Action<object>)
                        (parameters.Parameters as Action<object>)(grid_data.Row);

                    return;
                }
            }
            else if (text_block.Tag is EntityLinkValueData)
            {
                EntityLinkValueData value_data = (EntityLinkValueData)text_block.Tag;
                if (value_data != null)
                {
                    entityType = value_data.EntityType;
                    // A null KeyIdvalue falls back to the block's Link value, which is usually the
                    // text shown in the block.
                    keyIdValue = value_data.KeyIdvalue == null ? text_block.GetValue(Link) : value_data.KeyIdvalue;
                }
            }

            if (entityType == null)
                return;

            if (keyIdValue != null)
            {
                // A barcode is redirected to its item only when the user holds both the edit and
                // new permissions on the item view model and the barcode parses. Otherwise the
                // type stays ItemBarcodeBE with the raw key.
                if (entityType == typeof(ItemBarcodeBE))
                {
                    Type itemViewModelType = typeof(Core.ViewModel.ItemViewModel);
                    if (SystemSettings.CurrentUser.CheckActionPermission(itemViewModelType.Name + ".edit")
                        && SystemSettings.CurrentUser.CheckActionPermission(itemViewModelType.Name + ".new"))
                    {
                        ItemBarcodeBE parsedBarcode = BarcodeGenerator.ParseBarcode(keyIdValue.ToString());

                        if (parsedBarcode != null)
                        {
                            entityType = typeof(ItemBE);
                            keyIdValue = parsedBarcode.ItemKeyId;
                        }
                    }
                }

                if (entityType == typeof(Entity) && FlagSettingsManager.HasFlag(AdvancedFlags.EditEntityInCrm))
                {
                    ViewHelper view_helper = new ViewHelper();

                    // The cast requires a string key. With several CRM records allowed, a known
                    // key opens the CRM view; an unknown one opens the normal entity view.
                    if (GlobalVars.GlobalDictionaryEntities.ContainsKey((string)keyIdValue))
                    {
                        view_helper.ShowView(new CommandParameter(typeof(Core.ViewModel.CrmViewModel)) { ExtraData = GlobalVars.GlobalDictionaryEntities[(string)keyIdValue] });
                        return;
                    }

                    ShowEntityLink(entityType, keyIdValue);
                    return;
                }
                else
                {
                    // Every other key-based link goes through ShowEntityLink with isKeyId left at
                    // true.
                    ShowEntityLink(entityType, keyIdValue);
                    return;
                }
            }
            else if (entity != null)
                ShowEntityLink(entityType, entity, false, lockView);
        }

        /// <summary>
        /// isKeyId defaults to true, so a caller passing an entity object must set it to false, as
        /// EntityLinkComposer does.
        /// </summary>
        public static void ShowEntityLink(Type entityType, object entity, bool isKeyId = true, bool lockView = false)
        {
            new ViewHelper().ShowView(entityType, entity, null, isKeyId, lockView);
        }

        /// <summary>
        /// Walks a dotted path one property at a time. For example, "Customer.Name" reads Customer
        /// from obj and then Name from that value. A null reached partway returns null; a missing
        /// property throws ArgumentException.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyPath)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            if (string.IsNullOrWhiteSpace(propertyPath))
                throw new ArgumentException("property field can not be null or empty", nameof(propertyPath));

            string[] propertyParts = propertyPath.Split('.');

            object parent = obj;
            foreach (var part in propertyParts)
            {
                if (parent == null)
                {
                    return null;
                }

                Type currentType = parent.GetType();
                // The first lookup asks for a property with this name whose type equals the
                // object's own type. If none exists, any public property with the name is taken;
                // that lookup throws AmbiguousMatchException when the name has more than one
                // match.
                PropertyInfo currentProperty = currentType.GetProperty(part, currentType);

                if (currentProperty == null)
                {
                    currentProperty = currentType.GetProperty(part);
                }

                if (currentProperty == null)
                {
                    throw new ArgumentException($"Property '{part}' not found.");
                }

                // Each step's value becomes the object for the next path segment, so the last
                // value read is the result.
                parent = currentProperty.GetValue(parent);
            }

            return parent;
        }
    }
}
