using System;
using GalteZa;

namespace Tables
{
    internal abstract partial class ArrayStateBase<T0, T1> : Bindings.StateInstance where T1: Properties.IExpressionValueConverter<T0>, new()
    {
        #region Variables
        /// <summary>
        /// Value[index, index ...] for states with index values
        /// </summary>
        protected ComponentExtensions.FixedArray<T0> Store;
        /// <summary>
        /// The size of the first dimension if this state is an array, otherwise it is not set
        /// </summary>
        int rowCount;
        /// <summary>
        /// The size of the second dimension if this state is a 2-(or 3)dimensional array, otherwise it is not set
        /// </summary>
        int columnCount;
        /// <summary>
        /// Represents a class other than T0 that performs the calculation or returns the T0 value
        /// </summary>
        static T1 calculator = new T1();
        /// <summary>
        /// Gets the calculator for this state
        /// </summary>
        protected static T1 DefaultElement
        {
            get
            {
                // Static field of a generic class, so one converter is shared by all array states
                // with the same T0 and T1.
                return calculator;
            }
        }
        #endregion
        #region Abstract methods
        /// <summary>
        /// Gets the table value used to initialize an element of the array
        /// </summary>
        protected abstract Expressions2.ExpressionValue GetTableValueForArrayInitialization(Properties2.PropertyInstance property, Storage.ObjectRunSpace runSpace);
        /// <summary>
        /// Gets the repeat group value used to initialize an element of the array
        /// </summary>
        protected abstract Expressions2.ExpressionValue GetRepeatGroupValueForArrayInitialization(AllocationModel.ElementHandle<Properties2.PropertyInstance> prop, int index, Storage.ObjectRunSpace runSpace);
        #endregion
        #region Constructors
        /// <summary>
        /// Construct an instance of an indexed state variable and associate it with the element to which it belongs
        /// </summary>
        public ArrayStateBase(Bindings.StateVariable2 stateVariable, LogExpressions.ElementRunSpace owner)
          : base(stateVariable, owner)
        {
        }
        #endregion
        #region Initialization
        internal override void InitializeStateImpl(Bindings.StateInstance.InitializationMode mode)
        {
            // Both the initial and the reset mode run the same routine as a reset.
            InitializeValues();
        }
        internal override void ResetState()
        {
            InitializeValues();
        }

