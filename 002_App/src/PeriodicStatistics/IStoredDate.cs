/*
 * Holds a nullable DateTime, so null means no date has been stored.
 */
namespace PeriodicStatistics;

using System;

internal interface IStoredDate
{
    DateTime? StoredDate { get; set; }
}
