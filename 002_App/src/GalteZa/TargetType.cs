using System;

namespace GalteZa
{
    /// <summary>
    /// Standard is last, so default(TargetType) is Boolean, not Standard.
    /// </summary>
    public enum TargetType
    {
        Boolean,
        DateTime,
        Integer,
        Standard,
    }
}