        /// <summary>
        /// Allocates the values for the current sizes and gives each its initial value. A state
        /// bound to a table or repeat group takes its values from the rows' counting columns, row
        /// by row; any other state gives every element the element type's initial value.
        /// </summary>
        private void InitializeValues()
        {
            int total = ComputeTotalSize();
            if (total < 0)
            {
                Store = null;
                return;
            }
            if (Store == null || Store.Capacity != total)
            {
                Store = new ComponentExtensions.FixedArray<T0>(total);
            }
            Storage.ObjectRunSpace container = (Owner as Storage.ObjectRunSpace) ?? Owner.ParentRunSpace;
            Bindings.StateVariableDefinition definition = this.GetStateVariable().Definition;
            System.Collections.Generic.IList<Bindings.TableRow> rows = null;
            System.Collections.Generic.List<Properties2.PropertyDefinition> columns = null;
            bool fromRepeatGroup = false;
            if (definition.GetBoundTable() != null)
            {
                rows = definition.GetBoundTable().GetTableInfo().Rows;
                columns = definition.GetBoundTable().GetModel().GetColumnList().FindAll(CanSizeArray);
            }
            else if (definition.GetBoundList() != null && Owner.ElementDefinition?.propertyGroup[definition.GetBoundList().PropertyIndex] is Tables.RepeatGroup group)
            {
                rows = group.Rows;
                columns = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(definition.GetBoundList().Definitions.GetPropertyList(), CanSizeArray));
                fromRepeatGroup = true;
            }
            T0 initial = DefaultElement.GetInitialValue(this, container);
            for (int position = 0; position < total; position++)
            {
                T0 value = initial;
                if (rows != null && columns.Count > 0)
                {
                    int row = position / columns.Count;
                    int column = position % columns.Count;
                    if (row < rows.Count)
                    {
                        Properties2.PropertyInstance cell = rows[row][columns[column].PropertyIndex];
                        Expressions2.ExpressionValue cellValue = fromRepeatGroup
                            ? GetRepeatGroupValueForArrayInitialization(new AllocationModel.ElementHandle<Properties2.PropertyInstance>(cell), row, container)
                            : GetTableValueForArrayInitialization(cell, container);
                        value = DefaultElement.FromExpressionResult(initial, cellValue, position, this);
                    }
                }
                Store[position] = value;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the size of the first dimension
        /// </summary>
        public override int Rows
        {
            get
            {
                // Zero until the sizes are computed.
                return rowCount;
            }
        }
        /// <summary>
        /// Gets the size of the second dimension
        /// </summary>
        public override int Columns
        {
            get
            {
                return columnCount;
            }
        }
        /// <summary>
        /// Gets the dimensionality of a state that has indices
        /// </summary>
        uint Dimensions
        {
            get
            {
                return this.GetStateVariable().Definition.GetDimensionCount();
            }
        }

        /// <summary>
        /// Used to convert between the 1-based index convention and the 0-based convention used for storing arrays
        /// </summary>
        private int ToZeroBased(int index)
        {
            // Index 1 maps to 0. Index 0 maps to -1, which callers must reject.
            return index - 1;
        }

        /// <summary>
        /// Gets the storage position for the given indices
        /// </summary>
        public int ComputeIndex(uint[] indices, Bindings.StateInstance state)
        {
            return this.GetStateVariable().Definition.GetFlatIndex(indices, state);
        }
        #endregion #Properties
        #region Public methods
        /// <summary>
        /// Records the row and column bounds and returns the total number of values, or -1 if this state has no indices
        /// </summary>
        private int ComputeTotalSize()
        {
            if (Dimensions > 0)
            {
                int total = 1;
                // Only the first two sizes are kept as row and column counts, and a third
                // dimension affects only the total. Sizes 2 x 3 x 4 give Rows 2, Columns 3 and a
                // total of 24. Any size of 0 makes the total 0.
                for (uint dimension = 0; dimension < this.GetStateVariable().Definition.GetDimensionCount(); dimension++)
                {
                    uint size = this.GetStateVariable().Definition.GetDimensionSize(dimension, this);
                    if (dimension == 0)
                    {
                        rowCount = (int)size;
                    }
                    else if (dimension == 1)
                    {
                        columnCount = (int)size;
                    }
                    total *= (int)size;
                }
                return total;
            }
            // -1 marks a state without indices, which is distinct from an array whose total is 0.
            return -1;
        }
        /// <summary>
        /// Returns whether the column counts of the given property can be used to size the array
        /// </summary>
        protected bool CanSizeArray(Properties2.PropertyDefinition property)
        {
            return this.GetStateVariable().Definition.ColumnCountsForArraySize(property);
        }
        /// <summary>
        /// Sets the value at the given storage position, if the values have been allocated
        /// </summary>
        protected virtual void SetValue(int position, T0 value)
        {
            // A write made before the values are allocated is dropped silently, whereas SetValueAt
            // throws in the same case.
            if (Store == null)
            {
                return;
            }
            Store[position] = value;
        }

        /// <summary>
        /// Copies the values of another indexed state into this one
        /// </summary>
        protected override void CopyFromCore(Bindings.StateInstance source)
        {
            ArrayStateBase<T0, T1> other = source as ArrayStateBase<T0, T1>;
            if (other.Store != null)
            {
                // With equal capacity the existing store is refilled in place. Otherwise a new
                // store is built from the source. If the source has no store, this state keeps its
                // own values.
                if (Store != null && Store.Capacity == other.Store.Capacity)
                {
                    Store.CopyFrom(other.Store);
                    return;
                }
                Store = new ComponentExtensions.FixedArray<T0>(other.Store);
            }
        }
        /// <summary>
        /// A state with index has no single value, so this returns the catch-all value and ignores any value set.
        /// Instead, use one of the functions that takes an index as a parameter.
        /// </summary>
        public override Expressions2.ExpressionValue ExpressionValue
        {
            get
            {
                return Expressions2.ExpressionValue.Any;
            }
            set
            {
            }
        }
        /// <summary>
        /// Has no effect, as a state with index has no single value
        /// </summary>
        public override void SetExpressionValueWithoutRunSpaceNotifications(Expressions2.ExpressionValue value)
        {
        }
        /// <summary>
        /// A state with index has no single initial value either, so this is the catch-all value.
        /// </summary>
        public override Expressions2.ExpressionValue InitialValue => Expressions2.ExpressionValue.Any;
        /// <summary>
        /// Implementation of special case that cannot be implemented in a general fashion as a single value has no single formatted representation
        /// </summary>
        public override string FormattedValue(Descriptors.IStatisticsSettings settings)
        {
            return null;
        }
        /// <summary>
        /// Implementation of special case that cannot be implemented in a general fashion as a single value has no single table representation
        /// </summary>
        public override object TableValue(Descriptors.IStatisticsSettings settings)
        {
            return null;
        }
        /// <summary>
        /// Implementation of special case that cannot be implemented in a general fashion as a single value has no single table representation
        /// </summary>
        public override void SetTableValue(object value, Descriptors.IStatisticsSettings settings)
        {
        }
        /// <summary>
        /// Computes the storage position from the 1-based index expressions, or returns Any if an index is out of range or
        /// the number of dimensions does not match the number of indices.
        /// </summary>
        public override Bindings.StateInstance.NotificationScope ComputeNormalizedArrayIndex(Properties.ExpressionBinding[] indices, Calendars.ExecutionContext context, Storage.ObjectRunSpace runSpace, Bindings.StateInstance state, Properties.IErrorReporter errors)
        {
            // A count mismatch returns Any before any index expression is evaluated.
            if (indices.Length != this.GetStateVariable().Definition.GetDimensionCount())
            {
                return Bindings.StateInstance.NotificationScope.Any;
            }
            if (Dimensions > 0)
            {
                if (Dimensions == 1)
                {
                    // An index of 0 becomes -1 and wraps to uint.MaxValue, so the bound check
                    // rejects it instead of treating it as position 0.
                    uint index = (uint)ToZeroBased(indices[0].ResolveIndex(0, context, runSpace, state, errors));
                    if (index >= this.GetStateVariable().Definition.GetDimensionSize(0, this))
                    {
                        return Bindings.StateInstance.NotificationScope.Any;
                    }
                    return new Bindings.StateInstance.NotificationScope((int)index);
                }
                uint position = 0;
                uint stride = 1;
                // Walks from the last dimension to the first, so the last index varies fastest in
                // storage. For sizes 3 x 4 and indices (2, 3), the zero-based (1, 2) give 2 * 1 +
                // 1 * 4 = 6.
                for (int dimension = (int)Dimensions - 1; dimension >= 0; dimension--)
                {
                    uint size = this.GetStateVariable().Definition.GetDimensionSize((uint)dimension, this);
                    // A 1-based index of 0 or less becomes negative and wraps to a large uint, so
                    // the size check below rejects it as out of range.
                    uint dimensionIndex = (uint)ToZeroBased(indices[dimension].ResolveIndex(dimension, context, runSpace, state, errors));
                    if (dimensionIndex >= size)
                    {
                        return Bindings.StateInstance.NotificationScope.Any;
                    }
                    position += (uint)(dimensionIndex * stride);
                    // Stride is the product of the sizes of all later dimensions. For 2 x 3 x 4
                    // the strides are 12, 4 and 1, so indices (2, 3, 4) land at 12 + 8 + 3 = 23,
                    // the last of 24 positions.
                    stride *= size;
                }
                return new Bindings.StateInstance.NotificationScope((int)position);
            }
            return Bindings.StateInstance.NotificationScope.Any;
        }
        /// <summary>
        /// Returns the value at the NormalizedArrayIndex that represents this particular state with index
        /// </summary>
        public override Expressions2.ExpressionValue GetValueAt(Bindings.StateInstance.NotificationScope scope, int index)
        {
            // Reading before the values are allocated throws, unlike SetValue, which ignores the
            // write.
            if (Store == null)
            {
                throw new DorvetecRuntimeException(string.Format(Localization.ResourceStrings.ErrorCantGetValueForUninitializedStateArray(), Name));
            }
            return DefaultElement.ToExpressionResult(Store[scope.Value], index, this);
        }

        /// <summary>
        /// Sets the value at the NormalizedArrayIndex that represents this particular state with index
        /// </summary>
        public override void SetValueAt(Bindings.StateInstance.NotificationScope scope, int index, Expressions2.ExpressionValue value)
        {
            if (Store == null)
            {
                throw new DorvetecRuntimeException(string.Format(Localization.ResourceStrings.ErrorCantSetValueForUninitializedStateArray(), Name));
            }
            // The converter gets the current element, so the new value can depend on the old one.
            T0 current = Store[scope.Value];
            Store[scope.Value] = DefaultElement.FromExpressionResult(current, value, index, this);
            // Notification follows the write, so listeners read the new value at this position.
            this.NotifyChange(scope, Bindings.StateInstance.ChangeKind.None, -1);
        }

        /// <summary>
        /// Sets the value at the NormalizedArrayIndex that represents this particular state with index without
        /// queueing run space notifications; this method is used only by internally defined and managed states
        /// that are updated on a frequent basis and for which ordering points are not needed as they do not
        /// impact the state of the simulation
        /// </summary>
        public override void SetValueWithoutRunSpaceNotificationsAt(Bindings.StateInstance.NotificationScope scope, int index, Expressions2.ExpressionValue value)
        {
            // Unlike SetValueAt, this raises no change notification.
            T0 current = Store[scope.Value];
            Store[scope.Value] = DefaultElement.FromExpressionResult(current, value, index, this);
        }
        /// <summary>
        /// Returns the formatted value at the given indices
        /// </summary>
        public override string FormattedValueAt(Descriptors.IStatisticsSettings settings, uint[] indices, int index)
        {
            int position = this.ComputeIndex(indices, this);
            return DefaultElement.FormattedValue(settings, Store[position], index, this);
        }
        #endregion
    }

