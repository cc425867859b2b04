/*
 * Holds one type that GetAdditionalPropertyDescriptors compares against each definition's exact
 * runtime type.
 */
namespace AllocationModel
{
    using System;

    internal sealed class TypeExclusionAttribute : Attribute
    {
        readonly Type _targetType;
        public TypeExclusionAttribute( Type type ) { _targetType = type; }
        public Type TargetType { get { return _targetType; } }
    }
}
