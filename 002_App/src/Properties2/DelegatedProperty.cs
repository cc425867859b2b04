/*
 * Adapts a set of caller-supplied delegates into one grid row. Reads and writes go through the
 * getter and setter, checks go through the validator, and visibility, enablement, color, error
 * text, list values and children each come from their own optional delegate. A null delegate makes
 * its query fall back to a fixed answer: default value, no-op write, valid, visible, enabled,
 * Color.Empty or null. The public object-typed members cast to T0 and forward to protected virtual
 * methods, which subclasses override to back a row with other storage.
 */
using System;
using System.Drawing;
using PropertyGrid2;

namespace Properties2
{
    /// <summary>
    /// A class for tracking data and functions used in the Configuration Grid for each line item being displayed
    /// </summary>
    internal class DelegatedProperty<T0> : IGridPropertyItem
    {
        /// <summary>
        /// Read only by ErrorText; when true, a row whose visibility delegate returns false reports
        /// no error text.
        /// </summary>
        private bool showErrors;

        private readonly Func<T0> getterFunc;

        private readonly Action<T0> setterAction;

        private NameValidatorHandler<T0> validator;

        private Func<string[]> displayedValuesSource;

        private Func<bool> visibleFunc;

        private Func<bool> enabledFunc;

        private Func<string> errorTextFunc;

        private Func<IGridObjectCollection> childrenFunction;

        private Func<Color> colorFunc;

        /// <summary>
        /// Shared do-nothing delegates for subclasses that override GetPropertyValue and
        /// SetPropertyValue and so never call the getter or setter; the getter yields default(T0),
        /// e.g. null for string.
        /// </summary>
        public static Func<T0> DefaultGetter
        {
            get => defaultGetter;
        }

        public static Action<T0> DefaultSetter
        {
            get => defaultSetter;
        }

        /// <summary>
        /// Builds a row that exposes a child collection, with every other optional delegate left
        /// null.
        /// </summary>
        public DelegatedProperty(Func<T0> getter, Action<T0> setter, Func<IGridObjectCollection> collFunc) : this(getter, setter, null, null, null, null, null, collFunc, null)
        {
        }

        /// <summary>
        /// Builds a row whose drop-down list comes from displayedValuesNeeded, with every other
        /// optional delegate left null.
        /// </summary>
        public DelegatedProperty(Func<T0> getter, Action<T0> setter, Func<string[]> displayedValuesNeeded) : this(getter, setter, (NameValidatorHandler<T0>)null, displayedValuesNeeded, (Func<string>)null, (Func<bool>)null, (Func<bool>)null, (Func<IGridObjectCollection>)null, (Func<Color>)null)
        {
        }

        public DelegatedProperty(Func<T0> getter, Action<T0> setter, NameValidatorHandler<T0> validator = null, Func<string[]> displayedValuesNeeded = null, Func<string> errorTextFunc = null, Func<bool> visibleFunc = null, Func<bool> enabledFunc = null, Func<IGridObjectCollection> collFunc = null, Func<Color> colorFunc = null)
        {
            this.getterFunc = getter;
            this.setterAction = setter;
            this.Validator = validator;
            this.DisplayedValuesSource = displayedValuesNeeded;
            // SetColorFunc is overloaded by parameter type: the Func<bool> overload stores
            // visibleFunc, the Func<string> one stores errorTextFunc and the Func<Color> one
            // stores colorFunc, so these three calls fill three different fields.
            this.SetColorFunc(visibleFunc);
            this.SetEnabledFunc(enabledFunc);
            this.SetColorFunc(errorTextFunc);
            this.ChildrenFunction = collFunc;
            this.SetColorFunc(colorFunc);
        }

        public object GetProperty()
        {
            return this.GetPropertyValue();
        }

        protected virtual T0 GetPropertyValue()
        {
            // A null getter yields default(T0), e.g. 0 for int or null for a reference type.
            return (this.getterFunc == null) ? default(T0) : this.getterFunc();
        }

        public void SetProperty(object value)
        {
            // The cast throws InvalidCastException for a value of another type before any setter
            // runs; with a null setter the write is silently dropped.
            this.SetPropertyValue((T0)value);
        }

        protected virtual void SetPropertyValue(T0 value)
        {
            if (this.setterAction != null)
            {
                this.setterAction(value);
            }
        }

        public bool ValidateProperty(object value, ref string errorText)
        {
            return this.Validate((T0)value, ref errorText);
        }

        protected virtual bool Validate(T0 value, ref string errorText)
        {
            // With no validator every value passes and errorText is left untouched; otherwise the
            // validator's answer is returned and it may fill errorText.
            return this.Validator == null || this.Validator(value, ref errorText);
        }

