/*
 * Password prompt built from the builder object named "MainWidget"; the caller reads the typed
 * password through Password.
 */
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    public class ZohoLoginWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Entry txtPassword;

        #endregion

        #region Constructors

        public ZohoLoginWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private ZohoLoginWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the entry at access time.
        /// </summary>
        public string Password => this.txtPassword.Text;

        #endregion
    }
}
