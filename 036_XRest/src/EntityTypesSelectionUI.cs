/*
 * Shows every entity type as a check box in a scrolled list, ticking the types already in the
 * customer's Types and locking the row equal to the customer's own EntityType. The constructor
 * loads the type list, falling back to two built-in types, then builds the box and draws the rows.
 * OK collects ticked types into SelectedEntityTypes keyed by Id and sets Response to Ok, Exit sets
 * No, and both then destroy the window.
 */
using System;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class EntityTypesSelectionUI : CommonFormUI
	{
		#region Variaveis
		private VBox _mainVBox;
		private List<EntityTypes> _entityTypesList = null;
		private Dictionary<int, EntityTypes> _selectedEntityTypes = null;
		private Entity _customer;
		/// <summary>
		/// The setter rebuilds the check boxes, but their ticks come from the customer's Types, not
		/// from this dictionary.
		/// </summary>
		public Dictionary<int, EntityTypes> SelectedEntityTypes
		{
			get
			{
				return _selectedEntityTypes;
			}
			set
			{
				_selectedEntityTypes = value;
				RaiseProperties();
			}
		}
		#endregion

		public EntityTypesSelectionUI(Gtk.Window parentForm, Entity customer) : base (parentForm, 450 ,300, Language.Translate(33183), Language.Translate(33183))
		{
			this.Initialize(CommonFormUI.FormType.OkCancelForm, false);
			this._customer = customer;
			LoadVars();
			Build();
			RaiseProperties();
			this.DeleteEvent += new DeleteEventHandler(EntityTypeSelectionUI_DeleteEvent);
		}

		private void LoadVars()
		{
			try
			{
				_entityTypesList = new RalnoRa.Data.EntityTypesProvider().GetAll();
			}
			catch(Exception ex)
			{
				Log.Write(ex);
			}
			
			// Used when the provider throws or returns null: two types with Id 0 and 1.
			if (_entityTypesList == null)
				_entityTypesList = new List<EntityTypes>{
					new EntityTypes{Id = 0,Description = Language.Translate(30152)},
					new EntityTypes{Id = 1,Description = Language.Translate(30153)}
				};

			// Without a customer, a new Entity holding only type 0 is used, so type 0 starts
			// ticked.
			if (_customer == null) {
				_customer = new Entity
				{
					Types = new Dictionary<int, EntityTypes>()
				};
				_customer.Types.Add(0,new EntityTypes {Id = 0,Description = Language.Translate(30152)});
			}

			_selectedEntityTypes = new Dictionary<int, EntityTypes>();
		}

		private void EntityTypeSelectionUI_DeleteEvent(object o, DeleteEventArgs args)
		{
			this.Destroy();
		}

		private void Build()
		{
			_mainVBox = new VBox();

			ScrolledWindow scroll = new ScrolledWindow();
			Viewport viewport = new Viewport();
			scroll.Add(viewport);
			viewport.Add(_mainVBox);

			Content.PackStart(scroll,true,true,(uint)5);
			this.ShowAll();
		}

		private void RaiseProperties()
		{
			foreach (Gtk.Widget widget in _mainVBox.AllChildren)
			{
				_mainVBox.Remove(widget);
				widget.Destroy();
			}

			foreach (EntityTypes entityType in _entityTypesList)
			{			
				CheckButton button = new CheckButton(entityType.Description);
				// The Id is stored as the widget name so FormButtonOK_Clicked can find this check
				// box again.
				button.Name = entityType.Id.ToString();
				if (_customer.Types.ContainsKey(entityType.Id))
				{
					button.Active = true;
				}
				// The customer's own type cannot be toggled, so it keeps its loaded state.
				button.Sensitive = !(_customer.EntityType == entityType.Id);
				_mainVBox.PackStart(button, false, false, (uint)5);
			}
			_mainVBox.ShowAll();
		}


		public override void FormButtonExit_Clicked (XDctrButtonWT button)
		{
			Response = MessageDG.MessageResponse.No;
			EntityTypeSelectionUI_DeleteEvent(button,null);
		}

		public override void FormButtonOK_Clicked (XDctrButtonWT button)
		{
			// A fresh dictionary is built on each OK; a type whose check box is not found is
			// skipped.
			_selectedEntityTypes = new Dictionary<int, EntityTypes>();
			foreach (EntityTypes entityType in _entityTypesList)
			{
				CheckButton checkButton = (CheckButton)WidgetUtil.GetElementByName(_mainVBox, entityType.Id.ToString());
				if (checkButton != null && checkButton.Active)
				{
					_selectedEntityTypes.Add(entityType.Id,entityType);
				}
			}

			Response = MessageDG.MessageResponse.Ok;
			EntityTypeSelectionUI_DeleteEvent(button,null);

		}
	}
}
