// Stand-in for Daldevel.Analytics, the client of the maker's usage-data service (not here): the
// events are not sent anywhere; each one is appended as a JSON line to the local "analytics" log
// (Stubs.LocalData's folder, analytics.jsonl). A failed write is handed to the IErrorHandler and
// leaves HasError set, as a failed send would.
using System;
using System.IO;
using System.Linq;
using Daldevel.Analytics.ErrorHandling;
using Daldevel.Analytics.EventInfos;
using Daldevel.Analytics.EventInfos.Connection;
using Daldevel.Analytics.EventInfos.DataSource;
using Newtonsoft.Json;
using Stubs;

namespace Daldevel.Analytics
{
    public class AnalyticsException : Exception
    {
        public AnalyticsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AnalyticsConfiguration
    {
        public AnalyticsConfiguration(string applicationId, string apiKey, IErrorHandler errorHandler)
        {
            ApplicationId = applicationId;
            ApiKey = apiKey;
            ErrorHandler = errorHandler;
        }

        public string ApplicationId { get; }

        public string ApiKey { get; }

        public IErrorHandler ErrorHandler { get; }
    }

    public class AnalyticsClient
    {
        private static readonly object FileLock = new object();
        private readonly AnalyticsConfiguration configuration;

        public AnalyticsClient(AnalyticsConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public bool HasError { get; set; }

        public void AddGeneralEvent(GeneralEventInfo eventInfo)
        {
            Record("General", eventInfo);
        }

        public void AddDataSourceEvent(DataSourceEventInfo eventInfo)
        {
            Record("DataSource", eventInfo);
        }

        public void AddOpenedConnectionEvents(OpenedConnectionEventInfo[] eventInfos)
        {
            Record("OpenedConnections", eventInfos);
        }

        private void Record(string kind, object eventInfo)
        {
            try
            {
                var line = JsonConvert.SerializeObject(new
                {
                    Kind = kind,
                    Time = DateTime.UtcNow,
                    configuration.ApplicationId,
                    EventInfosGlobalSettings.InstallIDString,
                    EventInfosGlobalSettings.ApplicationEventInfo,
                    EventInfosGlobalSettings.PlatformEventInfo,
                    Event = eventInfo
                });
                var fileName = Path.ChangeExtension(LocalData.GetFileName("analytics"), ".jsonl");
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    File.AppendAllText(fileName, line + Environment.NewLine);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                HasError = true;
                configuration.ErrorHandler?.HandleError(new AnalyticsException("Unable to record the " + kind + " event", ex));
            }
        }
    }
}

namespace Daldevel.Analytics.ErrorHandling
{
    public interface IErrorHandler
    {
        void HandleError(AnalyticsException ex);
    }
}

namespace Daldevel.Analytics.EventInfos
{
    public enum ApplicationType
    {
        FreeRdmWindows,
        EvaluationRdmWindows,
        FreeWaykDen,
        EvaluationWaykDen
    }

    public enum ArchitectureType
    {
        arch32,
        arch64
    }

    public enum PlatformType
    {
        Windows,
        Mac,
        Linux
    }

    public enum GeneralEventType
    {
        Start,
        Crash
    }

    public class ApplicationEventInfo
    {
        public ApplicationEventInfo(ApplicationType type, string version, string architecture)
        {
            Type = type;
            Version = version;
            Architecture = architecture;
        }

        public ApplicationType Type { get; }

        public string Version { get; }

        public string Architecture { get; }
    }

    public class PlatformEventInfo
    {
        public PlatformEventInfo(PlatformType type, string version)
        {
            Type = type;
            Version = version;
        }

        public PlatformType Type { get; }

        public string Version { get; }
    }

    public class DeviceEventInfo
    {
        public string MachineName { get; set; } = global::System.Environment.MachineName;

        public int ProcessorCount { get; set; } = global::System.Environment.ProcessorCount;
    }

    public static class EventInfosGlobalSettings
    {
        public static ApplicationEventInfo ApplicationEventInfo { get; set; }

        public static PlatformEventInfo PlatformEventInfo { get; set; }

        public static DeviceEventInfo DeviceEventInfo { get; set; } = new DeviceEventInfo();

        public static string InstallIDString { get; set; }
    }

    public class GeneralEventInfo
    {
        public GeneralEventInfo(DeviceEventInfo device, GeneralEventType type)
        {
            Device = device;
            Type = type;
        }

        public GeneralEventInfo(System.CrashEventInfo crash)
        {
            Crash = crash;
            Type = GeneralEventType.Crash;
        }

        public DeviceEventInfo Device { get; }

        public GeneralEventType Type { get; }

        public System.CrashEventInfo Crash { get; }
    }
}

namespace Daldevel.Analytics.EventInfos.System
{
    public class MacCrashEventInfo
    {
        public MacCrashEventInfo(bool native, string info)
        {
            Native = native;
            Info = info;
        }

        public bool Native { get; }

        public string Info { get; }
    }

    public class CrashEventInfo
    {
        public CrashEventInfo(MacCrashEventInfo details)
        {
            Details = details;
        }

        public MacCrashEventInfo Details { get; }
    }
}

namespace Daldevel.Analytics.EventInfos.Connection
{
    public class OpenedConnectionEventInfo
    {
        public OpenedConnectionEventInfo(string connectionType, string connectionSubType, string openMode)
        {
            ConnectionType = connectionType;
            ConnectionSubType = connectionSubType;
            OpenMode = openMode;
        }

        public string ConnectionType { get; }

        public string ConnectionSubType { get; }

        public string OpenMode { get; }
    }
}

namespace Daldevel.Analytics.EventInfos.DataSource
{
    public class DataSourceEventInfo
    {
        public DataSourceEventInfo(string dataSourceType, int numberOfConnections, object details = null)
        {
            DataSourceType = dataSourceType;
            NumberOfConnections = numberOfConnections;
            Details = details;
        }

        public string DataSourceType { get; }

        public int NumberOfConnections { get; }

        public object Details { get; }
    }

    public class SQLServerEventInfo
    {
        public SQLServerEventInfo(string loginMode, bool isAzure, int numberOfVaults)
        {
            LoginMode = loginMode;
            IsAzure = isAzure;
            NumberOfVaults = numberOfVaults;
        }

        public string LoginMode { get; }

        public bool IsAzure { get; }

        public int NumberOfVaults { get; }
    }

    public class DPSEventInfo
    {
        public DPSEventInfo(bool useAzureADAuthentication, int numberOfVaults)
        {
            UseAzureADAuthentication = useAzureADAuthentication;
            NumberOfVaults = numberOfVaults;
        }

        public bool UseAzureADAuthentication { get; }

        public int NumberOfVaults { get; }
    }
}
