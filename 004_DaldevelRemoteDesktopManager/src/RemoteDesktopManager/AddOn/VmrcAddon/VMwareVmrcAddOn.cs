/*
 * Launches a remote console for a virtual machine from connection settings stored as an XML
 * string. The GetX and SetX members each parse that string through VmrcConfiguration.FromXml, and
 * the setters write the changed configuration back with ToXml. ConnectExternal parses the settings
 * and asks for missing credentials, then hands the rest to a background task. That task creates a
 * VMwareClient in Client and, by console type, looks the machine up by name or by id and starts
 * the console. Dialogs and errors from the task go through UIService.Invoke, and the method
 * returns null before the task finishes.
 */
namespace RemoteDesktopManager.AddOn.VmrcAddon
{
    using Daldevel.RemoteDesktopManager.Business;
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using IUserLoginResult = Daldevel.RemoteDesktopManager.Services.IUserLoginResult;
    using Daldevel.VMware;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading.Tasks;
    using resources = Daldevel.RemoteDesktopManager.Properties.Resources;

    public class VMwareVmrcAddOn : BaseSessionAddOn4
    {
        public const string ADDON_ID = "0a58565b-e319-44ad-96ae-eeaf851ded46";

        public const string ADDON_NAME = "VMWare Remote Console";

        /// <summary>
        /// Fixed to VMRC_For_Mac, the branch of ConnectExternal that finds the machine by id.
        /// </summary>
        public static VMWareConsoleType DefaultConsoleType
        {
            get
            {
                return VMWareConsoleType.VMRC_For_Mac;
            }
        }

        public static VMWareConsoleType[] DeprecatedConsoleTypes { get; }

        public static VMWareConsoleType[] HiddenConsoleTypes { get; }

        public override string AddOnDescription => "VMware Remote Console Connection AddOn";

        public override Guid AddOnID => new Guid(ADDON_ID);

        /// <summary>
        /// Read from the assembly that contains this add-on, so it follows that build's assembly
        /// version.
        /// </summary>
        public override string AddOnVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Replaced by each ConnectExternal background task; CallVMRCWithId and CallVMRCWithName
        /// read it, so they only work after that assignment.
        /// </summary>
        public VMwareClient Client { get; set; }

        public override SessionAddOnConnectionCategory ConnectionCategory => SessionAddOnConnectionCategory.Server;

        public override IImage LargeImage => ImageResources.SessionVMwareVmrcConsoleLarge;

        public override string Name => "VMware Remote Console";

        public override IImage SmallImage => ImageResources.SessionVMwareVmrcConsoleSmall;

        public override bool SupportCredentialRepository => true;

        public override bool SupportCredentials => true;

        public override bool SupportEmbedded => true;

        public override bool SupportExternal => true;

        public override bool SupportPreConnect => false;

