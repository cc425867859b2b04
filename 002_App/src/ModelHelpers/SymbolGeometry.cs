/*
 * Bundles a symbol with its name, point list and surface path decorations in a read-only struct.
 * The lists are held by reference, so changes to their contents still show through.
 */
using System;
using System.Collections.Generic;

namespace ModelHelpers
{
	internal struct SymbolGeometry
	{
		public readonly Experimentation.Symbol Symbol;
		public readonly String   Name;
		public readonly List<DorvetecTypes.Vector3> Points;
		public readonly List<Decorations.SurfacePathDecoration> Connections;
		public SymbolGeometry(Experimentation.Symbol sym, String txt, List<DorvetecTypes.Vector3> selectables, List<Decorations.SurfacePathDecoration> decorations)
		{
			Symbol = sym; Name = txt; Points = selectables; Connections = decorations;
		}
	}
}
