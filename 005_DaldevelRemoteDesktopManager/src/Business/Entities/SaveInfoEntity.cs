namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a save call answers.
    /// </summary>
    public class SaveInfoEntity : BaseResultEntity
    {
        public SaveInfoEntity()
        {
        }

        public SaveInfoEntity(SaveResult result)
        {
            Result = result;
        }
    }
}
