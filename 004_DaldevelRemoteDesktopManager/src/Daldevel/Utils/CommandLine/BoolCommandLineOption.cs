namespace Daldevel.Utils.CommandLine
{
    /// <summary>
    /// A switch that takes no value: given or not.
    /// </summary>
    public class BoolCommandLineOption : CommandLineOption
    {
        public BoolCommandLineOption(string[] switches) : base(switches)
        {
        }
    }
}
