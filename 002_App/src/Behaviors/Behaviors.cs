using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Behaviors
{
    /// <summary>
    ///     Rich Text formatting enhancement.
    /// </summary>
    internal class RichTextParser
    {
        /// <summary>
        ///     Represents formatting coding.
        /// </summary>
        /// <remarks>
        /// The numbering of these is very important.  For any opening formatting code, the following closing code must be 5 greater.
        /// </remarks>
        public enum TextSegmentKind
        {
            /// <summary>
            ///     Plain text.
            /// </summary>
            Plain = 0,
            /// <summary>
            ///     Bold font start.
            /// </summary>
            Bold = 1,
            /// <summary>
            ///     Italic font start.
            /// </summary>
            Italic = 2,
            /// <summary>
            ///     Underline font start.
            /// </summary>
            Underline = 3,
            /// <summary>
            ///     Font color.
            /// </summary>
            Color = 4,
            /// <summary>
            ///     Named font.
            /// </summary>
            Font = 5,
            /// <summary>
            ///     Bold font end.
            /// </summary>
            BoldEnd = 6,
            /// <summary>
            ///     Italic font end.
            /// </summary>
            ItalicEnd = 7,
            /// <summary>
            ///     Underline font end.
            /// </summary>
            UnderlineEnd = 8,
            /// <summary>
            ///     Font color reset.
            /// </summary>
            ColorEnd = 9,
            /// <summary>
            ///     Named font reset.
            /// </summary>
            FontEnd = 10
        }

        /// <summary>
        ///     Holds the type of coding and accompanying value.
        /// </summary>
        public class TextSegment
        {
            public TextSegment(string text)
            {
                kind = TextSegmentKind.Plain;
                this.text = text;
            }

            public TextSegment(Color color, bool isColorReset)
            {
                kind = (isColorReset) ? TextSegmentKind.ColorEnd : TextSegmentKind.Color;
                this.color = color;
            }

            public TextSegment(TextSegmentKind code)
            {
                kind = code;
            }

            /// <summary>
            /// Font segments carry the font name in text; the closing segment has a null name.
            /// </summary>
            public static TextSegment FromFont(string font, bool isFontReset)
            {
                return new TextSegment()
                {
                    kind = (isFontReset) ? TextSegmentKind.FontEnd : TextSegmentKind.Font,
                    text = font
                };
            }

            [System.Runtime.CompilerServices.SpecialName]
            public TextSegmentKind GetKind() { return kind; }

            [System.Runtime.CompilerServices.SpecialName]
            public string GetText() { return text; }

            [System.Runtime.CompilerServices.SpecialName]
            public Color GetColor() { return color; }

            private TextSegment()
            {
            }
            private TextSegmentKind kind;
            private string text;
            private Color color;
        }

        /// <summary>
        ///     Get the list of useful rich text coding from the description.
        /// </summary>
        /// <remarks>
        /// This provides general support for <br />
        /// - bold fonts, with "&lt;b&gt;" and "&lt;/b&gt;" <br />
        /// - italic fonts, with "&lt;i&gt;" and "&lt;/i&gt;" <br />
        /// - underline fonts, with "&lt;u&gt;" and "&lt;/u&gt;" <br />
        /// - changes in font, with a font name and "&lt;font name="the font name"&gt;" <br />
        /// - restorations of font to the original, with "&lt;/font&gt;" <br />
        /// - font color directly referenced by name, with "&lt;color name&gt;" <br />
        /// - font color restoration to default "&lt;/color name&gt;" <br />
        /// </remarks>
        /// <param name="formattedStr"></param>
        /// <returns></returns>
        public IList<TextSegment> ParseSegments(string formattedStr)
        {
            var list = new System.Collections.Generic.List<TextSegment>();
            if (formattedStr != null)
            {
                var unformatted = string.Empty;
                for (int i = 0; i < formattedStr.Length; ++i)
                {
                    char c = formattedStr[i];
                    TextSegment headCode = null;
                    int headChars = 0;
                    if (c == '<')
                    {
                        bool revert = false;
                        // headChars counts the slash, so the tag name starts after it and i can
                        // skip the whole tag.
                        if (i + 1 < formattedStr.Length && formattedStr[i + 1] == '/')
                        {
                            revert = true;
                            ++headChars;
                        }

                        // scan until we hit the completion of the code with '>'
                        string key = string.Empty;
                        // Scans forward until a recognised tag closes. An unrecognised '>' is
                        // added to key and scanning goes on to the next '>'.
                        for (; i + headChars + 1 < formattedStr.Length; ++headChars)
                        {
                            // Length check above
                            char k = formattedStr[i + headChars + 1];
                            if (k != '>')
                            {
                                key += k;
                            }
                            else if (k == '>')
                            {
                                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(key, "B"))
                                {
                                    headCode = new TextSegment((revert) ? TextSegmentKind.BoldEnd : TextSegmentKind.Bold);
                                }
                                else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(key, "I"))
                                {
                                    headCode = new TextSegment((revert) ? TextSegmentKind.ItalicEnd : TextSegmentKind.Italic);
                                }
                                else if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(key, "U"))
                                {
                                    headCode = new TextSegment((revert) ? TextSegmentKind.UnderlineEnd : TextSegmentKind.Underline);
                                }
                                else if (revert && ComponentExtensions.StringExtensions.IsSameIgnoreCase(key, "FONT"))
                                {
                                    headCode = TextSegment.FromFont(null, revert);
                                }
                                else
                                {
                                    // The five-second timeout stops a very long tag from stalling
                                    // the parse.
                                    var match = System.Text.RegularExpressions.Regex.Match(key, @"font\s+name\s*=\s*""([^""]*)""", System.Text.RegularExpressions.RegexOptions.None, System.TimeSpan.FromSeconds(5));
                                    if (match.Success && match.Groups.Count > 1)
                                    {
                                        string name = match.Groups[1].Value.Trim();
                                        if (IsInstalledFont(name))
                                        {
                                            headCode = TextSegment.FromFont(name, revert);
                                        }
                                        else
                                        {
                                            // Create an indicator the font isn't there to be inserted.
                                            headCode = new TextSegment(string.Format("<{0} NOT FOUND>", key));
                                        }
                                    }
                                    else
                                    {
                                        var color = Color.FromName(key);
                                        // FromName returns all-zero components for an unknown
                                        // name, so such tags are not treated as colours. A known
                                        // colour whose components are all zero is rejected for the
                                        // same reason.
                                        if (color.B != 0 || color.G != 0 || color.R != 0 || color.A != 0)
                                        {
                                            headCode = new TextSegment(color, revert);
                                        }
                                    }
                                }
                                if (headCode != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (headCode != null)
                    {
                        if (!string.IsNullOrEmpty(unformatted))
                        {
                            list.Add(new TextSegment(unformatted));
                            unformatted = string.Empty;
                        }
                        list.Add(headCode);
                        // Moves past the tag's contents; the loop's ++i then steps past '>'.
                        // Example: "<b>" at i=0 gives headChars 1, so i becomes 2 and then 3.
                        i += headChars + 1;
                    }
                    else
                    {
                        // A '<' that does not start a recognised tag is kept as a literal
                        // character.
                        unformatted += c;
                    }
                }
                if (!string.IsNullOrEmpty(unformatted))
                {
                    list.Add(new TextSegment(unformatted));
                    unformatted = string.Empty;
                }
            }

            return list;
        }

        private System.Collections.Generic.HashSet<string> installedFonts;

        private bool IsInstalledFont(string s)
        {
            if (this.installedFonts == null)
            {
                // Installed font names are read once per parser and then cached; fonts installed
                // later are not seen by this instance.
                this.installedFonts = new System.Collections.Generic.HashSet<string>(System.Drawing.FontFamily.Families.Select(t => t.Name));
            }

            return this.installedFonts.Contains(s);
        }
    }

    internal class ItemChangedArgs : System.ComponentModel.ListChangedEventArgs
    {
        public ItemChangedArgs(BindingListOwner pcType, int index)
            : base(ListChangedType.ItemChanged, index)
        {
            owner = pcType;
        }

        public BindingListOwner GetOwner() { return owner; }
        private BindingListOwner owner;
    }

    internal class NotifyingList<T> : System.ComponentModel.BindingList<T>
    {
        protected override void RemoveItem(int index)
        {
            // Raised before removal so handlers can still read the item at that index. It is
            // raised as ItemChanged with the Removing owner, followed by the base list's own
            // notice.
            this.OnListChanged(new ItemChangedArgs(BindingListOwner.Removing, index));
            base.RemoveItem(index);
        }
    }
}
