using System;
using Core.Graphics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What every add-on gives: its ID, name and images.
    /// </summary>
    public interface IAddOn
    {
        Guid AddOnID { get; }

        IImage LargeImage { get; }

        string Name { get; }

        IImage SmallImage { get; }
    }
}
