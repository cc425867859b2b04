namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum SeizeRequestVisitType
    {
        None = 0,
        NoMove,
        ToNode,
        Yes,
    }
}
