namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A ready-made variant of a session type (a sub template): applying it sets the sub mode of the
    /// entry and what else the variant needs.
    /// </summary>
    public class ConnectionSubTemplateDescriptor
    {
        private readonly int? subMode;

        public ConnectionSubTemplateDescriptor(string subTemplateId, string name, bool isDeprecated)
        {
            SubTemplateID = subTemplateId;
            Name = name;
            IsDeprecated = isDeprecated;
        }

        public ConnectionSubTemplateDescriptor(string subTemplateId, string name, int subMode, bool isDeprecated)
            : this(subTemplateId, name, isDeprecated)
        {
            this.subMode = subMode;
        }

        public bool IsDeprecated { get; private set; }

        public string Name { get; private set; }

        public string SubTemplateID { get; private set; }

        public virtual void Apply(Connection connection)
        {
            if (subMode.HasValue)
            {
                connection.SubMode = subMode.Value;
            }
        }
    }
}
