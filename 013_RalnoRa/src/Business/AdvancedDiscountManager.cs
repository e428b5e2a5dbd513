using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Applies the advanced discounts (table advanceddiscount) to a sale. A manager takes, when it is
    /// made, the discounts valid here and now: active, for this terminal, on today's week day and
    /// between their start and end dates. Of these, the ones whose target filter matches the
    /// document's customer (<see cref="LoadDiscountsForTarget"/>) are applied, in their order; each
    /// discount's template computes the changes, and a discount that is not cumulative and
    /// changes something ends the run.
    /// </summary>
    public class AdvancedDiscountManager
    {
        private static readonly object _lock = new object();
        private static bool _reloadPending;

        private readonly List<AdvancedDiscount> _validDiscounts;
        private List<AdvancedDiscount> _matchedDiscounts;

        private static List<AdvancedDiscount> _discounts;

        /// <summary>
        /// All the discounts, as the configuration screens edit them; read on first use.
        /// </summary>
        public static List<AdvancedDiscount> Discounts
        {
            get
            {
                if (_discounts == null)
                    LoadDiscounts();
                return _discounts;
            }
            set { _discounts = value; }
        }

        /// <summary>
        /// The discount template types (implementations of IDiscountObjectTemplate) a discount can use.
        /// </summary>
        public static List<Type> DiscountTemplates
        {
            get
            {
                if (GlobalVars.GlobalListAdvancedDiscountTemplates == null)
                    GlobalVars.LoadAdvancedDiscountTemplatesList();
                return GlobalVars.GlobalListAdvancedDiscountTemplates;
            }
        }

        public static void LoadDiscounts()
        {
            lock (_lock)
            {
                Discounts = new AdvancedDiscountProvider().GetAll();
                _reloadPending = false;
            }
        }

        /// <summary>
        /// Drops a discount changed elsewhere; the discounts are read again for the next manager.
        /// </summary>
        public static void FreeFromCache(AdvancedDiscount discount)
        {
            lock (_lock)
            {
                if (discount != null)
                    _discounts?.RemoveAll(x => x.Id == discount.Id);
                _reloadPending = true;
            }
        }

        public AdvancedDiscountManager()
            : this(DateTime.Now, IniFile.Terminal)
        {
        }

        public AdvancedDiscountManager(DateTime now, int terminal)
        {
            lock (_lock)
            {
                if (_reloadPending)
                    LoadDiscounts();
                _validDiscounts = (Discounts ?? new List<AdvancedDiscount>()).Where(d => IsValid(d, now, terminal)).OrderBy(d => d.Order).ToList();
            }
            _matchedDiscounts = _validDiscounts.Where(d => !HasCriteria(d.TargetObject)).ToList();
        }

        public bool HasDiscounts => _validDiscounts.Count > 0;

        public bool HasMatchedLineDiscounts => _matchedDiscounts.Any(d => d.AppliedTo == AdvancedDiscount.AppliesTo.Line);

        /// <summary>
        /// Keeps the discounts for everyone and those whose target filter matches the customer.
        /// </summary>
        public void LoadDiscountsForTarget(AdvancedDiscountTarget target)
        {
            _matchedDiscounts = _validDiscounts.Where(d => !HasCriteria(d.TargetObject) || (target != null && Matches(d.TargetObject, target))).ToList();
        }

        public List<AdvancedDiscountSettings> ApplyLineDiscounts(DocumentHeaderBE header, DocumentBodyBE line)
        {
            return ApplyLineDiscounts(header, new List<DocumentBodyBE> { line });
        }

        public List<AdvancedDiscountSettings> ApplyLineDiscounts(DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            return Apply(AdvancedDiscount.AppliesTo.Line, header, lines);
        }

        public List<AdvancedDiscountSettings> ApplyDocumentDiscounts(DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            return Apply(AdvancedDiscount.AppliesTo.Document, header, lines);
        }

        private List<AdvancedDiscountSettings> Apply(AdvancedDiscount.AppliesTo appliesTo, DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            var result = new List<AdvancedDiscountSettings>();
            foreach (var discount in _matchedDiscounts.Where(d => d.AppliedTo == appliesTo))
            {
                var template = GetTemplate(discount);
                var settings = template?.ApplyDiscount(header, lines);
                if (settings == null || settings.Count == 0)
                    continue;

                result.AddRange(settings);
                if (!discount.Cumulative)
                    break;
            }
            return result;
        }

        private static IDiscountObjectTemplate GetTemplate(AdvancedDiscount discount)
        {
            if (discount.Object == null && discount.HasPreCompiledObject && !string.IsNullOrEmpty(discount.PreCompiledObjectType))
            {
                var type = Type.GetType(discount.PreCompiledObjectType);
                if (type != null && typeof(IDiscountObjectTemplate).IsAssignableFrom(type))
                    discount.Object = (IDiscountObjectTemplate)Activator.CreateInstance(type);
            }
            return discount.Object;
        }

        private static bool IsValid(AdvancedDiscount discount, DateTime now, int terminal)
        {
            return discount.Active
                   && discount.IncludedTerminals != null && discount.IncludedTerminals.Contains(terminal)
                   && discount.WeekDaysAvailability.HasFlag(ToWeekDay(now.DayOfWeek))
                   && discount.StartDate.Date <= now.Date && now.Date <= discount.EndDate.Date;
        }

        private static WeekDay ToWeekDay(DayOfWeek day)
        {
            // WeekDay starts on Monday (bit 0) and ends on Sunday (bit 6).
            return (WeekDay)(1 << (((int)day + 6) % 7));
        }

        private static bool HasCriteria(FilterCriteria criteria)
        {
            var group = criteria as FilterCriteriaGroup;
            return criteria is FilterCriteriaOperator || (group?.Criterias != null && group.Criterias.Any(HasCriteria));
        }

        /// <summary>
        /// A group joins its criteria with "And" (the default) or "Or"; an operator compares a
        /// property of the target with its value, or tests it with StartsWith, EndsWith or Contains.
        /// </summary>
        private static bool Matches(FilterCriteria criteria, object target)
        {
            if (criteria is FilterCriteriaGroup group)
            {
                var children = (group.Criterias ?? new List<FilterCriteria>()).Where(HasCriteria).ToList();
                if (children.Count == 0)
                    return true;
                return string.Equals(group.LogicOperator, "Or", StringComparison.OrdinalIgnoreCase)
                    ? children.Any(c => Matches(c, target))
                    : children.All(c => Matches(c, target));
            }

            var op = criteria as FilterCriteriaOperator;
            var property = op == null || string.IsNullOrEmpty(op.VariableName) ? null : target.GetType().GetProperty(op.VariableName);
            if (property == null)
                return false;

            object actual = property.GetValue(target, null);
            string expectedText = Convert.ToString(op.Value, CultureInfo.InvariantCulture) ?? string.Empty;

            if (!string.IsNullOrEmpty(op.FunctionName))
            {
                string actualText = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty;
                switch (op.FunctionName)
                {
                    case "StartsWith": return actualText.StartsWith(expectedText, StringComparison.OrdinalIgnoreCase);
                    case "EndsWith": return actualText.EndsWith(expectedText, StringComparison.OrdinalIgnoreCase);
                    default: return actualText.IndexOf(expectedText, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }

            int? comparison = Compare(actual, expectedText, property.PropertyType);
            switch (op.Operation)
            {
                case "==": return comparison == 0;
                case "!=": return comparison != 0;
                case ">": return comparison > 0;
                case ">=": return comparison >= 0;
                case "<": return comparison < 0;
                case "<=": return comparison <= 0;
                default: return false;
            }
        }

        /// <summary>
        /// Compares the property value with the filter's text in the property's type; null when the
        /// text is not of that type.
        /// </summary>
        private static int? Compare(object actual, string expected, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(DateTime))
            {
                DateTime date;
                if (!DateTime.TryParse(expected, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) && !DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return null;
                return ((DateTime)actual).Date.CompareTo(date.Date);
            }
            if (type == typeof(bool))
            {
                bool flag;
                if (!bool.TryParse(expected, out flag))
                {
                    if (expected == "1") flag = true;
                    else if (expected == "0") flag = false;
                    else return null;
                }
                return ((bool)actual).CompareTo(flag);
            }
            if (type.IsPrimitive || type == typeof(decimal) || type.IsEnum)
            {
                decimal number;
                if (!decimal.TryParse(expected.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                    return null;
                return Convert.ToDecimal(actual, CultureInfo.InvariantCulture).CompareTo(number);
            }
            return string.Compare(Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
