/*
 * Chooses a cell template for grid cells while the GDPR UI flag is on, deciding per cell whether
 * its field is sensitive data. SelectTemplate works out which entity and field to test from the
 * row, the column's FieldName and the column's SensitiveDataXaml attached values, then passes the
 * result to VerifySensitiveCellData. When the field is not sensitive and the column records a
 * replaced GridColumn, that method builds a display-only template from the replaced column's
 * settings; every other path returns null, leaving the grid's default template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// Template para utilização de Controlo caso os dados sejam sensivéis e Não exista a Licença Suficiente que o permite
    /// </summary>
    public class SensitiveDataDummyTemplateSelector : DataTemplateSelector
    {
        #region DataTemplateSelector Members

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only edit-cell data inside a LightweightCellEditor, with a row and a column present,
            // is considered; anything else returns null.
            if(item != null && item is EditGridCellData)
            {
                if(container is LightweightCellEditor)
                {
                    if(RalnoRa.Utils.GlobalVars.GDPR.ShowUIControls)
                    {
                        EditGridCellData cellData = item as EditGridCellData;
                        if(cellData.RowData != null && cellData.RowData.Row != null)
                        {
                            if(cellData.Column != null)
                            {
                                object entity = cellData.RowData.Row;
                                Type entityType = entity.GetType();
                                // The column's attached Type names the entity type whose
                                // sensitivity rules apply, and it may differ from the row's own
                                // type.
                                Type type = (Type)((DependencyObject)cellData.Column).GetValue(SensitiveDataXaml.TypeProperty);
                                String fieldName = cellData.Column.FieldName;

                                LightweightCellEditor editor = container as LightweightCellEditor;
                                if(SensitiveDataManager.TypeHasSensitiveData(type))
                                {
                                    // When the row itself is of that type, the row's property
                                    // named by the column's FieldName is tested.
                                    if(entityType == type)
                                    {
                                        return VerifySensitiveCellData(cellData, editor, SensitiveDataManager.IsPropertySensitiveData(entityType, fieldName, entity, true));
                                    }
                                    else
                                    {
                                        // Otherwise the column's attached Field and EntityValue
                                        // say what to test. An EntityValue of the configured type
                                        // is tested directly, while a string EntityValue is read
                                        // as a property name on the row: an EntityValue of "Owner"
                                        // reads the row's Owner property and tests Field on that
                                        // value.
                                        fieldName = ((DependencyObject)cellData.Column).GetValue(SensitiveDataXaml.FieldProperty).ToString();
                                        entity = ((DependencyObject)cellData.Column).GetValue(SensitiveDataXaml.EntityValueProperty);
                                        if(!String.IsNullOrEmpty(fieldName) && entity != null)
                                        {
                                            if(entity.GetType() == type)
                                            {
                                                return VerifySensitiveCellData(cellData, editor, SensitiveDataManager.IsPropertySensitiveData(type, fieldName, entity, true));
                                            }
                                            else if(entity is String)
                                            {
                                                PropertyInfo propInfo = entityType.GetProperty(entity.ToString());
                                                if(propInfo != null)
                                                {
                                                    return VerifySensitiveCellData(cellData, editor, SensitiveDataManager.IsPropertySensitiveData(type, fieldName, propInfo.GetValue(cellData.RowData.Row, null), true));
                                                }
                                            }
                                        }
                                    }
                                }
                                else if(SensitiveDataManager.TypeHasSensitiveData(entityType))
                                {
                                    // Fallback for when the configured type has no sensitive data:
                                    // the row's own type is tested with the column's FieldName.
                                    return VerifySensitiveCellData(cellData, editor, SensitiveDataManager.IsPropertySensitiveData(entityType, fieldName, entity, true));
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        private DataTemplate VerifySensitiveCellData(EditGridCellData egcd, LightweightCellEditor editor, bool isSensitive)
        {
            if(!isSensitive)
            {
                // A template is built only for non-sensitive values, and only when the column
                // records a replaced GridColumn whose editor settings can be copied.
                object obj = SensitiveDataXaml.GetWhatWasReplaced(egcd.Column);
                if(obj != null && obj is GridColumn)
                {
                    //cria um controlo para representar um controlo que não tenha licença
                    BaseEditSettings settings = ((GridColumn)obj).EditSettings;

                    IBaseEdit editControl = null;
                    // Without settings, a bool cell value picks a check editor and any other value
                    // a text editor.
                    if(settings == null)
                    {
                        if(egcd.Value != null && egcd.Value is bool)
                        {
                            settings = new CheckEditSettings();
                        }
                        else
                        {
                            settings = new TextEditSettings();
                        }
                    }
                    // The editor is created only to compute display text and alignment; it is not
                    // placed in the visual tree.
                    editControl = settings.CreateEditor(EditorOptimizationMode.Disabled);
                    editControl.EditValue = egcd.Value;
                    FrameworkElementFactory templateElement = null;
                    if (editControl is TextEdit)
                    {
                        templateElement = new FrameworkElementFactory(typeof(TextBlock));
                        templateElement.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
                        // The text is set as a fixed value, not a binding, so the cell shows the
                        // display text as it was when the template was selected.
                        templateElement.SetValue(TextBlock.TextProperty, ((TextEdit)editControl).DisplayText);
                    }
                    else if (editControl is CheckEdit)
                    {
                        // A read-only CheckEdit shows bool values. An editor that is neither
                        // TextEdit nor CheckEdit leaves templateElement null, and the method then
                        // returns null.
                        templateElement = new FrameworkElementFactory(typeof(CheckEdit));
                        templateElement.SetValue(BaseEdit.EditValueProperty, egcd.Value);
                        templateElement.SetValue(BaseEdit.IsReadOnlyProperty, true);
                    }

                    if (templateElement != null)
                    {
                        // CheckEdit.HorizontalAlignmentProperty is FrameworkElement's property, so
                        // it applies to the TextBlock as well; the margin is 4 on the left and
                        // right.
                        templateElement.SetValue(CheckEdit.HorizontalAlignmentProperty, editControl.HorizontalContentAlignment);
                        templateElement.SetValue(CheckEdit.VerticalAlignmentProperty, VerticalAlignment.Center);
                        templateElement.SetValue(CheckEdit.MarginProperty, new Thickness(4, 0, 4, 0));

                        return new DataTemplate { VisualTree = templateElement };
                    }
                }
            }
            return null;
        }
    }
}
