namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NetworkTurnaroundMethod
    {
        Reverse = 0,
        RotateInPlace = 1,
    }
}
