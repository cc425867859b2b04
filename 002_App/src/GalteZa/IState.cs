namespace GalteZa
{
    public interface IState
    {
        /// <summary>
        /// Every state kind inherits this double value, including string and date-time states.
        /// </summary>
        double StateValue { get; set; }
    }
}