    internal abstract partial class ExpressionStateBase<T0, T1> : Bindings.StateInstance where T1 : Properties.IExpressionValueConverter<T0>, new()
    {
        protected T0 StoredValue;
        /// <summary>
        /// Gets the calculator for this state
        /// </summary>
        protected static T1 DefaultElement
        {
            get
            {
                // One converter instance is shared by every scalar state with the same T0 and T1.
                return calculator;
            }
        }

        /// <summary>
        /// Represents a class other than T0 that performs the calculation or returns the T0 value
        /// </summary>
        static T1 calculator = new T1();
        public ExpressionStateBase(Bindings.StateVariable2 stateVariable, LogExpressions.ElementRunSpace owner)
          : base(stateVariable, owner)
        {
        }

        private Storage.ObjectRunSpace ContainingObject
        {
            get
            {
                // The owner itself when it is an object run space, otherwise its parent run space.
                return (Owner as Storage.ObjectRunSpace) ?? Owner.ParentRunSpace;
            }
        }

        internal override void InitializeStateImpl(Bindings.StateInstance.InitializationMode mode)
        {
            // Unlike the array state, every initialization mode runs the same routine as a reset.
            ResetToInitialValue();
        }
        internal override void ResetState()
        {
            ResetToInitialValue();
        }

