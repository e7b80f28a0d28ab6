namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    using System.Xml.Serialization;

    /// <summary>
    /// The additional information of a secret's dependency as the Secret Server web service sends
    /// it; the importer reads none of it.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class AdditionalDependencyInfoJson {
    }
}
