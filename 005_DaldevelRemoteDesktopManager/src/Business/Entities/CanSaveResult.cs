using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether an entry may be saved (added, changed, deleted), and when not, why: the rule that
    /// refuses it and the security groups that deny it.
    /// </summary>
    public class CanSaveResult
    {
        private readonly List<string> missingSecurityGroups = new List<string>();

        public CanSaveResult(SaveMode mode)
            : this(mode, ValidationError.None)
        {
        }

        public CanSaveResult(SaveMode mode, ValidationError error, string[] missingSecurityGroups = null)
        {
            Mode = mode;
            Error = error;
            if (missingSecurityGroups != null)
            {
                AddMissingSecurityGroupIDs(missingSecurityGroups);
            }
        }

        public enum ValidationError
        {
            None,
            AddInGroup,
            AddingEntryNotAllowed,
            DifferentDepartment,
            EmptyFolder,
            InheritedSecurityGroup,
            PrivateReadOnly,
            Read,
            Role,
            RootEditNotAllowed
        }

        public string DeniedGroupName { get; set; }

        public ValidationError Error { get; private set; }

        public bool IsDeniedInGroup { get; set; }

        /// <summary>
        /// The names of the security groups that deny the save, in the order of their IDs.
        /// </summary>
        public string[] MissingSecurityGroupNames
        {
            get
            {
                var groups = GroupInfoManager.GetAllGroupInfos();
                return missingSecurityGroups.Select(id => groups.FirstOrDefault(g => g.ID.ToString() == id)?.Name ?? id).ToArray();
            }
        }

        public string[] MissingSecurityGroups => missingSecurityGroups.ToArray();

        public SaveMode Mode { get; private set; }

        public bool Result => Error == ValidationError.None && missingSecurityGroups.Count == 0;

        /// <summary>
        /// Adds security groups that deny the save; the result is then refused for inherited groups.
        /// </summary>
        public void AddMissingSecurityGroupIDs(IEnumerable<string> securityGroupIDs)
        {
            foreach (var id in securityGroupIDs.Where(id => !missingSecurityGroups.Contains(id)))
            {
                missingSecurityGroups.Add(id);
            }

            if (missingSecurityGroups.Count > 0 && Error == ValidationError.None)
            {
                Error = ValidationError.InheritedSecurityGroup;
            }
        }
    }
}
