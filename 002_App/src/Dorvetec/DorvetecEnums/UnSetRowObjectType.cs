namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum UnSetRowObjectType
    {
        Token = 0,
    }
}
