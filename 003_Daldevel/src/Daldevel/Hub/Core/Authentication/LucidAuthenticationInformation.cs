/*
 * Holds the sign-in state for one user and is stored in
 * LucidAuthenticationManager.LucidAuthenticationInformations, where it is found by
 * CurrentUserEmail. Hub code reads its tokens, client ID, authority and key material, and writes
 * back refreshed tokens and the discovered TokenEndpoint.
 */
using Daldevel.Cryptography;
using IdentityModel.Client;
using System;
using System.Net.Http;

namespace Daldevel.Hub.Core.Authentication
{
    public class LucidAuthenticationInformation
    {
        public string AccessToken { get; set; }
        public string Authority { get; set; }
        public string ClientID { get; set; }
        public string CurrentUserEmail { get; set; }
        public Guid CurrentUserId { get; set; }
        public string EncryptedUserPrivateKey { get; set; }
        public HttpClient HttpClient { get; set; }
        public KeyPair KeyPair { get; set; }
        public string RefreshToken { get; set; }
        public string TokenEndpoint { get; set; }
    }
}
