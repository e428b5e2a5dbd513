using System;
using System.Collections.Generic;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework;

using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;


namespace XRest
{
    /// <summary>
    /// This class corresponds to a visual parameter interface generated for reports.
    /// Class SyvoVanParametersViewUI 
    /// Esta classe corresponde a uma interface visual dos parâmetros gerados para relatórios.
    /// </summary>
    public partial class SyvoVanParametersViewUI : CommonFormUI
    {
        private Boolean _dialogResult { get; set; }

        /// <summary>
        /// This dictionary maps each parameter to the value to restore on cancel or close. Only
        /// entries in it are rolled back.
        /// </summary>
        private Dictionary<ReportParameter, object> paramOriginalValues = new Dictionary<ReportParameter, object>();

        /// <summary>
        /// SyvoVanParametersViewUI 
        /// Constructor for report parameter viewing class    
        /// </summary>
        /// <param name="parent">Receives the parent window</param>
        /// <param name="paramGroup">Receives the parameter system reference - Framework</param>
        public SyvoVanParametersViewUI(Window parent, List<ReportParameterGroup> paramGroup) : base(parent,1024,768, "reportParameters", Language.Translate(43292)) {
            // The controls are built before Initialize, and Run blocks inside the constructor, so
            // the dialog has closed by the time the constructor returns and DialogResult can be
            // read.
            MyBuild(paramGroup);
            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            this.Modal = true;
            this.ShowAll();
            this.Run();
        } //Fim do construtor SyvoVanParametersViewUI	

        /// <summary>
        /// Obtém o dialog result.
        /// </summary>
        /// <returns>Retorna o valor do dialog result</returns>
        public Boolean DialogResult
        {
            get { 
                return _dialogResult; 
            }
        }

        /// <summary>
        /// Fills the form with the groups: each group's caption over its parameters, one row per parameter with its
        /// caption and control, scrolled when they do not fit. The values the parameters have now are kept to be put
        /// back on cancel; rows and groups show and enable as their parameters and groups say, now and when those change.
        /// </summary>
        private void MyBuild(List<ReportParameterGroup> paramGroup)
        {
            VBox groups = new VBox(false, ViewUtils.scaleHeight(10)) { BorderWidth = 6 };
            foreach (ReportParameterGroup group in paramGroup)
            {
                VBox groupBox = new VBox(false, ViewUtils.scaleHeight(4));
                groupBox.PackStart(GetNewLabel(group.Caption, -1, 0f, true, SkinUtilsUI.Font.FontSize.H3), false, false, 0);
                foreach (ReportParameter param in group.Parameters)
                {
                    Gtk.Widget control = param.GetControl(this);
                    if (control == null)
                        continue;
                    paramOriginalValues[param] = param.GetParameterValue();
                    HBox row = new HBox(false, ViewUtils.scale(10));
                    row.PackStart(GetNewLabel(param.Caption, ViewUtils.scale(250)), false, false, 0);
                    row.PackStart(control, false, false, 0);
                    groupBox.PackStart(row, false, false, 0);
                    Follow(row, param.IsVisible, param.IsEnabled && !param.IsReadOnly);
                    param.PropertyChanged += (sender, e) => ReportParameterPropertyChaged(param, row, e);
                }
                groups.PackStart(groupBox, false, false, 0);
                Follow(groupBox, group.IsVisible, group.IsEnabled);
                group.PropertyChanged += (sender, e) => ReportParameterGroupPropertyChaged(group, groupBox, e);
            }
            ScrolledWindow scroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Never, VscrollbarPolicy = PolicyType.Automatic };
            scroll.AddWithViewport(groups);
            Content.PackStart(scroll, true, true, 0);
        }

        /// <summary>Shows the box's children, and the box only when visible, whatever ShowAll does later.</summary>
        private static void Follow(Gtk.Widget box, bool visible, bool sensitive)
        {
            box.ShowAll();
            box.NoShowAll = true;
            box.Visible = visible;
            box.Sensitive = sensitive;
        }

        /// <summary>
        /// Controla o estado de adição do box de parametros ao container de parametros.
        /// </summary>
        /// <param name="paramGroup">Recebe a parametrização do dialogo no formato padrão para xml</param>
        /// <param name="control">Recebe o box com os valores</param>
        /// <param name="e">Recebe os dados do evento</param>
        private void ReportParameterGroupPropertyChaged(ReportParameterGroup paramGroup, Gtk.Widget control, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only visibility and enablement are mirrored on the group's widget. Other property
            // changes are ignored.
            switch (e.PropertyName)
            {
                case "IsVisible":
                    control.Visible = paramGroup.IsVisible;
                    break;
                case "IsEnabled":
                    control.Sensitive = paramGroup.IsEnabled;
                    break;

            }
        }

        /// <summary>
        /// Controla o estado de adição do box de parametros unitários ao container de parametros.
        /// </summary>
        /// <param name="param">Recebe a parametrização do dialogo no formato padrão para xml</param>
        /// <param name="control">Recebe o box com os valores</param>
        /// <param name="e">Recebe os dados do evento</param>
        private void ReportParameterPropertyChaged(ReportParameter param, Gtk.Widget control, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsVisible":
                    control.Visible = param.IsVisible;
                    break;
                case "IsEnabled":
                case "IsReadOnly":
                    // The control is editable only when it is enabled and not read-only, so either
                    // property change recomputes both.
                    control.Sensitive = param.IsEnabled && !param.IsReadOnly;
                    break;
            }
        }

        /// <summary>
        /// FormButtonOK_Clicked 
        /// Método para liberar o butão ok do dialog dos parametros.
        /// </summary>
        /// <param name="button">Recebe o valor button</param>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // The result is set before the dialog is closed. The close goes through the base
            // method directly, so the restore loop in the override below is skipped and the
            // entered values are kept.
            _dialogResult = true; //Liberado
            base.FormButtonExit_Clicked(button);

        } //Fim do método FormButtonOK_Clicked

        /// <summary>
        /// Método de tratamento para o botão de cancelar.
        /// </summary>
        /// <param name="button">Recebe o valor button</param>
        public override void FormButtonExit_Clicked(XDctrButtonWT button) {
            // Each stored value is restored and SelectedChanged is raised again, so dependent
            // parameters recompute from the restored values.
            foreach (var item in this.paramOriginalValues)
            {
                item.Key.SetParameterValue(item.Value, true);
                CommandParameter commandParam = new CommandParameter("SelectedChanged");
                if (item.Key.SelectedChanged.CanExecute(commandParam))
                    item.Key.SelectedChanged.Execute(commandParam);
            }
            base.FormButtonExit_Clicked(button);
        }

    } //Fim da classe SyvoVanParametersViewUI
} //Fim do namespace XRest
