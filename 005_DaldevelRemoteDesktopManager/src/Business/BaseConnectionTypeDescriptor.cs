using System;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What every kind of entry has in common (sessions, credentials, data entries, documents, contacts,
    /// groups...): its name, the type value it describes, its images and how it is matched.
    /// </summary>
    public abstract class BaseConnectionTypeDescriptor : IConnectionTypeDescriptor, ITypeDescriptor
    {
        private readonly Image smallImage;

        private readonly Image largeImage;

        protected BaseConnectionTypeDescriptor(string name, object connectionType, Image smallImage, Image largeImage, string svgName)
        {
            Name = name;
            TypeValue = connectionType;
            this.smallImage = smallImage;
            this.largeImage = largeImage;
            SvgName = svgName;
        }

        public virtual string[] ConnectionSubTypeValues
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// The type's own image, not the sub-type's: GetLargeImage overrides fall back to it.
        /// </summary>
        public virtual Image DefaultLargeImage
        {
            get { return largeImage ?? ImageResources.GetSvgLargeImage(SvgName, ImagePaletteType); }
        }

        public virtual Image DefaultSmallImage
        {
            get { return smallImage ?? ImageResources.GetSvgSmallImage(SvgName, ImagePaletteType); }
        }

        public virtual ImagePaletteType ImagePaletteType
        {
            get { return ImagePaletteType.Default; }
        }

        public bool IsAddOn { get; set; }

        public bool IsDeprecated { get; protected set; }

        /// <summary>
        /// Empty unless a type names the paths of the programs it opens.
        /// </summary>
        public virtual InstallationPathInfo[] InstallationPathInfos => new InstallationPathInfo[0];

        public bool IsExcludedFromFree { get; protected set; }

        public bool IsGeneral { get; protected set; }

        public bool IsMisc { get; protected set; }

        public bool IsSystem { get; protected set; }

        public virtual bool IsSupported
        {
            get { return SupportService.IsSupported(this); }
        }

        public virtual string[] Keywords
        {
            get { return new string[0]; }
        }

        public string Name { get; protected set; }

        /// <summary>
        /// The name of the type as ids use it: the class name without its suffix.
        /// </summary>
        public virtual string NameID
        {
            get { return GetType().Name.Replace("ConnectionTypeDescriptor", string.Empty).Replace("TypeDescriptor", string.Empty); }
        }

        public string SubType { get; protected set; }

        public string SvgName { get; protected set; }

        public virtual string TypeID
        {
            get { return string.IsNullOrEmpty(SubType) ? Convert.ToString(TypeValue) : TypeValue + "_" + SubType; }
        }

        /// <summary>
        /// The type value this descriptor stands for; each kind of descriptor casts it to its own enum.
        /// </summary>
        public object TypeValue { get; protected set; }

        public virtual void CultureChanged()
        {
        }

        /// <summary>
        /// Runs the custom clipboard action number index of the entry; kinds that offer one override it.
        /// </summary>
        public virtual void ExecuteCustomClipboard(Connection connection, int index)
        {
            var text = GetCustomClipboardText(connection, index);
            if (!string.IsNullOrEmpty(text))
            {
                ClipboardService.SetText(text);
            }
        }

        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            return string.Empty;
        }

        public virtual int GetCsvRowCount(Connection connection)
        {
            return 1;
        }

        public virtual string GetCustomClipboardSvgName(Connection connection, int index)
        {
            return SvgName;
        }

        public virtual string GetCustomClipboardText(Connection connection, int index)
        {
            return string.Empty;
        }

        public virtual Image GetLargeImage(string connectionSubType)
        {
            return largeImage ?? ImageResources.GetSvgLargeImage(GetSvgName(connectionSubType), ImagePaletteType);
        }

        public virtual Image GetSmallImage(string connectionSubType)
        {
            return smallImage ?? ImageResources.GetSvgSmallImage(GetSvgName(connectionSubType), ImagePaletteType);
        }

        public virtual string GetSvgName(string connectionSubType)
        {
            return SvgName;
        }

        public virtual bool IsOfType(object connectionType, string connectionSubType)
        {
            return Equals(TypeValue, connectionType) && string.Equals(SubType ?? string.Empty, connectionSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public virtual string TypeName(Connection connection)
        {
            return Name;
        }

        public override string ToString()
        {
            return Name;
        }

        public virtual void SetConnectionSubType(Connection connection, string connectionSubType)
        {
            connection.ConnectionSubType = connectionSubType;
        }
    }
}
