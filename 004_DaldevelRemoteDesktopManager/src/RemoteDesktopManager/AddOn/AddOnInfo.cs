/*
 * Holds the catalog record for one add-on, shaped for XmlSerializer through its XmlIgnore and
 * DefaultValue markers and for data binding through INotifyPropertyChanged. Each read/write
 * property setter stores its field and raises PropertyChanged, even when the new value equals the
 * old one, so bound views refresh. Members marked XmlIgnore and the read-only computed properties
 * stay out of the serialized form. Owner, install status and installed version are runtime state.
 * The two images are decoded lazily from the serialized byte arrays and cached.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn
{
    [Obfuscation]
    public class AddOnInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// AddOn Status
        /// </summary>
        public enum AddOnStatus
        {
            Unknown = 0,
            Available = 1,
            Installed = 2,
            Outdated = 3,
            Uninstalled = 4
        }

        /// <summary>
        /// AddOn type
        /// </summary>
        public enum AddOnType
        {
            /// <summary>
            /// Unknown is zero, the value a new instance's type field holds until Type is assigned
            /// or read from XML.
            /// </summary>
            Unknown = 0,
            SessionAddOn = 1,
            VpnAddOn = 2,
            ImportAddOn = 3,
            SessionToolAddOn = 4,
            ApplicationToolAddOn = 5,
            DatasourceAddOn = 6,
            DataEntryAddOn = 7,
            CustomAddOn = 8,
            LanguageAddOn = 9
        }

        /// <summary>
        /// AddOn Version Status
        /// </summary>
        public enum AddOnVersionStatus
        {
            /// <summary>
            /// Default is zero, so a new instance starts with VersionStatus Default.
            /// </summary>
            Default = 0,
            New = 1,
            Updated = 2
        }

        /// <summary>
        /// Byte arrays stay null until set, the Guids start as Guid.Empty and the date as
        /// DateTime.MinValue.
        /// </summary>
        private string binairiesUrl;
        private string author;
        private bool autoInstall;
        private bool isEnterpriseOnly;
        private string applicationTag;
        private string authorEmail;
        private string supportUrl;
        private string description;
        private string fileName;
        private string lastVersion;
        private string lastVersionDescription;
        private string changeHistory;
        private string languageID;
        private string name;
        private string sourcesUrl;
        private string webSiteUrl;
        private string imageLargeUrl;
        private string imageSmallUrl;
        private Guid addOnID;
        private Guid ownerID;
        private AddOnType type;
        private DateTime lastVersionDate;
        private AddOnVersionStatus versionStatus;
        /// <summary>
        /// Cached decoded images, filled on the first read of ImageLarge or ImageSmall.
        /// </summary>
        private IImage imageLarge;
        private IImage imageSmall;
        private byte[] imageLargeBytes;
        private byte[] imageSmallBytes;

        /// <summary>
        /// Excluded from XML, yet its setter still raises change notification for bound views.
        /// </summary>
        [XmlIgnore]
        public Guid OwnerID
        {
            get { return ownerID; }
            set
            {
                ownerID = value;
                NotifyPropertyChanged("OwnerID");
            }
        }

        /// <summary>
        /// Status and InstalledVersion are runtime-only auto-properties: not serialized, and
        /// assigning them raises no change notification.
        /// </summary>
        [XmlIgnore]
        public AddOnStatus Status { get; set; }

        [XmlIgnore]
        public string InstalledVersion { get; set; }

        /// <summary>
        /// Read-only, so XmlSerializer, which writes only public read/write properties, leaves it
        /// out; it always returns an empty string.
        /// </summary>
        public string StatusDescription
        {
            get { return string.Empty;}
        }

        /// <summary>
        /// Also read-only and always empty, so it is never serialized.
        /// </summary>
        public string TypeDescription
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Formats LastVersionDate with the current culture's short date pattern; an unset date
        /// shows DateTime.MinValue formatted that way.
        /// </summary>
        [XmlIgnore]
        public string LastVersionDateStr { get { return LastVersionDate.ToShortDateString(); } }

        [XmlIgnore]
        public IImage ImageLarge
        {
            // Decoded once from ImageLargeBytes at size 32 and kept in the field; if decoding
            // yields null, the field stays null and the next read decodes again.
            get { return imageLarge ?? (imageLarge = ImageManager.GetImageFromImageBytes(ImageLargeBytes, 32)); }
        }

        [XmlIgnore]
        public IImage ImageSmall
        {
            // Same lazy pattern as ImageLarge, at size 16 from ImageSmallBytes.
            get { return imageSmall ?? (imageSmall = ImageManager.GetImageFromImageBytes(ImageSmallBytes, 16)); }
        }

        /// <summary>
        /// Starts every string at empty so the getters return empty rather than null before
        /// assignment; AutoInstall starts true.
        /// </summary>
        public AddOnInfo()
        {
            binairiesUrl = String.Empty;
            author = String.Empty;
            autoInstall = true;
            isEnterpriseOnly = false;
            applicationTag = String.Empty;
            authorEmail = String.Empty;
            supportUrl = String.Empty;
            description = String.Empty;
            fileName = String.Empty;
            lastVersion = String.Empty;
            lastVersionDescription = String.Empty;
            changeHistory = String.Empty;
            languageID = String.Empty;
            InstalledVersion = String.Empty;
            name = String.Empty;
            sourcesUrl = String.Empty;
            webSiteUrl = String.Empty;
            imageLargeUrl = String.Empty;
            imageSmallUrl = String.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this instance as sender; with no subscribers it does
        /// nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #region Properties

        /// <summary>
        /// Has no DefaultValue marker, so it is always written, as Guid.Empty when unset.
        /// </summary>
        public Guid AddOnID
        {
            get { return addOnID; }
            set
            {
                addOnID = value;
                NotifyPropertyChanged("AddOnID");
            }
        }

        /// <summary>
        /// DefaultValue lets XmlSerializer omit the element when the value equals the default, here
        /// an empty string; the other DefaultValue-marked properties behave the same way.
        /// </summary>
        [DefaultValue("")]
        public string ApplicationTag
        {
            get { return applicationTag; }
            set
            { 
                applicationTag = value;
                NotifyPropertyChanged("ApplicationTag");
            }
        }

        [DefaultValue("")]
        public String Author
        {
            get { return author; }
            set
            { 
                author = value;
                NotifyPropertyChanged("Author");
            }
        }

        [DefaultValue("")]
        public String AuthorEmail
        {
            get { return authorEmail; }
            set
            { 
                authorEmail = value;
                NotifyPropertyChanged("AuthorEmail");
            }
        }

        [DefaultValue(true)]
        public bool AutoInstall
        {
            get { return autoInstall; }
            set
            { 
                autoInstall = value;
                NotifyPropertyChanged("AutoInstall");
            }
        }

        [DefaultValue("")]
        public String BinairiesUrl
        {
            get { return binairiesUrl; }
            set
            { 
                binairiesUrl = value;
                NotifyPropertyChanged("BinairiesUrl");
            }
        }

        [DefaultValue("")]
        public String Description
        {
            get { return description; }
            set
            { 
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        [DefaultValue("")]
        public String ChangeHistory
        {
            get { return changeHistory; }
            set
            { 
                changeHistory = value;
                NotifyPropertyChanged("ChangeHistory");
            }
        }

        [DefaultValue("")]
        public String FileName
        {
            get { return fileName; }
            set
            { 
                fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }
    

        /// <summary>
        /// Notifies both ImageLarge and ImageLargeBytes, so a view bound to the image re-reads its
        /// getter.
        /// </summary>
        public byte[] ImageLargeBytes
        {
            get { return imageLargeBytes; }
            set
            { 
                imageLargeBytes = value;
                NotifyPropertyChanged("ImageLarge");
                NotifyPropertyChanged("ImageLargeBytes");
            }
        }

        [DefaultValue("")]
        public String ImageLargeUrl
        {
            get { return imageLargeUrl; }
            set
            { 
                imageLargeUrl = value;
                NotifyPropertyChanged("ImageLargeUrl");
                
            }
        }

        /// <summary>
        /// Notifies ImageSmall as well as the byte property, as ImageLargeBytes does.
        /// </summary>
        public byte[] ImageSmallBytes
        {
            get { return imageSmallBytes; }
            set
            { 
                imageSmallBytes = value;
                NotifyPropertyChanged("ImageSmall");
                NotifyPropertyChanged("ImageSmallBytes");
            }
        }

        [DefaultValue("")]
        public String ImageSmallUrl
        {
            get { return imageSmallUrl; }
            set
            { 
                imageSmallUrl = value;
                NotifyPropertyChanged("ImageSmallUrl");
            }
        }

        [DefaultValue(false)]
        public bool IsEnterpriseOnly
        {
            get { return this.isEnterpriseOnly; }
            set
            { 
                this.isEnterpriseOnly = value;
                NotifyPropertyChanged("EnterpriseOnly");
            }
        }

        /// <summary>
        /// With this marker, XmlSerializer omits a LanguageID of EN when writing.
        /// </summary>
        [DefaultValue("EN")]
        public String LanguageID
        {
            get { return languageID; }
            set
            { 
                languageID = value;
                NotifyPropertyChanged("LanguageID");
            }
        }

        [DefaultValue("")]
        public String LastVersion
        {
            get { return lastVersion; }
            set
            { 
                lastVersion = value;
                NotifyPropertyChanged("LastVersion");
            }
        }

        /// <summary>
        /// Being a value type with no DefaultValue marker, the date is always written, including
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime LastVersionDate
        {
            get { return this.lastVersionDate; }
            set 
            { 
                lastVersionDate = value;
                NotifyPropertyChanged("LastVersionDate");
            }
        }

        [DefaultValue("")]
        public String LastVersionDescription
        {
            get { return lastVersionDescription; }
            set
            { 
                lastVersionDescription = value;
                NotifyPropertyChanged("LastVersionDescription");
            }
        }

        [DefaultValue("")]
        public String Name
        {
            get { return name; }
            set
            { 
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        [DefaultValue("")]
        public String SourcesUrl
        {
            get
            {
                return this.sourcesUrl; 
            }
            set
            { 
                sourcesUrl = value;
                NotifyPropertyChanged("SourcesUrl");
            }
        }

        [DefaultValue("")]
        public String SupportUrl
        {
            get { return supportUrl; }
            set
            { 
                supportUrl = value;
                NotifyPropertyChanged("SupportUrl");
            }
        }

        /// <summary>
        /// Builds a file-style name from Name. It is trimmed, inner spaces become underscores and
        /// .zip is appended, so " Remote Tool " gives "Remote_Tool.zip" and an empty Name gives
        /// ".zip". A null Name throws. It is read-only, so it is not serialized.
        /// </summary>
        public String TrackPageView
        {
            get { return Name.Trim().Replace(" ", "_") + ".zip"; }
        }

        public AddOnType Type
        {
            get { return this.type; }
            set
            { 
                type = value;
                NotifyPropertyChanged("Type");
            }
        }

        public AddOnVersionStatus VersionStatus
        {
            get { return this.versionStatus; }
            set
            { 
                versionStatus = value;
                NotifyPropertyChanged("VersionStatus");
            }
        }

        [DefaultValue("")]
        public String WebSiteUrl
        {
            get { return webSiteUrl; }
            set
            { 
                webSiteUrl = value;
                NotifyPropertyChanged("WebSiteUrl");
            }
        }
        #endregion
    }
}
