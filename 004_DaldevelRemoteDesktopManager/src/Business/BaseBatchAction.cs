/*
 * Base batch action whose defaults act on nothing: no category, a null name, CanExecute false for
 * every connection, Execute returning null and Setup returning a new empty parameter. Subclasses
 * override these members and replace the images through the protected setters.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BaseBatchAction
    {
        private IImage largeImage = ImageResources.RibbonEditBatchLarge;
        private IImage smallImage = ImageResources.RibbonEditBatchLarge;

        public virtual BatchActionCategory Category => BatchActionCategory.None;

        public IImage LargeImage
        {
            get { return this.largeImage; }
            protected set { this.largeImage = value; }
        }

        public virtual string Name => null;

        public IImage SmallImage
        {
            get { return this.smallImage; }
            protected set { this.smallImage = value; }
        }

        public virtual bool CanExecute(Connection connection, BatchActionParameter parameter)
        {
            return false;
        }

        /// <summary>
        /// This is the only default that has an effect: it shows the whole result set through
        /// UIService, so an override that does not call base shows nothing.
        /// </summary>
        public virtual void Commit(BatchActionResults batchActionResults)
        {
            UIService.ShowBatchActionResults(batchActionResults);
        }

        public virtual BatchActionResult Execute(Connection connection, BatchActionParameter parameter)
        {
            return null;
        }

        public virtual BatchActionParameter Setup(Connection[] connections)
        {
            return new BatchActionParameter();
        }
    }
}
