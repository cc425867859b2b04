namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum NotificationType
    {
        /// <summary>
        /// Warning is 0, the default, ahead of Error at 1.
        /// </summary>
        Warning = 0,
        Error,
        Text,
        DebugTrace,
    }
}
