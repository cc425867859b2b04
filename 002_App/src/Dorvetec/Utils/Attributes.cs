/*
 * Custom attributes for describing types and members: column display options compared by value, a
 * class-level deprecation marker, a category whose shown name is read from resources, and a bare
 * marker for display format hints.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;


namespace Dorvetec.Utils
{
    [Obfuscation(Exclude = true)]
    internal class ColumnOptionsAttribute : Attribute
    {
        public ColumnOptionsAttribute()
        {
            this.Visible = true;
            this.Width = -1;
            this.FixedWidth = false;
            this.Editable = true;
        }

        public bool Visible { get; set; }

        public int Width { get; set; }

        public bool FixedWidth { get; set; }

        public bool Editable { get; set; }

        /// <summary>
        /// Two instances are equal when all four options match. GetHashCode mixes the same four
        /// values so equal instances hash alike, and both must change together if an option is
        /// added.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is ColumnOptionsAttribute attribute) && this.Visible == attribute.Visible && this.Width == attribute.Width && this.FixedWidth == attribute.FixedWidth && this.Editable == attribute.Editable;
        }
        public override int GetHashCode()
        {
            return unchecked((((((1276666922 * -1521134295) + this.Visible.GetHashCode()) * -1521134295) + this.Width.GetHashCode()) * -1521134295) + this.FixedWidth.GetHashCode()) * -1521134295 + this.Editable.GetHashCode();
        }
    }


    /// <summary>
    /// Carries no data; only its presence on a class matters, and a class can carry it once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [Obfuscation(Exclude = true)]
    internal class DeprecatedAttribute : Attribute
    {
        public DeprecatedAttribute() { }
    }


    /// <summary>
    /// A simple extension of <see cref="CategoryAttribute"/> that localizes category names. 
    /// Categories must be defined in accordance with a mapping file, specified by the resource type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    [Obfuscation(Exclude = true)]
    internal class LocalizedCategoryAttribute : CategoryAttribute
    {
        private readonly Type _resourceType;

        /// <summary>
        /// Category serves both as the resource key and as the fallback name.
        /// </summary>
        public LocalizedCategoryAttribute(Type ResourceType, string Category)
            : base(Category)
        {
            this._resourceType = ResourceType;
        }

        /// <summary>
        /// CategoryAttribute calls this to turn the key into the shown category. Each call builds a
        /// new ResourceManager for the resource type, and a key missing from the resources returns
        /// the key itself.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            var resourceManager = new ResourceManager(this._resourceType);
            string Localized = resourceManager?.GetString(value);
            return Localized ?? value;
        }
    }

    [Obfuscation(Exclude = true)]
    internal class CustomDisplayFormatHintAttribute : Attribute { }
}
