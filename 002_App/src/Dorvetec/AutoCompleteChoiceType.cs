namespace Dorvetec
{
    /// <summary>
    /// Unspecified is 0 and is the default kind of a completion choice.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum AutoCompleteChoiceType
    {
        /// <summary>
        /// Later members number on from 0 in order, so inserting one shifts every value after it.
        /// </summary>
        Unspecified = 0,
        Keyword,
        Namespace,
        Function,
        StatisticFunction,
        Property,
        InputParameter,
        StateVariable,
        StateParameter,
        StatisticVariable,
        Enum,
        EnumConstant,
        Color,
        Table,
        LookupTable,
        ChangeoverMatrix,
        Schedule,
        Process,
        StringList,
        ObjectList,
        NodeList,
        TransporterList,
        ElementReference,
        ElementInstance,
        ObjectReference,
        EntityReference,
        EntityTypeInstance,
        NodeReference,
        NodeInstance,
        LinkReference,
        LinkInstance,
        TransporterReference,
        TransporterTypeInstance,
        /// <summary>
        /// The trailing comma lets a new member be appended here without renumbering earlier ones.
        /// </summary>
        TokenReference,
    }
}
