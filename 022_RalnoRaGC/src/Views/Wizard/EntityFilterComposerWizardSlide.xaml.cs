/*
 * Lets the user narrow an entity list by four dropdowns (entity type, entity group, salesman and
 * sales zone) and turns those choices into a DevExpress CriteriaOperator. The constructor fills
 * each dropdown's source with a -1 "no filter" placeholder followed by the loaded entries.
 * SlideLoaded takes the wizard object's FilterCriteria, pulls out the equality and Contains
 * operands it recognises, shows their values in the dropdowns and keeps the rest in _filter.
 * Result then adds the chosen values back as an And group combined with that remainder. The
 * EditValueChanged handlers keep one summary line per choice up to date.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Data.Filtering;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Lógica de interacción para EntityFilterComposerWizardSlide.xaml
    /// </summary>
    public partial class EntityFilterComposerWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// Supplies KeyId and the starting FilterCriteria, and its NotShowClient and
        /// NotShowSupplier flags decide which type keys are offered.
        /// </summary>
        private EntityFilterComposerWizardObject _obj;
        /// <summary>
        /// Holds the criteria left after SlideLoaded removes the operands it maps to dropdowns;
        /// Result merges the user's choices into it and returns it.
        /// </summary>
        private CriteriaOperator _filter = null;
        /// <summary>
        /// Keys are entity type ids in brackets, such as "[3]", and are matched with Contains
        /// against TypeHolder. The brackets keep "[3]" from matching inside "[13]". The "[-1]"
        /// entry means no type filter.
        /// </summary>
        private Dictionary<string, string> _entityTypes = new Dictionary<string, string>() { { "[-1]", RalnoRa.Utils.Localization.Language.Translate(14412) } };
        /// <summary>
        /// Each of these lists starts with an Id -1 entry, which Result and SlideLoaded treat as no
        /// filter on that field.
        /// </summary>
        private List<EntityGroups> _entityGroups = new List<EntityGroups>() { new EntityGroups() { Id= -1, Description = RalnoRa.Utils.Localization.Language.Translate(14412)} };
        private List<UserBE> _users = new List<UserBE>() { new UserBE() { Id = -1, Name = RalnoRa.Utils.Localization.Language.Translate(14412) } };
        private List<SalesZone> _salesZones = new List<SalesZone>() { new SalesZone() { Id = -1, Name = RalnoRa.Utils.Localization.Language.Translate(4223) } };

        #region Resources
        /// <summary>
        /// Indices 0 to 4 are fixed texts: the intro and the four unfiltered summaries. Indices 5
        /// to 8 are templates whose &lt;&lt;value&gt;&gt; the handlers replace with the chosen
        /// type, group, user or zone name.
        /// </summary>
        private List<string> _summary = new List<string>() {
            RalnoRa.Utils.Localization.Language.Translate(44409),
            RalnoRa.Utils.Localization.Language.Translate(44410),
            RalnoRa.Utils.Localization.Language.Translate(44411),
            RalnoRa.Utils.Localization.Language.Translate(44412),
            RalnoRa.Utils.Localization.Language.Translate(44413),
            RalnoRa.Utils.Localization.Language.Translate(44414), //<<value>>
            RalnoRa.Utils.Localization.Language.Translate(44415), //<<value>>
            RalnoRa.Utils.Localization.Language.Translate(44416), //<<value>>
            RalnoRa.Utils.Localization.Language.Translate(44417) //<<value>>
        };
        #endregion

        #region Helper properties...
        public string KeyId { set; get; }
        public string NextButtonText { get { return null; } }
        public object Result
        {
            // Builds an And group from every dropdown whose value is set and is not the -1
            // placeholder, then merges it into _filter, which is updated in place. With no
            // choices, _filter is returned unchanged and may be null.
            get
            {
                
                int _id;
                GroupOperator go = new GroupOperator(GroupOperatorType.And);

                // The entity type is matched as a substring of TypeHolder; for example, key "[3]"
                // produces Contains([TypeHolder], '[3]').
                if (entityType.EditValue != null && !String.IsNullOrEmpty(entityType.EditValue.ToString()) && entityType.EditValue != "[-1]")
                {
                    go.Operands.Add (
                        new FunctionOperator(FunctionOperatorType.Contains, 
                            new OperandProperty("TypeHolder"), 
                            new OperandValue(entityType.EditValue)
                        )
                    );
                }

                // A value that does not parse as an integer adds no operand, and the -1
                // placeholder adds none either.
                if (salesGroup.EditValue != null && Int32.TryParse(salesGroup.EditValue.ToString(), out _id) && _id != -1)
                {
                    go.Operands.Add(new BinaryOperator("EntityGroupId", _id, BinaryOperatorType.Equal));
                }

                if (salesMan.EditValue != null && Int32.TryParse(salesMan.EditValue.ToString(), out _id) && _id != -1)
                {
                    go.Operands.Add(new BinaryOperator("SalesMan", _id, BinaryOperatorType.Equal));
                }

                if (salesArea.EditValue != null && Int32.TryParse(salesArea.EditValue.ToString(), out _id) && _id != -1)
                {
                    go.Operands.Add(new BinaryOperator("SalesZoneId", _id, BinaryOperatorType.Equal));
                }

                // Example: a remaining And(A) plus group 5 gives And(A, EntityGroupId = 5), while
                // a remaining Or(A, B) gives And(EntityGroupId = 5, Or(A, B)).
                if (go.Operands.Count > 0)
                {
                    // Merge the user filter with the previous filter...
                    if (_filter != null)
                    {

                        // An existing And group gets the new operands appended in place.
                        if (_filter is GroupOperator && ((GroupOperator)_filter).OperatorType == GroupOperatorType.And)
                        {

                            ((GroupOperator)_filter).Operands.AddRange(go.Operands);

                        }
                        else if (_filter != null)
                        {

                            // Any other criterion, including an Or group, is wrapped into the new
                            // And group, so it is still required alongside the user's choices.
                            go.Operands.Add(_filter);
                            _filter = go;

                        }

                    }
                    else
                    {

                        _filter = go;

                    }
                }

                return _filter;
            }
        }
        public List<Button> ExtraButtons { get { return null; } }

        #endregion

        #region Conmstructors...
        /// <summary>
        /// The lookup lists are built before InitializeComponent and bound after it, because the
        /// named editors are assigned only when the XAML loads.
        /// </summary>
        public EntityFilterComposerWizardSlide(EntityFilterComposerWizardObject obj)
        {
            _obj = obj;
            this.KeyId = _obj.KeyId;

            // Each loaded type is keyed by its bracketed id, the same form that SlideLoaded and
            // Result compare with TypeHolder.
            foreach (var _entityType in (new EntityTypesPresenter()).GetEntityList(false))
            {
                _entityTypes.Add("[" + _entityType.Id.ToString() + "]", _entityType.Description);
            }
            // Type keys "[0]" and "[1]" are dropped when the wizard object asks to hide them.
            // SlideLoaded then no longer recognises a Contains operand for those keys and leaves
            // it in _filter.
            if (_obj.NotShowClient)
            {
                _entityTypes.Remove("[0]");
            }
            if (_obj.NotShowSupplier)
            {
                _entityTypes.Remove("[1]");
            }
            _entityGroups.AddRange((new EntityGroupsPresenter()).GetEntityList(false));
            _users.AddRange(GlobalVars.GlobalListEmployee);
            _salesZones.AddRange(GlobalVars.GlobalListSalesZones);
            _salesZones.RemoveAt(1);

            this.InitializeComponent();
            entityType.ItemsSource = _entityTypes;
            salesGroup.ItemsSource = _entityGroups;
            salesMan.ItemsSource = _users;
            salesArea.ItemsSource = _salesZones;
            // Only the intro text is set here; the other summary lines are filled when SlideLoaded
            // sets the dropdown values.
            summary_intro.Text = _summary[0];
        }
        #endregion

        #region Events...
        public event EventHandler RequestAdvancedFilter;
        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;
        #endregion

        #region Public methods...
        public void SlideLoaded()
        {

            // The starting criteria are read from the wizard object each time the slide is shown,
            // replacing whatever _filter held before.
            _filter = _obj.FilterCriteria;

            // We initialize the interface...
            bool entityTypeFilterFound = false;
            bool entityGroupFilterFound = false;
            bool userFilterFound = false;
            bool zoneFilterFound = false;
            if ( _filter != null )
            {
                if ( _filter is GroupOperator )
                {
                    GroupOperator _operator = (GroupOperator)_filter;
                    // Walks backwards so that removing the current operand does not shift the ones
                    // still to visit.
                    for ( int i = _operator.Operands.Count - 1; i >= 0; i-- )
                    {
                        if ( _operator.Operands[i] is BinaryOperator )
                        {
                            BinaryOperator _subOp = (BinaryOperator)_operator.Operands[i];
                            // Only Property = Value comparisons are mapped. Any other binary
                            // operand, or a value whose text is not an integer, stays in the
                            // group.
                            if ( _subOp.OperatorType == BinaryOperatorType.Equal && _subOp.LeftOperand is OperandProperty && _subOp.RightOperand is OperandValue )
                            {
                                int _operand;
                                object _value = ( (OperandValue)_subOp.RightOperand ).Value;
                                switch ( ( (OperandProperty)_subOp.LeftOperand ).PropertyName )
                                {
                                    case "EntityGroupId":
                                        // The dropdown takes the parsed int, and the operand is
                                        // removed so that Result can add it again from the
                                        // dropdown's current value.
                                        if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                        {
                                            entityGroupFilterFound = true;
                                            salesGroup.EditValue = _operand;
                                            _operator.Operands.Remove(_subOp);
                                        }
                                        break;
                                    case "SalesMan":
                                        if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                        {
                                            userFilterFound = true;
                                            salesMan.EditValue = _operand;
                                            _operator.Operands.Remove(_subOp);
                                        }
                                        break;
                                    case "SalesZoneId":
                                        if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                        {
                                            zoneFilterFound = true;
                                            salesArea.EditValue = _operand;
                                            _operator.Operands.Remove(_subOp);
                                        }
                                        break;
                                }
                            }
                        }
                        else if ( _operator.Operands[i] is FunctionOperator )
                        {
                            FunctionOperator _subOp = (FunctionOperator)_operator.Operands[i];
                            // Contains is accepted with the TypeHolder property on either side.
                            // The value must be a key still present in _entityTypes, otherwise the
                            // operand stays in the group.
                            if ( _subOp.OperatorType == FunctionOperatorType.Contains && _subOp.Operands.Count == 2 && _subOp.Operands[0] != null && _subOp.Operands[1] != null )
                            {
                                string _operand = null;
                                if( _subOp.Operands[0] is OperandProperty && _subOp.Operands[1] is OperandValue && ((OperandProperty)_subOp.Operands[0]).PropertyName == "TypeHolder")
                                {
                                    _operand = ( (OperandValue)_subOp.Operands[1]).Value.ToString();
                                }
                                else if( _subOp.Operands[0] is OperandValue && _subOp.Operands[1] is OperandProperty && ((OperandProperty)_subOp.Operands[1]).PropertyName == "TypeHolder")
                                {
                                    _operand = ( (OperandValue)_subOp.Operands[0]).Value.ToString();
                                }

                                if(!String.IsNullOrEmpty(_operand) && _entityTypes.ContainsKey(_operand))
                                {
                                    entityTypeFilterFound = true;
                                    entityType.EditValue = _operand;
                                    _operator.Operands.Remove(_subOp);
                                }
                            }
                        }

                    }

                    // Collapses the group: an empty group becomes null, and a one-operand group
                    // becomes that operand. For example, And(EntityGroupId = 5, X) leaves X alone.
                    if ( _operator.Operands.Count == 0 )
                    {
                        _filter = null;
                    }
                    else if ( _operator.Operands.Count == 1 )
                    {
                        _filter = _operator.Operands[0];
                    }

                }
                else if ( _filter is BinaryOperator )
                {

                    // A lone criterion is handled the same way as one group operand, and when it
                    // is recognised the whole filter is cleared.
                    BinaryOperator _subOp = (BinaryOperator)_filter;
                    if ( _subOp.OperatorType == BinaryOperatorType.Equal && _subOp.LeftOperand is OperandProperty && _subOp.RightOperand is OperandValue )
                    {
                        int _operand;
                        object _value = ( (OperandValue)_subOp.RightOperand ).Value;
                        switch ( ( (OperandProperty)_subOp.LeftOperand ).PropertyName )
                        {
                            case "EntityGroupId":
                                if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                {
                                    entityGroupFilterFound = true;
                                    salesGroup.EditValue = _operand;
                                    _filter = null;
                                }
                                break;
                            case "SalesMan":
                                if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                {
                                    userFilterFound = true;
                                    salesMan.EditValue = _operand;
                                    _filter = null;
                                }
                                break;
                            case "SalesZoneId":
                                if ( _value != null && int.TryParse(_value.ToString(), out _operand) )
                                {
                                    zoneFilterFound = true;
                                    salesArea.EditValue = _operand;
                                    _filter = null;
                                }
                                break;
                        }

                    }

                }
                else if ( _filter is FunctionOperator )
                {

                    // A lone Contains on TypeHolder is treated like the grouped case and clears
                    // _filter only when its value is a known type key.
                    FunctionOperator _subOp = (FunctionOperator)_filter;
                     if ( _subOp.OperatorType == FunctionOperatorType.Contains && _subOp.Operands.Count == 2 && _subOp.Operands[0] != null && _subOp.Operands[1] != null )
                    {
                        string _operand = null;
                        if( _subOp.Operands[0] is OperandProperty && _subOp.Operands[1] is OperandValue && ((OperandProperty)_subOp.Operands[0]).PropertyName == "TypeHolder")
                        {
                            _operand = ( (OperandValue)_subOp.Operands[1]).Value.ToString();
                        }
                        else if( _subOp.Operands[0] is OperandValue && _subOp.Operands[1] is OperandProperty && ((OperandProperty)_subOp.Operands[1]).PropertyName == "TypeHolder")
                        {
                            _operand = ( (OperandValue)_subOp.Operands[0]).Value.ToString();
                        }

                        if(!String.IsNullOrEmpty(_operand) && _entityTypes.ContainsKey(_operand))
                        {
                            entityTypeFilterFound = true;
                            entityType.EditValue = _operand;
                            _filter = null;
                        }
                    }
                }
            }
            // Every dropdown not set from the criteria goes back to its -1 placeholder, so values
            // from an earlier visit do not linger.
            if ( !entityTypeFilterFound )
            {
                entityType.EditValue = "[-1]";
            }
            if ( !entityGroupFilterFound )
            {
                salesGroup.EditValue = -1;
            }
            if ( !userFilterFound )
            {
                salesMan.EditValue = -1;
            }
            if ( !zoneFilterFound )
            {
                salesArea.EditValue = -1;
            }
        }
        public void SlideUnLoaded()
        {
        }
        public bool CanNavigatePreviousSlide() { return true; }
        public bool CanNavigateNextSlide() { return true; }
        #endregion

        #region EventHandlers...
        /// <summary>
        /// Raises RequestAdvancedFilter for its subscribers and does nothing when there are none.
        /// </summary>
        private void ShowAdvancedFilterRequest(object sender, RoutedEventArgs e)
        {
            if (RequestAdvancedFilter != null) RequestAdvancedFilter(this, new EventArgs());
        }
        /// <summary>
        /// A key of "[-1]" shows the fixed text at index 1. Any other key fills the index 5
        /// template, and a key not in _entityTypes leaves the summary as it was.
        /// </summary>
        private void entityType_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue != null && !String.IsNullOrEmpty(e.NewValue.ToString()))
            {

                var id = e.NewValue.ToString();
                if (id == "[-1]")
                {
                    summary_type.Text = _summary[1];
                }
                else if(_entityTypes.ContainsKey(id))
                {
                    summary_type.Text = _summary[5].Replace("<<value>>", _entityTypes[id]);
                }

            }
        }
        /// <summary>
        /// Only boxed Int32 values update the summary. Negative ids show the fixed text at index 2,
        /// and an id with no matching group or with an empty description leaves the text unchanged.
        /// </summary>
        private void salesGroup_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue is Int32)
            {

                var id = (Int32)e.NewValue;
                if (id < 0)
                {

                    summary_group.Text = _summary[2];

                }
                else
                {

                    var _entityGroup = _entityGroups.FirstOrDefault(x => x.Id == id);
                    if (_entityGroup != null && !String.IsNullOrEmpty(_entityGroup.Description))
                    {
                        summary_group.Text = _summary[6].Replace("<<value>>", _entityGroup.Description);
                    }

                }

            }
        }
        /// <summary>
        /// Works like the group handler, but looks the id up in _users and fills the index 7
        /// template with the user's Name.
        /// </summary>
        private void salesMan_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue is Int32)
            {

                var id = (Int32)e.NewValue;
                if (id < 0)
                {

                    summary_user.Text = _summary[3];

                }
                else
                {

                    var _user = _users.FirstOrDefault(x => x.Id == id);
                    if (_user != null && !String.IsNullOrEmpty(_user.Name))
                    {
                        summary_user.Text = _summary[7].Replace("<<value>>", _user.Name);
                    }

                }

            }
        }
        /// <summary>
        /// Negative ids, including the -1 placeholder, use the fixed text at index 4. Other ids
        /// look up the zone and fill the index 8 template with its Description.
        /// </summary>
        private void salesArea_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue is Int32)
            {

                var id = (Int32)e.NewValue;
                if (id < 0)
                {

                    summary_zone.Text = _summary[4];

                }
                else
                {

                    var _zone = _salesZones.FirstOrDefault(x => x.Id == id);
                    if (_zone != null && !String.IsNullOrEmpty(_zone.Description))
                    {
                        summary_zone.Text = _summary[8].Replace("<<value>>", _zone.Description);
                    }

                }

            }
        }
        #endregion
    }
}
