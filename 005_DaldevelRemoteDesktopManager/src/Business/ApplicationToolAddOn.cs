/*
 * Wraps an IApplicationToolAddOn as a BaseApplicationTool: the name, both images and Execute all
 * come from the wrapped add-on. A null add-on gives an empty name, null images and an Execute that
 * does nothing, rather than throwing.
 */
using Core.Graphics;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ApplicationToolAddOn : BaseApplicationTool
    {
        public ApplicationToolAddOn(IApplicationToolAddOn addOn)
            : base()
        {
            AddOn = addOn;
        }
        
        public IApplicationToolAddOn AddOn { get; private set; }

        public bool IsAddOn { get; set; }

        /// <summary>
        /// Overrides the base class's generic add-on image, so a null add-on yields null instead of
        /// that default.
        /// </summary>
        public override IImage LargeImage
        {
            get { return AddOn?.LargeImage; }
        }

        public override string Name
        {
            get
            {
                if (AddOn == null)
                {
                    return string.Empty;
                }

                return AddOn.MenuText;
            }
        }

        public override IImage SmallImage
        {
            get { return AddOn?.SmallImage; }
        }

        public override void Execute()
        {
            if (AddOn == null)
            {
                return;
            }

            AddOn.Execute();
        }
    }
}
