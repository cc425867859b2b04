/*
 * Holds one X and Fx pair and raises PropertyChanged with the property name on every set, even
 * when the value does not change, so a containing BindingList reports an ItemChanged for it. The
 * attributes give both values a default of 0.0 and the display names X and Y.
 */
using System.ComponentModel;

namespace Schedules
{
    using GalteZa;

    /// <summary>
    /// A single X-Y entry in a <see cref="T:GalteZa.IFunctionTable"/>.
    /// </summary>
    internal class LookupPoint : IFunctionTableEntry, INotifyPropertyChanged
    {
        private double xValue;
        private double fxValue;

        /// <summary>
        /// The independent value
        /// </summary>
        /// <value>The independent value.</value>
        [DefaultValue(0.0)]
        [DisplayName("X")]
        [Description("The independent value")]
        public double X
        {
            get 
            {
                return xValue;
            }
            set
            {
                xValue = value;
                OnPropertyChanged("X");
            }
        }

        /// <summary>
        /// The dependent value.
        /// </summary>
        /// <value>The dependent value.</value>
        [DefaultValue(0.0)]
        [DisplayName("Y")]
        [Description("The dependent value")]
        public double Fx
        {
            get 
            {
                return fxValue;
            }
            set
            {
                fxValue = value;
                OnPropertyChanged("Fx");
            }
        }

        /// <summary>
        /// Copying PropertyChanged to a local is not done, so the null check and the call each read
        /// the event field.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
