/*
 * Wraps one integer held by an owner object in typed unit interfaces, so callers can read and
 * change a unit as an enum or a name without knowing how it is stored. CreateAdapter picks an
 * adapter class by UnitType and gives it the owner plus a getter and a setter delegate. Every
 * adapter property reads or writes through those delegates on each access, so the owner's integer
 * stays the only store. Single-unit types cast that integer straight to their enum, and currency
 * types map it to and from a unit name. Rate types such as acceleration and flow keep two unit ids
 * packed in the one integer.
 */
namespace AllocationModel
{
    using GalteZa;
    using ComponentExtensions;
    using Dorvetec.DorvetecEnums;
    using System;

    internal static class UnitAdapterFactory<T0>
    {
        #region UnitAdapterBase
        /// <summary>
        /// Holds the owner and the two delegates but keeps no copy of the value, so a change made
        /// on the owner by other means is seen at the next read.
        /// </summary>
        private class UnitAdapterBase
        {
            private readonly T0 owner;
            private readonly Func<T0, int> getter;
            private readonly Action<T0, int> setter;

            /// <summary>
            /// Nothing is checked here; a null getter or setter only throws a
            /// NullReferenceException when a property is first read or written.
            /// </summary>
            public UnitAdapterBase(T0 owner1, Func<T0, int> value1, Action<T0, int> action1)
            {
                this.owner = owner1;
                this.getter = value1;
                this.setter = action1;
            }

            protected int GetRawValue()
            {
                return this.getter(this.owner);
            }
            protected void SetRawValue(int value)
            {
                this.setter(this.owner, value);
            }
        }
        #endregion

        #region CreateAdapter
        /// <summary>
        /// Returns null for any UnitType the switch does not list, including None, so callers must
        /// allow for a missing adapter. Each call builds a new adapter, but adapters built for the
        /// same owner and delegates all read and write the same integer.
        /// </summary>
        public static IUnitBase CreateAdapter(UnitType unitsX,
                                    T0 owner,
                                    Func<T0, int> valueFunc,
                                    Action<T0, int> valueAction)
        {
            IUnitBase unit = null;
            switch (unitsX)
            {
                case UnitType.Time:
                    unit = new TimeUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;
                case UnitType.Length:
                    unit = new LengthUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;
                case UnitType.Travel_Rate:
                    unit = new TravelRateUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);

                    break;
                case UnitType.Travel_Acceleration:
                    unit = new TravelAccelerationUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);

                    break;

                case UnitType.Currency:
                    unit = new CurrencyUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;
                case UnitType.Currency_Per_Time:
                    unit = new CurrencyPerTimeUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;

                case UnitType.Volume:
                    unit = new VolumeUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;

                case UnitType.Volume_Flow:
                    unit = new VolumeFlowRateUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;
                case UnitType.Mass:
                    unit = new MassUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;

                case UnitType.Mass_Flow:
                    unit = new MassFlowRateUnitAdapter(owner,
                                    valueFunc,
                                    valueAction);
                    break;
                default:
                    break;
            }

