namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that adds a tool to the tools menu.
    /// </summary>
    public interface IApplicationToolAddOn : IAddOn
    {
        string MenuText { get; }

        void Execute();
    }
}
