using System;

namespace GalteZa
{
    /// <summary>
    /// Data format of a logged expression value; numbered like the binary value format codes.
    /// </summary>
    public enum ExpressionDataFormat
    {
        Double = 0,
        Integer = 1,
        Bool = 2,
        Time = 3,
        TimeSpan = 4,
        String = 5,
        Color = 6,
    }
}
