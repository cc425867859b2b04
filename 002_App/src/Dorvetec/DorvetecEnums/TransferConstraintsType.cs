namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferConstraintsType
    {
        Default = 0,
        Disable,
    }
}
