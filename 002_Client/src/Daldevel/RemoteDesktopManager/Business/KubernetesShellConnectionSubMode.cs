namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Sub mode of a Kubernetes shell entry: KubectlPluginWsl runs in the embedded terminal.
    /// </summary>
    public enum KubernetesShellConnectionSubMode
    {
        KubectlPluginWsl
    }
}
