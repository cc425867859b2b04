namespace GalteZa
{
    public interface IElementFunctions
    {
        /// <summary>
        /// Each call registers a function by name, with its return type also named by string.
        /// </summary>
        void AddSimpleRealNumberFunction(string functionName, string returnTypeName, DorvetecSimpleRealNumberFunc refreshHandler);
        void AddSimpleStringFunction(string functionName, string returnTypeName, DorvetecSimpleStringFunc refreshHandler);
    }
}
