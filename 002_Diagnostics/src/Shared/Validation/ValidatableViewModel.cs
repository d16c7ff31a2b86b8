using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Validation.Rules;
using DisplayInfo.Controls.ViewModels;

namespace Diagnostics.Shared.Validation
{
    /// <summary>
    /// Base of the view models that validate their fields and children.
    /// </summary>
    /// <remarks>
    /// A view model registers its validated fields, children and groups in
    /// <see cref="SetupValidationRulesOverride"/>. <see cref="Revalidate"/> runs every validator once
    /// and combines the results into <see cref="ValidationResult"/>; a changed property re-runs the
    /// validator of its field (and of the fields that depend on it) at once, and the next pass then
    /// keeps that result, so each validator runs once per update.
    /// </remarks>
    public abstract partial class ValidatableViewModel : ViewModel
    {
        #region Fields

        private static readonly ValidationRuleBase DefaultRules = ValidationRuleBase.CreateDefaults();

        private readonly Dictionary<string, Func<ValidationResult>> _fields = new Dictionary<string, Func<ValidationResult>>();
        private readonly Dictionary<string, ValidatableViewModel> _children = new Dictionary<string, ValidatableViewModel>();
        private readonly Dictionary<string, List<string>> _groups = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, ValidationResult> _results = new Dictionary<string, ValidationResult>();
        private readonly HashSet<string> _freshFields = new HashSet<string>();
        private readonly Dictionary<string, string> _validatedNames = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> _dependentNames = new Dictionary<string, List<string>>();

        private ValidationRuleBase _ruleBase;
        private ValidationResult _validationResult = new ValidationResult(ValidationStatus.Okay);
        private object _lastPass;
        private bool _isRevalidating;

        #endregion

        #region Constructor

