/*
 * Marker attribute with no members; applying it to a target is the only information it carries.
 */
using System;
using System.Reflection;

namespace Dorvetec.Containers
{
	[Obfuscation(Exclude = true)]
	internal class HasUnitsAttribute : Attribute
	{
	}
}
