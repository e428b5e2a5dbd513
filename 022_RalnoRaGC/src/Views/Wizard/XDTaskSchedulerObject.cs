/*
 * Pairs the task-settings slide object with its slide control for the task scheduler wizard. The
 * object supplies the key, bar item, shared view model and a title that includes the selected
 * task's name. The slide builds a DataRequestItemPanel from the view model's SettingValuesDic in
 * its constructor. The panel is placed on screen only when the slide loads, and its own validation
 * decides whether the wizard may move on.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    public class XDTaskSchedulerSettingsObject : IWizardObject, INotifyPropertyChanged
    {
        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        XDTaskSchedulerViewModel _viewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public XDTaskSchedulerViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// A null bar item yields an empty KeyId; the bar item is stored after the chained
        /// constructor runs.
        /// </summary>
        public XDTaskSchedulerSettingsObject(WizardBarItem barItem, XDTaskSchedulerViewModel viewModel)
            : this(barItem == null ? "" : barItem.KeyId, viewModel)
        {
            this.BarItem = barItem;
        }

        public XDTaskSchedulerSettingsObject(string keyId, XDTaskSchedulerViewModel viewModel)
        {
            this.KeyId = keyId;
            this._viewModel = viewModel;
        }

        public IWizardSlide CreateNew()
        {
            return new XDTaskSchedulerSettingsSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDTaskSchedulerSettingsSlide);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string SlideTitle
        {
            get
            {
                // Needs SelectedTask to be non-null because its TaskName is part of the title.
                return RalnoRa.Utils.Localization.Language.Translate(46175) + " - " + this._viewModel.SelectedTask.TaskName;
            }
        }
    }

    public partial class XDTaskSchedulerSettingsSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Created and filled once per slide instance, so the settings shown reflect
        /// SettingValuesDic as it was at construction.
        /// </summary>
        private DataRequestItemPanel dataRequestItemPanel;

        private XDTaskSchedulerSettingsObject _obj = null;

        public XDTaskSchedulerSettingsSlide(XDTaskSchedulerSettingsObject obj)
        {
            this._obj = obj;

            InitializeComponent();
            dataRequestItemPanel = new DataRequestItemPanel();
            // Rendering happens before the panel is attached to the visual tree; attachment waits
            // for SlideLoaded.
            dataRequestItemPanel.RenderRequestItem(_obj.ViewModel.SettingValuesDic);
        }

        public string KeyId
        {
            get
            {
                return _obj.KeyId;
            }
            set
            {
                // do nothing
            }
        }

        public string NextButtonText { get { return ""; } }

        public object Result { get { return _obj.ViewModel; } }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public XDTaskSchedulerSettingsObject Obj
        {
            get
            {
                return _obj;
            }
        }

        public bool CanNavigateNextSlide()
        {
            // Forward navigation depends entirely on the panel's validation of the rendered
            // request items.
            return dataRequestItemPanel.RequestItemValidation();
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {
            // Assigning the panel here attaches it on each load; it is the same instance every
            // time.
            contentTaskSettings.Content = dataRequestItemPanel;
        }

        public void SlideUnLoaded()
        {

        }
    }
}
