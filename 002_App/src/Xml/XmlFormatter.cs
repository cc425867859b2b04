using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Xml
{
    /// <summary>
    /// Helpers to write and read model data as XML
    /// </summary>
    internal class XmlFormatter
    {
        /// <summary>
        /// When set, enum types are inspected for obfuscation exclusion before their names are written or read
        /// </summary>
        public static bool EnableTypeExclusionCheck = false;

        private static Dictionary<string, string> EnumNameMap = null;

        private static readonly object MapLock = new object();

        /// <summary>
        /// Writes the attribute with control characters removed
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        private static void WriteEscapedAttribute(System.Xml.XmlWriter writer, string attrName, string value)
        {
            // XML 1.0 forbids most control characters, and XmlWriter throws on them, so they are
            // removed first. A null value still writes the attribute, with empty text.
            writer.WriteAttributeString(attrName, value != null ? global::Support.StringExtensions.RemoveControlChars(value) : null);
        }

        /// <summary>
        /// Writes the text with control characters removed
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public static void WriteEscapedText(System.Xml.XmlWriter writer, string value)
        {
            // Control characters are removed for the same reason as in attributes. Text that
            // contains only control characters ends up empty.
            writer.WriteString(value != null ? global::Support.StringExtensions.RemoveControlChars(value) : null);
        }

        //========================================================================================
        // Add To XML Writer

        /// <summary>
        /// Adds a writer.WriteAttributeString() element to the xml.
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="value">string value</param>
        public static void WriteAttribute(System.Xml.XmlWriter writer, string attrName, string value)
        {
            WriteEscapedAttribute(writer, attrName, value);
        }

        /// <summary>
        /// Adds a writer.WriteAttributeString() element to the xml if its value is not null or empty.  
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="value">value as a string to add.  If null then attribute will not be added</param>
        public static void WriteAttributeIfNotEmpty(System.Xml.XmlWriter writer, string attrName, string value)
        {
            if (!string.IsNullOrEmpty(value)) WriteEscapedAttribute(writer, attrName, value);
        }

        /// <summary>
        /// Adds a writer.WriteAttributeString() element to the xml if its value is not null, empty or white space.  
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="value">value as a string to add.  If null then attribute will not be added</param>
        public static void WriteAttributeIfNotWhiteSpace(System.Xml.XmlWriter writer, string attrName, string value)
        {
            // Whitespace-only values are dropped as well as empty ones, so "  " is never written.
            if (!string.IsNullOrWhiteSpace(value)) WriteEscapedAttribute(writer, attrName, value);
        }

        /// <summary>
        /// Reads the attribute and passes it to assignAction.  
        /// </summary>
        /// <param name="reader">XML document reader from which to read the data</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="assignAction">Called with attribute value as a string or not called if attribute is empty string or not present</param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<string> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            // An absent attribute (GetAttribute returns null) and an empty one are treated alike:
            // the action is not called.
            if (!string.IsNullOrEmpty(str)) assignAction(str);
        }

        /// <summary>
        /// Writes the attribute if its value differs from the default
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        public static void WriteDoubleAttribute(System.Xml.XmlWriter writer, string attrName, double value, double defaultValue = 0)
        {
            // "R" gives text that parses back to the same double, e.g. 0.1 is written "0.1". The
            // default test is exact equality, so NaN is always written, since NaN never equals
            // itself.
            if (value!=defaultValue) writer.WriteAttributeString(attrName, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads attribute and invokes assignAction 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<double> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                double dResult = 0;
                // NumberStyles.Any also accepts thousands separators, a currency symbol and
                // parentheses. Text that does not parse is ignored silently.
                if (double.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dResult)) assignAction(dResult);
            }
        }

        /// <summary>
        /// Writes the attribute if it is not zero
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="value">Value to be written</param>
        public static void WriteFloatAttribute(System.Xml.XmlWriter writer, string attrName, float value)
        {
            // Zero, including negative zero, is omitted, so the reader must start from 0 for an
            // absent attribute. On .NET Core and later, float.ToString gives the shortest text
            // that round-trips.
            if (value != 0.0f) writer.WriteAttributeString(attrName, value.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Reads attribute and invokes assignAction 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<float> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                float dResult = 0;
                if (float.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dResult)) assignAction(dResult);
            }
        }

        //========================================================================================
        // Write Integer Attribute

        /// <summary>
        /// Writes the attribute if its value differs from the default
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        public static void WriteIntAttributeIfChanged(System.Xml.XmlWriter writer, string attrName, int value, int defaultValue = 0)
        {
            // An omitted value is read back as absent, so the reader must set the same default
            // before reading, or the value is lost.
            if (value != defaultValue) WriteIntAttribute(writer, attrName, value);
        }

        /// <summary>
        /// Writes the attribute
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static void WriteIntAttribute(System.Xml.XmlWriter writer, string attrName, int value)
        {
            writer.WriteAttributeString(attrName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads attribute and invokes assignAction 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<int> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                int dResult = 0;
                // With NumberStyles.Any, "1,000" parses to 1000. Values outside the int range fail
                // to parse and are ignored.
                if (int.TryParse(str, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dResult)) assignAction(dResult);
            }
        }

        /// <summary>
        /// Writes the attribute
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="value">Value to be written</param>
        public static void WriteIntListAttribute(System.Xml.XmlWriter writer, string attrName, IEnumerable<int> value)
        {
            // An empty sequence writes no attribute, which the reader treats the same as a missing
            // one.
            if (value.Any()) writer.WriteAttributeString(attrName, string.Join(" ", value.Select(w => w.ToString(CultureInfo.InvariantCulture))));
        }

        //========================================================================================
        // Read Integer Attribute

        /// <summary>
        /// Read an attribute. If present, parse it as a list of integers.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<IEnumerable<int>> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                // Tokens are split on single spaces, and blanks are dropped. A token that fails to
                // parse becomes -1000 and is then filtered out, so -1000 never reaches the caller.
                // Example: "3  x 7" yields 3, 7. The sequence is lazy, so each enumeration by the
                // caller parses the string again.
                IEnumerable<int> enm = str.Split(' ').Select(w => w.Trim()).Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => { int n = -1; if (int.TryParse(w, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out n)) return n; return -1000; }).Where(w => w != -1000);
                // The action is called only when at least one integer parsed. An attribute holding
                // only unparsable text leaves the target untouched.
                if (enm.Any()) assignAction(enm);
            }
        }

        //========================================================================================
        // Writing and Reading Simple Attributes - String, GUID, Boolean, DateTime, TimeSpan

        /// <summary>
        /// Writes a boolean only when it is true, given implicit false.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static void WriteBoolAttributeIfTrue(System.Xml.XmlWriter writer, string attrName, bool value)
        {
            // False is never written. The reader leaves the target unchanged when the attribute is
            // absent, so the target must already default to false.
            if (value) WriteBoolAttribute(writer, attrName, value);
        }

        /// <summary>
        /// Writes a bool value as "True" and "False". 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static void WriteBoolAttribute(System.Xml.XmlWriter writer, string attrName, bool value)
        {
            writer.WriteAttributeString(attrName, value ? "True" : "False");
        }

        /// <summary>
        /// Reads a boolean attribute and assigns the property
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<bool> assignAction)
        {
            string strValue = reader.GetAttribute(attrName);
            // Matching is case-insensitive. Any other text, including an absent attribute, leaves
            // the target unchanged.
            if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(strValue, "True"))
            {
                assignAction(true);
            }
            else if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(strValue, "False"))
            {
                assignAction(false);
            }
        }

        //========================================================================================
        // Read And Write Vector attribute

        /// <summary>
        /// Writes a vector attribute.  It is written as "x y z" string
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static void WriteVector3Attribute(System.Xml.XmlWriter writer, string attrName, global::Schedules.LocationData value)
        {
            // Invariant culture keeps the decimal separator as '.', whatever the machine locale,
            // so the reader's single-space split and invariant parse see the same text.
            writer.WriteAttributeString(attrName, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", value.X, value.Y, value.Z));
        }

        /// <summary>
        /// Read vector attribute
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<global::Schedules.LocationData> assignAction)
        {
            string s = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(s))
            {
                var data = s.Split(' ');
                if (data.Length == 3)
                {
                    // Each component that fails to parse becomes 0, because TryParse sets its out
                    // value to zero on failure; it does not keep the starting value. Exactly three
                    // parts are required, so "1  2 3" (double space) splits into four parts and is
                    // ignored.
                    global::Schedules.LocationData pt = global::Schedules.LocationData.Origin;
                    double.TryParse(data[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.X);
                    double.TryParse(data[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.Y);
                    double.TryParse(data[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.Z);
                    assignAction(pt);
                }
            }
        }

        /// <summary>
        /// Writes a vector attribute.  It is written as "x y z" string
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        public static void WritePoint3Attribute(System.Xml.XmlWriter writer, string attrName, global::Expressions2.Direction3D value)
        {
            writer.WriteAttributeString(attrName, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", value.X, value.Y, value.Z));
        }

        /// <summary>
        /// Read vector attribute
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<global::Expressions2.Direction3D> assignAction)
        {
            string s = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(s))
            {
                var data = s.Split(' ');
                if (data.Length == 3)
                {
                    // Same rule as the other vector reader: an unparsable component becomes 0, and
                    // any count of parts other than three is ignored.
                    global::Expressions2.Direction3D pt = global::Expressions2.Direction3D.Zero;
                    double.TryParse(data[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.X);
                    double.TryParse(data[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.Y);
                    double.TryParse(data[2], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out pt.Z);
                    assignAction(pt);
                }
            }
        }

        //========================================================================================
        // Color Write and Read Attribute

        /// <summary>
        /// Writes a Color to the xml
		/// </summary>
        /// <param name="writer">The XML document to which to add</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="color">Color to be written to the attribute</param>
        public static void WriteColorAttribute(System.Xml.XmlWriter writer, string attrName, System.Drawing.Color color)
        {
            // Opaque colours are written as six hex digits and all others as eight. Example:
            // opaque orange (255,128,0) is written "ff8000".
            if (color.A == 255)
            {
                writer.WriteAttributeString(attrName, string.Format("{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B));
            }
            else
            {
                writer.WriteAttributeString(attrName, string.Format(CultureInfo.InvariantCulture, "{0:x2}{1:x2}{2:x2}{3:x2}", color.A, color.R, color.G, color.B));
            }
        }

        /// <summary>
        /// Read a color attribute
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction">Called if attribute is present</param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<System.Drawing.Color> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                // Only six- or eight-digit hex strings without a prefix are accepted; any other
                // length is ignored. Six digits give an opaque colour. Example: "ff8000" becomes
                // R=255 G=128 B=0 A=255.
                if (str.Length == 6 || str.Length == 8)
                {
                    byte r, g, b, a = 255;
                    if (byte.TryParse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r) &&
                        byte.TryParse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out g) &&
                        byte.TryParse(str.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                    {
                        // Eight digits are AARRGGBB
                        if (str.Length == 6 || byte.TryParse(str.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a))
                        {
                            if (str.Length == 6)
                            {
                                assignAction(System.Drawing.Color.FromArgb(r, g, b));
                            }
                            else
                            {
                                assignAction(System.Drawing.Color.FromArgb(r, g, b, a));
                            }
                        }
                    }
                }
            }
        }

        //========================================================================================
        // GUID Write and Read Attribute

        /// <summary>
        /// Writes a GUID attribute. 
        /// </summary>
        /// <param name="writer">The XML document to which to add</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="guid">GUID to be written</param>
        public static void WriteGuidAttribute(System.Xml.XmlWriter writer, string attrName, Guid guid)
        {
            // The default Guid format is 32 hex digits with hyphens and no braces.
            writer.WriteAttributeString(attrName, guid.ToString());
        }

        /// <summary>
        /// Read a GUID attribute
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<System.Guid> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                Guid guid = Guid.Empty;
                try
                {
                    // The Guid constructor accepts several layouts, such as with or without braces
                    // or hyphens. Malformed text throws, and the value is then skipped without
                    // calling the action.
                    guid = new Guid(str);
                }
                catch
                {
                    return;
                }
                assignAction(guid);
            }
        }

        //========================================================================================
        // DateTime Write and Read Attribute

        /// <summary>
        /// Write a DateTime attribute
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="time"></param>
        public static void WriteDateTimeAttribute(System.Xml.XmlWriter writer, string attrName, System.DateTime time)
        {
            // The "s" format keeps whole seconds only and drops DateTimeKind. Example: 2:03:04.567
            // UTC is written as "…T02:03:04".
            writer.WriteAttributeString(attrName, time.ToString("s", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Write a DateTime attribute in round-trip format
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="attrName"></param>
        /// <param name="time"></param>
        public static void WriteRoundTripDateTimeAttribute(System.Xml.XmlWriter writer, string attrName, System.DateTime time)
        {
            // The "o" format keeps all ticks and the Kind, including a "Z" or an offset, so the
            // value reads back unchanged with ReadRoundTripDateTimeAttribute.
            writer.WriteAttributeString(attrName, time.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Read DateTime attribute
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<DateTime> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                DateTime time = DateTime.MinValue;
                // DateTimeStyles.None reads a value written with "s" as Unspecified kind.
                if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out time)) assignAction(time);
            }
        }

        /// <summary>
        /// Read DateTime attribute written in round-trip format
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="assignAction"></param>
        public static void ReadRoundTripDateTimeAttribute(System.Xml.XmlReader reader, string attrName, Action<DateTime> assignAction)
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                DateTime time = DateTime.MinValue;
                // RoundtripKind restores Utc or Local from the "Z" or the offset written by the
                // "o" format.
                if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time)) assignAction(time);
            }
        }

        //========================================================================================
        // TIMESPAN Write and Read Attribute

        /// <summary>
        /// Writes a TimeSpan attribute to the XML document.  Uses the "c" format specifier.
        /// </summary>
        /// <param name="writer">XML document to which to add</param>
        /// <param name="attrName">attribute name</param>
        /// <param name="time">value to be written</param>
        public static void WriteTimeSpanAttribute(System.Xml.XmlWriter writer, string attrName, TimeSpan time)
        {
            // The "c" format is culture-independent and round-trips through TimeSpan.TryParse.
            // Example: 90 minutes is written "01:30:00".
            writer.WriteAttributeString(attrName, time.ToString("c", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads a TimeSpan attribute from the xml and assigns it to a property.  Uses TryParse method to read the value.
        /// </summary>
        /// <param name="reader">XML document to read</param>
        /// <param name="attrName">attribute name in the XML document</param>
        /// <param name="assignAction">When text successfully read, calls this action</param>
        public static void ReadBoolAttribute(System.Xml.XmlReader reader, string attrName, Action<TimeSpan> assignAction)
        {
            string strValue = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(strValue))
            {
                TimeSpan span = TimeSpan.Zero;
                if (TimeSpan.TryParse(strValue, CultureInfo.InvariantCulture, out span)) assignAction(span);
            }
        }

        /// <summary>
        /// Inspects an enum type for obfuscation exclusion when the check is enabled.
        /// </summary>
        /// <param name="exclusionType">Type to inspect</param>
        private static void CheckTypeExclusion(Type exclusionType)
        {
            if (!EnableTypeExclusionCheck) return;
            var attr = exclusionType.GetCustomAttributes(true).OfType<ObfuscationAttribute>().FirstOrDefault(w => w.Exclude);
            if (attr != null) return;

            if(exclusionType.FullName?.Contains("GalteZa.") == true || exclusionType.FullName?.Contains("DorvetecEnums.") == true || exclusionType.FullName?.Contains("System.") == true) return;
        }

        /// <summary>
        /// Writes the value of an enum to an attribute.
        /// </summary>
        /// <typeparam name="T">An enum type</typeparam>
        /// <param name="writer">An XML writer</param>
        /// <param name="attrName">Attribute name to write</param>
        /// <param name="enumValue">Value of an enum to be written</param>
        public static void WriteEnumAttribute<T>(System.Xml.XmlWriter writer, string attrName, T enumValue) where T : struct, Enum
        {
            CheckTypeExclusion(typeof(T));
            // Enum.ToString writes a combination of flags as "A, B" and an undefined value as its
            // number. Enum.TryParse on the read side accepts both forms.
            writer.WriteAttributeString(attrName, enumValue.ToString());
        }

        /// <summary>
        /// Reads an enum attribute, accepting legacy names
        /// </summary>
        /// <typeparam name="T">An enum type</typeparam>
        /// <param name="reader">XML document to read</param>
        /// <param name="attrName">Name of attribute to read</param>
        /// <param name="assignAction">Called if attribute is present in the xml and successfully parsed</param>
        public static void ReadBoolAttribute<T>(System.Xml.XmlReader reader, string attrName, Action<T> assignAction) where T : struct, Enum
        {
            CheckTypeExclusion(typeof(T));
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                // Enum.TryParse here is case-sensitive. It also accepts numeric text, so "3"
                // succeeds even when no member has that value.
                if (Enum.TryParse(str, out T entry))
                {
                    assignAction(entry);
                    return;
                }

                // The legacy aliases are resolved by position in Enum.GetValues, which orders
                // members by underlying value. Inserting, removing or renumbering members of these
                // enums changes which member an old name maps to.
                if (typeof(T) == typeof(Dorvetec.DorvetecEnums.UnitType))
                {
                    var unitArr = Enum.GetValues(typeof(Dorvetec.DorvetecEnums.UnitType));
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "Mass"))
                    {
                        assignAction((T) unitArr.GetValue(7));
                        return;
                    }
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "MassFlowRate"))
                    {
                        assignAction((T)unitArr.GetValue(9));
                        return;
                    }
                }
                else if (typeof(T) == typeof(global::ModelElements.NumericProperty.NumericPropertyUnitType))
                {
                    var unitArr = Enum.GetValues(typeof(global::ModelElements.NumericProperty.NumericPropertyUnitType));
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "Mass"))
                    {
                        assignAction((T)unitArr.GetValue(8));
                        return;
                    }
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "MassFlowRate"))
                    {
                        assignAction((T)unitArr.GetValue(9));
                        return;
                    }
                }
                else if (typeof(T) == typeof(Dorvetec.Containers.NodeShapeType))
                {
                    var shapeArr = Enum.GetValues(typeof(Dorvetec.Containers.NodeShapeType));
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "Valve"))
                    {
                        assignAction((T)shapeArr.GetValue(1));
                        return;
                    }
                }
                else if (typeof(T) == typeof(global::Experimentation.Experiment2.ReplicationRunType))
                {
                    var shapeArr = Enum.GetValues(typeof(global::Experimentation.Experiment2.ReplicationRunType));
                    if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCase(str, "External32Bit"))
                    {
                        assignAction((T)shapeArr.GetValue(1));
                        return;
                    }
                }
                else
                {
                    // Only enum types without a dedicated branch use the shared name map. A name
                    // that is neither a member nor in the map leaves the target untouched.
                    var remap = Remap(str);
                    str = remap;
                    T alternate;
                    if (remap != null && Enum.TryParse(str, out alternate))
                    {
                        assignAction(alternate);
                    }
                }
            }
        }

        /// <summary>
        /// T is constrained only to struct. A non-enum T compiles but Enum.TryParse throws
        /// ArgumentException at run time. No legacy aliases are applied here.
        /// </summary>
        public static void ReadEnumAttributeWithOptions<T>(System.Xml.XmlReader reader, string attrName, bool ignoreCase, Action<T> assignAction) where T : struct
        {
            string str = reader.GetAttribute(attrName);
            if (!string.IsNullOrEmpty(str))
            {
                if (Enum.TryParse(str, ignoreCase, out T entry)) assignAction(entry);
            }
        }

        /// <summary>
        /// Maps a stored enum name to its current name, or null if it is not known.
        /// </summary>
        /// <returns></returns>
        private static string Remap(string str)
        {
            // The map is built once on first use and never changed afterwards. Lookups are
            // case-sensitive and ordinal.
            var res = GenerateMap();
            
            lock (MapLock)
            {
                if (res.TryGetValue(str, out var val))
                {
                    return val;
                }
            }

            return default;
        }

        private static Dictionary<string, string> GenerateMap()
        {
            // Building under the lock means concurrent first readers cannot each create and fill a
            // separate dictionary.
            lock (MapLock)
            {
                if (EnumNameMap == null)
                {
                    EnumNameMap = new Dictionary<string, string>();
                    EnumNameMap["c8bdfd3c5f8ceba76c42d17d166dec87a"] = "WithinBounds"; 
                    EnumNameMap["c89e18844ea1f0b82cea469aeb7fcd5ff"] = "AboveBounds"; 
                    EnumNameMap["c2d7dfde6997dccf151f60fb028a46f0e"] = "BelowBounds"; 
                    EnumNameMap["c280f45a9b5a09de892bce9e8f5ac8105"] = "NoValue"; 
                    EnumNameMap["c43bedd1d169797680cb52e1514164ed9"] = "Percent"; 
                    EnumNameMap["c6513658620a2e03d85b2e0c8283a3c9a"] = "Total"; 
                    EnumNameMap["c2068f8317212201b33ccf3e9a24be9cb"] = "MainRow"; 
                    EnumNameMap["cd0d648258d3de07fc3c1b16481fd21c8"] = "SubRow"; 
                    EnumNameMap["c41d51cdf1db5fa262929763b05ee2083"] = "Hidden"; 
                    EnumNameMap["ccc6fbeb73bc6050878fb3de08cc5ae45"] = "Rectangle"; 
                    EnumNameMap["c567918f48da2a9c47e7e110e9b3b5389"] = "Ellipse"; 
                    EnumNameMap["c368764a753798d2f91dda0c8ab32828c"] = "None"; 
                    EnumNameMap["cd9220007a91d82176933271451c6ecf2"] = "Volume"; 
                    EnumNameMap["cd8ecdc5157050542a353f8a24d639306"] = "Left"; 
                    EnumNameMap["cb73df56fa7b82a32ffabfbd368a53bed"] = "Right"; 
                    EnumNameMap["c1e96fa4a69cd61de15c32b5a0cba399f"] = "Static"; 
                    EnumNameMap["c396d66d46fca170010a3d6c66575872c"] = "Dynamic"; 
                }

                return EnumNameMap;
            }
        }

        #region File Ref

        /// <summary>
        /// Writes a fragment to the xml. When the context embeds, the fragment is written to its own archive entry
        /// and a "FileRef" to it is written instead.
        /// </summary>
        /// <param name="writer">XML writer to write to</param>
        /// <param name="context">Context containing the archive</param>
        /// <param name="fileName">Entry name to write for the fragment</param>
        /// <param name="writeContent">Writes the content of the fragment</param>
        public static void WriteFragmentEntry(System.Xml.XmlWriter writer, ItemsDocumentWriter context, string fileName, Action<System.Xml.XmlWriter, ItemsDocumentWriter> writeContent)
        {
            // When not embedding, the content is written inline with no FileRef wrapper.
            // ReadFragmentEntry expects a FileRef, so it will not match such output.
            if (!context.IsEmbedded)
            {
                writeContent(writer, context);
                return;
            }

            // Nothing else is written to this writer until the Name attribute, so the attribute
            // can still be added after the entry has been written.
            writer.WriteStartElement("FileRef");
            var entry = context.Archive.CreateEntry(fileName);
            using (var stream = entry.OpenWriteStream())
            {
                using (var sw = new System.IO.StreamWriter(stream))
                {
                    using (var strw = new CapturingTextWriter(sw))
                    {
                        // The inner XML writer is disposed before the captured text is read, so
                        // all of its output has been flushed into the capturing writer.
                        using (var xmlWrite = System.Xml.XmlWriter.Create(strw, XmlSettings.WriterSettings))
                        {
                            xmlWrite.WriteStartElement("Fragment");
                            writeContent(xmlWrite, context);
                            xmlWrite.WriteEndElement();
                        }

                        var str = strw.ContentHash;
                        // Anything written here follows the fragment inside the same archive
                        // entry.
                        if (str != null) CommentEmbedder.WriteMarker(sw, str, context);
                    }
                }
            }
            WriteAttributeIfNotEmpty(writer, "Name", entry.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a FileRef element containing a fragment within the xml.
        /// </summary>
        /// <param name="reader">XML reader</param>
        /// <param name="context">The context the entry is read from</param>
        /// <param name="readContent">An action to read the fragment content</param>
        /// <param name="ignoreMissing">If true, a missing entry is only traced instead of throwing an exception</param>
        /// <returns></returns>
        public static bool ReadFragmentEntry(System.Xml.XmlReader reader, XmlReadContext context, Func<System.Xml.XmlReader, XmlReadContext, bool> readContent, bool ignoreMissing = false)
        {
            return ReadSimpleElement(reader, "FileRef", element =>
            {
                string str = element.GetAttribute("Name");

                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        // The entry is opened twice. The first stream is used up by this check,
                        // and the parse below needs a fresh stream from the start.
                        using (var stream = context.Archive().OpenReadStream(str))
                        {
                            if (stream == null)
                            {
                                if (ignoreMissing)
                                {
                                    System.Diagnostics.Trace.TraceWarning(string.Format(global::Localization.ResourceStrings.ErrorCannotFindFileToOpenForLoad(), str ?? "[None]"));
                                    return;
                                }

                                // A missing entry is an error unless ignoreMissing is set, in
                                // which case only a warning is traced and the element is skipped.
                                throw new ProbeException(string.Format(global::Localization.ResourceStrings.ErrorCannotFindFileToOpenForLoad(), str ?? "[None]"));
                            }
                            if (global::App.Experiments.ProjectInfo.CheckContentMarker(stream, context.GetContext()) != 0)
                            {
                                context.MarkFlaggedContent();
                            }
                        }

                        // If this second open returns null, the fragment is skipped without an
                        // error.
                        using (var stream = context.Archive().OpenReadStream(str))
                        {
                            if (stream != null)
                            {
                                using (var sr = new System.IO.StreamReader(stream))
                                {
                                    using (System.Xml.XmlReader fragengine = System.Xml.XmlReader.Create(sr, XmlSettings.ReaderSettings))
                                    {
                                        fragengine.MoveToContent();
                                        // The fragment's root must be a "Fragment" element. Its
                                        // children go to readContent, and any it does not handle
                                        // are skipped.
                                        ReadSimpleElement(fragengine, "Fragment", null, ReadFragment);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) when (context.IsFragmentMode())
                    {
                        // An exception is traced and swallowed only when the filter call returns
                        // true. Otherwise it propagates to the caller.
                        System.Diagnostics.Trace.TraceError($"ReadingContextFromFile threw exception attempting to read '{str ?? string.Empty}'. " + 
                            $"Exception message: {ex.Message}. Stack trace: {ex.StackTrace}");
                    }
                }
            }, null);
            // This local function adapts readContent to the body-handler signature by supplying
            // the captured context.
            bool ReadFragment(System.Xml.XmlReader fragmentReader) => readContent(fragmentReader, context);
        }

        /// <summary>
        /// Save image to xml. A new data element is created for image.  If an image of same name is found then writes a FileRef the name
        /// to the XML. If the image is not found then one is created in the archive.
        /// 
        /// The image is written out as native format.  Uses JPEG as the default extension.
        /// </summary>
        /// <param name="writer">XML writer to write to</param>
        /// <param name="context">Context containing the archive to which to add data</param>
        /// <param name="sourceFileName">Name of file to embed</param>
        /// <param name="image">Image to write. </param>
        /// <param name="embedName">Name of the entry including directory structure.  "Cars\car1"</param>
        public static void WriteImageReference(System.Xml.XmlWriter writer, ItemsDocumentWriter context, string sourceFileName, System.Drawing.Image image, string embedName)
        {
            WriteImageReferenceWithExtension(writer, context, sourceFileName, image, embedName, ".jpg");
        }

        /// <summary>
        /// Save image to xml. A new data element is created for image.  If an image of same name is found then writes a FileRef the name
        /// to the XML. If the image is not found then one is created in the archive.
        /// 
        /// The image is written out as native format.  Assumes the image RawFormat.Guid property is set, if it is not then uses the default extension.
        /// </summary>
        /// <param name="writer">XML writer to write to</param>
        /// <param name="context">Context containing the archive to which to add data</param>
        /// <param name="sourceFileName">Name of file to embed</param>
        /// <param name="image">Image to write. </param>
        /// <param name="embedName">Name of the entry including directory structure.  "Cars\car1"</param>
        /// <param name="theDefaultExtension">Extension to use if can't determine at runtime</param>
        public static void WriteImageReferenceWithExtension(System.Xml.XmlWriter writer, ItemsDocumentWriter context, string sourceFileName, System.Drawing.Image image, string embedName, string theDefaultExtension)
        {
            writer.WriteStartElement("FileRef");
            // With neither an image nor a file path, an empty FileRef without a Name is written,
            // and readers then ignore it.
            if (image != null || sourceFileName != null)
            {
                // Find the already written image name
                string name = string.Empty;
                // The cache is keyed by the Image object. The same instance written twice shares
                // one archive entry. Calls with only a file path are never cached, so each creates
                // a new entry.
                if (image == null || !context.ImageNames.TryGetValue(image, out name))
                {
                    name = AddDataEntryToContextFile(context, sourceFileName, image, embedName, theDefaultExtension).Name;
                    if (image != null) context.ImageNames[image] = name;
                }
                writer.WriteAttributeString("Name", name);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// A helper to write the image to the archive
        /// </summary>
        /// <param name="context">Context containing the archive to where this file will be written</param>
        /// <param name="filePath"></param>
        /// <param name="image"></param>
        /// <param name="embedName"></param>
        /// <param name="theDefaultExtension"></param>
        /// <returns></returns>
        private static IArchiveEntry AddDataEntryToContextFile(ItemsDocumentWriter context, string filePath, System.Drawing.Image image, string embedName, string theDefaultExtension)
        {
            string ext = null;
            if (image != null)
            {
                // An unrecognised RawFormat leaves ext null. The image is then re-encoded in the
                // default format under the default extension.
                if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
                    ext = ".bmp";
                else if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Gif.Guid)
                    ext = ".gif";
                else if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Icon.Guid)
                    ext = ".ico";
                else if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                    ext = ".jpg";
                else if (image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.Png.Guid)
                    ext = ".png";
            }
            else if (filePath != null)
                ext = System.IO.Path.GetExtension(filePath);

            // The fallback encoding is PNG only when the default extension is ".png"; any other
            // default gives JPEG.
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
            if (theDefaultExtension == ".png")
                format = System.Drawing.Imaging.ImageFormat.Png;

            // Clean the name and append extension
            string processedEmbedName = string.Join("\\", embedName.Split('\\').Select(w => global::ComponentExtensions.DirectoryCopier.MakeValidFileName(w)));
            string documentName = "Data\\" + processedEmbedName + (ext == null ? theDefaultExtension : ext);
            var entry = context.Archive.CreateEntry(documentName);

            using (var stream = entry.OpenWriteStream())
            {
                bool written = false;

                if (ext != null)
                {
                    if (image != null)
                    {
                        try
                        {
                            // Write the image in native format
                            image.Save(stream, image.RawFormat);
                            written = true;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError($"Exception saving image. Message: {ex.Message}");
                        }
                    }
                    else if (filePath != null)
                    {
                        var exceptionMessage = "File does not exist.";
                        // Reading a file path needs the file to still exist at save time.
                        // Otherwise a note is added and the entry stays empty.
                        if (System.IO.File.Exists(filePath))
                        {
                            try
                            {
                                // The file may be held open by another process
                                using (var file = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                                    System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
                                {
                                    file.CopyTo(stream);
                                    written = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                exceptionMessage = ex.Message;
                                written = false;
                            }
                        }

                        if(!written) context.AddNote(string.Format(global::Localization.ResourceStrings.SaveWarningCouldNotSaveImageFile(), filePath, exceptionMessage));
                    }
                }

                // If the native save failed, the stream is rewound and the image is saved again in
                // the fallback format. The entry keeps the native extension chosen above.
                if (!written && image != null)
                {
                    stream.Position = 0;
                    try
                    {
                        // Write the image in requested format
                        image.Save(stream, format);
                    }
                    catch (Exception ex)
                    {
                        context.AddNote(string.Format(global::Localization.ResourceStrings.SaveWarningCouldNotSaveImageFile(), documentName, ex.Message));
                    }
                }
            }

            return entry;
        }

        /// <summary>
        /// Reads a file ref and passes the opened entry stream and its name
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="archive"></param>
        /// <param name="keepStreamOpen">If false, the stream is closed after assignAction returns</param>
        /// <param name="assignAction"></param>
        /// <returns></returns>
        public static bool ReadStreamEntry(System.Xml.XmlReader reader, IArchiveStore archive, bool keepStreamOpen, Action<Tuple<System.IO.Stream, string>> assignAction)
        {
            return ReadSimpleElement(reader, "FileRef", element =>
            {
                string str = element.GetAttribute("Name");
                if (!string.IsNullOrEmpty(str))
                {
                    System.IO.Stream stream = archive.OpenReadStream(str);
                    if (stream != null)
                    {
                        assignAction(Tuple.Create(stream, str));
                        if (!keepStreamOpen)
                        {
                            // When keepStreamOpen is false, the stream is closed as soon as
                            // assignAction returns, so the action must not keep it. When it is
                            // true, the caller owns the stream.
                            stream.Close();
                            stream.Dispose();
                        }
                    }
                }
            }, null);
        }
        public static bool ReadImageBytes(System.Xml.XmlReader reader, XmlReadContext context, out byte[] imageBytes, Action<System.Drawing.Image> assignAction = null)
        {
            imageBytes = null;

            // On Linux the image is not decoded. Only the raw bytes are returned through
            // imageBytes, and assignAction is never called. On other platforms imageBytes stays
            // null.
            if (PlatformInfo.IsLinux)
            {
                var currBytes = (byte[])null;
                var currBytesReset = false;
                var bResult = ReadSimpleElement(reader, "FileRef", element =>
                    {
                        string str = element.GetAttribute("Name");
                        if (string.IsNullOrEmpty(str)) return;

                        System.IO.Stream stream = context.Archive().OpenReadStream(str);
                        if (stream == null) return;

                        // Use a MemoryStream to read as bytes
                        try
                        {
                            using (stream)
                            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                            {
                                stream.CopyTo(ms);
                                currBytes = ms.ToArray(); // Return bytes to the caller
                                currBytesReset = true;
                            }
                        }
                        catch (Exception)
                        {
                            currBytesReset = false;
                        }
                    }, null);

                // Only valid if reading succeeded
                if (currBytesReset && currBytes != null)
                {
                    imageBytes = currBytes;
                }

                return bResult;
            }

            // The stream is kept open because Image.FromStream requires it to stay open for as
            // long as the image is in use.
            return ReadStreamEntry(reader, context.Archive(), true, t =>
            {
                var img = (System.Drawing.Image)null;
                var stream = t.Item1;
                if (stream != null)
                {
                    try
                    {
                        img = System.Drawing.Image.FromStream(stream);
                    }
                    catch 
                    {
                        img = null;
                        // After a failed decode the stream is disposed here, since no image will
                        // own it.
                        stream.Dispose();
                    }
                }

                if (img == null)
                {
                    // A failure is reported through the context, and assignAction is not called.
                    context.AddWarning(string.Format(global::Localization.ResourceStrings.LoadWarningCouldNotLoadImageFile(), t.Item2), null);
                    return;
                }

                // Assign the actual image to the property.
                assignAction?.Invoke(img);

            });
        }
        #endregion

        #region Text Ref

        /// <summary>
        /// Save text to xml
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="context"></param>
        /// <param name="filePath">File name including directory structure to written.  "Cars\car1.txt"</param>
        /// <param name="text">Text content</param>
        public static void WriteTextEntry(System.Xml.XmlWriter writer, ItemsDocumentWriter context, string filePath, string text)
        {
            writer.WriteStartElement("FileRef");

            // Text entries always go under "Data\". The path is used as given, without the name
            // cleaning applied to images.
            var entry = context.Archive.CreateEntry("Data\\" + filePath);

            using (var stream = entry.OpenWriteStream())
            {
                using (var sw = new System.IO.StreamWriter(stream))
                {
                    // StreamWriter writes UTF-8 without a byte order mark by default. Disposing it
                    // also closes the entry stream.
                    sw.Write(text);
                }
            }

            WriteAttributeIfNotEmpty(writer, "Name", entry.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read Text
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="context"></param>
        /// <param name="assignAction"></param>
        /// <returns></returns>
        public static bool ReadNamedStreamEntry(System.Xml.XmlReader reader, XmlReadContext context, Action<string> assignAction)
        {
            return ReadSimpleElement(reader, "FileRef", element =>
            {
                string name = null;
                // An empty Name is treated as absent, so no entry is opened.
                ReadBoolAttribute(element, "Name", (string value) =>
                {
                    name = value;
                });
                if (name != null)
                {
                    var stream = context.Archive().OpenReadStream(name);
                    if (stream != null)
                    {
                        // StreamReader detects a byte order mark if present and otherwise reads
                        // UTF-8.
                        using (var sr = new System.IO.StreamReader(stream))
                        {
                            if (assignAction != null) assignAction(sr.ReadToEnd());
                        }

                        stream.Close();
                        stream.Dispose();
                    }
                }
            }, null);
        }

        #endregion

        #region Additional Streams

        /// <summary>
        /// Save stream to xml
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="context"></param>
        /// <param name="filePath">File name including directory structure to written.  "Cars\car1.json"</param>
        /// <param name="writeContent">Writes the content to the entry stream</param>
        public static void WriteFragmentEntry(System.Xml.XmlWriter writer, ItemsDocumentWriter context, string filePath, Action<System.IO.Stream> writeContent)
        {
            writer.WriteStartElement("FileRef");

            // Unlike text entries, no "Data\" prefix is added; filePath is the full entry name.
            var entry = context.Archive.CreateEntry(filePath);

            using (var stream = entry.OpenWriteStream())
            {
                writeContent(stream);
            }

            WriteAttributeIfNotEmpty(writer, "Name", entry.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read stream
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="context"></param>
        /// <param name="assignAction">Called with the entry name and its stream</param>
        /// <returns></returns>
        public static bool ReadNamedStreamEntry(System.Xml.XmlReader reader, XmlReadContext context, Action<string, System.IO.Stream> assignAction)
        {
            return ReadSimpleElement(reader, "FileRef", element =>
            {
                string name = null;
                ReadBoolAttribute(element, "Name", (string value) =>
                {
                    name = value;
                });
                if (name != null)
                {
                    var stream = context.Archive().OpenReadStream(name);
                    if (stream != null)
                    {
                        // The stream is closed once assignAction returns, so the action must
                        // finish reading before it returns.
                        assignAction(name, stream);

                        stream.Close();
                        stream.Dispose();
                    }
                }
            }, null);
        }

        #endregion

        /// <summary>
        /// Reads a text node, translating line feeds to the environment's new line.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="assignAction">Delegate to assign the text if present</param>
        public static bool ReadBinaryData(System.Xml.XmlReader reader, System.Action<string> assignAction)
        {
            // This consumes a text node only, returning true, and leaves any other node for the
            // caller. XML parsing turns line breaks into "\n", so they are widened here: on
            // Windows "a\nb" becomes "a\r\nb".
            if (reader.NodeType == System.Xml.XmlNodeType.Text)
            {
                string str = reader.ReadString();
                if (str != null)
                {
                    assignAction(str.Replace("\n", Environment.NewLine));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores binary data bytes in a "BinaryData" element
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="bytes"></param>
        public static void WriteBinaryData(System.Xml.XmlWriter writer, byte[] bytes)
        {
            writer.WriteStartElement("BinaryData");
            // Null bytes write an empty element. When read back, the body handler never runs, so
            // assignAction is not called.
            if (bytes != null)
            {
                writer.WriteBase64(bytes, 0, bytes.Length);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads data that was saved by the above method from a "BinaryData" element.  
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="assignAction"></param>
        /// <returns></returns>
        public static bool ReadBinaryData(System.Xml.XmlReader reader, System.Action<byte[]> assignAction)
        {
            return ReadSimpleElement(reader, "BinaryData", null, body =>
            {
                return ReadBinaryData(reader, (string text) =>
                {
                    // Invalid Base64 throws FormatException, which propagates to the caller of
                    // ReadBinaryData.
                    byte[] data = Convert.FromBase64String(text);
                    assignAction(data);
                });
            });
        }

        #region Element readers

        /// <summary>
        /// Reads an element, dispatching its attributes, body and end to the given handlers.
        /// Body nodes not handled are skipped.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="elementName"></param>
        /// <param name="readAttrAction"></param>
        /// <param name="readBeginBodyAction"></param>
        /// <param name="readEmptyBodyAction"></param>
        /// <param name="readBodyAction"></param>
        /// <param name="readEndBodyAction"></param>
        /// <returns>True if the reader was at the element</returns>
        public static bool ReadElement(System.Xml.XmlReader reader, string elementName, ReadAttributesHandler readAttrAction, ReadBeginBodyHandler readBeginBodyAction, ReadEmptyBodyHandler readEmptyBodyAction, ReadBodyHandler readBodyAction, ReadEndBodyHandler readEndBodyAction)
        {
            // The element is handled only when the reader sits on the start tag of elementName.
            // Otherwise this returns false without moving the reader, so callers can try several
            // readers in turn on the same node.
            if (reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Save this off here because IsEmptyElement will change
                bool xmlIsEmptyElement = reader.IsEmptyElement;

                // Read the attribute, if allowed
                if (readAttrAction != null)
                {
                    readAttrAction(reader);
                }

                // Step into the body
                reader.ReadStartElement();

                // Allow the client to read their own stuff before we check the element type
                IDisposable disposable = null;
                if (readBeginBodyAction != null)
                {
                    disposable = readBeginBodyAction(reader);
                }

                if (!xmlIsEmptyElement)
                {
                    using (disposable)
                    {
                        // This runs only for an open/close pair with nothing between, such as
                        // <X></X>. A self-closing <X/> never reaches it.
                        if (readEmptyBodyAction != null && reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // The body holds nothing before the closing element
                            readEmptyBodyAction(reader);
                        }

                        // A body handler that returns true must have moved the reader past what it
                        // consumed. If it returns true without advancing, this loop never ends.
                        while (!(reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.EndElement))
                        {
                            bool readRes = false;
                            if (readBodyAction != null)
                            {
                                readRes = readBodyAction(reader);
                            }

                            // Default to skipping past the rest of the node
                            if (!readRes)
                            {
                                // An unhandled child element with content is skipped whole, up to
                                // and past its own end tag. Text, comments and empty elements take
                                // a single Read.
                                if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
                                {
                                    // Does not go into the element and searches for a matching close token.
                                    string name = reader.Name;
                                    while (!(reader.Name == name && reader.NodeType == System.Xml.XmlNodeType.EndElement))
                                    {
                                        reader.Read();
                                    }
                                    reader.Read();
                                }
                                else
                                {
                                    reader.Read();
                                }
                            }
                        }
                    }
                    // This consumes the closing tag, so afterwards the reader stands on the node
                    // after this element. The disposable from the begin-body handler has already
                    // been disposed by then.
                    reader.ReadEndElement();
                }
                else
                {
                    // Is empty? Just dispose then
                    disposable?.Dispose();
                }

                // The end handler runs after the whole element has been consumed, for both empty
                // and non-empty elements.
                readEndBodyAction?.Invoke(reader);

                return true;
            }
            return false;
        }
        /// <summary>
        /// Same as ReadElement, except an open/close pair with no content gets no empty-body
        /// callback.
        /// </summary>
        public static bool ReadElementWithoutEmptyBody(
            System.Xml.XmlReader reader, string elementName, ReadAttributesHandler readAttrAction, ReadBeginBodyHandler readBeginBodyAction, ReadBodyHandler readBodyAction, ReadEndBodyHandler readEndBodyAction) => ReadElement(reader, elementName, readAttrAction, readBeginBodyAction, null, readBodyAction, readEndBodyAction);
        /// <summary>
        /// Reads an element with only attribute and body handlers. Returns false and leaves the
        /// reader unmoved if it is not on elementName.
        /// </summary>
        public static bool ReadSimpleElement(
            System.Xml.XmlReader reader, string elementName, ReadAttributesHandler readAttrAction, ReadBodyHandler readBodyAction) => ReadElementWithoutEmptyBody(reader, elementName, readAttrAction, null, readBodyAction, null);
        /// <summary>
        /// With T constrained to the interface, struct implementations of IElementReadActions are
        /// called directly without boxing. Unlike the delegate overload, every handler is called,
        /// so each one must be implemented.
        /// </summary>
        public static bool ReadElement<T>(
            System.Xml.XmlReader reader, string elementName, in T readActions) where T : IElementReadActions
        {
            if (reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Save this off here because IsEmptyElement will change
                bool xmlIsEmptyElement = reader.IsEmptyElement;

                // Read the attributes
                readActions.ReadAttributesAction(reader);

                // Step into the body
                reader.ReadStartElement();

                // Allow the client to read their own stuff before we check the element type
                var disposable = readActions.ReadBeginBodyAction(reader);

                if (!xmlIsEmptyElement)
                {
                    using (disposable)
                    {
                        // The empty-body handler is called here without a null check, so an
                        // implementation that has nothing to do must still provide a no-op.
                        if (reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // The body holds nothing before the closing element
                            readActions.ReadEmptyBodyAction(reader);
                        }

                        // As in the delegate overload, ReadBodyAction must advance the reader
                        // whenever it returns true, or this loop never ends.
                        while (!(reader.Name == elementName && reader.NodeType == System.Xml.XmlNodeType.EndElement))
                        {
                            // Default to skipping past the rest of the node
                            if (!readActions.ReadBodyAction(reader))
                            {
                                if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement)
                                {
                                    // Does not go into the element and searches for a matching close token.
                                    string name = reader.Name;
                                    while (!(reader.Name == name && reader.NodeType == System.Xml.XmlNodeType.EndElement))
                                    {
                                        reader.Read();
                                    }
                                    reader.Read();
                                }
                                else
                                {
                                    reader.Read();
                                }
                            }
                        }
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    // Is empty? Just dispose then
                    disposable?.Dispose();
                }

                readActions.ReadEndBodyAction(reader);

                return true;
            }
            return false;
        }

        #endregion

        public delegate void ReadAttributesHandler(System.Xml.XmlReader reader);

        public delegate void ReadEmptyBodyHandler(System.Xml.XmlReader reader);

        public delegate void ReadEndBodyHandler(System.Xml.XmlReader reader);

        public delegate System.IDisposable ReadBeginBodyHandler(System.Xml.XmlReader reader);

        public delegate bool ReadBodyHandler(System.Xml.XmlReader reader);

        /// <summary>
        /// The handlers used to read an element.
        /// </summary>
        public interface IElementReadActions
        {
            /// <summary>
            /// Called on parsing an element initially.
            /// </summary>
            /// <param name="reader"></param>
            void ReadAttributesAction(System.Xml.XmlReader reader);

            /// <summary>
            /// Gets called after ReadAttributesAction is called before ReadBodyAction is called. The result will be disposed.
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            System.IDisposable ReadBeginBodyAction(System.Xml.XmlReader reader);

            /// <summary>
            /// Called when the body holds nothing before the closing element.
            /// </summary>
            /// <param name="reader"></param>
            void ReadEmptyBodyAction(System.Xml.XmlReader reader);

            /// <summary>
            /// An action to read the body of the element.
            /// </summary>
            /// <param name="reader"></param>
            bool ReadBodyAction(System.Xml.XmlReader reader);

            /// <summary>
            /// Called after the element is read.
            /// </summary>
            /// <param name="reader"></param>
            void ReadEndBodyAction(System.Xml.XmlReader reader);
        }
    }
}
