/*
 * Edits one advanced discount or promotion in a GTK form: its template type, description, date
 * range, order, scope, week days, terminals, a target filter and a view specific to the template.
 * The constructor loads the terminals and the available template types, creates a default model
 * when none is given, builds the widgets and then pushes the model into them through
 * RaiseProperties. Changing the template combo replaces the model's template object and rebuilds
 * the dependent widgets, using a static table that maps each template type to a view factory.
 * Saving reads every widget back into the model, validates it, persists it through the provider,
 * updates the shared AdvancedDiscountManager.Discounts list and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Ventana de descuentos y promociones
    /// </summary>
    public class SalesDiscountsPromosConfigUI : CommonFormUI
    {
        /// <summary>
        /// Ventana predecesora a esta
        /// </summary>
        private Gtk.Window _parentWindow;

        /// <summary>
        /// Vista dinámica generada según el tipo de objeto temparero que se esté configurando
        /// </summary>
        private Gtk.Widget _dinamicViewTemplate;

        /// <summary>
        /// Colección de fábricas asociadas con un tipo de plantilla de descuentos / promociones
        /// </summary>
        private static Dictionary<Type, AdvancedDiscountTemplateFactory> _templateFactories = new Dictionary<Type, AdvancedDiscountTemplateFactory>()
        {
            { typeof(OffersTemplate), new OfferTemplateViewFactory() },
            { typeof(DiscountInDocumentLineTemplate), new DiscountInDocumentLineTemplateViewFactory() },
            { typeof(DiscountInDocumentTotalTemplate), new DiscountInDocumentTotalTemplateViewFactory() },

            { typeof(CampaignTemplate), new CampaignTemplateFactory() },
        };

        /// <summary>
        /// Registra una factoria personalizada de plantilla para descuentos avanzados
        /// </summary>
        /// <param name="TemplateType">Tipo</param>
        /// <param name="TemplateViewFactory">Fábrica</param>
        public static void RegisterCustomTemplateView(Type TemplateType, AdvancedDiscountTemplateFactory TemplateViewFactory)
        {
            // The table is static, so a registration made once is seen by every window created
            // afterwards. When the type already has a factory, including one of the built-in ones,
            // the call does nothing and the existing factory is kept.
            if (!_templateFactories.ContainsKey(TemplateType))
            {
                _templateFactories.Add(TemplateType, TemplateViewFactory);
            }
        }

		/// <summary>
		/// Estructura de contenedor
		/// </summary>
		private VBox _templateVBox;

        /// <summary>
        /// Frame whose viewport holds the "all days" check box and the seven day check boxes; these
        /// are found again later by their Name values.
        /// </summary>
        private Frame _frameDaysOfTheWeek;

        /// <summary>
        /// Frame holding the "all terminals" box and one check box per terminal, all inside a
        /// scrolled window.
        /// </summary>
        private Frame _frameTerminals;

        /// <summary>
        /// Frame hosting the target filter; RaiseProperties replaces its single child every time it
        /// runs.
        /// </summary>
        private Frame _frameTarget;

        /// <summary>
        /// Scope combo; RaiseProperties rebuilds its store so that it lists only the scopes the
        /// current template can be matched on.
        /// </summary>
        private ComboBox _cmbApplyTo;

        /// <summary>
        /// Template type combo; its indexes follow the order of the _templatesDictionary keys.
        /// </summary>
        private ComboBox _cmbModel;

        private EntryXD _entryDescription;

        private XDctrDateCalendarWT _initialDate;

        private XDctrDateCalendarWT _endDate;

        /// <summary>
        /// The range is fixed at 1 to 10000 by the constructor, and the value is read back as an
        /// int on save.
        /// </summary>
        private SpinButton _spinOrder;

        private CheckButton _cbMultiApply;

        private CheckButton _cbActive;

        /// <summary>
        /// Conjunto de terminales creadas en el sistema
        /// </summary>
        private List<TerminalBE> _terminalList;
        /// <summary>
        /// Proveedor de datos de la tabla terminales
        /// </summary>
        private TerminalProvider _terminalProvider;

        /// <summary>
        /// Diccionario con los tipos de plantillas y sus describiciones
        /// </summary>
        private Dictionary<Type, string> _templatesDictionary;

        //Objetos para cargar y salvar los datos
        /// <summary>
        /// Descuento con el que trabajar u ninguno para crear uno nuevo.
        /// </summary>
        private AdvancedDiscount _model;

        /// <summary>
        /// Tipo del descuento avanzado con el que se está trabajando
        /// </summary>
        private Type _advancedDiscountObjectType;

        /// <summary>
        /// Filtro objetivo
        /// </summary>
        private PropertyQueryFilter<AdvancedDiscountTarget> _queryFilter;
        
        /// <summary>
        /// True when the window works on a model it created itself. It is passed to the provider's
        /// Save to choose between creating and updating, and it blocks deletion.
        /// </summary>
        private bool _isNew;
        
        /// <summary>
        /// Set while CbAllDays_Activated changes day check boxes, so that CbDays_Toggled ignores
        /// the toggles this causes.
        /// </summary>
        private bool allDaysToggle;
        
        /// <summary>
        /// Set while CbAllTerminals_Activated changes terminal check boxes, so that
        /// CbTerminal_Toggled ignores the toggles this causes.
        /// </summary>
        private bool allTerminalsToggle;
        
        /// <summary>
        /// Set while CbTerminal_Toggled updates the "all terminals" box, so that
        /// CbAllTerminals_Activated does not push that state back onto every terminal.
        /// </summary>
        private bool terminalToggle;
        
        /// <summary>
        /// Set while CbDays_Toggled updates the "all days" box, so that CbAllDays_Activated does
        /// not push that state back onto every day.
        /// </summary>
        private bool daysToggle;

        /// <summary>
        /// Initializes a new instance of the <see cref="XRest.SalesDiscountsPromosConfigUI"/> class.
        /// </summary>
        /// <param name="parentForm">Parent form.</param>
        /// <param name="advancedDiscount">Discount.</param>
        public SalesDiscountsPromosConfigUI(Gtk.Window parentForm, AdvancedDiscount advancedDiscount) : 
			base (parentForm, 1024,768, Language.Translate(39646), Language.Translate(39646))
		{
			_parentWindow = parentForm;
            // The window edits the object returned by Clone rather than storing the argument, and
            // save writes this model into the shared list. A null argument leaves _model null, and
            // LoadVars then creates a new one.
            this._model = advancedDiscount?.Clone();
            _isNew = advancedDiscount == null;

			// The order matters. LoadVars must fill _terminalList, _templatesDictionary and _model
			// before MyBuild reads them, and RaiseProperties needs the widgets that MyBuild
			// creates.
			Initialize(FormType.DbObjectForm, true);
            LoadVars();
			MyBuild();
			RaiseProperties();

            // The handler is attached only after the initial load. Otherwise, selecting the first
            // template in MyBuild and the model's own template in RaiseProperties would run
            // CmbModel_Changed, which replaces the loaded template with a fresh instance.
            _cmbModel.Changed += CmbModel_Changed;

            // Closing the window from its frame takes the same path as the exit button and
            // destroys it.
            DeleteEvent+=new Gtk.DeleteEventHandler(OnDeleteEvent);
		}
		
		/// <summary>
		/// Carga variables auxiliares que necesita esta ventana
		/// </summary>
		private void LoadVars()
        {
            this._terminalProvider = new TerminalProvider();
            // The terminal list is read once here and fixes which terminal check boxes exist in
            // this window.
            _terminalList = _terminalProvider.GetAll();

            // The keys are the template types and the values are their display names. The combo is
            // filled from the values, and a combo index is mapped back to a type with ElementAt,
            // so both sides rely on walking this same dictionary in the same order.
            this._templatesDictionary = AdvancedDiscountManager.DiscountTemplates.ToDictionary(x => x, y => y.GetClassDisplayName());

            // NewModel reads _terminalList, so it has to run after the terminals are loaded.
            if (_model == null)
				NewModel();

            // The type of the template object decides which factory builds the dynamic view in
            // RaiseProperties.
            this._advancedDiscountObjectType = this._model.Object.GetType();
        }

		/// <summary>
		/// Construye la ventana con todos los elementos necesarios y les asigna una plantilla
		/// </summary>
		private void MyBuild()
		{
            HBox containerHBox = new HBox();
            this._templateVBox = new VBox();

            Label labelTemplate = new Label(Language.Translate(39884)){ Xalign = 0, WidthRequest = 80 };
            // With no dictionary the combo starts with no entries, instead of receiving a null
            // array.
            var AdvDiscountTemplateNames = this._templatesDictionary?.Select(x => x.Value)?.ToArray() ?? new string[0];
            _cmbModel = new ComboBox(AdvDiscountTemplateNames);

            Label labelDescription = new Label(Language.Translate(70)){ Xalign = 0, WidthRequest = 80 };
            _entryDescription = new EntryXD();

            Label labelInitialDate = new Label(Language.Translate(36920)){ Xalign = 0, WidthRequest = 80 };
            // Today and one month later are only initial values; RaiseProperties overwrites both
            // with the model's dates.
            _initialDate = new XDctrDateCalendarWT { Value = DateTime.Now };

            Label labelFinalDate = new Label(Language.Translate(36921)){ Xalign = 0, WidthRequest = 80 };
            _endDate = new XDctrDateCalendarWT { Value = DateTime.Now.AddMonths(1) };
            
            Label labelOrder = new Label(Language.Translate(36918)){ Xalign = 0, WidthRequest = 80 };
            _spinOrder = new SpinButton(1, 10000, 1);

            Label labelApplied = new Label(Language.Translate(40545)){ Xalign = 0, WidthRequest = 80 };
            // Created as a text combo, but RaiseProperties replaces its renderer and model.
            _cmbApplyTo = ComboBox.NewText();

            _cbMultiApply = new CheckButton(Language.Translate(40546));
            _cbActive = new CheckButton(Language.Translate(38414));

            // A CheckButton built with text wraps a label as its first child; the type test guards
            // the cast before the paragraph font is applied.
            if (((Container)_cbMultiApply).Children[0].GetType().Equals(typeof(Label)))
                SkinUtilsUI.Font.SetLabelFont(((Container)_cbMultiApply).Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            if (((Container)_cbActive).Children[0].GetType().Equals(typeof(Label)))
                SkinUtilsUI.Font.SetLabelFont(((Container)_cbActive).Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            SkinUtilsUI.Font.SetLabelsFont(new Label[] {labelTemplate, labelDescription, labelInitialDate, labelFinalDate, labelOrder, labelApplied},
                                           false, SkinUtilsUI.Font.FontSize.Paragraph1);

            VBox filterConfigurationBox = new VBox();

            HBox templateTypeHBox = new HBox();
            templateTypeHBox.PackStart(labelTemplate, false, false, 5);
            templateTypeHBox.PackStart(_cmbModel, false, true, 5);
            filterConfigurationBox.PackStart(templateTypeHBox, false, false, 5);

            HBox descriptionHBox = new HBox();
            descriptionHBox.PackStart(labelDescription, false, false, 5);
            descriptionHBox.PackStart(_entryDescription, false, true, 5);
            filterConfigurationBox.PackStart(descriptionHBox, false, false, 5);

            HBox initialDateHBox = new HBox();
            initialDateHBox.PackStart(labelInitialDate, false, false, 5);
            initialDateHBox.PackStart(_initialDate, false, true, 5);
            filterConfigurationBox.PackStart(initialDateHBox, false, false, 5);
            
            HBox endDateHBox = new HBox();
            endDateHBox.PackStart(labelFinalDate, false, false, 5);
            endDateHBox.PackStart(_endDate, false, true, 5);
            filterConfigurationBox.PackStart(endDateHBox, false, false, 5);

            HBox orderHBox = new HBox();
            orderHBox.PackStart(labelOrder, false, false, 5);
            orderHBox.PackStart(_spinOrder, false, true, 5);
            filterConfigurationBox.PackStart(orderHBox, false, false, 5);

            HBox appliedHBox = new HBox();
            appliedHBox.PackStart(labelApplied, false, false, 5);
            appliedHBox.PackStart(_cmbApplyTo, false, true, 5);
            filterConfigurationBox.PackStart(appliedHBox, false, false, 5);

            HBox cbMultiApplyHBox = new HBox();
            cbMultiApplyHBox.PackStart(_cbMultiApply, false, false, 5);
            filterConfigurationBox.PackStart(cbMultiApplyHBox, false, false, 5);

            HBox cbActiveHBox = new HBox();
            cbActiveHBox.PackStart(_cbActive, false, false, 5);
            filterConfigurationBox.PackStart(cbActiveHBox, false, false, 5);

            containerHBox.PackStart(filterConfigurationBox, false, false, 5);

            // Frame de los días de la semana, ------------------------
            this._frameDaysOfTheWeek = new Frame(Language.Translate(40542));
			this._frameDaysOfTheWeek.WidthRequest = 140;
			// At this point the frame's first child is its title label, because nothing has been
			// added to it yet.
			SkinUtilsUI.Font.SetLabelFont(_frameDaysOfTheWeek.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);


            VBox vboxDays = new VBox();

            CheckButton cbAllDays = new CheckButton("(" + Language.Translate(40541) + ")");
			// RaiseDaysOfTheWeek, CbDays_Toggled and the save handler find these buttons by name,
			// so each name must match the strings used there.
			cbAllDays.Name = "cbAllDays";
			
            vboxDays.PackStart(cbAllDays, false, false, 5);
            // "All days" has its own handler, while each day button uses CbDays_Toggled to keep
            // "all days" in step.
            cbAllDays.Toggled += CbAllDays_Activated;

            CheckButton cbDayMonday = new CheckButton(Language.Translate(4017));
			cbDayMonday.Name = "cbMonday";
			cbDayMonday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDayMonday, false, false, 5);
            
			CheckButton cbDayTuesday = new CheckButton(Language.Translate(4018));
			cbDayTuesday.Name = "cbTuesday";
			cbDayTuesday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDayTuesday, false, false, 5);
            
			CheckButton cbDayWednesday = new CheckButton(Language.Translate(4019));
			cbDayWednesday.Name = "cbWednesday";
			cbDayWednesday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDayWednesday, false, false, 5);
            
			CheckButton cbDayThursday = new CheckButton(Language.Translate(4020));
			cbDayThursday.Name = "cbThursday";
			cbDayThursday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDayThursday, false, false, 5);
            
			CheckButton cbDayFriday = new CheckButton(Language.Translate(4021));
			cbDayFriday.Name = "cbFriday";
			cbDayFriday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDayFriday, false, false, 5);
            
			CheckButton cbDaySaturday = new CheckButton(Language.Translate(4022));
			cbDaySaturday.Name = "cbSaturday";
			cbDaySaturday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDaySaturday, false, false, 5);
            
			CheckButton cbDaySunday = new CheckButton(Language.Translate(4023));
			cbDaySunday.Name = "cbSunday";
			cbDaySunday.Toggled += CbDays_Toggled;
			vboxDays.PackStart(cbDaySunday, false, false, 5);

            // The day list sits in a Viewport so that it can take the skin background colour.
            Viewport viewport = new Viewport();

            WidgetUtil.SetBackgroundColor(viewport, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			viewport.Add(vboxDays);
			_frameDaysOfTheWeek.Add(viewport);
            
            SkinUtilsUI.Font.SetLabelsFont(new[]{cbAllDays.Children[0] as Label, cbDayMonday.Children[0] as Label, 
                cbDayTuesday.Children[0] as Label, cbDayWednesday.Children[0] as Label, cbDayThursday.Children[0] as Label,
                cbDayFriday.Children[0] as Label, cbDaySaturday.Children[0] as Label, cbDaySunday.Children[0] as Label}, 
                false, SkinUtilsUI.Font.FontSize.Paragraph1);
            //-----------------------------------------------------------

            containerHBox.PackStart(this._frameDaysOfTheWeek, false, false, 5);
			
            //Frame de las terminales, -------------------------
			this._frameTerminals = new Frame(Language.Translate(40543));
			this._frameTerminals.WidthRequest = 140;
			SkinUtilsUI.Font.SetLabelFont(_frameTerminals.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			VBox vboxTerminals = new VBox();

			CheckButton cbAllTerminals = new CheckButton("(" + Language.Translate(40541) + ")");
			cbAllTerminals.Name = "cbAllTerminals";
            vboxTerminals.PackStart(cbAllTerminals, false, false, 0);
			SkinUtilsUI.Font.SetLabelFont(cbAllTerminals.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            cbAllTerminals.Toggled += CbAllTerminals_Activated;
            // If the terminals are not loaded, LoadVars is run again; it also reloads the template
            // names and the model type.
            if (_terminalList == null)
				LoadVars();
            foreach (var t in _terminalList)
            {
				CheckButton cbTerminal = new CheckButton(t.Description);
				// The name embeds the Id; for example, terminal 3 gives "cbTerminal3".
				// RaiseTerminals, CbTerminal_Toggled and save rebuild the same string to find the
				// button.
				cbTerminal.Name = "cbTerminal" + t.Id;
				cbTerminal.Toggled += CbTerminal_Toggled;
                vboxTerminals.PackStart(cbTerminal, false, false, 0);
				SkinUtilsUI.Font.SetLabelFont(cbTerminal.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            }

            VBox vBox = new VBox();
            var scroll = new ScrolledWindow();
            // Only vertical scrolling is allowed, so a long terminal list grows downward while the
            // frame keeps its 140 pixel width request.
            scroll.SetPolicy(PolicyType.Never, PolicyType.Automatic);

            scroll.AddWithViewport(vboxTerminals);

            vBox.Add(scroll);
            this._frameTerminals.Add(vBox);

            // AddWithViewport places the box inside a Viewport, which is painted with the skin
            // background when the child really is one.
            if ((scroll.Child as Viewport) is var viewport2 && viewport2 != null)
                WidgetUtil.SetBackgroundColor(viewport2, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
            //----------------------------------------

            containerHBox.PackStart(this._frameTerminals, false, false, 5);

            // plantilla dinámica                                         
            this._frameTarget = new Frame(Language.Translate(40544));
			this._frameTarget.WidthRequest = 320;
			SkinUtilsUI.Font.SetLabelFont(_frameTarget.Children[0] as Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// This first filter is replaced when RaiseProperties builds a new one for the same
			// TargetObject.
			this._queryFilter = new PropertyQueryFilter<AdvancedDiscountTarget>(this._model.TargetObject);

			ScrolledWindow attributesScrolled = new ScrolledWindow();
			Viewport attributesViewport = new Viewport();
			attributesScrolled.Add(attributesViewport);

			WidgetUtil.SetBackgroundColor(attributesViewport, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			attributesViewport.Add(_queryFilter);

			_frameTarget.Add(attributesScrolled);

            containerHBox.PackStart(this._frameTarget, false, false, 5);

            this.Content.PackStart(containerHBox, false, false, 0);
            this.Content.PackStart(new HSeparator(), false, false, 0);
			
            // Only the template area expands; the upper row and the separator keep their natural
            // height.
            this.Content.PackStart(this._templateVBox, true, true, 0);

			// Selects the first template before the Changed handler is attached, so the model is
			// not touched here.
			_cmbModel.Active = 0;

			this.ShowAll();
		}
		
		/// <summary>
		/// Pone todos los controles con los valores por defecto.
		/// </summary>
		private void NewModel()
        {
            // Order is one above the highest existing order. With orders 3, 7 and 5 the new
            // discount gets 8; with no discounts it gets 1. By default every loaded terminal is
            // included, all days are available and the template is an OffersTemplate.
            _model = new AdvancedDiscount {
                Id = Guid.NewGuid(),
                Description = string.Empty,
                StartDate = DateTime.Now,
                EndDate = DateTime.Now.AddMonths(1),
                WeekDaysAvailability = WeekDay.All_Days,
                Object = new OffersTemplate(),
                PreCompiledObjectType = typeof(OffersTemplate).ToString(),
                HasPreCompiledObject = true,
                Order = AdvancedDiscountManager.Discounts.Count > 0 ? AdvancedDiscountManager.Discounts.OrderByDescending(item => item.Order).First().Order + 1 : 1,
                AppliedTo = AdvancedDiscount.AppliesTo.Document,
                IncludedTerminals = _terminalList.Select(x => x.Id).ToArray()
            };

			// Marks the model as unsaved, so save creates it and delete is refused.
			_isNew = true;
		}

        private void CmbModel_Changed(object sender, EventArgs e)
        {
            // A combo with nothing selected reports -1, which is treated as the first template.
            int index = ((ComboBox)sender).Active >= 0 ? ((ComboBox)sender).Active : 0;
            _advancedDiscountObjectType = _templatesDictionary.Keys.ElementAt(index);
            // A new instance of the chosen type replaces the model's template, so values set in
            // the previous template are dropped.
            _model.Object = (IDiscountObjectTemplate)Activator.CreateInstance(_advancedDiscountObjectType);
            _model.PreCompiledObjectType = _model.Object?.GetType().ToString();
            _model.HasPreCompiledObject = _model.PreCompiledObjectType != null;
            
            // A template that can be matched on both levels defaults to Line; one that can be
            // matched only on documents gets Document.
            if (_model.Object.CanBeMatchedOn.HasFlag(AdvancedDiscountMatchingGroup.Line))
            {
                _model.AppliedTo = AdvancedDiscount.AppliesTo.Line;
            }
            else
            {
                _model.AppliedTo = AdvancedDiscount.AppliesTo.Document;
            }
            
            // Rebuilds the scope combo, the target filter and the template view for the new type.
            RaiseProperties();
        }

        /// <summary>
        /// Carga las propiedades en la ventana.
        /// </summary>
        private void RaiseProperties()
        {
            if (_model != null)
            {
                //Se carga el tipo del objeto si peude cargarse
                if (this._model.Object != null)
                    for (int comboIndex = 0; comboIndex < this._templatesDictionary.Keys.Count; comboIndex++)
                        if (this._templatesDictionary.ElementAt(comboIndex).Key == this._model.Object.GetType())
                            this._cmbModel.Active = comboIndex;

                this._entryDescription.Text = this._model.Description;
				this._initialDate.Value = this._model.StartDate;
				this._endDate.Value = this._model.EndDate;
				this._spinOrder.Value = this._model.Order;
				this._cmbApplyTo.Active = (int)this._model.AppliedTo;
				this._cbMultiApply.Active = this._model.Cumulative;
				this._cbActive.Active = this._model.Active;
				
                // Clear removes the cell renderers, which are then recreated. The new ListStore
                // replaces the entries, so the combo shows only the scopes the template allows.
                this._cmbApplyTo.Clear();
				CellRendererText cell = new CellRendererText();
				this._cmbApplyTo.PackStart(cell, false);
				this._cmbApplyTo.AddAttribute(cell, "text", 0);
				
                ListStore modeStore = new ListStore(typeof(string));
				this._cmbApplyTo.Model = modeStore;

				// When both modes are offered, the store order is Line then Total. The
				// index-to-enum cast on save assumes AppliesTo.Line is 0 and AppliesTo.Document is 1.
				if (_model.Object.CanBeMatchedOn == (AdvancedDiscountMatchingGroup.Line | AdvancedDiscountMatchingGroup.Document))
				{
					modeStore.AppendValues(AdvancedDiscount.AppliesTo.Line.GetEnumDisplayName());
					modeStore.AppendValues(AdvancedDiscount.AppliesTo.Document.GetEnumDisplayName());
					// For example, a model scoped to Document shows the second entry, and one
					// scoped to Line shows the first.
					_cmbApplyTo.Active = _model.AppliedTo == AdvancedDiscount.AppliesTo.Document ? 1 : 0;
				}
				else
				{
					// With a single allowed scope the store has one entry, so index 0 is selected.
					if (_model.Object.CanBeMatchedOn == AdvancedDiscountMatchingGroup.Document)
					{
						modeStore.AppendValues(AdvancedDiscount.AppliesTo.Document.GetEnumDisplayName());
					}
					
					if (_model.Object.CanBeMatchedOn == AdvancedDiscountMatchingGroup.Line)
                    {
                        modeStore.AppendValues(AdvancedDiscount.AppliesTo.Line.GetEnumDisplayName());
                    }
					_cmbApplyTo.Active = 0;
				}

				// Pushes the model's days and terminals into their check boxes.
				RaiseDaysOfTheWeek();
				RaiseTerminals();

    			// plantilla dinámica
    			if (_frameTarget.Children.Length != 0)
                    _frameTarget.Remove(_frameTarget.Children[0]);


			    // A new filter is bound to the model's TargetObject; save reads TargetObject back
			    // from this instance.
			    this._queryFilter = new PropertyQueryFilter<AdvancedDiscountTarget>(this._model.TargetObject);

			    
			    ScrolledWindow attributesScrolled = new ScrolledWindow();
			    Viewport attributesViewport = new Viewport();

			    WidgetUtil.SetBackgroundColor(attributesViewport, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			    attributesViewport.Add(_queryFilter);
			    attributesScrolled.Add(attributesViewport);
			    
			    _frameTarget.Add(attributesScrolled);
                // plantilla dinámica

                //Se muestra la plantilla en caso de existir
                if (_dinamicViewTemplate != null && this._templateVBox.Children.Contains(_dinamicViewTemplate))
                    this._templateVBox.Remove(_dinamicViewTemplate);

                this._dinamicViewTemplate = null;
                // A type with no registered factory gets no view, and _dinamicViewTemplate stays
                // null.
                if (_templateFactories.ContainsKey(this._advancedDiscountObjectType))
                    this._dinamicViewTemplate = _templateFactories[this._advancedDiscountObjectType].CreateTemplate(this, this._model.Object);

                if (this._dinamicViewTemplate != null)
                    this._templateVBox.PackStart(this._dinamicViewTemplate, true, true, 5);
            }

            // Shows the widgets that were just added to the frame and the template area.
            this.ShowAll();
        }

		
		/// <summary>
		/// Carga los días de la semana en los que el descuento/promoción se aplica
		/// </summary>
		private void RaiseDaysOfTheWeek ()
		{
            // Keeps every WeekDay value whose bits are all set in the availability; only the seven
            // single days are looked up below. For example, Monday|Friday checks only those two
            // boxes.
            WeekDay[] weekDays = ((WeekDay[])Enum.GetValues(typeof(WeekDay))).Where(weekDay => _model.WeekDaysAvailability.HasFlag(weekDay)).ToArray();
			//sunday
            CheckButton checkSunday = (CheckButton)WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbSunday");
            // Setting Active fires CbDays_Toggled for the button, which also updates the "all
            // days" box along the way.
            checkSunday.Active = weekDays.Contains(WeekDay.Sunday);
            //monday
            CheckButton checkMonday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbMonday");
            checkMonday.Active = weekDays.Contains(WeekDay.Monday);
            //tuesday
            CheckButton checkTuesday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbTuesday");
            checkTuesday.Active = weekDays.Contains(WeekDay.Tuesday);
            //wednesday
            CheckButton checkWednesday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbWednesday");
            checkWednesday.Active = weekDays.Contains(WeekDay.Wednesday);
            //thursday
            CheckButton checkThursday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbThursday");
            checkThursday.Active = weekDays.Contains(WeekDay.Thursday);
            //friday
            CheckButton checkFriday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbFriday");
            checkFriday.Active = weekDays.Contains(WeekDay.Friday);
            //saturday
            CheckButton checkSaturday = (CheckButton) WidgetUtil.GetElementByName (_frameDaysOfTheWeek.Children[0], "cbSaturday");
            checkSaturday.Active = weekDays.Contains(WeekDay.Saturday);
            
            CheckButton checkAllDays = (CheckButton)WidgetUtil.GetElementByName(_frameDaysOfTheWeek.Children[0], "cbAllDays");
            // Set explicitly at the end, so the final state depends only on the seven day boxes.
            checkAllDays.Active = checkSunday.Active && checkMonday.Active && checkTuesday.Active && checkWednesday.Active && checkThursday.Active && checkFriday.Active && checkSaturday.Active;
		}
		
		/// <summary>
		/// Carga las terminales en las que el descuento/promoción se va a aplicar
		/// </summary>
		private void RaiseTerminals ()
		{
			if (this._terminalList == null)
				LoadVars();

			// Each terminal's box is checked when its Id appears in IncludedTerminals.
			for (int i = 0; i < this._terminalList.Count; i++)
            {
				CheckButton cbTerminal = (CheckButton) WidgetUtil.GetElementByName (_frameTerminals.Children[0], "cbTerminal" + this._terminalList[i].Id);
                cbTerminal.Active = this._model.IncludedTerminals.Contains(this._terminalList[i].Id);
            }
			
            CheckButton checkAllTerminals = (CheckButton) WidgetUtil.GetElementByName (_frameTerminals.Children[0], "cbAllTerminals");
            // Only the counts are compared: with four terminals and four included Ids, the "all
            // terminals" box is checked.
            checkAllTerminals.Active = this._terminalList.Count == this._model.IncludedTerminals.Length;
		}


        /// <summary>
        /// Valida el modelo actual
        /// </summary>
        /// <param name="error">Mensaje de error de validación u string.Empty en caso de no ha haber resultado</param>
        /// <returns>Este modelo es válido?</returns>
        bool Validate(out string error)
        {
            // The rules are checked in order and only the first failing one sets the message. For
            // example, an empty description together with reversed dates reports the description.
            error = string.Empty;

            if (this._model == null)
                error = Language.Translate(44065); // Compruebe núevamente los datos ingresados
            else if (string.IsNullOrEmpty(this._model.Description))
                error = Language.Translate(44067); // Ponga una descripción para este descuento / promoción
            else if (this._model.StartDate > this._model.EndDate)
                error = Language.Translate(41744); // Compruebe las fechas inicial y final
            else if (this._model.AppliedTo < 0)
                error = Language.Translate(41745); // Compruebe a que se aplicará este descuento / promoción
            else if (this._model.WeekDaysAvailability == 0)
                error = Language.Translate(41746); // Debe marcar al menos un día de la semana para aplicar el descuento
            else if (this._model.IncludedTerminals == null || (this._model.IncludedTerminals != null && this._model.IncludedTerminals.Length == 0))
                error = Language.Translate(41747); // Seleccione al menos una terminal donde aplicar el descuento / promoción
            
            else if (this._model.Object != null && this._model.Object.GetType().Equals(typeof(OffersTemplate)))
            {
                // Extra checks for offers. A trigger amount of 10 with an offer of 12 fails the
                // last rule; 10 and 10 pass.
                if ((this._model.Object as OffersTemplate).TriggerAmount == 0)
                    error = Language.Translate(41748); // El valor de acumulación debe ser mayor que cero
                else if (((OffersTemplate)this._model.Object).OfferAmount == 0)
                    error = Language.Translate(41749); // El monto de la oferta debe ser mayor que 0
                else if (((OffersTemplate)this._model.Object).OfferAmount > ((OffersTemplate)this._model.Object).TriggerAmount)
                    error = Language.Translate(41750); // El monto promocional debe ser inferior al monto de acumulación
            }
            
            else if (this._model.Object != null && this._model.Object.GetType().Equals(typeof(DiscountInDocumentTotalTemplate)))
            {
                var discountInDocumentTotalTemplate = this._model.Object as DiscountInDocumentTotalTemplate;
                
                // A fixed discount of 60 against an amount of 50 fails, and a percentage of 120
                // fails. Only OffersTemplate and DiscountInDocumentTotalTemplate have extra
                // checks.
                if (discountInDocumentTotalTemplate.OfferType == AdvancedDiscountSettings.ChangeType.Fixed && discountInDocumentTotalTemplate.Discount > discountInDocumentTotalTemplate.Amount)
                    error = Language.Translate(44077); // No puede descontar un monto superior al configurado como acumulación
                else if (discountInDocumentTotalTemplate.OfferType == AdvancedDiscountSettings.ChangeType.Percent && discountInDocumentTotalTemplate.Discount > 100)
                    error = Language.Translate(10204); // El valor del descuento no debe ser superior a 100%
            }

            // The model is valid when no rule has set a message.
            return string.IsNullOrEmpty(error);
        }
		

		/// <summary>
		/// Selecciona/Deselecciona todos los días de la semana
		/// </summary>
        void CbAllDays_Activated(object sender, EventArgs e)
        {
			// When the toggle comes from CbDays_Toggled updating this box, daysToggle is set and
			// nothing cascades.
			if(daysToggle == false)
			{
				// Walks the frame's direct children, and in any VBox found there sets each
				// CheckButton child to the sender's state. It raises allDaysToggle first so that
				// the day handlers skip their own update.
				foreach (Gtk.Widget unknownWidget in _frameDaysOfTheWeek.Children)
				{
					if(unknownWidget.GetType().Equals(typeof(VBox)))
					{
						VBox vBox = unknownWidget as VBox;
						foreach (Gtk.Widget container in vBox.Children)
						{
							if(container.GetType().Equals(typeof(CheckButton)))
							{
								this.allDaysToggle = true;
								CheckButton dayCheckButton = container as CheckButton;
								dayCheckButton.Active = (sender as CheckButton).Active;
							}
						}
					}
				}
			}
			// Reset after the loop, so later clicks on day buttons are handled again.
			this.allDaysToggle = false;
        }

		/// <summary>
		/// Selecciona o deselecciona todas las terminales YA CREADAS
		/// </summary>
        void CbAllTerminals_Activated(object sender, EventArgs e)
        {
            // When the toggle comes from CbTerminal_Toggled updating this box, terminalToggle is
            // set and nothing cascades.
            if (this.terminalToggle == false)
            {
                // Walks the frame's direct children, and in any VBox found there sets each
                // CheckButton child to the sender's state, with allTerminalsToggle raised during
                // the change.
                foreach (Gtk.Widget unknownWidget in this._frameTerminals.Children)
                {
                    if (unknownWidget.GetType().Equals(typeof(VBox)))
                    {
                        VBox vBox = unknownWidget as VBox;
                        foreach (Gtk.Widget container in vBox.Children)
                        {
                            if (container.GetType().Equals(typeof(CheckButton)))
                            {
                                this.allTerminalsToggle = true;
                                CheckButton terminalCheckButton = container as CheckButton;
                                terminalCheckButton.Active = (sender as CheckButton).Active;
                            }
                        }
                    }
                }
            }
            // Reset after the loop, so later clicks on terminal buttons are handled again.
            this.allTerminalsToggle = false;
        }

		/// <summary>
		/// Comprueba si todas las terminales están marcadas o no en el frame de terminales
		/// en caso de que lo estén marca el checkbox de seleccionar/deseleccionar todas las terminales.
		/// </summary>
        void CbTerminal_Toggled(object sender, EventArgs e)
        {
            // Skips the update when the toggle comes from CbAllTerminals_Activated.
            if (this.allTerminalsToggle == false)
            {
                // Raised before "all terminals" is changed, so that box's handler does not push
                // its state back to each terminal.
                this.terminalToggle = true;
                CheckButton checkAllTerminals = (CheckButton)WidgetUtil.GetElementByName(this._frameTerminals.Children[0], "cbAllTerminals");
                
                // Unchecking any terminal clears "all". Checking one counts the checked boxes and
                // sets "all" only when every terminal is checked; for example, 3 of 4 leaves it
                // clear.
                if ((sender as CheckButton).Active == false)
                {
					if (checkAllTerminals != null)
                    	checkAllTerminals.Active = false;
                }
                else
                {
                    int count = 0;
                    for (int i = 0; i < this._terminalList.Count; i++)
                    {
                        CheckButton cbTerminal = (CheckButton)WidgetUtil.GetElementByName(this._frameTerminals.Children[0], "cbTerminal" + this._terminalList[i].Id);
                        if (cbTerminal.Active)
                            count++;
                    }
                    checkAllTerminals.Active = this._terminalList.Count == count;
                }
            }
            // Reset so that the next direct click on "all terminals" is handled again.
            this.terminalToggle = false;
        }

		/// <summary>
		/// Comprueba si todos los días están marcados o no en el frame de días de la semana
		/// en caso de que lo estén marca el checkbox de seleccionar/deseleccionar todos los días.
		/// </summary>
        void CbDays_Toggled(object sender, EventArgs e)
        {
            // Skips the update when the toggle comes from CbAllDays_Activated.
            if (this.allDaysToggle == false)
            {
                this.daysToggle = true;
                CheckButton allCheckDays = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbAllDays");
                if ((sender as CheckButton).Active == false)
                {
                    if (allCheckDays != null)
                        allCheckDays.Active = false;
                }
                else
                {
                    CheckButton cbSunday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbSunday");
                    CheckButton cbMonday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbMonday");
                    CheckButton cbTuesday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbTuesday");
                    CheckButton cbWednesday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbWednesday");
                    CheckButton cbThursday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbThursday");
                    CheckButton cbFriday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbFriday");
                    CheckButton cbSaturday = (CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbSaturday");
					// "All days" is set only when all seven day boxes are checked.
					allCheckDays.Active = cbSunday.Active && cbMonday.Active && cbTuesday.Active 
						&& cbWednesday.Active && cbThursday.Active && cbFriday.Active && cbSaturday.Active;
                }
            }
            // Reset so that the next direct click on "all days" is handled again.
            this.daysToggle = false;
        }

        /// <summary>
        /// Salva el modelo en la DB
        /// </summary>
        /// <param name="button">botón que ha sido precionado</param>
        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            // Widget values are copied into the model before validation. A failed validation
            // therefore leaves the model holding the edited values and the window open for
            // correction.
            if (_model != null)
            {
                this._model.Description = this._entryDescription.Text;
                this._model.StartDate = this._initialDate.Value;
                this._model.EndDate = this._endDate.Value;
                this._model.Order = (int)this._spinOrder.Value;

                // When both scopes are offered, the combo index is cast to the enum, using the
                // index order noted in RaiseProperties; otherwise the scope follows the single
                // allowed level.
                if (this._model.Object.CanBeMatchedOn == (AdvancedDiscountMatchingGroup.Line | AdvancedDiscountMatchingGroup.Document))
                {
                    this._model.AppliedTo = (AdvancedDiscount.AppliesTo)this._cmbApplyTo.Active;
                }
                else
                {
                    this._model.AppliedTo = this._model.Object.CanBeMatchedOn == AdvancedDiscountMatchingGroup.Document 
						? AdvancedDiscount.AppliesTo.Document 
						: AdvancedDiscount.AppliesTo.Line;
                }

                this._model.Cumulative = this._cbMultiApply.Active;
                this._model.Active = this._cbActive.Active;

                #region Available Days
                // Rebuilt from None so that unchecked days are cleared; for example, Monday and
                // Friday checked gives Monday|Friday.
                this._model.WeekDaysAvailability =
                    WeekDay.None;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbSunday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Sunday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbMonday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Monday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbTuesday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Tuesday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbWednesday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Wednesday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbThursday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Thursday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbFriday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Friday;
                if (((CheckButton)WidgetUtil.GetElementByName(this._frameDaysOfTheWeek.Children[0], "cbSaturday")).Active)
                    this._model.WeekDaysAvailability |= WeekDay.Saturday;
                #endregion
                #region Available terminals

                // The HashSet keeps each Id once.
                var includedTerminals = new HashSet<int>();

                for (int i = 0; i < this._terminalList.Count; i++)
                {
                    CheckButton cbTerminal = (CheckButton) WidgetUtil.GetElementByName
                        (this._frameTerminals.Children[0], "cbTerminal" + this._terminalList[i].Id);
                    if (cbTerminal.Active)
                        includedTerminals.Add(this._terminalList[i].Id);
                }

                this._model.IncludedTerminals = includedTerminals.ToArray();

                #endregion

                // The filter widget holds the target the user edited. Target is produced from it
                // and the filter's columns, or is null when there is no target object.
                this._model.TargetObject = this._queryFilter.TargetObject;
                this._model.Target      = (this._model.TargetObject != null)
                    ? AdvancedFilterUtils.Process(_model.TargetObject, _queryFilter.Columns)
                    : null;
			
				#region Dinamic template saving 
			    // For these three view types the template is taken from the view; for any other
			    // view the model keeps the template object it already has.
			    if (this._dinamicViewTemplate.GetType().Equals(typeof(OfferTemplateView)))
			    {
				    this._model.Object = (IDiscountObjectTemplate) (this._dinamicViewTemplate as OfferTemplateView).Template;
			    }
			    else if (this._dinamicViewTemplate.GetType().Equals(typeof(DiscountInDocumentTotalTemplateView)))
				{
					this._model.Object = (IDiscountObjectTemplate) (this._dinamicViewTemplate as DiscountInDocumentTotalTemplateView).Template;
				}
				else if (this._dinamicViewTemplate.GetType().Equals(typeof(DiscountInDocumentLineTemplateView)))
				{
					this._model.Object = (IDiscountObjectTemplate) (this._dinamicViewTemplate as DiscountInDocumentLineTemplateView).Template;
				}
				#endregion

                string error = string.Empty;
                if (this.Validate(out error))
                {
                    AdvancedDiscountProvider AdvancedDiscountProvider = new AdvancedDiscountProvider();

                    // _isNew tells the provider whether to create the record or update it.
                    if (AdvancedDiscountProvider.Save(_model, _isNew))
                    {
                        //Update local collection and send notify to all app of discount operation.
                        if (AdvancedDiscountManager.Discounts.Exists(x => x.Id == this._model.Id))
                        {
                            AdvancedDiscount discount = AdvancedDiscountManager.Discounts.FirstOrDefault(x => x.Id == this._model.Id);
                            int index = AdvancedDiscountManager.Discounts.IndexOf(discount);
                            AdvancedDiscountManager.Discounts[index] = this._model;
                            DataOperationsManager.OnUpdate(this._model);
                        }
                        else
                        {
                            AdvancedDiscountManager.Discounts.Add(this._model);
                            DataOperationsManager.OnCreate(this._model);
                        }
                        // The window closes only after a successful save.
                        this.OnDeleteEvent(null, null);
                    }
                    else
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(44091)); // ¡Ups! Ha ocurrido un error al guardar este descuento y promoción.
                }
                else
                    MessageDG.ShowExclamation(this, Language.Translate(63), error);
            }
        }

		/// <summary>
		/// Elimina el objeto cargado en memoria y en la base de datos
		/// </summary>
		/// <param name="button">botón que ha sido precionado</param>
		public override void FormButtonDelete_Clicked(XDctrButtonWT button)
		{
			// Only a saved discount can be deleted, and only after the user confirms.
			if (!_isNew && 
			    MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(32562)) == // Seguro desea eliminar este Descuento / Promoción?
                MessageDG.MessageResponse.Yes)
			{
				AdvancedDiscountProvider AdvancedDiscountProvider = new AdvancedDiscountProvider();

				if (AdvancedDiscountProvider.Delete(_model))
                {
                    //Remove discount from local collection and send notify to all app of discount operation.
                    AdvancedDiscountManager.Discounts.RemoveAll(x => x.Id == this._model.Id);
                    DataOperationsManager.OnDelete(this._model);
                    NewModel(); // Se inicializa a partir de los datos en caso que también quiera crear uno nuevo.
                    // Refills the still-open window with the fresh defaults.
                    RaiseProperties();   
				}
			}
		}

		/// <summary>
		/// Empieza un modelo nuevo si el usuario lo desea
		/// </summary>
		/// <param name="button">botón que ha sido precionado</param>
		public override void FormButtonNew_Clicked(XDctrButtonWT button)
		{
			// Discards the current edits without saving; the new model gets a new Id and _isNew is
			// set.
			NewModel();
			RaiseProperties();
		}

		/// <summary>
		/// Cierra la clase y destruye la ventana
		/// </summary>
		/// <param name="button">botón que ha sido precionado</param>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Closes the window without saving.
            this.OnDeleteEvent(null, null);
        }

        /// <summary>
        /// The arguments are ignored, so code can call this handler with nulls to close the window.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
        }
    }
}
