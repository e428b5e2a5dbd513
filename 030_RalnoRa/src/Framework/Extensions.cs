/*
 * Turns entity types into grid column descriptions by reflection and reads values back through
 * those columns' dotted field paths. GetColumns and GetColumnsDB walk a type's public properties.
 * They recurse into flagged class-typed properties and prefix the child names and captions with
 * the parent's. Cell templates, visibility and widths are decided from property attributes, the
 * current user's preferences and the user's permissions. Extra columns come from the global
 * extra-table and item-attribute dictionaries. GetColumnValue and GetValue follow the same dotted
 * paths to fetch a value, and GetSwiftImportFields builds import field lists from the same type
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using RalnoRa.Entities;
using RalnoRa.Resources;


namespace RalnoRa.Framework
{
    public static partial class Extensions
    {

        /// <summary>
        /// Caption for a property: a DisplayNameLocalized attribute wins as soon as it is met;
        /// otherwise a plain DisplayNameAttribute is used, and failing both the property's own name
        /// is returned.
        /// </summary>
        private static string GetPropertyDisplayName(PropertyInfo prop)
        {
            var attrs = prop.GetCustomAttributes(true);
            DisplayNameAttribute displayAttr = null;
            foreach (var attr in attrs)
            {
                DisplayNameLocalized displayNameAttr = attr as DisplayNameLocalized;
                if (displayNameAttr != null)
                {
                    return displayNameAttr.DisplayName;
                }
                else if (attr is DisplayNameAttribute)
                {
                    // The loop keeps going after a plain DisplayNameAttribute, so a
                    // DisplayNameLocalized met later still takes precedence; with several plain
                    // ones, the last one enumerated is kept, even if its name is empty.
                    displayAttr = (DisplayNameAttribute)attr;
                }
            }

            if (displayAttr != null)
            {
                return displayAttr.DisplayName;
            }

            return prop.Name;
        }

        /// <summary>
        /// The caption of a property known only by its descriptor, with the same precedence as the
        /// PropertyInfo form; when it has no caption attribute, its name, or null when nullIfNone.
        /// </summary>
        public static string GetPropertyDisplayName(this PropertyDescriptor prop, bool nullIfNone)
        {
            DisplayNameLocalized localized = prop.Attributes.OfType<DisplayNameLocalized>().FirstOrDefault();
            if (localized != null)
            {
                return localized.DisplayName;
            }

            // Unlike the PropertyInfo form, a DisplayNameAttribute with a null or empty name is
            // passed over here, and the first non-empty one is used.
            DisplayNameAttribute displayAttr = prop.Attributes.OfType<DisplayNameAttribute>().FirstOrDefault(x => !String.IsNullOrEmpty(x.DisplayName));
            if (displayAttr != null)
            {
                return displayAttr.DisplayName;
            }

            return nullIfNone ? null : prop.Name;
        }

        /// <summary>
        /// A field counts as mapped only when the first entry whose FieldName matches,
        /// case-insensitively and culture-invariantly, has a DataHeader that is not null, empty or
        /// whitespace. No match at all gives false.
        /// </summary>
        public static bool IsMapped(this List<ImportDataField> fields, String fieldName)
        {
            int index = fields.FindIndex(x => x.FieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
            return index >= 0 && (!String.IsNullOrWhiteSpace(fields[index].DataHeader));
        }

        /// <summary>
        /// Full column set of a type: flags None, getAll true and visibleDefault true. With flags
        /// None, the "(bp &amp; flags) == flags" tests in the private GetColumns always pass, so
        /// class properties carrying any browsable flag other than GetChilds are expanded into
        /// child columns.
        /// </summary>
        public static ObservableCollection<Column> GetColumns(this Type t)
        {
            return t.GetColumns(BrowsableFlagTypes.None, true, null, null, true);
        }

        /// <summary>
        /// Returns the Flags of the first BrowsableFlagsAttribute found, inherited ones included,
        /// or None when the property has none. Callers treat None as "not flagged", which blocks
        /// nested expansion and, unless getAll is set, hides top-level columns.
        /// </summary>
        private static BrowsableFlagTypes GetBrowsableFlags(PropertyInfo po)
        {
            Object[] atributos=po.GetCustomAttributes(typeof(BrowsableFlagsAttribute), true);
            foreach (var atr in atributos) 
            {
                BrowsableFlagsAttribute brow= (atr as BrowsableFlagsAttribute);
                BrowsableFlagTypes tb = brow.Flags;
                return tb;
            }
            return BrowsableFlagTypes.None;
        }


        /// <summary>
        /// Looks the column's FieldName up as a direct property of ModelType. A dotted path such as
        /// "Customer.Name" matches no property, and a lookup that throws is swallowed, so both
        /// cases fall back to string as the field type.
        /// </summary>
        public static Type GetColumnFieldType(this Column col, System.Type ModelType)
        {

            try
            {
                PropertyInfo property = ModelType.GetProperty(col.FieldName);
                if (property != null) return property.PropertyType;
            }
            catch (Exception)
            {
                
            }

            return typeof(System.String);
        }


        /// <summary>
        /// Columns filtered by flags, with sensitive-data handling added to every column. Each
        /// column gets a SensitiveDataCellTemplateAttribute built from the type and its field name.
        /// It is either merged into the column's existing template or used as the template when
        /// there is none.
        /// </summary>
        public static ObservableCollection<Column> GetColumns(this Type t, BrowsableFlagTypes flags)
        {
            var returnCol = t.GetColumns(flags, false, null, null);
            foreach(var col in returnCol)
            {
                SensitiveDataCellTemplateAttribute attr = new SensitiveDataCellTemplateAttribute(t, col.FieldName, false);
                if (col.CellTemplateAttribute != null)
                {
                    // Merging keeps the column's own display template (URL, mail, entity link and
                    // so on) and adds the sensitive-data behaviour to it, instead of replacing it.
                    col.CellTemplateAttribute.MergeSensitiveData(attr);
                    
                }
                else
                    col.CellTemplateAttribute = attr;
            }
            return returnCol;
        }

        /// <summary>
        /// The list columns of a type as it declares them (without the sensitive-data templates of
        /// GetColumns(flags)); a list's print and export take their order and widths from its grid.
        /// </summary>
        public static ObservableCollection<Column> GetOriginalColumns(this Type t)
        {
            // With BrowsableWhenNotEmpty as the filter, a class property is expanded only when its
            // flags include that bit. A class property without it becomes a single hidden column
            // holding the whole object.
            return t.GetColumns(BrowsableFlagTypes.BrowsableWhenNotEmpty, false, null, null);
        }

        /// <summary>
        /// Database-oriented counterpart of GetColumns(flags): only writable properties are taken,
        /// and DBField attributes can rename or drop columns.
        /// </summary>
        public static ObservableCollection<Column> GetColumnsDB(this Type t, BrowsableFlagTypes flags)
        {
            return t.GetColumnsDB(flags, false, null, null);
        }

        /// <summary>
        /// Recursive core of column building. prefix and captionPrefix carry the dotted path and
        /// caption of the parent property when called for a nested type. visibleDefault is false
        /// when the parent asked to hide its children. Columns are appended in property order, with
        /// VisibleIndex normally set to the count of columns already collected.
        /// </summary>
        private static ObservableCollection<Column> GetColumns(this Type t, BrowsableFlagTypes flags, bool getAll = false, String prefix = null, String captionPrefix = null, bool visibleDefault = true)
        {
            ObservableCollection<Column> returnCol = new ObservableCollection<Column>();
            PropertyInfo[] properties = t.GetProperties();
            int index = 0; 
            foreach (var p in properties)
            {
                var bp = GetBrowsableFlags(p);

                // Properties whose type implements IList (collections, arrays) are skipped
                // entirely, so they never produce columns.
                Type listInterface = typeof(IList);
                if (p.PropertyType.GetInterface(listInterface.Name) == null)
                {
                    // A class-typed property, other than string and Type, is expanded into its own
                    // properties only when it carries browsable flags, does not include GetChilds,
                    // and includes every bit of the requested flags. Any other property, including
                    // a class property that fails this test, falls to the else branch and becomes
                    // a single column.
                    if (p.PropertyType != typeof(string) && p.PropertyType != typeof(Type) && p.PropertyType.IsClass &&
                        !(bp == BrowsableFlagTypes.None) && !((bp & BrowsableFlagTypes.GetChilds) == BrowsableFlagTypes.GetChilds) && (bp & flags) == flags)
                    {
                        if (CanAddColumn(p))
                        {
                            bool childsVisible = true;
                            // A full AlwaysHideChilds or AlwaysHideChildsAndMap bit set makes
                            // every leaf produced one level down start out invisible, because
                            // visibleDefault is passed into the recursive call.
                            if (((bp & BrowsableFlagTypes.AlwaysHideChilds) == BrowsableFlagTypes.AlwaysHideChilds) || ((bp & BrowsableFlagTypes.AlwaysHideChildsAndMap) == BrowsableFlagTypes.AlwaysHideChildsAndMap)) {
                                childsVisible = false; }

                            // Names and captions nest with dots. For example, property Address of
                            // type Address inside prefix "Customer" gives children such as
                            // "Customer.Address.City", captioned with the display names joined the
                            // same way.
                            var childColumns = p.PropertyType.GetColumns(flags, getAll, String.IsNullOrEmpty(prefix) ? p.Name : prefix + "." + p.Name, String.IsNullOrEmpty(captionPrefix) ? GetPropertyDisplayName(p) : captionPrefix + "." + GetPropertyDisplayName(p), childsVisible);
                            foreach (Column col in childColumns)
                            {
                                // Child indexes from the recursive call are overwritten, so nested
                                // columns take consecutive positions after those already collected
                                // here.
                                col.VisibleIndex = returnCol.Count;
                                returnCol.Add(col);
                            }
                        }
                    }
                    else
                    {
                        if (CanAddColumn(p))
                        {
                            string fieldName = String.IsNullOrEmpty(prefix) ? p.Name : prefix + "." + p.Name;

                            CellTemplateAttribute attr = null;
                            CellTemplateAttribute returnAttr = null;

                            // Default position is the current end of the list; a
                            // ColumnVisibleIndexAttribute below can replace it.
                            int columnVisibleIndex = returnCol.Count;


                            List<CellTemplateAttribute> attributes = p.GetCustomAttributes(typeof(CellTemplateAttribute), false).Cast<CellTemplateAttribute>().ToList();
                            
                            if (attributes.Count > 0)
                            {
                                // A ColumnVisibleIndexAttribute only carries a position. Its
                                // VisibleIndex is read, and it is then removed from the list so
                                // that it cannot be taken as the display template.
                                var columnIndexAttr = attributes.FirstOrDefault(x => x.GetType() == typeof(ColumnVisibleIndexAttribute)) as ColumnVisibleIndexAttribute;

                                if (columnIndexAttr != null)
                                {
                                    columnVisibleIndex = ((ColumnVisibleIndexCellTemplateParameters)columnIndexAttr.Parameters).VisibleIndex;

                                    attributes.RemoveAll(x => x.GetType() == typeof(ColumnVisibleIndexAttribute));
                                }

                                var sensitiveDataAttr = attributes.FirstOrDefault(x => x.GetType() == typeof(SensitiveDataCellTemplateAttribute)) as SensitiveDataCellTemplateAttribute;
                                if (sensitiveDataAttr != null)
                                {

                                    // The sensitive-data attribute is also taken out before
                                    // choosing the display template. It is merged in afterwards,
                                    // so it never takes the place of a real display template.
                                    attributes.RemoveAll(x => x.GetType() == typeof(SensitiveDataCellTemplateAttribute));
                                }



                                // attr keeps the declared template for the checks below, while
                                // returnAttr is what the column will actually get and may be
                                // cleared.
                                attr = returnAttr = attributes.FirstOrDefault();
                                if (attr != null && attr.DataTemplate != null)
                                {
                                    // When the current user's preferences turn off web hyperlinks,
                                    // URL, Facebook and LinkedIn cell templates are dropped; when
                                    // mailto links are off, the mailTo template is dropped. With
                                    // no user or no preferences, templates are kept.
                                    if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowWebHyperLink)
                                    {
                                        if (attr.DataTemplate == "cell_url" || attr.DataTemplate == "cell_facebook" || attr.DataTemplate == "cell_linkedin")
                                        {
                                            returnAttr = null;
                                        }
                                    }
                                    if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowMailToLink)
                                    {
                                        if (attr.DataTemplate == "cell_mailTo")
                                        {
                                            returnAttr = null;
                                        }
                                    }

                                    // For non-admin users, an entity-link template is kept only if
                                    // the user may edit or create in the service resolved from the
                                    // linked entity type. If no service is found, the link stays.
                                    if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.IsAdmin && attr.DataTemplate == "cell_entityLink")
                                    {
                                        if (attr.Parameters != null && attr.Parameters is EntityLinkParameters)
                                        {
                                            var param = ((EntityLinkParameters)attr.Parameters);
                                            if (param.EntityLinkType != null)
                                            {
                                                Type serviceType;
                                                Services.ViewFactoryService.GetServiceFromEntity(param.EntityLinkType, out serviceType);

                                                if (serviceType != null)
                                                {
                                                    // Permission keys are the service type's name plus
                                                    // ".edit" or ".new"; for a service type named
                                                    // OrderService that is "OrderService.edit" or
                                                    // "OrderService.new". Lacking both removes the link
                                                    // template.
                                                    if (!SystemSettings.CurrentUser.CheckActionPermission(serviceType.Name + ".edit") && !SystemSettings.CurrentUser.CheckActionPermission(serviceType.Name + ".new"))
                                                        returnAttr = null;
                                                }
                                            }
                                        }
                                    }
                                }

                                // If the display template was dropped or never existed, the
                                // sensitive-data attribute becomes the column template on its own;
                                // otherwise it is merged into the kept template.
                                if (sensitiveDataAttr != null)
                                {
                                    if (returnAttr == null)
                                        returnAttr = sensitiveDataAttr;
                                    else
                                        returnAttr.MergeSensitiveData(sensitiveDataAttr);
                                }
                            }

                            // A property with [Browsable(false)] produces no column at all;
                            // properties without a BrowsableAttribute are treated as browsable.
                            var browsable = p.GetCustomAttributes(typeof(BrowsableAttribute), false).FirstOrDefault() as BrowsableAttribute;
                            if (browsable == null || browsable.Browsable)
                            {
                                // Visibility starts from visibleDefault and requires every
                                // requested flag bit. For example, requested flags
                                // BrowsableWhenNotEmpty against a property with only GetChilds
                                // gives a hidden column.
                                bool visible = visibleDefault && (bp & flags) == flags;
                                if (visible)
                                {
                                    if (String.IsNullOrEmpty(prefix))
                                    {
                                        // Top-level columns (no prefix) are visible only with
                                        // getAll or a non-None flag set, and never when
                                        // AlwaysHideChildsAndMap is fully set.
                                        visible = (getAll || !(bp == BrowsableFlagTypes.None)) && !((bp & BrowsableFlagTypes.AlwaysHideChildsAndMap) == BrowsableFlagTypes.AlwaysHideChildsAndMap);
                                    }
                                    else
                                    {
                                        // Nested columns stay visible unless the property carries
                                        // the full GetChildsNotMapped bit set.
                                        visible = !((bp & BrowsableFlagTypes.GetChildsNotMapped) == BrowsableFlagTypes.GetChildsNotMapped);
                                    }
                                }
                                Column column = new Column(visible) { FieldName = fieldName, FieldCaption = String.IsNullOrEmpty(captionPrefix) ? GetPropertyDisplayName(p) : captionPrefix + "." + GetPropertyDisplayName(p), PropertyType = p.PropertyType, VisibleIndex = columnVisibleIndex, CellTemplateAttribute = returnAttr };
                                var propCustomSort = p.GetCustomAttributes(typeof(ColumnCustomSort), false).FirstOrDefault() as ColumnCustomSort;
                                if (propCustomSort != null)
                                {
                                    column.CustomSortMode = propCustomSort.CustomSort;
                                }

                                // Width comes from a ColumnWidth attribute, otherwise a fixed 100.
                                ColumnWidth propWidth = (ColumnWidth)p.GetCustomAttributes(typeof(ColumnWidth), false).FirstOrDefault();
                                if (propWidth != null)
                                {
                                    column.Width = propWidth.Width;
                                }
                                else
                                {
                                    column.Width = 100;
                                }

                                // PhoneNumber, EmailAddress, Latitude and Longitude attributes
                                // only set marker flags on the column; their presence is all that
                                // is checked.
                                PhoneNumber propPhoneNumber = (PhoneNumber)p.GetCustomAttributes(typeof(PhoneNumber), false).FirstOrDefault();
                                if (propPhoneNumber != null)
                                {
                                    column.IsPhoneNumber = true;
                                }

                                EmailAddress propEmail = (EmailAddress)p.GetCustomAttributes(typeof(EmailAddress), false).FirstOrDefault();
                                if (propEmail != null)
                                {
                                    column.IsEmail = true;
                                }

                                Latitude propLatitude = (Latitude)p.GetCustomAttributes(typeof(Latitude), false).FirstOrDefault();
                                if (propLatitude != null)
                                {
                                    column.IsLatitude = true;
                                }

                                Longitude propLongitude = (Longitude)p.GetCustomAttributes(typeof(Longitude), false).FirstOrDefault();
                                if (propLongitude != null)
                                {
                                    column.IsLongitude = true;
                                }

                                // A property flagged with GetChilds is built as a column but not
                                // added, so it yields no column of its own here.
                                if (!((bp & BrowsableFlagTypes.GetChilds) == BrowsableFlagTypes.GetChilds))
                                {
                                    returnCol.Add(column);
                                }
                                if (column.Visible)
                                {
                                    index++;
                                }
                            }
                        }
                    }
                }
            }

            Column cl = null;
            // Extendable types get the columns of their configured extra tables, looked up by the
            // type's simple name. Item-attribute holders also get one column per global item
            // attribute.
            if (t.InheritsFrom(typeof(ExtendableObject)))
            {
                if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(t.Name))
                {
                    AppendExtendableObjectColumns(t, returnCol, prefix); 
                }

                if (t.InheritsFrom(typeof(ItemAttributesHolder)) && GlobalVars.GlobalDicItemAttribute.Count > 0)
                {
                    foreach (var attr in GlobalVars.GlobalDicItemAttribute.Values)
                    {
                        cl = new Column(false);
                        // Item attribute columns are named "AttributeId_" plus the attribute id,
                        // prefixed with the parent path when nested. For example, id 7 under
                        // "Product" gives "Product.AttributeId_7". Their captions get no
                        // captionPrefix.
                        cl.FieldName = (prefix != null) ? prefix + ".AttributeId_" + attr.Id : "AttributeId_" + attr.Id;
                        cl.FieldCaption = attr.Name;
                        cl.PropertyType = typeof(string);
                        cl.Width = 100;
                        cl.Visible = true;
                        // Shown now but marked as not visible by default, so a layout reset can
                        // hide them.
                        cl.VisibleDefault = false;
                        cl.VisibleIndex = returnCol.Count;
                        returnCol.Add(cl);
                    }
                }
            }

            return returnCol;
        }


        /// <summary>
        /// Decides whether the current user may see a property's column: every
        /// PermissionKeyAttribute key on the property must pass CheckActionPermission. A property
        /// without such attributes is always allowed.
        /// </summary>
        private static bool CanAddColumn(PropertyInfo p)
        {
            bool result = true;
            // Without a logged-in user no permission checks are made, so every property may
            // produce a column.
            if (SystemSettings.CurrentUser == null)
            {
                return true;
            }
            var attrs = p.GetCustomAttributes(typeof(PermissionKeyAttribute), false).Cast<PermissionKeyAttribute>().ToList();

            if (attrs != null && attrs.Count > 0)
            {
                for (int i = 0; i < attrs.Count; i++)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(attrs[i].Key))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Appends one column per field of each single-registry extra table registered under the
        /// type's simple name. Tables are looked up by their full table name in the extra-fields
        /// dictionary, and columns are numbered after those already in the list.
        /// </summary>
        public static void AppendExtendableObjectColumns(this Type t, ObservableCollection<Column> columns, String prefix = null, bool visible = true)
        {
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(t.Name))
            {
                var extraTable = GlobalVars.GlobalDictionaryExtraTablesByType[t.Name];
                foreach (ExtraFieldsTable extFieldsTable in extraTable.Values)
                {
                    // Tables that allow multiple registries are skipped, since a single column
                    // cannot show several records.
                    if (!extFieldsTable.AllowMultipleRegistries)
                    {
                        if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(extFieldsTable.GetFullTableName()))
                        {
                            foreach (var extraField in GlobalVars.GlobalDictionaryExtraFieldsByTable[extFieldsTable.GetFullTableName()].Values)
                            {
                                Column cl = new Column(false);
                                // Field names are "Table.Field", or "prefix.Table.Field" when
                                // nested. For example, table Extra, field Score and prefix
                                // "Customer" give "Customer.Extra.Score".
                                cl.FieldName = (prefix != null) ? prefix + "." + extFieldsTable.Name + "." + extraField.Name : extFieldsTable.Name + "." + extraField.Name;
                                cl.FieldCaption = extraField.Description;
                                cl.PropertyType = extraField.FieldType;
                                cl.Width = 100;
                                cl.Visible = visible;
                                cl.VisibleDefault = false;
                                cl.VisibleIndex = columns.Count;
                                // Only nested extra-field columns get an
                                // ExtendableObjectCellTemplateAttribute, which receives the
                                // prefix, table, field, field type and owning type. Top-level ones
                                // keep a null template.
                                if (prefix != null)
                                {
                                    cl.CellTemplateAttribute = new ExtendableObjectCellTemplateAttribute(prefix, extFieldsTable.Name, extraField.Name, extraField.FieldType, t);
                                }
                                columns.Add(cl);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same traversal idea as GetColumns, restricted to writable properties and filtered by
        /// DBField. Nested class properties are expanded through GetColumns, not recursively
        /// through this method, and sensitive-data and visible-index attributes are not processed
        /// here.
        /// </summary>
        private static ObservableCollection<Column> GetColumnsDB(this Type t, BrowsableFlagTypes flags, bool getAll = false, String prefix = null, String captionPrefix = null)
        {
            ObservableCollection<Column> returnCol = new ObservableCollection<Column>();
            PropertyInfo[] properties = t.GetProperties();

            foreach (var p in properties)
            {
                if (p.CanWrite)
                {

                    Type listInterface = typeof(IList);
                    if (p.PropertyType.GetInterface(listInterface.Name) == null)
                    {
                        // Here the browsable flags are compared as a whole value. A property
                        // flagged with GetChilds plus other bits is still expanded, while exactly
                        // GetChilds is not.
                        if (p.PropertyType != typeof(string) && p.PropertyType != typeof(Type) && p.PropertyType.IsClass && (GetBrowsableFlags(p) != BrowsableFlagTypes.None) && (GetBrowsableFlags(p) != BrowsableFlagTypes.GetChilds))
                        {

                            //get class child properties
                            var childColumns = p.PropertyType.GetColumns(flags, getAll, String.IsNullOrEmpty(prefix) ? p.Name : prefix + "." + p.Name, String.IsNullOrEmpty(captionPrefix) ? GetPropertyDisplayName(p) : captionPrefix + "." + GetPropertyDisplayName(p));
                            foreach (Column col in childColumns)
                            {
                                // Hides each child only when the parent's flags equal
                                // AlwaysHideChilds exactly; combined flags leave the visibility
                                // from GetColumns untouched.
                                if (GetBrowsableFlags(p) == BrowsableFlagTypes.AlwaysHideChilds)
                                {
                                    col.Visible = false;
                                }
                                // The DBField of the parent property applies to every child
                                // column. A non-empty FieldName replaces each child's name, and
                                // InDB false drops all of them.
                                DBField dbField = (DBField)p.GetCustomAttributes(typeof(DBField), false).FirstOrDefault();
                                if(dbField != null)
                                {
                                    if (!String.IsNullOrEmpty(dbField.FieldName))
                                    {
                                        col.FieldName = dbField.FieldName;
                                    }

                                    if (dbField.InDB )
                                    {
                                        returnCol.Add(col);
                                    }
                                }
                                else
                                {
                                    returnCol.Add(col);
                                }
                                
                            }
                        }
                        else
                        {
                            // Only the first CellTemplateAttribute is considered, and the
                            // hyperlink and mailto preference filters apply. The entity-link
                            // permission check is not made here.
                            var attr = p.GetCustomAttributes(typeof(CellTemplateAttribute), false).FirstOrDefault() as CellTemplateAttribute;
                            CellTemplateAttribute returnAttr = attr;
                            if (attr != null && attr.DataTemplate != null)
                            {
                                if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowWebHyperLink)
                                {
                                    if (attr.DataTemplate == "cell_url" || attr.DataTemplate == "cell_facebook" || attr.DataTemplate == "cell_linkedin")
                                    {
                                        returnAttr = null;
                                    }
                                }
                                if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowMailToLink)
                                {
                                    if (attr.DataTemplate == "cell_mailTo")
                                    {
                                        returnAttr = null;
                                    }
                                }
                            }

                            var browsable = p.GetCustomAttributes(typeof(BrowsableAttribute), false).FirstOrDefault() as BrowsableAttribute;
                            if (browsable == null || browsable.Browsable)
                            {
                                // Column() is used without a visibility argument; visibility is
                                // assigned explicitly a few lines below, and no VisibleIndex is
                                // set.
                                Column column = new Column() { FieldName = String.IsNullOrEmpty(prefix) ? p.Name : prefix + "." + p.Name, FieldCaption = String.IsNullOrEmpty(captionPrefix) ? GetPropertyDisplayName(p) : captionPrefix + "." + GetPropertyDisplayName(p), PropertyType = p.PropertyType, CellTemplateAttribute = returnAttr };
                                var propCustomSort = p.GetCustomAttributes(typeof(ColumnCustomSort), false).FirstOrDefault() as ColumnCustomSort;
                                if (propCustomSort != null)
                                {
                                    column.CustomSortMode = propCustomSort.CustomSort;
                                }

                                ColumnWidth propWidth = (ColumnWidth)p.GetCustomAttributes(typeof(ColumnWidth), false).FirstOrDefault();
                                if (propWidth != null)
                                {
                                    column.Width = propWidth.Width;
                                }
                                else
                                {
                                    column.Width = 100;
                                }

                                // Any shared bit between flags and the property's flags makes the
                                // column visible, where GetColumns demands all bits. With flags
                                // None, only getAll can make it visible.
                                column.Visible = getAll || (flags & GetBrowsableFlags(p)) != BrowsableFlagTypes.None; 

                                DBField dbField = (DBField)p.GetCustomAttributes(typeof(DBField), false).FirstOrDefault();
                                if (dbField != null)
                                {
                                    if (!String.IsNullOrEmpty(dbField.FieldName))
                                    {
                                        column.FieldName = dbField.FieldName;
                                    }

                                    // A DBField renames the column when it has a name and keeps it
                                    // only when InDB is true. Without DBField the column is kept.
                                    // In both cases, properties whose flags equal GetChilds are
                                    // excluded.
                                    if (dbField.InDB && GetBrowsableFlags(p) != BrowsableFlagTypes.GetChilds)
                                    {
                                        returnCol.Add(column);
                                    }
                                }
                                else if (GetBrowsableFlags(p) != BrowsableFlagTypes.GetChilds)
                                {
                                    returnCol.Add(column);
                                }

                                
                            }
                        }
                    }
                }
            }
            return returnCol;
        }

        /// <summary>
        /// Builds a single top-level column for one property, or returns null for list-typed or
        /// [Browsable(false)] properties. No permission or sensitive-data processing is applied,
        /// and the column is created visible.
        /// </summary>
        public static Column GetColumn(this PropertyInfo p)
        {
            Column returnCol = null;
            Type listInterface = typeof(IList);

            if (p.PropertyType.GetInterface(listInterface.Name) == null)
            {
                CellTemplateAttribute attr = null;
                CellTemplateAttribute returnAttr = null;
                // -1 marks "no explicit position" unless a ColumnVisibleIndexAttribute supplies
                // one.
                int columnVisibleIndex = -1;

                    
                List<CellTemplateAttribute> attributes = p.GetCustomAttributes(typeof(CellTemplateAttribute), false).Cast<CellTemplateAttribute>().ToList();

                if (attributes.Count > 0)
                {
                    var columnIndexAttr = attributes.FirstOrDefault(x => x.GetType() == typeof(ColumnVisibleIndexAttribute)) as ColumnVisibleIndexAttribute;

                    if (columnIndexAttr != null)
                    {
                        columnVisibleIndex = ((ColumnVisibleIndexCellTemplateParameters)columnIndexAttr.Parameters).VisibleIndex;

                        attributes.RemoveAll(x => x.GetType() == typeof(ColumnVisibleIndexAttribute));
                    }

                    attr = returnAttr = attributes.FirstOrDefault();
                    

                    if (attr != null && attr.DataTemplate != null)
                    {
                        if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowWebHyperLink)
                        {
                            if (attr.DataTemplate == "cell_url" || attr.DataTemplate == "cell_facebook" || attr.DataTemplate == "cell_linkedin")
                            {
                                returnAttr = null;
                            }
                        }
                        if (SystemSettings.CurrentUser?.Preferences != null && !SystemSettings.CurrentUser.Preferences.ShowMailToLink)
                        {
                            if (attr.DataTemplate == "cell_mailTo")
                            {
                                returnAttr = null;
                            }
                        }

                    }
                }

                var browsable = p.GetCustomAttributes(typeof(BrowsableAttribute), false).FirstOrDefault() as BrowsableAttribute;
                if (browsable == null || browsable.Browsable)
                {
                    returnCol = new Column(true) { FieldName = p.Name, FieldCaption = GetPropertyDisplayName(p), PropertyType = p.PropertyType, VisibleIndex = columnVisibleIndex, CellTemplateAttribute = returnAttr };
                    var propCustomSort = p.GetCustomAttributes(typeof(ColumnCustomSort), false).FirstOrDefault() as ColumnCustomSort;
                    if (propCustomSort != null)
                    {
                        returnCol.CustomSortMode = propCustomSort.CustomSort;
                    }

                    ColumnWidth propWidth = (ColumnWidth)p.GetCustomAttributes(typeof(ColumnWidth), false).FirstOrDefault();
                    if (propWidth != null)
                    {
                        returnCol.Width = propWidth.Width;
                    }
                    else
                    {
                        returnCol.Width = 100;
                    }

                    PhoneNumber propPhoneNumber = (PhoneNumber)p.GetCustomAttributes(typeof(PhoneNumber), false).FirstOrDefault();
                    if (propPhoneNumber != null)
                    {
                        returnCol.IsPhoneNumber = true;
                    }

                    EmailAddress propEmail = (EmailAddress)p.GetCustomAttributes(typeof(EmailAddress), false).FirstOrDefault();
                    if (propEmail != null)
                    {
                        returnCol.IsEmail = true;
                    }

                    Latitude propLatitude = (Latitude)p.GetCustomAttributes(typeof(Latitude), false).FirstOrDefault();
                    if (propLatitude != null)
                    {
                        returnCol.IsLatitude = true;
                    }

                    Longitude propLongitude = (Longitude)p.GetCustomAttributes(typeof(Longitude), false).FirstOrDefault();
                    if (propLongitude != null)
                    {
                        returnCol.IsLongitude = true;
                    }
                }

            }
            return returnCol;
        }

        /// <summary>
        /// Removes the button's command from the CommandBroker by its CommandID.
        /// </summary>
        public static void UnregisterCommand(this MenuButton menuButton)
        {
            CommandBroker.UnregisterCommand(menuButton.CommandID);
        }

        /// <summary>
        /// Removes the button's command only from the given view's registrations in the
        /// CommandBroker.
        /// </summary>
        public static void UnregisterViewCommand(this MenuButton menuButton, string viewId)
        {
            CommandBroker.UnregisterViewCommand(viewId, menuButton.CommandID);
        }


        /// <summary>
        /// Lists the importable fields of a type from its writable TypeDescriptor properties.
        /// Properties marked SwiftImportField are always included, with their IsRequired value.
        /// With allProps, other browsable value-type or string properties are included as optional.
        /// </summary>
        public static List<ImportDataField> GetSwiftImportFields(this Type t, bool allProps = false)
        {
            List<ImportDataField> result = new List<ImportDataField>();
            var properties = TypeDescriptor.GetProperties(t);
            foreach (PropertyDescriptor pr in properties)
            {
                if (!pr.IsReadOnly)
                {
                    ImportDataField field = new ImportDataField();
                    SwiftImportField attr = null;
                    // The attribute and caption are read through reflection on the descriptor's
                    // component type. When no matching PropertyInfo is found, the field has no
                    // SwiftImportField and the caption falls back to the descriptor name.
                    var prInfo = pr.ComponentType.GetProperty(pr.Name);
                    if (prInfo != null)
                    {
                        attr = prInfo.GetCustomAttributes(typeof(SwiftImportField),false).FirstOrDefault() as SwiftImportField;
                    }
                   
                    if (attr != null)
                    {
                        field.FieldName = pr.Name;
                        field.Caption = (prInfo== null ? pr.Name : GetPropertyDisplayName(prInfo) );
                        field.DataType = pr.PropertyType;
                        field.IsRequired = attr.IsRequired;
                        result.Add(field);
                    }
                    else if (allProps && pr.IsBrowsable)
                    {
                        // Class-typed properties other than string are left out, since a single
                        // imported cell cannot fill them.
                        if (pr.PropertyType.IsValueType || pr.PropertyType == typeof(String))
                        {
                            field.FieldName = pr.Name;
                            field.Caption = (prInfo == null ? pr.Name : GetPropertyDisplayName(prInfo));
                            field.DataType = pr.PropertyType;
                            field.IsRequired = false;
                            result.Add(field);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a column's value from an entity by walking FieldName one property at a time from
        /// the entity's runtime type. A null value met along the path ends the walk with null.
        /// </summary>
        public static object GetColumnValue(this Column column, Object entity)
        {
            object valor = null;
            Type t = entity.GetType();
            if (column.FieldName.Contains("."))
            {
                object currentValue = entity;
                Type currentType = entity.GetType();
                PropertyInfo p1 = null;
                // For example, "Customer.Address.City" reads Customer from the entity, Address
                // from that, and then City. A null Customer stops the walk and returns null.
                String[] families = column.FieldName.Split('.');
                for (int i = 0; i < families.Length; i++)
                {
                    if (currentType == null || currentValue == null)
                        break;
                    p1 = currentType.GetProperty(families[i]);
                    if (p1 != null)
                    {
                        currentType = p1.PropertyType;
                        currentValue = p1.GetValue(currentValue, null);
                    }
                    else
                    {
                        currentType = null;
                    }
                }

                valor = (currentValue != null ? currentValue : null);
            }
            else
            {
                // A plain name is read directly; an unknown property name gives null.
                PropertyInfo p = t.GetProperty(column.FieldName);
                if (p != null)
                {
                    object value = p.GetValue(entity, null);
                    valor = (value != null ? value : null);
                }
            }
            return valor;
        }


        /// <summary>
        /// Same path walk as GetColumnValue, but the first step resolves properties on the given
        /// type instead of the entity's runtime type. Properties declared only on a subclass of
        /// type are therefore not found at the first level.
        /// </summary>
        public static object GetValue(this Type type, String path, Object entity)
        {
            object valor = null;
            if (path.Contains("."))
            {
                object currentValue = entity;
                Type currentType = type;
                PropertyInfo p1 = null;
                String[] families = path.Split('.');
                for (int i = 0; i < families.Length; i++)
                {
                    if (currentType == null || currentValue == null)
                        break;
                    p1 = currentType.GetProperty(families[i]);
                    if (p1 != null)
                    {
                        currentType = p1.PropertyType;
                        currentValue = p1.GetValue(currentValue, null);
                    }
                    else
                    {
                        currentType = null;
                    }
                }

                valor = (currentValue != null ? currentValue : null);
            }
            else
            {
                PropertyInfo p = type.GetProperty(path);
                if (p != null)
                {
                    object value = p.GetValue(entity, null);
                    valor = (value != null ? value : null);
                }
            }
            return valor;
        }
    }

}
