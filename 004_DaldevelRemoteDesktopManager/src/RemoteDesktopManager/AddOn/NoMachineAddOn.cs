/*
 * Launches an external remote-desktop client for a session whose settings arrive as an XML string.
 * ConnectExternal finds the client's application folder and builds the command line, either from
 * an existing profile file or from profile bytes written to a temporary file. It then starts the
 * player executable inside that folder. The credential getters and setters each parse the same XML
 * with NoMachineConfiguration and read or change one field; the setters return re-serialized XML
 * for the caller to keep. CreateProfileFile decodes and rewrites the profile, calling ModifyXml to
 * put the configured user name into its login settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace RemoteDesktopManager.AddOn
{
    public class NoMachineAddOn : BaseSessionAddOn4
    {
        /// <summary>
        /// Parsed into a new Guid on every AddOnID read.
        /// </summary>
        public const string ADDON_ID = "{A393AA98-30CA-432B-8B59-11FE36716A1C}";
        private const string APPLICATION_NAME = "NoMachine";
        
        /// <summary>
        /// Path of the player relative to the application folder that InstallationPathService
        /// returns; ConnectExternal joins the two.
        /// </summary>
        private const string APPLICATION_EXECUTABLE = "Contents/MacOS/nxplayer";
        private const string DEFAULT_PATH = "NoMachine.app";

        public override string AddOnDescription
        {
            get { return "NoMachine AddOn"; }
        }

        public override Guid AddOnID
        {
            get { return new Guid(ADDON_ID); }
        }

        public override string AddOnVersion
        {
            // Reports the version of the assembly this class is compiled into.
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        public override SessionAddOnConnectionCategory ConnectionCategory
        {
            get { return SessionAddOnConnectionCategory.Remote; }
        }
        
        public override IImage LargeImage
        {
            get { return ImageResources.GetLargeImage("SessionNoMachine", null); }
        }

        public override string Name
        {
            get { return APPLICATION_NAME; }
        }

        public override IImage SmallImage
        {
            get { return ImageResources.GetSmallImage("SessionNoMachine", null); }
        }

        public override bool SupportCredentialRepository
        {
            get { return true; }
        }

        public override bool SupportCredentials
        {
            get { return true; }
        } 

        public override Process ConnectExternal(string parameters)
        {
            // Resolves the client's installation folder by application name; each failure below
            // shows a message and returns null instead of a process.
            string path = InstallationPathService.GetFullPathForApplication(APPLICATION_NAME);
            if(string.IsNullOrEmpty(path) || path.Trim().Length == 0 || path.Contains(".Trash")) //Hack: make sure .Trash is not part of path
            {
                UIService.ShowErrorMessage(string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, APPLICATION_NAME));
                return null;
            }

            var config = NoMachineConfiguration.FromXml(parameters);
            ProcessArgumentBuilder processArgumentBuilder = new ProcessArgumentBuilder();
            // There are three cases. A profile path with no embedded data is passed, quoted, if
            // the file exists. Embedded data is written to a temp profile and that path is passed.
            // With neither, the player starts with no arguments.
            if (!string.IsNullOrEmpty(config.Profile) && config.ProfileData == null)
            {
                if (!File.Exists(config.Profile))
                {
                    UIService.ShowErrorMessage(string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.ExternalProfileFileXNoLongerExists, config.Profile));
                    return null;
                }

                processArgumentBuilder.AddValue(ProcessArgumentBuilder.QuoteString(config.Profile));
            }
            else if (config.ProfileData != null)
            {
                processArgumentBuilder.AddValue(ProcessArgumentBuilder.QuoteString(CreateProfileFile(config)));
            }


            // This check runs after the profile step, so a temp profile may already be on disk
            // when it fails.
            var executable = Path.Combine(path, APPLICATION_EXECUTABLE);
            if (!File.Exists(executable))
            {
                UIService.ShowWarningMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToFindNoMachineExecutable);
                return null;
            }

            // Process.Start can return null when no new process is started; that value goes
            // straight to the caller.
            return Process.Start(executable, processArgumentBuilder.ToString());
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            // This session type has no editor here; any request throws
            // PlatformNotSupportedException.
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Parses the whole XML on every call just to read one field.
        /// </summary>
        public override string GetPassword(string parameters)
        {
            return NoMachineConfiguration.FromXml(parameters).Password;
        }

        public override string GetUserName(string parameters)
        {
            return NoMachineConfiguration.FromXml(parameters).Username;
        }

        /// <summary>
        /// Parses the XML, changes only Password and returns new XML; the change lasts only if the
        /// caller stores the returned string.
        /// </summary>
        public override string SetPassword(string parameters, string password)
        {
            NoMachineConfiguration config = NoMachineConfiguration.FromXml(parameters);
            config.Password = password;
            return config.ToXml();
        }

        public override string SetUserName(string parameters, string userName)
        {
            NoMachineConfiguration config = NoMachineConfiguration.FromXml(parameters);
            config.Username = userName;
            return config.ToXml();
        }

        /// <summary>
        /// Writes the configuration's profile bytes to a .nxs file in the temp folder, named after
        /// Profile, and returns its path. It returns null for a null configuration, and an empty
        /// string after logging when any step throws.
        /// </summary>
        private string CreateProfileFile(NoMachineConfiguration configuration)
        {
            if (configuration == null) return null;

            var data = configuration.ProfileData;
            var fileName = configuration.Profile;
            // For example, Profile "office" gives office.nxs in FileService.TempDirectory; any
            // earlier file with that name is deleted first.
            var filePath = Path.Combine(FileService.TempDirectory, fileName + ".nxs");

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // Creates the file empty and closes it at once; WriteAllText below replaces its
                // contents.
                using (File.Create(filePath))
                {
                }

                // Decodes every byte except the last with the system default encoding; empty data
                // makes the count negative, which throws into the catch.
                string content = Encoding.Default.GetString(data, 0, data.Length - 1);
                var doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // profile refers to.
                doc.XmlResolver = null;
                doc.LoadXml(content);

                // The user is patched only when a user name is configured; otherwise the document
                // is saved as loaded.
                if (!string.IsNullOrEmpty(configuration.Username))
                {
                    ModifyXml(doc, configuration);
                }
               
                string json = doc.OuterXml;
                // Turns a doctype serialized with an empty bracketed subset into the bare form
                // before saving.
                json = json.Replace("<!DOCTYPE NXClientSettings[]>", "<!DOCTYPE NXClientSettings>");
                File.WriteAllText(filePath, json);
                return filePath;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks a fixed shape: the document's second top-level node, its child groups, and their
        /// child options; with fewer than two top-level nodes nothing changes. A group qualifies
        /// when any attribute value equals login, ignoring case. Inside it, each option with
        /// key="user" has every attribute named value set to the user name. For example, &lt;group
        /// name="Login"&gt;&lt;option key="User" value="old"/&gt;&lt;/group&gt; ends with value set
        /// to the configured name.
        /// </summary>
        private void ModifyXml(XmlDocument document, NoMachineConfiguration configuration)
        {
            if (document.ChildNodes.Count < 2) return;

            var section = document.ChildNodes[1];

            if (!section.HasChildNodes) return;
            for (int i=0; i < section.ChildNodes.Count; i++)
            {
                var configGroup = section.ChildNodes[i];
                if (configGroup.Attributes != null && configGroup.Attributes.Count> 0)
                {
                    for (int j = 0; j < configGroup.Attributes.Count; j++)
                    {
                        // The match is on attribute values, not names, so a group with two
                        // attributes equal to login is rewritten twice, with the same result.
                        if (configGroup.Attributes[j].Value.ToLowerInvariant() == "login" && configGroup.HasChildNodes)
                        {
                            for (int k=0; k< configGroup.ChildNodes.Count; k++)
                            {
                                var configElement = configGroup.ChildNodes[k];
                                if (configElement.Attributes != null && configElement.Attributes.Count > 0)
                                {
                                    if (configElement.Attributes.Cast<XmlAttribute>().Any(attr =>
                                        attr.Name.ToLowerInvariant() == "key" && attr.Value.ToLowerInvariant() == "user"))
                                    {
                                        for (int attrIdx = 0; attrIdx < configElement.Attributes.Count; attrIdx++)
                                        {
                                            XmlAttribute attribute = configElement.Attributes[attrIdx];
                                            if (attribute.Name.ToLowerInvariant() == "value")
                                            {
                                                attribute.Value = configuration.Username;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }
        }
    }
}
