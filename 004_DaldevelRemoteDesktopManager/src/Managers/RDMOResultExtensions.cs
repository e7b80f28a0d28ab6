namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Turns the online service's save result into the results the online manager reports.
    /// </summary>
    public static class RDMOResultExtensions
    {
        public static RDMODeleteResult ToRDMODeleteResult(this SaveResult result)
        {
            return IsSuccess(result) ? RDMODeleteResult.Success : RDMODeleteResult.Error;
        }

        public static RDMOSaveResult ToRDMO(this SaveResult result)
        {
            if (IsSuccess(result))
            {
                return RDMOSaveResult.Success;
            }

            switch (result)
            {
                case SaveResult.DuplicateLoginEmail:
                    return RDMOSaveResult.AlreadyExists;
                case SaveResult.InvalidSessionKey:
                    return RDMOSaveResult.AccessDenied;
                case SaveResult.MaxSizeError:
                case SaveResult.MaximumAttachmentSizeReached:
                    return RDMOSaveResult.MaximumReached;
                default:
                    return RDMOSaveResult.Error;
            }
        }

        private static bool IsSuccess(SaveResult result)
        {
            switch (result)
            {
                case SaveResult.Error:
                case SaveResult.Failed:
                case SaveResult.DuplicateLoginEmail:
                case SaveResult.InvalidSessionKey:
                case SaveResult.MaxSizeError:
                case SaveResult.MaximumAttachmentSizeReached:
                    return false;
                default:
                    return true;
            }
        }
    }
}
