namespace Core
{
    /// <summary>
    /// Determine if a the user canceled the request while prompting for a login and password.
    /// </summary>
    public interface ISSHLoginResult
    {
        bool Cancel { get; }

        string Password { get; }

        string UserName { get; }
    }
}
