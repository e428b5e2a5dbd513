/*
 * Holds one user's interface preferences as a mutable set of flags, numbers and strings, each
 * backed by a private field whose initializer gives the default that a new instance starts with.
 * Every property reads and writes its field directly except AllowMultipleViews, whose getter also
 * checks the global XDSpa flag. Clone gives a copy that callers can edit without changing the
 * original.
 */
using System;

namespace RalnoRa.Entities
{
    public partial class Preferences
    {
        /// <summary>
        /// Fields without an initializer start at the type default: false for the bools here, 0 for
        /// the ints, null for the strings and Guid.Empty for the dashboard Guid.
        /// </summary>
        private bool _showWebHyperLink;

        private bool _showMailToLink;

        private int _mapProvider;

        /// <summary>
        /// A fresh Preferences starts with menu collapsing, documents-by-nature grouping and the
        /// three confirmation prompts switched on, because these fields are initialised to true.
        /// </summary>
        private bool _canColapseMenu = true;

        private bool _showDocumentsByNature = true;

        private bool _askDeleteConfirmation = true;

        private bool _askUpdateConfirmation = true;

        private bool _askConfirmationWhenIsDirty = true;

        /// <summary>
        /// Holds whatever the setter was given; the value callers actually see is filtered by the
        /// AllowMultipleViews getter.
        /// </summary>
        private bool _allowMultipleViews = false;

        private bool _animateCharts = true;

        private string _UserTheme;

        /// <summary>
        /// Zero by default, and the setter stores any int, negatives included, as given.
        /// </summary>
        private int _timeNotifications = 0;

        private bool _checkCovenantAgreementsAtStartUp;

        private bool _showExtraFieldsPanels;

        private bool _showSchedulerResourceImage = true;

        private string _editModeColorBackground;

        /// <summary>
        /// Kept as text rather than a bool, so callers have to read the string themselves; the
        /// default is the literal "true", and the setter stores any string, null included.
        /// </summary>
        private string _welcomePanel = "true";

        private bool _showEntityViewDirectly;

        private bool _doNotFormatCurrencyValues = false;

        private bool _showSearchPanelInReports = true;

        private bool _showInfoMessages = true;

        private bool _showPopupPOSMode = true;

        private bool _allowEntityExtraTabs;

        /// <summary>
        /// Set to DashboardOption.System explicitly instead of being left to the field's default.
        /// </summary>
        private RalnoRa.Utils.DashboardOption _dashboardOption = RalnoRa.Utils.DashboardOption.System;

        private bool _showEntityReportMenu = true;

        /// <summary>
        /// Stays Guid.Empty until a dashboard is assigned through DefaultDynamicDashboard.
        /// </summary>
        private System.Guid _defaultDynamicDashboard;

        private bool _lockViewPanels;

        public Preferences()
        {
        }

        /// <summary>
        /// Null until assigned; values pass through unchanged, so null or an empty string are
        /// stored as they are.
        /// </summary>
        public string UserTheme
        {
            get
            {
                return this._UserTheme;
            }
            set
            {
                this._UserTheme = value;
            }
        }

        public bool AllowMultipleViews
        {
            get
            {
                // When GlobalVars.XDSpa is true the getter reports false whatever was stored, but
                // the setter still records the value. Example: set to true while XDSpa is true, it
                // reads false; once XDSpa turns false, the same instance reads true again without
                // another set.
                return !RalnoRa.Utils.GlobalVars.XDSpa ? this._allowMultipleViews : false;
            }
            set
            {
                this._allowMultipleViews = value;
            }
        }

        /// <summary>
        /// A plain integer with no validation; a new instance reports 0.
        /// </summary>
        public int MapProvider
        {
            get
            {
                return this._mapProvider;
            }
            set
            {
                this._mapProvider = value;
            }
        }

        public bool AskUpdateConfirmation
        {
            get
            {
                return this._askUpdateConfirmation;
            }
            set
            {
                this._askUpdateConfirmation = value;
            }
        }

        public bool AskDeleteConfirmation
        {
            get
            {
                return this._askDeleteConfirmation;
            }
            set
            {
                this._askDeleteConfirmation = value;
            }
        }

        /// <summary>
        /// Defaults to true like the update and delete confirmation flags, so all three prompts are
        /// on in a fresh instance.
        /// </summary>
        public bool AskConfirmationWhenIsDirty
        {
            get
            {
                return this._askConfirmationWhenIsDirty;
            }
            set
            {
                this._askConfirmationWhenIsDirty = value;
            }
        }

        public bool CanColapseMenu
        {
            get
            {
                return this._canColapseMenu;
            }
            set
            {
                this._canColapseMenu = value;
            }
        }

        public bool ShowDocumentsByNature
        {
            get
            {
                return this._showDocumentsByNature;
            }
            set
            {
                this._showDocumentsByNature = value;
            }
        }

