/*
 * Holds the experiment's thin setting wrappers, the XML readers that append parsed result entries
 * to its lists, and the nested types that show experiment data in property grids.
 * ExperimentParameterGridItem lets a grid row edit a parameter, and the add-in validates each
 * change and is told of it. ResponsePropertyDescriptor exposes a response's average for a
 * ScenarioInstance as a read-only double, and ResponseValueConverter formats it to six significant
 * digits. Its colour attribute names a hidden companion property, which
 * ResponseColorPropertyDescriptor supplies by picking colours from the result's bad and bound
 * checks.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using GalteZa.Extensions;
using GalteZa;
using System.Drawing;
using Dorvetec.Containers;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Localization;
using ReplicationRunner;
using PropertyGrid2;
using App.Experiments;
using Bindings;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// These wrappers only forward to the matching Get and Set methods and add no checks of
        /// their own.
        /// </summary>
        private void ApplyReplicationRunType(ReplicationRunType value)
        {
            SetReplicationRunType(value);
        }
        private bool QueryStopOnTarget() { return GetStopOnTarget(); }
        private void ApplyStopOnTarget(bool value) { SetStopOnTarget(value); }
        private bool QueryResetOnStart() { return GetResetOnStart(); }

        private void ApplyResetOnStart(bool value) { SetResetOnStart(value); }


        /// <summary>
        /// Setting trims surrounding whitespace, so " Pump A " is stored as "Pump A"; a null value
        /// throws, because Trim is called on it.
        /// </summary>
        string NameValue { get { return Name; } set { Name = value.Trim(); } }

        /// <summary>
        /// Calls the base DestroyInstance directly, so any override of it in this class is
        /// bypassed.
        /// </summary>
        private void ForwardInstance(ObjectInstance instance)
        {
            base.DestroyInstance(instance);
        }

        /// <summary>
        /// Returns true only when the reader yields a non-null statistics object, which is then
        /// appended to experimentControls; on null nothing is added and false is returned.
        /// </summary>
        bool ReadResponseStatisticsEntry(System.Xml.XmlReader reader)
        {
            var statistics = ResponseStatistics.ReadResponseStatistics(reader, this);
            if (statistics != null)
            {
                experimentControls.Add(statistics);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as above, but parsed observations go to inputParameterResults.
        /// </summary>
        bool ReadScenarioObservationsEntry(System.Xml.XmlReader reader)
        {
            var observations = ScenarioObservations.ReadScenarioObservations(reader, this);
            if (observations != null)
            {
                inputParameterResults.Add(observations);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern again; parsed uncertainty entries go to uncertaintyResults.
        /// </summary>
        bool ReadUncertaintyEntry(System.Xml.XmlReader reader)
        {
            var uncertainty = InputUncertainty.ReadScenarioUncertainty(reader, this);
            if (uncertainty != null)
            {
                uncertaintyResults.Add(uncertainty);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The source args go to the base constructor; the string and number are stored alongside
        /// them, and GetTime returns the string passed as message.
        /// </summary>
        public class MessageEventArgs : WarningEventArgs
        {
            private string time;
            private int number;
            public MessageEventArgs(string message, int value, WarningEventArgs source) : base(source)
            {
                time = message;
                number = value;
            }
            public string GetTime() { return time; }

            public int GetNumber() { return number; }
        }
        /// <summary>
        /// Lets a property grid row edit one experiment parameter as a string, with the add-in
        /// supplying validation, change notification and the list of allowed values.
        /// </summary>
        private class ExperimentParameterGridItem : IGridPropertyItem
        {
            ExperimentParameter parameter;
            IExperimentationAddIn addIn;

            internal ExperimentParameterGridItem(ExperimentParameter parameter, IExperimentationAddIn addIn)
            {
                this.parameter = parameter;
                this.addIn = addIn;
            }

            public void SetProperty(object value)
            {
                // A value that is not a string is stored as null; the add-in is notified only
                // after the assignment, so it sees the new value.
                parameter.Value = value as string;
                addIn.ExperimentParameterValueChanged((IExperiment)parameter.GetExperiment(), parameter);
            }

            public object GetProperty()
            {
                return parameter.Value;
            }

            public bool ValidateProperty(object value, ref string error)
            {
                // The proposed value is turned into a string, or passed on as null, and the add-in
                // decides whether it is acceptable and may fill in error.
                return addIn.ExperimentParameterValueChanging((IExperiment)parameter.GetExperiment(), parameter, value != null ? value.ToString() : null, ref error);
            }

            public bool HasValidator()
            {
                return true;
            }

            public Type PropertyType
            {
                get { return typeof (string); }
            }

            public bool IsVisible()
            {
                return true;
            }

            public bool IsEnabled()
            {
                return true;
            }

            public void SetEnabled(bool value)
            {
            }

            public Color GetColor()
            {
                return Color.Empty;
            }

            public int ImageIndex()
            {
                return -1;
            }

            public string[] DisplayedValuesNeeded()
            {
                // Returns null when there is no add-in; otherwise the add-in's values are copied
                // into a new array.
                if (addIn == null)
                    return null;
                return new List<string>(addIn.GetExperimentParameterListValues((IExperiment)parameter.GetExperiment(), parameter)).ToArray();
            }

            public string ErrorText
            {
                get { return null; }
            }

            public IGridObjectCollection GetChildren()
            {
                return null;
            }
        }
        /// <summary>
        /// Groups four result lists; the list references are readonly, but their contents can still
        /// change.
        /// </summary>
        private class ResultsSnapshot
        {
            public readonly List<ResponseStatistics> responseStatistics = [];
            public readonly List<ScenarioObservations> scenarioObservations = [];
            public readonly List<InputUncertainty> inputUncertainties = [];
            public readonly List<StatisticsReturnValueSummary> statisticsSummaries = [];
        }
        public class ResponsePropertyDescriptor : System.ComponentModel.PropertyDescriptor
        {
            ExperimentResponse response;
            readonly System.ComponentModel.TypeConverter converter = new ResponseValueConverter();
            /// <summary>
            /// The descriptor name is the response name plus a suffix, so a response named "Flow"
            /// gives "Flow_ExperimentResponse".
            /// </summary>
            public ResponsePropertyDescriptor(ExperimentResponse value)
                : base(value.Name + "_ExperimentResponse", null)
            {
                response = value;
            }

            protected override System.Attribute[] AttributeArray
            {
                get
                {
                    // A new array is built on each read. The colour attribute points to a property
                    // named Name + "Color", e.g. "Flow_ExperimentResponseColor".
                    // ResponseColorPropertyDescriptor provides that property only when it is built
                    // with this descriptor's Name.
                    return new System.Attribute[] { new System.ComponentModel.CategoryAttribute("Responses"), new System.ComponentModel.DisplayNameAttribute(this.DisplayName),
                        new Dorvetec.Containers.DynamicDisplayBackgroundColorPropertyAttribute(this.Name + "Color"),
                        new DisplayFormatAttribute(){DataFormatString="G6"},
                        new Dorvetec.Containers.UseTypeDescriptorForStringDisplayAttribute()
                    };
                }
                set
                {
                    base.AttributeArray = value;
                }
            }

            public override string DisplayName
            {
                get
                {
                    return response.DisplayNameWithUnits;
                }
            }

            public override object GetValue(object component)
            {
                // A component of another type makes the cast throw. A null component or a missing
                // response result yields null, even though PropertyType reports double.
                var r = (ScenarioInstance)component;
                var stat = r?.GetResponseResult(response);
                double? returnValue = stat?.GetConvertedAverage();
                return returnValue;
            }

            public override Type ComponentType
            {
                get { return typeof(ScenarioInstance); }
            }

            public override Type PropertyType
            {
                get { return typeof(double); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override void SetValue(object component, object value)
            {
                // The value is derived from scenario results, so writing and resetting are
                // refused.
                throw new NotSupportedException();
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
                throw new NotSupportedException();
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override TypeConverter Converter
            {
                get
                {
                    return converter;
                }
            }
        }

        private class ResponseValueConverter : System.ComponentModel.DoubleConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                    return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Only a boxed double gets the G6 format, which uses the current culture rather
                // than the culture argument: 1234567.0 becomes "1.23457E+06" and 0.5 stays "0.5".
                // Any other value falls back to DoubleConverter.
                if (destinationType == typeof(string) && value != null && value.GetType() == typeof(double))
                    return ((double)value).ToString("G6");

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
        private class ResponseColorPropertyDescriptor : System.ComponentModel.PropertyDescriptor
        {
            ExperimentResponse response;

            internal ResponseColorPropertyDescriptor(string name, ExperimentResponse response)
                : base(name + "Color", null)
            {
                this.response = response;
            }

            protected override Attribute[] AttributeArray
            {
                get
                {
                    // Hidden from the grid, so it is read only through the colour attribute on the
                    // response column.
                    return new Attribute[] { new System.ComponentModel.BrowsableAttribute(false) };
                }
                set { base.AttributeArray = value; }
            }
            public override object GetValue(object component)
            {
                // BurlyWood with no foreground colour is the default when there is no
                // ScenarioInstance or no result for this response.
                var backgroundColor = Color.BurlyWood;
                var foregroundColor = Color.Empty;
                var experimentJobResult = component as ScenarioInstance;
                if (experimentJobResult != null)
                {
                    var cm = experimentJobResult.GetResponseResult(response);
                    if (cm != null)
                    {
                        // The checks run in order, so a bad result gets the pale yellow background
                        // even if it is also out of bounds.
                        if (cm.IsBad())
                            backgroundColor = Color.LightGoldenrodYellow;
                        else if (cm.IsBelowLowerBound())
                        {
                            // Below the lower bound the colours swap: the text takes the default
                            // BurlyWood and the background turns Tomato. Above the upper bound
                            // only the text turns Tomato.
                            foregroundColor = backgroundColor;
                            backgroundColor = Color.Tomato;
                        }
                        else if (cm.IsAboveUpperBound())
                            foregroundColor = Color.Tomato;
                    }
                }

                return new DynamicDisplayBackgroundColorInfo(backgroundColor, foregroundColor);
            }

            public override Type PropertyType
            {
                get { return typeof(DynamicDisplayBackgroundColorInfo); }
            }

            public override Type ComponentType
            {
                // The declared type is ObjectInstance, but GetValue uses an as-cast, so any
                // component that is not a ScenarioInstance just gets the default colours.
                get { return typeof(ObjectInstance); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            /// <summary>
            /// The colours are computed on each read, so resetting and setting do nothing.
            /// </summary>
            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
