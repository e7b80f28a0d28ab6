/*
 * Holds a fixed registry of two-factor descriptors, one per authentication type, built once in the
 * static constructor. The registry can be searched by type or name, and it checks whether a
 * TwoFactorInfo is acceptable in data-source mode or server mode. The typed properties point to
 * the same instances that are in the list, so Find returns those objects. Descriptors gives back a
 * new array each time, so callers cannot change the registry.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class TwoFactorManager
    {
        private static readonly List<BaseTwoFactorDescriptor> descriptors;

        static TwoFactorManager()
        {
            descriptors = new List<BaseTwoFactorDescriptor>();
            GoogleAuthenticatorDescriptor = new GoogleAuthenticatorTwoFactorDescriptor();
            YubikeyDescriptor = new YubikeyTwoFactorDescriptor();
            EmailTwoFactorDescriptor = new EmailTwoFactorDescriptor();
            DuoDescriptor = new DuoTwoFactorDescriptor();
            SmsTwoFactorDescriptor = new SmsTwoFactorDescriptor();
            AzureMfaTwoFactorDescriptor = new AzureMFATwoFactorDescriptor();
            RadiusTwoFactorDescriptor = new RadiusTwoFactorDescriptor();
            VascoSoapTwoFactorDescriptor = new VascoSoapTwoFactorDescriptor();
            
            // The no-two-factor entry has no property and is only reachable through the list. List
            // order sets the order of Descriptors and decides which entry FirstOrDefault returns
            // when two entries match.
            descriptors.Add(new NoTwoFactorDescriptor());
            descriptors.Add(GoogleAuthenticatorDescriptor);

            descriptors.Add(YubikeyDescriptor);
            descriptors.Add(EmailTwoFactorDescriptor);
            descriptors.Add(DuoDescriptor);
            descriptors.Add(SmsTwoFactorDescriptor);
            descriptors.Add(AzureMfaTwoFactorDescriptor);
            descriptors.Add(RadiusTwoFactorDescriptor);
            descriptors.Add(VascoSoapTwoFactorDescriptor);
        }

        public static AzureMFATwoFactorDescriptor AzureMfaTwoFactorDescriptor { get; private set; }

        public static BaseTwoFactorDescriptor[] Descriptors
        {
            get { return descriptors.ToArray(); }
        }

        public static DuoTwoFactorDescriptor DuoDescriptor { get; private set; }

        public static EmailTwoFactorDescriptor EmailTwoFactorDescriptor { get; private set; }

        public static GoogleAuthenticatorTwoFactorDescriptor GoogleAuthenticatorDescriptor { get; private
            set; }

        public static RadiusTwoFactorDescriptor RadiusTwoFactorDescriptor { get; private set; }

        public static SmsTwoFactorDescriptor SmsTwoFactorDescriptor { get; private set; }

        public static VascoSoapTwoFactorDescriptor VascoSoapTwoFactorDescriptor { get; private set; }

        public static YubikeyTwoFactorDescriptor YubikeyDescriptor { get; private set; }

        public static BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            // Returns null when no registered descriptor has this type.
            return descriptors.FirstOrDefault(descriptor => descriptor.AuthenticationType == authenticationType);
        }

        public static BaseTwoFactorDescriptor FindByName(string name)
        {
            // Compares names with an ordinal, case-sensitive equals and returns null if nothing
            // matches.
            return descriptors.FirstOrDefault(descriptor => descriptor.Name == name);
        }

        /// <summary>
        /// Rules in order: a null info fails, None passes without a lookup, an unregistered type
        /// fails, and an unconfigured info passes. Only a configured info reaches the descriptor's
        /// own check against the data source.
        /// </summary>
        public static bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            if (info == null)
                return false;

            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
                return true;

            BaseTwoFactorDescriptor d = Find(info.AuthenticationType);

            if (d == null)
                return false;

            if (!info.IsConfigured)
                return true;

            return d.ValidateDataSourceMode(info, dataSource);
        }

        /// <summary>
        /// Same first three rules as data-source mode, but the result then depends only on
        /// IsConfigured and no descriptor check runs. For example, Duo with IsConfigured false
        /// passes ValidateDataSourceMode but fails here.
        /// </summary>
        public static bool ValidateServerMode(TwoFactorInfo info)
        {
            if (info == null)
                return false;

            if (info.AuthenticationType == TwoFactorAuthenticationType.None)
                return true;

            BaseTwoFactorDescriptor d = Find(info.AuthenticationType);

            if (d == null)
                return false;

            if (info.IsConfigured)
                return true;

            return false;
        }
    }
}
