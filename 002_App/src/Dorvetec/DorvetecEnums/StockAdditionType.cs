namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// How an AddStock row names the stock it adds: a storage bin and material (0, the rows'
    /// switch value for the bin fields), or a putaway stock reservation.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StockAdditionType
    {
        StorageBin = 0,
        StockReservation,
    }
}