        public override Process ConnectExternal(string parameters)
        {
            var pars = VmrcConfiguration.FromXml(parameters);

            // Settings that cannot be parsed end the call with no dialog or message.
            if (pars == null)
                return null;

            // The login dialog opens if either value is missing, prefilled with whatever is
            // stored.
            if (string.IsNullOrEmpty(pars.UserName) || string.IsNullOrEmpty(pars.Password))
            {
                IUserLoginResult result = UIService.ShowLoginUsernamePassword(pars.UserName, pars.Password, UIResources.FrmVMWareLogin_WizardTitle, ImageResources.SessionVMWareConsoleLarge, true);

                // Stops on cancel, or when both fields come back empty; if only one is empty the
                // connection still goes ahead with it.
                if ((string.IsNullOrEmpty(result.UserName) && string.IsNullOrEmpty(result.Password)) || result.Cancel)
                {
                    return null;
                }
                else
                {
                    // Entered credentials update only this parsed copy, not the stored XML string.
                    pars.UserName = result.UserName;
                    pars.Password = result.Password;
                }
            }

            // Shown before the background work starts, so the user gets feedback while the client
            // is created and the machine is looked up.
            UserNotificationService.ShowStatusToolTip(MsgResources.VMRC, MsgResources.LoadingVMRC, Resources.AddOnMissingLarge);

            // The task is not awaited: ConnectExternal returns at once, and outcomes surface only
            // as dialogs or log entries.
            Task.Run(() =>
            {
                // A new client is built on every call from the hostname and credentials in the
                // parsed settings.
                this.Client = new VMwareClient(pars.Hostname, pars.UserName, pars.Password);

                switch (pars.VMWareConsole)
                {
                    case VMWareConsoleType.VMRC:
                        if (pars.PromptForVMName)
                        {
                            string nameResult = null;
                            // The name dialog runs through UIService.Invoke; its answer is read
                            // from nameResult after Invoke returns.
                            UIService.Invoke(() =>
                            {
                                nameResult = UIService.ShowTextFieldDialog(UIResources.FrmEnterAVMName_Title);
                            });
                            // A null or empty answer ends the task quietly, with no console and no
                            // message.
                            if(string.IsNullOrEmpty(nameResult))
                            {
                                return;
                            }
                            pars.VMName = nameResult;
                        }

                        // A null result means the lookup failed and its message was already shown,
                        // so only a non-null failed result is reported here.
                        var result = this.CallVMRCWithName(pars);

                        if (result != null && !result.Success)
                        {
                            UIService.Invoke(() =>
                            {
                                UIService.ShowErrorMessage(result.Error.Message, false);
                                LogManager.LogError(result.Error);
                            });
                        }

                        break;
                    // The Mac console identifies the machine by id rather than by name, so this
                    // prompt asks for an id.
                    case VMWareConsoleType.VMRC_For_Mac:
                        if (pars.PromptForVMName)
                        {
                            string vmIdResult = null;
                            UIService.Invoke(() =>
                            {
                                vmIdResult = UIService.ShowTextFieldDialog(UIResources.FrmEnterAVMId_Title);
                            });
                            if (string.IsNullOrEmpty(vmIdResult))
                            {
                                return;
                            }
                            pars.VMid = vmIdResult;
                        }

                        // Null here means an empty id or a failed lookup, both handled inside
                        // CallVMRCWithId.
                        var resultById = this.CallVMRCWithId(pars);

                        if (resultById != null && !resultById.Success)
                        {
                            UIService.Invoke(() =>
                            {
                                UIService.ShowErrorMessage(resultById.Error.Message, false);
                                LogManager.LogError(resultById.Error);
                            });
                        }

                        break;

                    case VMWareConsoleType.Workstation_Mac:
                        // This call goes through UIService.Invoke, like the other dialogs
                        // in this task.
                        UIService.Invoke(() =>
                        {
                            UIService.ShowErrorMessage(MsgResources.VMwareRemoteConsoleVersionNotSupportedAnymorePleaseChangeSettings, false);
                        });
                        break;
                    case VMWareConsoleType.Player_Mac:
                        UIService.Invoke(() =>
                        {
                            UIService.ShowErrorMessage(MsgResources.VMwarePlayerNotSupportedMac, false);
                        });
                        break;
                    // These console types take no action: the task ends without a console or a
                    // message.
                    case VMWareConsoleType.Player:
                    case VMWareConsoleType.Workstation:
                    case VMWareConsoleType.Fusion:
                        break;
                }
            });

            // Null on every path: no Process reaches the caller, and the console is started, if at
            // all, by the background task.
            return null;
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Each getter parses the whole XML string and returns one field.
        /// </summary>
        public override string GetDomain(string param)
        {
            return VmrcConfiguration.FromXml(param).Domain;
        }

        public override string GetHost(string param)
        {
            return VmrcConfiguration.FromXml(param).Hostname;
        }

        public override string GetPassword(string param)
        {
            return VmrcConfiguration.FromXml(param).Password;
        }

        public override string GetUserName(string param)
        {
            return VmrcConfiguration.FromXml(param).UserName;
        }

        /// <summary>
        /// Each setter parses, changes one field and returns the reserialized XML; the input string
        /// itself is left as it was.
        /// </summary>
        public override string SetDomain(string parameters, string domain)
        {
            var config = VmrcConfiguration.FromXml(parameters);
            config.Domain = domain;

            return config.ToXml();
        }

        public override string SetHost(string parameters, string host)
        {
            var config = VmrcConfiguration.FromXml(parameters);
            config.Hostname = host;

            return config.ToXml();
        }

        public override string SetPassword(string parameters, string password)
        {
            var config = VmrcConfiguration.FromXml(parameters);
            config.Password = password;

            return config.ToXml();
        }

        public override string SetUserName(string parameters, string userName)
        {
            var config = VmrcConfiguration.FromXml(parameters);
            config.UserName = userName;

            return config.ToXml();
        }

        /// <summary>
        /// An empty VMid returns null with no message; an id that GetVM cannot find shows an error
        /// on the UI thread and also returns null.
        /// </summary>
        private VMwareCallResult CallVMRCWithId(VmrcConfiguration configuration)
        {
            if (!string.IsNullOrEmpty(configuration.VMid))
            {
                var vm = this.Client.GetVM(configuration.VMid);
                if (vm != null)
                {
                    return this.Client.StartVMRC(vm);
                }
                else
                {
                    UIService.Invoke(() =>
                   {
                       UIService.ShowErrorMessage(string.Format(MsgResources.VirtualMachineXCouldNotBeFound, configuration.VMid), false);
                   });
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the machine up by VMName; when none is found the error is shown through
        /// UIService.Invoke and null is returned, so the caller does not report it twice.
        /// </summary>
        private VMwareCallResult CallVMRCWithName(VmrcConfiguration configuration)
        {
            var vm = this.Client.GetVMFromName(configuration.VMName);
            if (vm != null)
            {
                return this.Client.StartVMRC(vm);
            }
            else
            {
                UIService.Invoke(() =>
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.VirtualMachineXCouldNotBeFound, configuration.VMName), false);
                });
            }

            return null;
        }
    }
}
