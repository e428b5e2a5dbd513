/*
 * A DevExpress popup editor whose popup shows a control type chosen through ContentTemplateType.
 * Setting that type builds a control template for it and binds the content's EditValue,
 * ClosePopupCommand, Command and CommandParameter to the editor. The content can then read and
 * change the editor's value and close the popup. Return opens the popup, and HasValidation can
 * keep it from opening while the value has a validation error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class BarCustomPopupItem : PopupBaseEdit
    {
        public static DependencyProperty HasValidationProperty = DependencyProperty.Register("HasValidation", typeof(bool),typeof(BarCustomPopupItem));
        public static DependencyProperty ContentTemplateTypeProperty = DependencyProperty.Register("ContentTemplateType", typeof(Type), typeof(BarCustomPopupItem), new PropertyMetadata(null, new PropertyChangedCallback((d, e) => {
            if (d != null && d is BarCustomPopupItem && e.NewValue != null && e.NewValue is Type)
            {
                var t = (Type)e.NewValue;
                // Null values and types that do not derive from CustomPopupBaseContent are ignored
                // and leave the current popup template unchanged.
                if (typeof(CustomPopupBaseContent).IsAssignableFrom(t))
                {
                    var bard = (BarCustomPopupItem)d;
                    var fef = new FrameworkElementFactory(t);
                    // EditValue and CommandParameter bind two-way, so values set by the content
                    // flow back into the editor; the close command and Command only flow from
                    // editor to content.
                    fef.SetBinding(CustomPopupBaseContent.EditValueProperty,new Binding("EditValue") { Source = bard, Mode = BindingMode.TwoWay } );                    
                    fef.SetBinding(CustomPopupBaseContent.ClosePopupCommandProperty, new Binding("ClosePopupCommand") { Source = bard, Mode = BindingMode.OneWay });
                    fef.SetBinding(CustomPopupBaseContent.CommandProperty, new Binding("Command") { Source = bard, Mode = BindingMode.OneWay });
                    fef.SetBinding(CustomPopupBaseContent.CommandParameterProperty, new Binding("CommandParameter") { Source = bard, Mode = BindingMode.TwoWay });
                    
                    bard.PopupContentTemplate = new ControlTemplate()
                    {
                        VisualTree = fef
                    };
                }                
            }
        })));

        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(BarCustomPopupItem));
        public static DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(CommandParameter), typeof(BarCustomPopupItem));

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Return opens the popup only when it is closed and is then marked handled; while the
            // popup is open, the key gets the base handling.
            if (e.Key == Key.Return && !IsPopupOpen)
            {
                this.OpenPopupCommand.Execute(null);
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override bool CanShowPopup
        {
            get
            {
                // When HasValidation is false, the popup opens even if the value has a validation
                // error.
                return base.CanShowPopup && (!(bool)GetValue(HasValidationProperty) || !this.HasValidationError);
            }
        }
    }



}
