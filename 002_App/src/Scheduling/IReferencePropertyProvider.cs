using System.Collections.Generic;

namespace Scheduling
{
    /// <summary>
    /// An object whose properties may hold a reference to another property instead of a value,
    /// for editors that offer the properties that can be referenced.
    /// </summary>
    interface IReferencePropertyProvider
    {
        bool IsAReferenceProperty(string propName);
        bool CanBeReferenceProperty(string propName);
        IEnumerable<string> ReferencePropertyChoicesFor(string propName);
        string GetReferenceStringValueFor(string propName);
    }
}
