namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Ranking 2 puts smaller values first and 3 larger ones; callers compare against these numbers.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum QueueRanking
    {
        FirstInFirstOut = 0,
        LastInFirstOut = 1,
        SmallestValueFirst = 2,
        LargestValueFirst = 3,
    }
}