        public bool HasValidator()
        {
            return this.Validator != null;
        }

        public virtual Type PropertyType
        {
            get
            {
                return typeof(T0);
            }
        }

        public virtual bool IsVisible()
        {
            // The delegate is evaluated on every call, so visibility follows whatever state it
            // reads; no delegate means visible.
            if (this.GetVisibleFunc() != null)
            {
                return this.GetVisibleFunc()();
            }
            return true;
        }

        public virtual bool IsEnabled()
        {
            if (this.GetEnabledFunc() != null)
            {
                return this.GetEnabledFunc()();
            }
            return true;
        }

        public void SetEnabled(bool enabled)
        {
            this.SetEnabledValue(enabled);
        }

        /// <summary>
        /// Empty here, so SetEnabled has no effect unless a subclass overrides this; IsEnabled
        /// still answers from the enabled delegate.
        /// </summary>
        protected virtual void SetEnabledValue(bool enabled)
        {
        }

        public Color GetColor()
        {
            if (this.GetColorFunc() != null)
            {
                return this.GetColorFunc()();
            }
            // Color.Empty is returned when no color delegate is set.
            return Color.Empty;
        }

        public virtual int ImageIndex()
        {
            // Base rows return -1; ReferenceProperty overrides this to choose an index from its
            // property's state.
            return -1;
        }

        public virtual string[] DisplayedValuesNeeded()
        {
            if (this.DisplayedValuesSource != null)
            {
                return this.DisplayedValuesSource();
            }
            // Null when no source is set; ReferenceProperty takes null as the cue to use the
            // property's own list values.
            return null;
        }

        public virtual string ErrorText
        {
            get
            {
                // The visibility test applies only while showErrors is set: then showErrors true
                // with visibleFunc returning false yields null even if errorTextFunc has text,
                // while with showErrors false the error delegate runs regardless of visibility.
                if (this.GetShowErrors())
                {
                    Func<bool> func = this.GetVisibleFunc();
                    if (func != null && !func())
                    {
                        return null;
                    }
                }
                if (this.GetErrorTextFunc() == null)
                {
                    return null;
                }
                return this.GetErrorTextFunc()();
            }
        }

        public bool GetShowErrors()
        {
            return this.showErrors;
        }

        public void SetShowErrors(bool value)
        {
            this.showErrors = value;
        }

        public virtual IGridObjectCollection GetChildren()
        {
            if (this.ChildrenFunction != null)
            {
                return this.ChildrenFunction();
            }
            return null;
        }

        public NameValidatorHandler<T0> Validator
        {
            get
            {
                return this.validator;
            }
            set
            {
                this.validator = value;
            }
        }

        public Func<string[]> DisplayedValuesSource
        {
            get
            {
                return this.displayedValuesSource;
            }
            set
            {
                this.displayedValuesSource = value;
            }
        }

        //'get' and 'set' functions for IsVisibleFunc
        public Func<bool> GetVisibleFunc()
        {
            return this.visibleFunc;
        }

        /// <summary>
        /// Stores the delegate returned by GetVisibleFunc and used by IsVisible and ErrorText.
        /// </summary>
        public void SetColorFunc(Func<bool> value)
        {
            this.visibleFunc = value;
        }

        //'get' and 'set' functions for IsEnabledFunc
        public Func<bool> GetEnabledFunc()
        {
            return this.enabledFunc;
        }

        public void SetEnabledFunc(Func<bool> value)
        {
            this.enabledFunc = value;
        }

        //'get' and 'set' functions for ErrorTextFunc
        public Func<string> GetErrorTextFunc()
        {
            return this.errorTextFunc;
        }

        /// <summary>
        /// Stores the delegate returned by GetErrorTextFunc; a Func&lt;string&gt; argument selects
        /// this overload.
        /// </summary>
        public void SetColorFunc(Func<string> value)
        {
            this.errorTextFunc = value;
        }

        public Func<IGridObjectCollection> ChildrenFunction
        {
            get
            {
                return this.childrenFunction;
            }
            set
            {
                this.childrenFunction = value;
            }
        }

        //'get' and 'set' functions for ColorFunc
        public Func<Color> GetColorFunc()
        {
            return this.colorFunc;
        }

        public void SetColorFunc(Func<Color> value)
        {
            this.colorFunc = value;
        }

        /// <summary>
        /// Static fields are per closed generic type, so DelegatedProperty&lt;string&gt; and
        /// DelegatedProperty&lt;int&gt; each hold their own instances.
        /// </summary>
        private static readonly Func<T0> defaultGetter = () => default(T0);

        private static readonly Action<T0> defaultSetter = value => { };
    }
}
