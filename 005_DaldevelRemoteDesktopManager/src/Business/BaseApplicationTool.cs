/*
 * Base type for the tools the application offers. It stores a description, executable, parameters
 * and an enabled flag, and supplies generic add-on images that subclasses may override, along with
 * Name. Each subclass must implement Execute. GetImage is a shared helper that turns an executable
 * name into an image, or null when that fails.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class BaseApplicationTool
    {
        /// <summary>
        /// Every tool starts enabled until a caller sets Enabled to false.
        /// </summary>
        protected BaseApplicationTool()
        {
            Enabled = true;
        }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public string Executable { get; set; }

        public virtual bool IsSystem => false;

        public virtual IImage LargeImage
        {
            get { return ImageResources.SessionAddOnLarge; }
        }

        public virtual string Name { get; set; }

        public string Parameters { get; set; }

        public virtual IImage SmallImage
        {
            get { return ImageResources.SessionAddOnSmall; }
        }

        public abstract void Execute();

        /// <summary>
        /// Expands variables in the name before looking up its image, with defaultWidth passed
        /// through as the size hint. Any exception is logged at debug level and becomes null, so
        /// callers must cope with a missing image.
        /// </summary>
        protected static IImage GetImage(string executableName, int defaultWidth)
        {
            try
            {
                var executablePath = VariableManager.ExpandVariables(executableName);

                if (string.IsNullOrEmpty(executableName))
                {
                    return null;
                }

                File.Exists(executablePath);

                return ImageService.GetImage(executablePath, defaultWidth);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }

            return null;
        }
    }
}
