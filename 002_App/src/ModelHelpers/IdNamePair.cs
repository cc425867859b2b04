namespace ModelHelpers
{
	/// <summary>
	/// An add-in's id together with its name, as kept for messages about add-ins that could not be
	/// loaded.
	/// </summary>
	internal readonly struct IdNamePair<TId, TName>
	{
		public IdNamePair(TId id, TName name)
		{
			Id = id;
			Name = name;
		}

		public TId Id { get; }

		public TName Name { get; }
	}
}
