using System.ComponentModel;

namespace Properties2;

internal abstract partial class LogExpressionBase
{
    #region Property grid

    /// <summary>
    /// Event triggered when the log expression object has a property changed
    /// on it.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Invokes the <see cref="E:PropertyChanged" /> event.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    private void PropertyValueChanged(string propertyName)
    {
        // The handler is copied by the null-conditional call, so an unsubscribe during the call
        // cannot cause a null reference.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion Property grid
}
