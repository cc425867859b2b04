namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkTurnaroundMethod
    {
        /// <summary>
        /// Values are fixed explicitly at 0 to 3; Default is 0.
        /// </summary>
        Default = 0,
        ExitAndReenter = 1,
        RotateInPlace = 2,
        Reverse = 3,
    }
}
