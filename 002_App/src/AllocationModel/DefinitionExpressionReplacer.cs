/*
 * Holds two kinds of versioned change records that are written to and read from XML, and applies
 * the string-replacement kind to a model's expressions. ChangeDescription keeps a version number
 * and a free-text description, which is stored as the element's text. StringReplacementChange
 * keeps a version, a regular-expression pattern and a replacement, all stored as attributes. Each
 * type's static ReadChange builds an instance only when the reader is on that type's own element
 * name, so a caller can try both in turn. ApplyToModel walks the model's owned processes, their
 * steps, each step's property rows (including repeat groups) and its exclusion expression, and
 * rewrites every raw value through all replacements in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using System.Text.RegularExpressions;

namespace AllocationModel
{
    /// <summary>
    /// A version number paired with a description; the private parameterless constructor is used by
    /// ReadChange, which then fills the fields from XML.
    /// </summary>
    internal class ChangeDescription
    {
        private int version;
        private string description;
        private const string ElementName = "ChangeDescription";

        [System.Runtime.CompilerServices.SpecialName]
        public int GetVersion()
        {
            return version;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string GetDescription()
        {
            return description;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetDescription( string value )
        {
            description = value;
        }

        private ChangeDescription() { }
        public ChangeDescription( int major, string changeDescription )
        {
            version = major;
            description = changeDescription;
        }

        /// <summary>
        /// Writes one ChangeDescription element with the version as an invariant-culture attribute
        /// and the description as the element's text, so the output doesn't vary with the current
        /// culture.
        /// </summary>
        internal void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( ElementName );
            global::Xml.XmlFormatter.WriteAttribute( writer, "Version", this.GetVersion().ToString( System.Globalization.CultureInfo.InvariantCulture ) );
            writer.WriteString( description );
            writer.WriteEndElement();
        }
        private void Read( XmlReader reader )
        {
            global::Xml.XmlFormatter.ReadSimpleElement( reader, ElementName, ReadAttributes, ReadBody );
        }
        /// <summary>
        /// Returns null, touching nothing but the node name, when the reader isn't on a
        /// ChangeDescription element; otherwise creates an empty instance and fills it from the
        /// element's attributes and body.
        /// </summary>
        internal static ChangeDescription ReadChange( XmlReader reader )
        {
            if ( reader.Name == ElementName )
            {
                ChangeDescription chgDesc = new ChangeDescription();
                chgDesc.Read( reader );
                return chgDesc;
            }
            return null;
        }

        private void ReadAttributes( XmlReader reader )
        {
            global::Xml.XmlFormatter.ReadBoolAttribute( reader, "Version", SetVersion );
        }
        private void SetVersion( int version )
        {
            this.version = version;
        }
        private bool ReadBody( XmlReader reader )
        {
            return global::Xml.XmlFormatter.ReadBinaryData( reader, ApplyDescription );
        }
        private void ApplyDescription( string changeDesc )
        {
            this.description = changeDesc;
        }
    }
}
namespace AllocationModel
{
    // When we migrate an expression to different code, we have to do backwards compatible
    // string substitutions.
    internal class StringReplacementChange
    {
        /// <summary>
        /// The version together with a regex pattern and the string substituted for each of its
        /// matches; all three round-trip as XML attributes.
        /// </summary>
        private int version;
        private string pattern;
        private string replacement;
        private const string ElementName = "ChangeStringReplacement";

        [System.Runtime.CompilerServices.SpecialName]
        public int GetVersion()
        {
            return version;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string GetPattern()
        {
            return pattern;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string GetReplacement()
        {
            return replacement;
        }

        public StringReplacementChange() { }
        public StringReplacementChange( int major, string regEx, string replacement )
        {
            version = major;
            pattern = regEx;
            this.replacement = replacement;
        }

        /// <summary>
        /// Writes an empty ChangeStringReplacement element: the version is formatted with invariant
        /// culture, and the pattern and replacement are written as given.
        /// </summary>
        internal void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( ElementName );
            global::Xml.XmlFormatter.WriteAttribute( writer, "Version", version.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
            global::Xml.XmlFormatter.WriteAttribute( writer, "RegularExpressionPattern", pattern );
            global::Xml.XmlFormatter.WriteAttribute( writer, "ReplacementString", replacement );
            writer.WriteEndElement();
        }
        private void Read( XmlReader reader )
        {
            // The body callback returns true without reading anything, because WriteXml puts all
            // of this element's data in attributes and writes no body.
            global::Xml.XmlFormatter.ReadSimpleElement( reader, ElementName, ReadAttributes, (r) => true );
        }
        /// <summary>
        /// Same contract as ChangeDescription.ReadChange: null when the reader's current name is
        /// another element, otherwise a new instance read from the attributes.
        /// </summary>
        internal static StringReplacementChange ReadChange( XmlReader reader )
        {
            if ( reader.Name == ElementName )
            {
                StringReplacementChange strR = new StringReplacementChange();
                strR.Read( reader );
                return strR;
            }
            return null;
        }

        /// <summary>
        /// Applies each replacement to the output of the previous one, so order matters: with a→b
        /// followed by b→c, "a" ends as "c". Each Regex.Replace is capped at five seconds and
        /// throws RegexMatchTimeoutException past that; an empty list returns the content
        /// unchanged.
        /// </summary>
        private static string ReplaceAll( string content, List<StringReplacementChange> replacements )
        {
            foreach ( StringReplacementChange rep in replacements )
            {
                content = Regex.Replace( content, rep.GetPattern(), rep.GetReplacement(), RegexOptions.None, TimeSpan.FromSeconds( 5 ) );
            }
            return content;
        }
        /// <summary>
        /// Rewrites every property value in a row; a RepeatGroup holds child rows rather than a
        /// value of its own, so each child row is processed recursively and the group itself is
        /// skipped.
        /// </summary>
        private static void ReplaceInRow( Bindings.TableRow row, List<StringReplacementChange> replacements )
        {
            foreach ( Properties2.PropertyInstance propInstance in row.GetInstances() )
            {
                Tables.RepeatGroup group = propInstance as Tables.RepeatGroup;
                if ( group != null )
                {
                    foreach ( Bindings.TableRow childRow in group.Rows )
                    {
                        ReplaceInRow( childRow, replacements );
                    }
                    continue;
                }
                // The raw, unevaluated text is rewritten and stored back with the automatic
                // property kind.
                propInstance.SetStringValue( ReplaceAll( propInstance.RawValue, replacements ), null, Properties2.PropertyInstance.PropertyKindHelper.Automatic() );
            }
        }
        /// <summary>
        /// A step's expressions sit in two places, its property group row and its separate
        /// exclusion expression, and both are rewritten.
        /// </summary>
        private static void ReplaceInStep( Tables.ModelStep step, List<StringReplacementChange> operations )
        {
            ReplaceInRow( step.propertyGroup, operations );
            step.ExclusionExpression = ReplaceAll( step.ExclusionExpression, operations );
        }
        private static void ReplaceInProcess( Definitions.ProcessElement process, List<StringReplacementChange> regExOperations )
        {
            foreach ( Tables.ModelStep step in process.GetSteps() )
            {
                ReplaceInStep( step, regExOperations );
            }
        }
        /// <summary>
        /// Only processes for which IsOwnedBy(model) returns true are rewritten; any other process
        /// listed in model.Processes is left as it is.
        /// </summary>
        internal static void ApplyToModel( Storage.ObjectDefinition model, List<StringReplacementChange> regExOperations )
        {
            foreach ( Definitions.ProcessElement process in model.Processes )
            {
                if ( process.IsOwnedBy( model ) )
                {
                    ReplaceInProcess( process, regExOperations );
                }
            }
        }

        private void ReadAttributes( XmlReader reader )
        {
            global::Xml.XmlFormatter.ReadBoolAttribute( reader, "Version", SetVersion );
            global::Xml.XmlFormatter.ReadBoolAttribute( reader, "RegularExpressionPattern", SetPattern );
            global::Xml.XmlFormatter.ReadBoolAttribute( reader, "ReplacementString", SetReplacement );
        }
        private void SetVersion( int version )
        {
            this.version = version;
        }
        private void SetPattern( string regEx )
        {
            this.pattern = regEx;
        }
        private void SetReplacement( string replacement )
        {
            this.replacement = replacement;
        }
    }
}
