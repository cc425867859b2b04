namespace GalteZa
{
    /// <summary>
    /// Reads a property whose value refers to an intelligent object, giving the object it refers
    /// to in an execution context (null when it refers to none).
    /// </summary>
    public interface IIntelligentObjectReferencePropertyReader : IPropertyReader
    {
        IIntelligentObjectRuntimeData GetIntelligentObjectReference(IExecutionContext context);
    }
}
