namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// SequenceNumberMethod is 0, the default; BySuccessorList is 5.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TaskPrecedenceMethod
    {
        SequenceNumberMethod = 0,
        ImmediatePredecessorsMethod,
        ImmediateSuccessorsMethod,
        ByTaskID,
        ByPredecessorList,
        BySuccessorList,
    }
}
