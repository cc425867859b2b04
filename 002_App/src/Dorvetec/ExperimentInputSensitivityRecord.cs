/*
 * Holds the sensitivity of one named input for one named output. The magnitude, the sign-flipped
 * value and a constant zero are derived from Sensitivity each time they are read.
 */
namespace Dorvetec
{
    using System;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    internal class ExperimentInputSensitivityRecord
    {
        public string InputName { get; set; }
        
        public string OutputName { get; set; }
        
        public double Sensitivity { get; set; }
        
        public double AbsoluteSensitivity
        {
            get { return Math.Abs(this.Sensitivity); }
        }
        
        public double InvertedSensitivity
        {
            get { return - this.Sensitivity; }
        }
        
        public double ThisIsAlwaysZero
        {
            get { return 0; }
        }
    }
}
