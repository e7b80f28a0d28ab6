// Part of the stand-in for Daldevel.Cloud.ApiWrapper, the maker's client of its cloud server
// (not here): the signed-in credentials, the sign-in dialog contract and the reply shapes that the
// program reads itself (user services through InfoMultipleDataEntity). Only the members the
// callers use.
using Daldevel.IdentityModel;

namespace Daldevel.Cloud.ApiWrapper
{
    public class DaldevelLoginCredentials
    {
        public DaldevelAuthenticationContext AuthenticationContext { get; set; }

        public string BearerToken { get; set; }

        public string RefreshToken { get; set; }

        public string Email { get; set; }

        public string GravatarImageUrl { get; set; }
    }

    public interface IAuthenticationDialog
    {
        string UserName { get; set; }

        string Source { get; set; }
    }
}

namespace Daldevel.Cloud.ApiWrapper.Models
{
    public class InfoMultipleDataEntity<T>
    {
        public T[] Data { get; set; }
    }

    public class UserService
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