            return unit;
        }
        #endregion

        #region TimeUnitAdapter
        /// <summary>
        /// The stored integer is taken as the TimeUnit value itself, with no range check, since any
        /// int casts to the enum.
        /// </summary>
        private class TimeUnitAdapter : UnitAdapterBase, ITimeUnit
        {
            internal TimeUnitAdapter(T0 owner,
                             Func<T0, int> valueFunc,
                              Action<T0, int> valueAction)
                : base(owner, valueFunc, valueAction)
            {
            }

            #region ITimeUnit Implementation
            #region Time
            public TimeUnit Time
            {
                get
                {
                    return (TimeUnit)GetRawValue();
                }

                set
                {
                    SetRawValue((int)value);
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region LengthUnitAdapter
        /// <summary>
        /// Single-slot adapter: the integer is cast directly to and from LengthUnit.
        /// </summary>
        private class LengthUnitAdapter : UnitAdapterBase, ILengthUnit
        {
            internal LengthUnitAdapter(T0 owner,
                       Func<T0, int> valueFunc,
                       Action<T0, int> valueAction)
                : base(owner, valueFunc, valueAction)
            {
            }

            #region ILengthUnit Implementation
            #region Length
            public LengthUnit Length
            {
                get
                {
                    return (LengthUnit)GetRawValue();
                }

                set
                {
                    SetRawValue((int)value);
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region TravelRateUnitAdapter
        /// <summary>
        /// Single-slot adapter: the integer is the TravelRateUnit value itself, not a packed pair,
        /// unlike the acceleration and flow adapters below.
        /// </summary>
        private class TravelRateUnitAdapter : UnitAdapterBase, ITravelRateUnit
        {

            internal TravelRateUnitAdapter(T0 owner,
                       Func<T0, int> value1, Action<T0, int> value2)
                : base(owner, value1, value2)
            {
            }

            #region ITravelRateUnit Implementation
            #region TravelRate
            public TravelRateUnit TravelRate
            {
                get
                {
                    return (TravelRateUnit)GetRawValue();
                }

                set
                {
                    SetRawValue((int)value);
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region TravelAccelerationUnitAdapter
        /// <summary>
        /// Stores two units in one integer: the length id sits in the slot read by UnpackTypeId and
        /// the time id in the slot read by UnpackUnitId.
        /// </summary>
        private class TravelAccelerationUnitAdapter : UnitAdapterBase, ITravelAccelerationUnit
        {
            internal TravelAccelerationUnitAdapter(T0 owner,
                       Func<T0, int> valueFunc,
                       Action<T0, int> valueAction)
                : base(owner, valueFunc, valueAction)
            {
            }

            #region ITravelAccelerationUnit Implementation
            #region Length
            public LengthUnit Length
            {
                get
                {
                    return (LengthUnit)UnitConversions.UnpackTypeId(GetRawValue());
                }

                set
                {
                    // Reads the raw value first to carry the existing time id into the new packed
                    // value, so changing Length leaves Time as it was.
                    SetRawValue(UnitConversions.PackUnitIds((int)value, UnitConversions.UnpackUnitId(GetRawValue())));
                }
            }
            #endregion

            #region Time
            public TimeUnit Time
            {
                get
                {
                    return (TimeUnit)UnitConversions.UnpackUnitId(GetRawValue());
                }

                set
                {
                    // Mirror of the Length setter: the length id is unpacked and repacked
                    // unchanged while only the time slot takes the new value.
                    SetRawValue(UnitConversions.PackUnitIds(UnitConversions.UnpackTypeId(GetRawValue()), (int)value));
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region CurrencyUnitAdapter
        /// <summary>
        /// Exposes the unit as a name rather than an enum; the integer is a currency unit id that
        /// UnitConversions maps to and from that name.
        /// </summary>
        private class CurrencyUnitAdapter : UnitAdapterBase, ICurrencyUnit
        {
            internal CurrencyUnitAdapter(T0 owner,
                       Func<T0, int> value3,
                       Action<T0, int> value4) : base(owner, value3, value4)
            {
            }

            #region ICurrencyUnit Implementation
            #region Currency

            public string Currency
            {
                get
                {
                    return UnitConversions.UnitName(UnitType.Currency, GetRawValue());
                }

                set
                {
                    // The name is resolved within the Currency type with lookup mode false, the
                    // same mode used by the other exact-type lookups here, whereas the cross-type
                    // search in UnitizedNumericProperty passes true.
                    SetRawValue(UnitConversions.FindUnitId(UnitType.Currency, value, false));
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region CurrencyPerTimeUnitAdapter
        /// <summary>
        /// Same name-based mapping as CurrencyUnitAdapter, but resolved within the
        /// Currency_Per_Time type.
        /// </summary>
        private class CurrencyPerTimeUnitAdapter : UnitAdapterBase, ICurrencyPerTimeUnit
        {

            internal CurrencyPerTimeUnitAdapter(T0 owner,
                       Func<T0, int> value,
                       Action<T0, int> value2)
                : base(owner, value, value2)
            {
            }

            #region ICurrencyPerTimeUnit Implementation
            #region CurrencyPerTimeUnit
            public string CurrencyPerTimeUnit
            {
                get
                {
                    return UnitConversions.UnitName(UnitType.Currency_Per_Time, GetRawValue());
                }

                set
                {
                    SetRawValue(UnitConversions.FindUnitId(UnitType.Currency_Per_Time, value, false));
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region VolumeUnitAdapter
        /// <summary>
        /// Single-slot adapter: the integer is cast directly to and from VolumeUnit.
        /// </summary>
        private class VolumeUnitAdapter : UnitAdapterBase, IVolumeUnit
        {
            internal VolumeUnitAdapter(T0 owner,
                       Func<T0, int> value,
                       Action<T0, int> value2)
                : base(owner, value, value2)
            {
            }

            #region IVolumeUnit Members
            #region Volume
            public VolumeUnit Volume
            {
                get
                {
                    return (VolumeUnit)GetRawValue();
                }

                set
                {
                    SetRawValue((int)value);
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region VolumeFlowRateUnitAdapter
        /// <summary>
        /// Same packed layout as TravelAccelerationUnitAdapter, with a volume id in place of the
        /// length id and the time id in the second slot.
        /// </summary>
        private class VolumeFlowRateUnitAdapter : UnitAdapterBase, IVolumeFlowRateUnit
        {
            internal VolumeFlowRateUnitAdapter(T0 owner,
                       Func<T0, int> value4,
                       Action<T0, int> value5) : base(owner, value4, value5)
            {
            }

            #region IVolumeFlowRateUnit Implementation
            #region Volume
            public VolumeUnit Volume
            {
                get
                {
                    return (VolumeUnit)UnitConversions.UnpackTypeId(GetRawValue());
                }

                set
                {
                    SetRawValue(UnitConversions.PackUnitIds((int)value, UnitConversions.UnpackUnitId(GetRawValue())));
                }
            }
            #endregion

            #region Time
            public TimeUnit Time
            {
                get
                {
                    return (TimeUnit)UnitConversions.UnpackUnitId(GetRawValue());
                }

                set
                {
                    SetRawValue(UnitConversions.PackUnitIds(UnitConversions.UnpackTypeId(GetRawValue()), (int)value));
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region MassUnitAdapter
        /// <summary>
        /// Single-slot adapter: the integer is cast directly to and from MassUnit.
        /// </summary>
        private class MassUnitAdapter : UnitAdapterBase, IMassUnit
        {

            internal MassUnitAdapter(T0 owner, Func<T0, int> value, Action<T0, int> value2) : base(owner, value, value2)
            {
            }

            #region IMassUnit Implementation
            #region Mass
            public MassUnit Mass
            {
                get
                {
                    return (MassUnit)GetRawValue();
                }

                set
                {
                    SetRawValue((int)value);
                }
            }
            #endregion
            #endregion
        }
        #endregion

        #region MassFlowRateUnitAdapter
        /// <summary>
        /// Same packed layout again, with a mass id in the first slot and the time id in the
        /// second; each setter reads the current value so the other slot survives.
        /// </summary>
        private class MassFlowRateUnitAdapter : UnitAdapterBase, IMassFlowRateUnit
        {
            internal MassFlowRateUnitAdapter(T0 owner,
                       Func<T0, int> value2,
                       Action<T0, int> value3) : base(owner, value2, value3)
            {
            }

            #region IMassFlowRateUnit Implementation
            #region Mass
            public MassUnit Mass
            {
                get
                {
                    return (MassUnit)UnitConversions.UnpackTypeId(GetRawValue());
                }

                set
                {
                    SetRawValue(UnitConversions.PackUnitIds((int)value, UnitConversions.UnpackUnitId(GetRawValue())));
                }
            }
            #endregion

            #region Time
            public TimeUnit Time
            {
                get
                {
                    return (TimeUnit)UnitConversions.UnpackUnitId(GetRawValue());
                }

                set
                {
                    SetRawValue(UnitConversions.PackUnitIds(UnitConversions.UnpackTypeId(GetRawValue()), (int)value));
                }
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