        protected ValidatableViewModel()
        {
            for (var type = GetType(); type != typeof(ValidatableViewModel); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<ValidationPropertyAttribute>();
                    var propertyName = field.Name.TrimStart('_');
                    if (attribute != null && propertyName.Length > 0)
                    {
                        _validatedNames[char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1)] = attribute.PropertyName;
                    }
                }

                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    foreach (var attribute in property.GetCustomAttributes<DependentValidationAttribute>())
                    {
                        if (!_dependentNames.ContainsKey(property.Name))
                        {
                            _dependentNames[property.Name] = new List<string>();
                        }

                        _dependentNames[property.Name].Add(attribute.DependentProperty);
                    }
                }
            }

            PropertyChanged += OnValidatedPropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the combined result of this view model's fields and children.
        /// </summary>
        public ValidationResult ValidationResult
        {
            get { return _validationResult; }
            protected set { ChangeAndNotify(ref _validationResult, value); }
        }

        /// <summary>
        /// Gets the result of each validated field, child and group by name.
        /// </summary>
        public IReadOnlyDictionary<string, ValidationResult> ValidationResults => _results;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the rules that results are created from, here and in every child.
        /// </summary>
        public void SetRuleDatabase(ValidationRuleBase ruleBase)
        {
            _ruleBase = ruleBase;
            // Every result is created again under the new rules at the next pass.
            _freshFields.Clear();
            foreach (var child in _children.Values)
            {
                child.SetRuleDatabase(ruleBase);
            }
        }

        /// <summary>
        /// Runs every validator of this view model and its children once, and combines the results.
        /// </summary>
        public void Revalidate()
        {
            Revalidate(new object());
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Registers the validated fields, children and groups of this view model.
        /// Implementations MUST call 'AddValidatedField' for each of its fields AND SHOULD call
        /// 'AddToGroup'.
        /// </summary>
        protected virtual void SetupValidationRulesOverride()
        {
        }

        /// <summary>
        /// Creates the result of a rule; a disabled rule gives an Okay result.
        /// </summary>
        protected ValidationResult CreateResultForRule(ValidationRule rule)
        {
            return (_ruleBase ?? DefaultRules).CreateResult(rule);
        }

        /// <summary>
        /// Registers a field that is shown with a result but has no check of its own.
        /// </summary>
        protected void AddValidatedField(string name)
        {
            AddValidatedField(name, null);
        }

        /// <summary>
        /// Registers a field and the validator that checks it.
        /// </summary>
        protected void AddValidatedField(string name, Func<ValidationResult> validator)
        {
            _fields[name] = validator;
            _freshFields.Remove(name);
            if (!_results.ContainsKey(name))
            {
                _results[name] = new ValidationResult(ValidationStatus.Okay);
            }
        }

        /// <summary>
        /// Registers a field holding a DisplayPort counter, which fails with <paramref name="rule"/>
        /// when it is not zero.
        /// </summary>
        protected void AddValidatedDisplayPortCounterField(string name, ValidationRule rule, Func<int> value)
        {
            AddValidatedField(name, () => CreateResultForRule(value() != 0 ? rule : ValidationRule.Okay));
        }

        /// <summary>
        /// Registers a child view model, which takes this view model's rules and sets up its own.
        /// </summary>
        protected void AddValidatedChild(string name, ValidatableViewModel child)
        {
            RemoveChild(name);
            _children[name] = child;
            child.PropertyChanged += OnChildPropertyChanged;

            child.SetRuleDatabase(_ruleBase);
            InheritValidationServices(child);
            child.SetupValidationRulesCore();
            _results[name] = child.ValidationResult;
        }

        /// <summary>
        /// Adds validated names to a group, whose result is the worst of theirs.
        /// </summary>
        protected void AddToGroup(string group, params string[] names)
        {
            if (!_groups.ContainsKey(group))
            {
                _groups[group] = new List<string>();
            }

            _groups[group].AddRange(names.Except(_groups[group]).ToList());
        }

        /// <summary>
        /// Removes a group.
        /// </summary>
        protected void RemoveGroup(string group)
        {
            if (_groups.Remove(group))
            {
                _results.Remove(group);
            }
        }

        /// <summary>
        /// Removes the field, child or group of that name.
        /// </summary>
        /// <returns>True when anything of that name was registered.</returns>
        protected bool RemoveValidatable(string name)
        {
            var removed = _fields.Remove(name) | RemoveChild(name) | _groups.Remove(name);
            _freshFields.Remove(name);
            _results.Remove(name);
            return removed;
        }

        #endregion

        #region Private Methods

        partial void InheritValidationServices(ValidatableViewModel child);

        private void SetupValidationRulesCore()
        {
            foreach (var name in _children.Keys.ToList())
            {
                RemoveChild(name);
            }

            _fields.Clear();
            _groups.Clear();
            _results.Clear();
            _freshFields.Clear();
            SetupValidationRulesOverride();
        }

        private bool RemoveChild(string name)
        {
            ValidatableViewModel child;
            if (!_children.TryGetValue(name, out child))
            {
                return false;
            }

            child.PropertyChanged -= OnChildPropertyChanged;
            _children.Remove(name);
            return true;
        }

        private void Revalidate(object pass)
        {
            // A child registered under two parents is still validated once per pass.
            if (_lastPass == pass)
            {
                return;
            }

            _lastPass = pass;
            _isRevalidating = true;
            try
            {
                foreach (var child in _children.Values.ToList())
                {
                    child.Revalidate(pass);
                }

                foreach (var field in _fields.ToList())
                {
                    // A field validated on its change since the last pass keeps that result.
                    if (!_freshFields.Contains(field.Key))
                    {
                        _results[field.Key] = Validate(field.Value);
                    }
                }

                _freshFields.Clear();
            }
            finally
            {
                _isRevalidating = false;
            }

            // A view model that validates nothing keeps the result assigned to it.
            if (_fields.Count > 0 || _children.Count > 0)
            {
                UpdateResult();
            }
        }

        private static ValidationResult Validate(Func<ValidationResult> validator)
        {
            return validator?.Invoke() ?? new ValidationResult(ValidationStatus.Okay);
        }

        private void UpdateResult()
        {
            foreach (var child in _children)
            {
                _results[child.Key] = child.Value.ValidationResult;
            }

            foreach (var group in _groups)
            {
                _results[group.Key] = new ValidationResult(null, group.Value.Where(_results.ContainsKey).Select(name => _results[name]));
            }

            var inner = _fields.Keys.Where(_results.ContainsKey).Select(name => _results[name])
                .Concat(_children.Values.Select(child => child.ValidationResult));
            ValidationResult = new ValidationResult((this as IAlarmSource)?.AlarmSource, inner);
            OnNamedPropertyChanged(nameof(ValidationResults));
        }

        private void OnValidatedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == null || e.PropertyName == nameof(ValidationResult) || e.PropertyName == nameof(ValidationResults))
            {
                return;
            }

            string validatedName;
            List<string> dependentNames;
            var names = new List<string> { e.PropertyName };
            if (_validatedNames.TryGetValue(e.PropertyName, out validatedName))
            {
                names.Add(validatedName);
            }

            if (_dependentNames.TryGetValue(e.PropertyName, out dependentNames))
            {
                names.AddRange(dependentNames);
            }

            var isChanged = false;
            foreach (var name in names.Distinct().Where(_fields.ContainsKey).ToList())
            {
                _results[name] = Validate(_fields[name]);
                _freshFields.Add(name);
                isChanged = true;
            }

            if (isChanged && !_isRevalidating)
            {
                UpdateResult();
            }
        }

        private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ValidationResult) && !_isRevalidating)
            {
                UpdateResult();
            }
        }

        #endregion
    }
}
