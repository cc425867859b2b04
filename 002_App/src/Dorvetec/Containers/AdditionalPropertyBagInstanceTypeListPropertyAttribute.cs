/*
 * Markers read by GetAdditionalPropertyDescriptors. The first opts a property in as an additional
 * property. The second opts it out for any definition whose exact type equals Type or OtherType.
 */
namespace Dorvetec.Containers
{
    using System;
    using System.Reflection;

    [Obfuscation( Exclude = true )]
    internal sealed class AdditionalPropertyBagInstanceTypeListPropertyAttribute : Attribute
    {
        public AdditionalPropertyBagInstanceTypeListPropertyAttribute() { }
    }

    [Obfuscation(Exclude = true)]
    internal sealed class AdditionalPropertyBagInstanceTypeListPropertyButNotFor : Attribute
    {
        readonly Type _type;
        readonly Type _otherType;
        /// <summary>
        /// OtherType stays null here, so only Type can match a definition.
        /// </summary>
        public AdditionalPropertyBagInstanceTypeListPropertyButNotFor( Type type ) { _type = type; _otherType = null; }
        public AdditionalPropertyBagInstanceTypeListPropertyButNotFor( Type type, Type otherType ) { _type = type; _otherType = otherType; }
        public Type Type { get { return _type; } }
        public Type OtherType { get { return _otherType; } }
    }
}
