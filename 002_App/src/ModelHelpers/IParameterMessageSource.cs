namespace ModelHelpers;

/// <summary>
/// A function that words its own message for a call with too few parameters.
/// </summary>
internal interface IParameterMessageSource
{
    string TooFewParametersMessage { get; }
}
