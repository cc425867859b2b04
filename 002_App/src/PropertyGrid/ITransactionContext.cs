/*
 * LoadTransaction returns an IDisposable, so a using block ends the transaction it opens.
 */
namespace PropertyGrid;

using System;

internal interface ITransactionContext
{
    void UpdateErrors();
    IDisposable LoadTransaction();
    void NotifyOtherContextBound(ITransactionContext other);
}
