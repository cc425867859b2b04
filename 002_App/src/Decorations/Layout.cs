/*
 * Immutable value pairing an ExitSpan, built from two integers, with start and end DisplayKind
 * values read through readonly accessors.
 */
namespace Decorations;

internal struct Layout
{
    private readonly ExitSpan size;
    private readonly DisplayKind start;
    private readonly DisplayKind end;

    /// <summary>
    /// y and z go to ExitSpan in that order.
    /// </summary>
    public Layout(int y, int z, DisplayKind aa, DisplayKind ab)
    {
        this.size = new ExitSpan(y, z);
        this.start = aa;
        this.end = ab;
    }

    public readonly ExitSpan Size()
    {
        return this.size;
    }

    public readonly DisplayKind Start()
    {
        return this.start;
    }

    public readonly DisplayKind End()
    {
        return this.end;
    }
}
