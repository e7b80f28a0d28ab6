namespace Daldevel.Protocols
{
    /// <summary>
    /// Verbose levels of the protocol clients' logs; above Disable, each command is logged.
    /// </summary>
    public static class VerboseLevels
    {
        public const int Disable = 0;
    }
}