        public bool ShowWebHyperLink
        {
            get
            {
                return this._showWebHyperLink;
            }
            set
            {
                this._showWebHyperLink = value;
            }
        }

        public bool ShowMailToLink
        {
            get
            {
                return this._showMailToLink;
            }
            set
            {
                this._showMailToLink = value;
            }
        }

        public bool CheckCovenantAgreementsAtStartUp
        {
            get
            {
                return this._checkCovenantAgreementsAtStartUp;
            }
            set
            {
                this._checkCovenantAgreementsAtStartUp = value;
            }
        }

        public bool AnimateCharts
        {
            get
            {
                return this._animateCharts;
            }
            set
            {
                this._animateCharts = value;
            }
        }

        public int TimeNotifications
        {
            get
            {
                return this._timeNotifications;
            }
            set
            {
                this._timeNotifications = value;
            }
        }

        public bool ShowExtraFieldsPanels
        {
            get
            {
                return this._showExtraFieldsPanels;
            }
            set
            {
                this._showExtraFieldsPanels = value;
            }
        }

        public bool ShowSchedulerResourceImage
        {
            get
            {
                return this._showSchedulerResourceImage;
            }
            set
            {
                this._showSchedulerResourceImage = value;
            }
        }

        /// <summary>
        /// Null by default; the string is stored without any format check.
        /// </summary>
        public string EditModeColorBackground
        {
            get
            {
                return this._editModeColorBackground;
            }
            set
            {
                this._editModeColorBackground = value;
            }
        }

        /// <summary>
        /// Returns the stored string unchanged; nothing here parses it to a bool.
        /// </summary>
        public string WelcomePanel
        {
            get
            {
                return this._welcomePanel;
            }
            set
            {
                this._welcomePanel = value;
            }
        }

        public bool ShowEntityViewDirectly
        {
            get
            {
                return this._showEntityViewDirectly;
            }
            set
            {
                this._showEntityViewDirectly = value;
            }
        }

        /// <summary>
        /// One of the two fields explicitly initialised to false, the other being the field behind
        /// AllowMultipleViews.
        /// </summary>
        public bool DoNotFormatCurrencyValues
        {
            get
            {
                return this._doNotFormatCurrencyValues;
            }
            set
            {
                this._doNotFormatCurrencyValues = value;
            }
        }

        public bool ShowSearchPanelInReports
        {
            get
            {
                return this._showSearchPanelInReports;
            }
            set
            {
                this._showSearchPanelInReports = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the toast info messages.
        /// </summary>
        /// <value><c>true</c> if show info messages; otherwise, <c>false</c>.</value>
        public bool ShowInfoMessages
        {
            get
            {
                return this._showInfoMessages;
            }

            set
            {
                this._showInfoMessages = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show a popup after the POS completes a order.
        /// </summary>
        /// <value>
        /// <c>true</c> if the popup is active; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPopupPOSMode
        {
            // Same behaviour as the longer properties above: a direct read and write of the
            // backing field.
            get { return this._showPopupPOSMode; }
            set { this._showPopupPOSMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow entity extra tabs].
        /// </summary>
        /// <value><c>true</c> if [allow entity extra tabs]; otherwise, <c>false</c>.</value>
        public bool AllowEntityExtraTabs
        {
            get { return this._allowEntityExtraTabs; }
            set { this._allowEntityExtraTabs = value; }
        }

        /// <summary>
        /// Gets or sets the preferences over Dashboard options.
        /// </summary>
        /// <value>The preferences over Dashboard options.</value>
        public RalnoRa.Utils.DashboardOption DashboardOption
        {
            get { return this._dashboardOption; }
            set { this._dashboardOption = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show entity report menu].
        /// </summary>
        /// <value><c>true</c> if [show entity report menu]; otherwise, <c>false</c>.</value>
        public bool ShowEntityReportMenu
        {
            get { return this._showEntityReportMenu; }
            set { this._showEntityReportMenu = value; }
        }

        /// <summary>
        /// Gets or sets the default dynamic dashboard.
        /// </summary>
        /// <value>The default dynamic dashboard.</value>
        public System.Guid DefaultDynamicDashboard
        {
            get { return this._defaultDynamicDashboard; }
            set { this._defaultDynamicDashboard = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [lock view panels].
        /// </summary>
        /// <value><c>true</c> if [lock view panels]; otherwise, <c>false</c>.</value>
        public bool LockViewPanels
        {
            get { return this._lockViewPanels; }
            set { this._lockViewPanels = value; } 
        }

        /// <summary>
        /// A shallow copy made with MemberwiseClone: each field's value is copied, and because the
        /// setters replace fields instead of changing them, assigning a property on the copy leaves
        /// the original as it was. The copy carries the stored _allowMultipleViews value, not the
        /// XDSpa-filtered one.
        /// </summary>
        public Preferences Clone()
        {
            return (Preferences)this.MemberwiseClone();
        }
    }
}
