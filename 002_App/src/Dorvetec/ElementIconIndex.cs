namespace Dorvetec
{
    /// <summary>
    /// Activity is 0, followed by Token at 1 and StockQuant at 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ElementIconIndex
    {
        Activity = 0,
        Token,
        StockQuant,
    }
}
