namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// How a Ride step names its transporter: a specific transporter (0, the switch value of the
    /// TransporterName property) or one selected from a transporter list.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransporterType
    {
        Specific = 0,
        FromList,
    }
}
