namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Only TableRows is numbered. The others count up from it, so inserting a member renumbers all
    /// that follow.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SearchCollectionType
    {
        TableRows = 0,
        EntityPopulation,
        ResourcePool,
        Fleet,
        ObjectList,
        NodeList,
        TransporterList,
        QueueState,
        ObjectInstance,
        ObjectReference,
        SeizedResources,
        ObjectsSeizedByResource,
        ResourceOwners,
        ResourceReservations,
        NodeInboundLinks,
        NodeOutboundLinks,
        NetworkLinks,
    }
}
