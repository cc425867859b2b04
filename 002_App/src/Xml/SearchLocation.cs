/*
 * Pairs a directory name with a flag saying whether read and write access applies.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Xml;

internal readonly record struct SearchLocation(string directoryName, bool readWrite)
{
    public string GetDirectoryName() => directoryName;

    public bool GetReadWrite() => readWrite;
}
