/*
 * Captures the data source location from the global options into a serializable snapshot that can
 * be written out as a string.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [System.Serializable()]
    public class RestartOptions
    {
        public RestartOptions()
        {
            DataSourceLocation = OptionManager.Options.DataSourceLocation;
        }

        public static RestartOptions Current
        {
            get
            {
                // Each read builds a new instance, so it copies the options as they are at that
                // moment.
                return new RestartOptions();
            }
        }

        public DataSourceLocation DataSourceLocation { get; set; }

        public override string ToString()
        {
            // Returns the serialized form of the object, not a readable description.
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
