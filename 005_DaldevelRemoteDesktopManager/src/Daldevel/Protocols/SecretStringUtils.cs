using System.Security;

namespace Daldevel.Protocols
{
    public static class SecretStringUtils
    {
        /// <summary>
        /// Null stays null.
        /// </summary>
        public static SecretString FromString(string value)
        {
            if (value == null)
            {
                return null;
            }

            var secure = new SecureString();
            foreach (var c in value)
            {
                secure.AppendChar(c);
            }

            return new SecretString(secure);
        }
    }
}
