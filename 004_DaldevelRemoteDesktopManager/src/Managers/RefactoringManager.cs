/*
 * Builds the list of refactoring actions once, in the static constructor, and hands out copies of
 * it through Actions. The template and type conversions are added only when
 * ApplicationService.IsRemoteDesktopManager is true; every other action is registered
 * unconditionally.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RefactoringManager
    {
        static RefactoringManager()
        {
            RegisterActions();            
        }

        private static readonly List<RefactoringAction> actions = new List<RefactoringAction>();

        /// <summary>
        /// Returns a new array each call, so callers can't change the registered list.
        /// </summary>
        public static RefactoringAction[] Actions
        {
            get
            {
                return actions.ToArray();
            }
        }

        /// <summary>
        /// The order of these calls is the order Actions returns.
        /// </summary>
        private static void RegisterActions()
        {
            actions.Add(new ExtractCredentialEntryRefactoring());
            actions.Add(new ExtractVPNRefactoring());
            actions.Add(new ExtractContactRefactoring());
            actions.Add(new ConvertToCredentialEntryRefactoring());
            actions.Add(new ConvertToDataEntryRefactoring());
            actions.Add(new ConvertToWebRefactoring()); 

            if (ApplicationService.IsRemoteDesktopManager)
            {
                actions.Add(new ConvertWithTemplateRefactoring());
                actions.Add(new ConvertWithTypeRefactoring());
            }

            actions.Add(new ParentConnectionRefactoring());
            actions.Add(new UnParentConnectionRefactoring());            
        }
    }
}
