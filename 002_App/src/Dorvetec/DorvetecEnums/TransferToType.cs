namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Every value is explicit, so members can be moved without changing their numbers.
    /// OutboundLink, at 0, is the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TransferToType
    {
        OutboundLink = 0,
        Node = 1,
        ParentExternalNode = 2,
        Container = 3,
        Station = 4,
        FreeSpace = 5,
        FlowRegulator = 6,
        FlowRegulatorBank = 7,
        FlowRegulatorBankSet = 8,
        Tank = 9,
        FlowNode = 10,
        AssociatedObject = 11,
        ContainerEntity = 12,
    }
}