        /// <summary>
        /// The stored value becomes the initial value the element type gives for the containing
        /// object.
        /// </summary>
        private void ResetToInitialValue()
        {
            StoredValue = calculator.GetInitialValue(this, ContainingObject);
        }

        public override void InitializeStatistics()
        {
        }
        public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive)
        {
        }

        protected override void CopyFromCore(Bindings.StateInstance source)
        {
            ExpressionStateBase<T0, T1> other = source as ExpressionStateBase<T0, T1>;
            StoredValue = other.StoredValue;
        }

        public override Expressions2.ExpressionValue ExpressionValue
        {
            get
            {
                return calculator.ToExpressionResult(StoredValue, -1, this);
            }
            set
            {
                // The converter receives the current value, as it does for array elements.
                StoredValue = calculator.FromExpressionResult(StoredValue, value, -1, this);
                this.NotifyChange(Bindings.StateInstance.ChangeKind.None, -1);
            }
        }

        public override void SetExpressionValueWithoutRunSpaceNotifications(Expressions2.ExpressionValue value)
        {
            StoredValue = calculator.FromExpressionResult(StoredValue, value, -1, this);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, StoredValue);
        }
        public void AddNotification(T0 value)
        {
            // The value is replaced only when the converter reports a difference. No change
            // notification is raised here.
            if (!calculator.Equals(value, StoredValue))
            {
                StoredValue = value;
            }
        }

        public override string FormattedValue(Descriptors.IStatisticsSettings settings)
        {
            return calculator.FormattedValue(settings, StoredValue, -1, this);
        }

        public override Expressions2.ExpressionValue GetValueAt(Bindings.StateInstance.NotificationScope scope, int index)
        {
            // A scalar state has no positions, so every indexed access throws.
            throw new System.IndexOutOfRangeException();
        }

        public override void SetValueAt(Bindings.StateInstance.NotificationScope scope, int index, Expressions2.ExpressionValue value)
        {
            throw new System.IndexOutOfRangeException();
        }

        public override void SetValueWithoutRunSpaceNotificationsAt(Bindings.StateInstance.NotificationScope scope, int index, Expressions2.ExpressionValue value)
        {
            throw new System.IndexOutOfRangeException();
        }

        public override Expressions2.ExpressionValue InitialValue
        {
            get
            {
                // Recomputed from the containing object on every read and never cached.
                T0 initial = calculator.GetInitialValue(this, ContainingObject);
                return calculator.ToExpressionResult(initial, -1, this);
            }
        }
    }
}
