namespace ModelHelpers
{
	/// <summary>
	/// An add-in instance (Source) together with the schema that describes its values; Schema is
	/// null when no add-in of that kind is registered.
	/// </summary>
	internal readonly struct InstanceSchemaPair<TSource, TSchema> where TSchema : class
	{
		public InstanceSchemaPair(TSource source, TSchema schema)
		{
			Source = source;
			Schema = schema;
		}

		public TSource Source { get; }

		public TSchema Schema { get; }
	}
}
