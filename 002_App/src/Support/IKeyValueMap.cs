namespace Support
{
    internal interface IKeyValueMap
    {
        //
        // Retrieves the value from the value map by string name.
        //
        int GetIndexByKey( string name_ );

        //
        // Retrieves the value from the value map by number.
        //
        string GetKeyByIndex( int number );
    }
}
