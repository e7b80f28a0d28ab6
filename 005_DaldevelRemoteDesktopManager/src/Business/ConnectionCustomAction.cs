/*
 * Wraps a labelled action, with an SVG icon name, whose run and enabled checks are handed to
 * caller-supplied delegates. The constructor subscribes those delegates to two events. Execute and
 * IsEnabled just raise the matching event.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class ConnectionCustomAction
    {
        public delegate bool ExecuteActionHandler(object sender, Connection connection);
        public delegate bool IsEnabledActionHandler(object sender, Connection connection);

        public event ExecuteActionHandler OnExecute;
        public event IsEnabledActionHandler OnIsEnabled;

        public ConnectionCustomAction(string text, string svgName, ExecuteActionHandler onExecute, IsEnabledActionHandler onIsEnabled)
        {
            SvgName = svgName;
            Text = text;
            OnExecute += onExecute;
            OnIsEnabled += onIsEnabled;
        }

        public string SvgName { get; set; }

        public string Text { get; set; }

        public bool Execute(Connection connection)
        {
            // This returns false when no handler is subscribed, for example when the constructor
            // got a null delegate. With several subscribers, Invoke on the multicast delegate
            // returns only the last handler's result.
            return OnExecute != null && OnExecute.Invoke(this, connection);
        }

        public bool IsEnabled(Connection connection)
        {
            return OnIsEnabled != null && OnIsEnabled.Invoke(this, connection);
        }
    }
}
