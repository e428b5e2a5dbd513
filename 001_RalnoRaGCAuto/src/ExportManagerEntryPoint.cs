/*
 * Plugin entry point for the vehicle-workshop business area. When the configured area is already
 * 1, the constructor registers the vehicle lookup and inserts a report button into the Other
 * Reports split button. It also registers the embedded print layouts and this assembly's reports.
 * Execute activates the module: it checks the current area and the licence, optionally asks for
 * confirmation, and runs ImportDialog. After a successful import it stores area 1, starts the
 * launcher and ends the current process, so the next start takes the constructor's registration
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using DevExpress.Xpf.Core;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Resources;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;
using System.Data.Common;
using RalnoRa.GC.Auto;
using RalnoRa.GC.Auto.Reports;

namespace RalnoRa.GC.Auto
{
    /// <summary>
    /// Class to represent the plugin
    /// </summary>
    public class ExportManagerEntryPoint : GCAddinEntryPoint, RalnoRa.Plugins.IEntryPoint
    {
        /// <summary>
        /// Constructor
        /// Subscribe to the events and register services
        /// </summary>
        public ExportManagerEntryPoint()
        {
            // Nothing is registered unless the area is already 1. The vehicle lookup is registered
            // before any menu lookup, but the layouts and the report assembly are added only when
            // the whole menu chain down to OtherReportsGroup is found.
            if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1)
            {
                Services.EntityLookupService.Register<RalnoRa.Entities.Vehicle>(new VehicleLookup());
                // Each find below can return null. The nested checks make a missing group or
                // button silently skip the rest of the setup instead of throwing.
                MenuGroups mainMenu = MainWindowViewModel.GetMainMenuDelegate();
                if (mainMenu != null)
                {
                    MenuGroup reportsMenu = mainMenu.FindGroup("ReportsMenu");
                    if (reportsMenu != null)
                    {
                        MenuGroup reportsGroup = reportsMenu.FindGroup("ReportsGroup");
                        if (reportsGroup != null)
                        {
                            SplitMenuButton otherReports_Button = (SplitMenuButton)reportsGroup.FindButtonByKey("OtherReportsGroup");
                            if (otherReports_Button != null)
                            {
                                // Inserted at index 0 so the button comes first. The report type
                                // goes into the viewModelType argument, which RibbonManager stores
                                // in CommandParameter.Parameter1, and ShowReportView reads it back
                                // from there when the button runs.
                                otherReports_Button.Items.Insert(0, Utils.RibbonManager.CreateMenuButton("XDAutoDetailSalesReport", "Análise de Consumos por Documento/Viatura", "XDAutoDetailSalesReport", "16x16/report_open.png", "32x32/report_open.png", typeof(XDAutoDetailSalesReport), ShowReportView));
                                AppendAutoLayouts();
                                // Loads this assembly by name so the report manager can discover
                                // its report classes, such as XDAutoDetailSalesReport.
                                RalnoRa.GC.Reports.Utils.ReportManager.AddReportAssembly(Assembly.Load("RalnoRa.GC.Auto"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Param.Parameter1 carries the Type that was attached when the menu button was built. The
        /// method opens or focuses a report view for that type.
        /// </summary>
        private void ShowReportView(CommandParameter Param)
        {
            try
            {
                //verificar se foi passado algum ViewModel associado
                if (Param.Parameter1 == null)
                {
                    MessageDispatcher.Show(Language.Translate(32287));
                    return;
                }
                //verificar se é um relatorio
                if (Param.Parameter1.BaseType == typeof(RalnoRa.GC.Reports.Model.ReportBase))
                {
                    // This branch is reached only when Parameter1's direct base type is
                    // ReportBase. A type that derives from it through an intermediate class goes
                    // to the else branch instead.
                    ViewFactory vfac = Services.ViewFactoryService.GetService<RalnoRa.GC.Core.ViewModel.ReportViewModel>();
                    if (vfac != null)
                    {
                        RalnoRa.GC.Core.ViewModel.ReportViewModel model = null;

                        model = new RalnoRa.GC.Core.ViewModel.ReportViewModel(Param.Parameter1);

                        // Because && binds tighter than ||, a new view is created when both the
                        // model and the user's preferences allow multiple instances, or when no
                        // view with this ViewId exists yet. For example, with
                        // AllowMultipleInstances true, the preference false and an existing view,
                        // the existing view is shown instead.
                        if (model.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews ||
                            !vfac.ViewManager.ViewExists(model.ViewId))
                        {
                            IView view = vfac.CreateOrAppendView(model);
                            view.Show();
                        }
                        else
                        {
                            vfac.ViewManager.ShowView(model.ViewId);
                        }
                    }
                }
                else
                {
                    Console.WriteLine();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and then shown to the user with the exception message
                // appended.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(Language.Translate(32284), Language.Translate(32758) + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Registers six built-in layouts under fixed GUIDs. Five are for SalesDocument and use
        /// PathType 0, the entity layout path. The consumption report uses PathType 1, the reports
        /// layout path.
        /// </summary>
        private void AppendAutoLayouts()
        {
            var l = new List<Layout>();
            l.Add(CreateLayout(new Guid("28db2cb2-8967-4a7c-9875-93a095222773"), "Reparação de Viatura", "Auto_Repair.lst", typeof(RalnoRa.Entities.SalesDocument), 0, LayoutProjectType.List));
            l.Add(CreateLayout(new Guid("3fbdda4d-f0e1-40f7-98af-e6fe759a5fde"), "Auto Recepção Folha de Serviço", "Auto_Reception.lst", typeof(RalnoRa.Entities.SalesDocument), 0, LayoutProjectType.List));
            l.Add(CreateLayout(new Guid("887ef5ac-c172-4325-a050-398b5db659a6"), "Cedência de Viatura de Cortesia", "Auto_CourtesyVehicle.crd", typeof(RalnoRa.Entities.SalesDocument), 0, LayoutProjectType.Card));
            l.Add(CreateLayout(new Guid("9e5c8ea0-7c25-4537-9f4c-47ec610f3279"), "Receção de Viatura", "Auto_VehicleReception.lst", typeof(RalnoRa.Entities.SalesDocument), 0, LayoutProjectType.List));
            l.Add(CreateLayout(new Guid("a6509305-11db-414e-9a43-044c61fc4402"), "Fatura - Oficinas", "SalesDocument_Auto.lst", typeof(RalnoRa.Entities.SalesDocument), 0, LayoutProjectType.List));
            l.Add(CreateLayout(new Guid("AC8CC4BA-BA41-428C-AD65-29C098703394"), "Análise de Consumos por Documento", "XDAutoDetailSalesReport.lst", typeof(XDAutoDetailSalesReport), 1, LayoutProjectType.List));
            LayoutProvider.AddCustomLayoutsToResources(l);
        }

        /// <summary>
        /// Builds an internal default layout whose content and thumbnail come from embedded
        /// resources. Outside a debugger, p stays empty, so ResourceFilePath is just the file name.
        /// Under a debugger, it points to a Layouts folder four directory levels above the current
        /// directory, in the current language's subfolder, falling back to PT when that subfolder
        /// is missing.
        /// </summary>
        private RalnoRa.Utils.Printing.Layout CreateLayout(Guid guid, string name, string filename, Type entityType, int PathType, LayoutProjectType contentType = LayoutProjectType.List)
        {
            RalnoRa.Utils.Printing.Layout layout = RalnoRa.Utils.Printing.Layout.NewResourceLayout();
            layout.CreationUser = new RalnoRa.Entities.UserBE() { Name = "RalnoRa" };
            layout.CreationDate = DateTime.Now;
            layout.LastChange = DateTime.Now;
            layout.Internal = true;
            layout.ContentType = contentType;
            string p = "";
            if (System.Diagnostics.Debugger.IsAttached)
            {
                p = System.IO.Directory.GetParent(System.IO.Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName + @"\ExportManager\GCExportManager\Layouts\" + RalnoRa.Utils.IniFile.Lang + @"\";
                if (!Directory.Exists(p))
                {
                    p = System.IO.Directory.GetParent(System.IO.Directory.GetCurrentDirectory()).Parent.Parent.Parent.FullName + @"\ExportManager\GCExportManager\Layouts\PT\";

                }
            }
            layout.Guid = guid;
            layout.Name = name;
            layout.ResourceFilePath = p + filename;
            layout.EntityType = entityType;
            // PathType 0 to 3 picks the entity, reports, listings or others layout path. Any other
            // value leaves Path unset.
            if (PathType == 0)
            {
                layout.Path = layout.EntityType.GetLayoutPath();
            }
            else if (PathType == 1)
            {
                layout.Path = layout.EntityType.GetReportsLayoutPath();
            }
            else if (PathType == 2)
            {
                layout.Path = layout.EntityType.GetListingsLayoutPath();
            }
            else if (PathType == 3)
            {
                layout.Path = layout.EntityType.GetOthersLayoutPath();
            }
            layout.IsDefault = true;
            layout.Closed = false;
            // Strips the last extension, so "Auto_Repair.lst" becomes "Auto_Repair". This runs
            // outside the try block, so a file name without a '.' makes Substring throw.
            string basefilename = filename.Substring(0, filename.LastIndexOf('.'));
            // The resource extension follows contentType, not the given file name. List uses
            // .lst/.lsv, Label uses .lbl/.lbv, and Card uses .crd/.crv. So
            // "Auto_CourtesyVehicle.crd" as a Card is loaded from
            // "Layouts.<LANG>.Auto_CourtesyVehicle.crd", with its thumbnail from ".crv".
            string fileExt = ".lst";
            string fileExtThumb = ".lsv";
            if (contentType == LayoutProjectType.Label)
            {
                fileExt = ".lbl";
                fileExtThumb = ".lbv";
            }
            else if (contentType == LayoutProjectType.Card)
            {
                fileExt = ".crd";
                fileExtThumb = ".crv";
            }
            try
            {
                // Looks for the resource in the upper-cased current language first and falls back
                // to PT. If neither exists, Content or Thumbnail stays null. Exceptions are only
                // printed, and the layout is still returned.
                var l = GetStream("Layouts." + RalnoRa.Utils.IniFile.Lang.ToUpper() + "." + basefilename + fileExt);
                if (l == null)
                    layout.Content = GetStream("Layouts." + "PT" + "." + basefilename + fileExt);
                else layout.Content = l;
                var th = GetStream("Layouts." + RalnoRa.Utils.IniFile.Lang.ToUpper() + "." + basefilename + fileExtThumb);
                if (th == null)
                    layout.Thumbnail = GetStream("Layouts." + "PT" + "." + basefilename + fileExtThumb);
                else layout.Thumbnail = th;
            }
            catch (Exception r)
            {
                Console.WriteLine(r);
            }
            return layout;
        }
        /// <summary>
        /// GetManifestResourceStream returns null when no resource has that name, which is what
        /// lets CreateLayout fall back to the PT resources.
        /// </summary>
        private Stream GetStream(string name)
        {
            var currAssm = Assembly.GetExecutingAssembly();
            // The resource name is prefixed with the assembly name, e.g.
            // "RalnoRa.GC.Auto.Layouts.PT.Auto_Repair.lst".
            return (Assembly.GetExecutingAssembly()).GetManifestResourceStream(currAssm.GetName().Name + "." + name);
        }

        #region IEntryPoint interface implementation

        /// <summary>
        /// Gets or sets the icon path of this entry point (16 x 16 pixels)
        /// </summary>
        public override Uri Icon16
        {
            // The getter always returns this fixed URI. A value passed to the setter goes to the
            // base property but is not read back here.
            get { return new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/car.png"); }
            set { base.Icon16 = value; }
        }

        /// <summary>
        /// Gets the icon path of this entry point (32 x 32 pixels)
        /// </summary>
        public override Uri Icon32 { get; set; } = new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/car.png");

        /// <summary>
        /// Gets the title of this entry point
        /// </summary>
        public override string Title
        {
            get { return "Ativar RENRELOR Auto"; }
        }

        /// <summary>
        /// Gets the id of this entry point
        /// </summary>
        public override string Id
        {
            get { return "RalnoRa.GC.Auto"; }
        }

        /// <summary>
        /// A null parameter means the confirmation is shown, and an Action of "silent" suppresses
        /// it. Three cases follow: the module is already active, the licence allows the auto-repair
        /// area, or neither.
        /// </summary>
        public void Execute(RalnoRa.Framework.CommandParameter param)
        {
            bool ShowConfirmationMessage = true;
            if (param != null)
            {
                ShowConfirmationMessage = param.Action != "silent";
            }
            //Check se já esta ativa
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1)
            {
                // When the module is already active, the import can be re-run only under a
                // debugger, and No is the default answer. Otherwise the user is just told the
                // module is active.
                if (Debugger.IsAttached)
                {
                    MessageResult result = MessageDispatcher.Show("O módulo já se encontra ativo, contudo foi detetado modo de depuração. Ativar novamente o módulo?", "Aviso", MessageButton.YesNo, MessageImage.Warning, MessageResult.No);
                    if (result == MessageResult.Yes)
                    {
                        ExecuteImport();
                    }
                }
                else
                {
                    MessageDispatcher.Show("O módulo já se encontra ativo");
                }
            }
            else if (MainWindowViewModel.IsXDProgramLineValid(BusinessArea.AutoRepair))
            {
                // Preset to Yes so that in silent mode the import starts without asking.
                MessageResult result = MessageResult.Yes;
                if (ShowConfirmationMessage)
                    result = MessageDispatcher.Show("Ao ativar este módulo serão aplicadas definições para a área de negócio RENRELOR AUTO OFICINAS. Confirma ativação?", "Aviso", MessageButton.YesNo, MessageImage.Warning, MessageResult.No);
                if (result == MessageResult.Yes)
                {
                    ExecuteImport();
                }
            }
            else
            {
                MessageDispatcher.Show("A sua licença não permite a utilização desta área de negócio.\nPara mais informações contacte o seu parceiro distribuidor RENRELOR", "Informação de licenciamento", MessageButton.OK, MessageImage.Warning);
            }
        }

        /// <summary>
        /// Continues only when the dialog returns true, which ImportDialog does only after a
        /// successful import. Area 1 is saved before the restart so the new process sees it and the
        /// constructor registers everything. A failure to start the launcher is swallowed, and the
        /// current process is still ended.
        /// </summary>
        private void ExecuteImport()
        {
            ImportDialog dialog = new ImportDialog();
            if (dialog.ShowDialog() == true)
            {
                //atualizar l-config
                RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea = 1;
                XConfigProvider xConfigProvider = new XConfigProvider();
                xConfigProvider.Save(RalnoRa.Utils.GlobalVars.GlobalXConfigBE, false);

                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = "RalnoRa.GC.Launcher.exe";
                    // Arguments are passed only for non-default file names. For example, an
                    // IniFile of "other.ini" adds " /IniFile=other.ini".
                    if (RalnoRa.Utils.Constant.IniFile != "xd.ini")
                        psi.Arguments += " /IniFile=" + RalnoRa.Utils.Constant.IniFile;
                    if (RalnoRa.Utils.Constant.LicFile != "xd.lic")
                        psi.Arguments += " /LicFile=" + RalnoRa.Utils.Constant.LicFile;
                    Process.Start(psi);
                }
                catch { }

                RalnoRa.Utils.GlobalVars.GlobalHideShutdownConfirmation = true;
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Has an empty body, so this plugin registers no views through the view manager.
        /// </summary>
        public override void RegisterViews(RalnoRa.Framework.IViewManager manage)
        {

        }

        /// <summary>
        /// Class implements IEntryPoint and only returns itself
        /// </summary>
        /// <returns></returns>
        public RalnoRa.Framework.GCAddinEntryPoint GetEntryPoint()
        {
            // The entry point and the plugin are the same object.
            return this;
        }

        #endregion

        /// <summary>
        /// ExecuteCommand
        /// </summary>
        public override DelegateCommand<RalnoRa.Framework.CommandParameter> ExecuteCommand
        {
            // Each read builds a new command named "Execute" that is bound to Execute.
            get
            {
                return new RalnoRa.Framework.DelegateCommand<CommandParameter>("Execute", Execute);
            }
            set
            {
                base.ExecuteCommand = value;
            }
        }
    }
}
