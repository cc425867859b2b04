namespace Buffers
{
    /// <summary>
    /// A property descriptor whose setter returns what is needed to undo the change, and takes
    /// the value to restore when undoing.
    /// </summary>
    internal interface IExtendedValueSetter
    {
        object SetValue(object component, object value, object backup);
    }
}
