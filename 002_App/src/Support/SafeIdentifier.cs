/*
 * Builds an identifier of ASCII letters, digits, underscores and dots. A name whose first
 * character is not a letter or underscore gets a leading underscore, and every other disallowed
 * character becomes __0x plus its hex code plus __, so 1a-b becomes _1a__0x2D__b.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Support
{
  internal readonly struct SafeIdentifier
  {
    public static readonly Regex InvalidCharPattern = new Regex("[^a-zA-Z0-9_.]", RegexOptions.Compiled, TimeSpan.FromSeconds(5.0));

    private readonly string identifier;

    public SafeIdentifier(string name)
    {
      // An empty name throws here.
      if (!IsValidFirstChar(name[0]))
        name = "_" + name;
      this.identifier = InvalidCharPattern.Replace(name, (MatchEvaluator) (match => $"__0x{(uint) (ushort) match.Value[0]:X}__"));
    }

    public string Identifier => this.identifier;

    private static bool IsValidFirstChar(char character)
    {
      if ((character < 'a' || character > 'z') && (character < 'A' || character > 'Z'))
        return character == '_';
      return true;
    }

    public static implicit operator SafeIdentifier(string name)
    {
      return new SafeIdentifier(name);
    }

    public override string ToString() => this.Identifier;
  }
}
