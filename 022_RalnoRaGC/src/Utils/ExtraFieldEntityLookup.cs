/*
 * Edits one extra field that holds the key of another entity. It keeps two dependency properties
 * in step with that key: CurrentEntity, the entity the key resolves to, and EntityDescription, its
 * display text. The DataContext must be an EntityExtraField, whose EntityType picks the lookup
 * presenter from EntityLookupService and supplies the key property. A key is resolved by taking
 * the type's first key property and calling the presenter's generic GetEntity through reflection,
 * converting the value first when its type differs. This runs once on Loaded, on Enter, and
 * whenever EditValue changes; the Apply button and Ctrl+Enter open a search whose pick is written
 * back as EditValue.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public class ExtraFieldEntityLookup : ButtonEdit
    {
        public static DependencyProperty EntityDescriptionProperty = DependencyProperty.Register("EntityDescription",
         typeof(string), typeof(ExtraFieldEntityLookup));

        /// <summary>
        /// Typed as object because the entity type comes from the bound EntityExtraField at run
        /// time.
        /// </summary>
        public static DependencyProperty CurrentEntityProperty = DependencyProperty.Register("CurrentEntity",
          typeof(object), typeof(ExtraFieldEntityLookup));

        public ExtraFieldEntityLookup()
        {
            // The handler resolves a value already present when the control loads, then
            // unsubscribes itself after the first run.
            Loaded += ExtraFieldEntityLookup_Loaded;
        }

        public object CurrentEntity
        {
            get
            {
                return GetValue(CurrentEntityProperty);
            }
            set
            {
                SetValue(CurrentEntityProperty, value);
            }
        }

        public string EntityDescription
        {
            get
            {
                return (string)GetValue(EntityDescriptionProperty);
            }
            set
            {
                SetValue(EntityDescriptionProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AllowDefaultButton = false;

            ButtonInfo b = new ButtonInfo
            {
                Name = "btInfo",
                GlyphKind = GlyphKind.Apply
            };

            // The button opens the search instead of committing the typed text.
            b.Click += SearchEntity;

            Buttons = new ButtonInfoCollection() { b };

            // Attached here so that any change of the value, including one made by SearchEntity,
            // refreshes CurrentEntity and EntityDescription.
            EditValueChanged += ExtraFieldEntityLookup_EditValueChanged;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ctrl+Enter always opens the search and is marked handled, so Enter does nothing
            // else.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                SearchEntity(this, null);
            }
            else if (e.Key == Key.Return)
            {
                // Plain Enter with no value or no text also falls back to the search. On this path
                // e.Handled stays false.
                if (EditValue == null || string.IsNullOrEmpty(this.Text))
                {
                    SearchEntity(this, null);
                }
                else
                {
                    // Otherwise the typed value is treated as a key and resolved directly, with
                    // the same steps as the Loaded handler.
                    EntityExtraField ext = (EntityExtraField)this.DataContext;
                    Framework.PresenterBase presenter = Framework.Services.EntityLookupService.GetService(ext.EntityType);
                    // Only the first key property is used. If the type has no keys, Enter is left
                    // unhandled.
                    List<string> propertyKeys = ext.EntityType.GetKeys(false);
                    if (propertyKeys.Count > 0)
                    {
                        PropertyInfo keyProperty = ext.EntityType.GetProperty(propertyKeys[0]);
                        if (keyProperty != null)
                        {
                            // GetEntity is looked up by name and closed over the key property's
                            // type, for example GetEntity<int> for an int key.
                            MethodInfo getEntity = presenter.GetType().GetMethod("GetEntity").MakeGenericMethod(new[] { keyProperty.PropertyType });
                            // Example: with an int key and EditValue the string "42",
                            // Convert.ChangeType yields 42 before the call. A value that cannot
                            // convert throws; the error is logged and CurrentEntity keeps its
                            // previous value.
                            if (EditValue.GetType() != keyProperty.PropertyType)
                            {
                                try
                                {
                                    CurrentEntity = getEntity.Invoke(presenter, new[] { Convert.ChangeType(EditValue, keyProperty.PropertyType) });
                                }
                                catch (Exception ex)
                                {
                                    RalnoRa.Utils.Log.Write(ex);
                                }
                            }
                            else
                            {
                                CurrentEntity = getEntity.Invoke(presenter, new[] { EditValue });
                            }
                            // Only a found entity consumes the key and moves focus on. When
                            // nothing is found, Enter is left to the default handling.
                            if (CurrentEntity != null)
                            {
                                EntityDescription = (string)ext.EntityType.GetDescription(CurrentEntity);
                                e.Handled = true;
                                Utils.FocusNext();
                            }
                        }
                    }
                }
            }
        }

        void SearchEntity(object sender, RoutedEventArgs e)
        {
            EntityExtraField ext = (EntityExtraField)this.DataContext;
            Framework.PresenterBase presenter = Framework.Services.EntityLookupService.GetService(ext.EntityType);
            // The search starts from the current text. A null result leaves EditValue and focus as
            // they were.
            CurrentEntity = RalnoRa.GC.Core.Utils.Search.FindEntity(presenter, null, this.Text, false, false);
            if (CurrentEntity != null)
            {
                // The first key value becomes EditValue, which fires EditValueChanged and fills in
                // the description.
                object[] keys = ext.EntityType.GetKeysValues(CurrentEntity, true);
                EditValue = keys[0];
                Utils.FocusNext();
            }
        }

        void ExtraFieldEntityLookup_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed first so that this body runs only on the first Loaded.
            Loaded -= ExtraFieldEntityLookup_Loaded;
            if (EditValue != null)
            {
                EntityExtraField ext = (EntityExtraField)this.DataContext;
                Framework.PresenterBase presenter = Framework.Services.EntityLookupService.GetService(ext.EntityType);
                List<string> propertyKeys = ext.EntityType.GetKeys(false);
                if (propertyKeys.Count > 0)
                {
                    PropertyInfo keyProperty = ext.EntityType.GetProperty(propertyKeys[0]);
                    if (keyProperty != null)
                    {
                        MethodInfo getEntity = presenter.GetType().GetMethod("GetEntity").MakeGenericMethod(new[] { keyProperty.PropertyType });
                        // Same conversion rule as on Enter: a value of another type is converted,
                        // and a failed conversion is logged without clearing CurrentEntity.
                        if (EditValue.GetType() != keyProperty.PropertyType)
                        {
                            try
                            {
                                CurrentEntity = getEntity.Invoke(presenter, new[] { Convert.ChangeType(EditValue, keyProperty.PropertyType) });
                            }
                            catch (Exception ex)
                            {
                                RalnoRa.Utils.Log.Write(ex);
                            }
                        }
                        else
                        {
                            CurrentEntity = getEntity.Invoke(presenter, new[] { EditValue });
                        }
                        if (CurrentEntity != null)
                        {
                            EntityDescription = (string)ext.EntityType.GetDescription(CurrentEntity);
                        }
                    }
                }
            }
        }

        void ExtraFieldEntityLookup_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                if (e.NewValue != null)
                {
                    // Null and an empty string both mean no entity, so both clear CurrentEntity
                    // and EntityDescription.
                    if (e.NewValue is string && string.IsNullOrEmpty((string)e.NewValue))
                    {
                        CurrentEntity = null;
                        EntityDescription = null;
                    }
                    else
                    {
                        EntityExtraField ext = (EntityExtraField)this.DataContext;
                        Framework.PresenterBase presenter = Framework.Services.EntityLookupService.GetService(ext.EntityType);
                        List<string> propertyKeys = ext.EntityType.GetKeys(false);
                        if (propertyKeys.Count > 0)
                        {
                            PropertyInfo keyProperty = ext.EntityType.GetProperty(propertyKeys[0]);
                            if (keyProperty != null)
                            {
                                MethodInfo getEntity = presenter.GetType().GetMethod("GetEntity").MakeGenericMethod(new[] { keyProperty.PropertyType });
                                // Unlike the Enter and Loaded paths, a failed conversion here
                                // clears CurrentEntity, and an unresolved key clears
                                // EntityDescription. As a result, a new value that cannot be
                                // resolved shows no description.
                                if (e.NewValue.GetType() != keyProperty.PropertyType)
                                {
                                    try
                                    {
                                        CurrentEntity = getEntity.Invoke(presenter, new[] { Convert.ChangeType(e.NewValue, keyProperty.PropertyType) });
                                    }
                                    catch (Exception ex)
                                    {
                                        RalnoRa.Utils.Log.Write(ex);
                                        CurrentEntity = null;
                                    }
                                }
                                else
                                {
                                    CurrentEntity = getEntity.Invoke(presenter, new[] { e.NewValue });
                                }
                                if (CurrentEntity != null)
                                {
                                    EntityDescription = (string)ext.EntityType.GetDescription(CurrentEntity);
                                }
                                else
                                {
                                    EntityDescription = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    CurrentEntity = null;
                    EntityDescription = null;
                }
            }
        }
    }
}
