/*
 * Shows a Wayk session's activity in a window with two notebook pages: a chat log and a list of
 * file transfers and remote commands. Chat lines are appended to a text buffer using four color
 * tags registered in the constructor. The local user's name is told apart from remote names by
 * comparing it with localFriendlyName. Pressing Return in the message entry raises OnSendText and
 * echoes the message locally. Transfer rows are added once and then looked up by Id (transfers) or
 * Name (remote commands).
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Client.Views.Controls.WaykNow;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Action = System.Action;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaykActivityWindow : BaseWindow
    {
        [ObjectAttribute] private readonly ListBox lstTransfers;
        [ObjectAttribute] private readonly TextView txtChat;
        [ObjectAttribute] private readonly Entry txtChatMessage;
        [ObjectAttribute] private readonly Notebook activityNotebook;
        [ObjectAttribute] private readonly Box chatView;
        [ObjectAttribute] private readonly ScrolledWindow fileTransferView;
        [ObjectAttribute] private readonly Label lblFileTransfer;
        [ObjectAttribute] private readonly Label lblChat;
        [ObjectAttribute] private readonly ScrolledWindow scrolledWindow;
        /// <summary>
        /// This name is compared with each sender to pick the "local" or "remote" tag, and it
        /// labels messages typed here.
        /// </summary>
        private string localFriendlyName;

        /// <summary>
        /// Write-only; it only toggles whether the message entry accepts input.
        /// </summary>
        public bool ChatEnabled
        {
            set => txtChatMessage.Sensitive = value;
        }

        public delegate void OnSendTextHandler(string msg);

        public event OnSendTextHandler OnSendText;

        public WaykActivityWindow(string localFriendlyName, bool chatEnabled) : this(localFriendlyName, chatEnabled, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private WaykActivityWindow(string localFriendlyName, bool chatEnabled, Builder builder) : base(builder.GetRawOwnedObject("WaykActivityWindow"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
            
            this.localFriendlyName = localFriendlyName;
            ChatEnabled = chatEnabled;
            
            txtChat.WidthRequest = scrolledWindow.AllocatedWidth;
            txtChat.HeightRequest = scrolledWindow.AllocatedHeight;


            lblChat.Text = UIResources.tpChat;
            lblFileTransfer.Text = UIResources.lblFileTransfer;
            txtChatMessage.PlaceholderText = UIResources.lblMessage;

            txtChatMessage.KeyReleaseEvent += TxtChatMessageOnKeyReleaseEvent;

            // The tag names must match the names passed to AppendText. For example, ForestGreen
            // (34, 139, 34) becomes "#228b22" through GetColorRGB.
            var timeTextTag = new TextTag("time") { Foreground = GetColorRGB(Color.DarkGray) };
            var localTextTag = new TextTag("local") { Foreground = GetColorRGB(Color.ForestGreen) };
            var remoteTextTag = new TextTag("remote") { Foreground = GetColorRGB(Color.Black) };
            var chatTextTag = new TextTag("chat") { Foreground = GetColorRGB(Color.Blue) };
            
            txtChat.Buffer.TagTable.Add(timeTextTag);
            txtChat.Buffer.TagTable.Add(localTextTag);
            txtChat.Buffer.TagTable.Add(remoteTextTag);
            txtChat.Buffer.TagTable.Add(chatTextTag);

        }

        public void AddFileTransfer(WaykCustomListItem item, Action<int> onClick = null)
        {
            lstTransfers.Add(item);

            // A new handler is attached on every call; only the handler whose item is the clicked
            // row calls its onClick.
            lstTransfers.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args)
            {
                // The row under the pointer's Y position is selected on any button press. Only
                // button 3, the secondary button, goes on to run onClick.
                lstTransfers.SelectRow(lstTransfers.GetRowAtY((int)args.Event.Y));

                if (args.Event.Button == 3)
                {
                    if (lstTransfers.SelectedRow?.Child is WaykCustomListItem widget && widget == item)
                    {
                        onClick?.Invoke(widget.Id);
                    }
                }
            };
            
        }

        /// <summary>
        /// Matches by Name, not Id. An existing row with the same name is removed, and the new item
        /// is appended, so an updated command moves to the end of the list.
        /// </summary>
        public void UpdateRemoteCommand(WaykCustomListItem item)
        {
            if (ContainsRemoteCommand(item))
            {
                var row = lstTransfers.Children.OfType<ListBoxRow>().First(s =>
                {
                    // Every row's child is assumed to be a WaykCustomListItem; any other child
                    // would throw InvalidCastException here.
                    var wykItem = (WaykCustomListItem)s.Child;
                    return wykItem.Name == item.Name;
                });

                lstTransfers.Remove(row);
            } 

            lstTransfers.Add(item);

        }

        private bool ContainsRemoteCommand(WaykCustomListItem item)
        {
            if (lstTransfers.Children.Length == 0)
            {
                return false;
            }

            // FirstOrDefault yields null when no name matches, and Contains(null) is then false.
            return lstTransfers.Children.Contains(
                lstTransfers.Children.OfType<ListBoxRow>().FirstOrDefault(s =>
                {
                    var wykItem = (WaykCustomListItem)s.Child;
                    return wykItem.Name == item.Name;
                }));
        }

        public void UpdateTransfer(int id, ulong progress)
        {
            WaykCustomListItem item = GetCustomListItem(id);
            
            if (item != null)
            {
                item.TransferProgress = progress;
                item.ShowAll();
            }
        }
 
        /// <summary>
        /// An unknown id returns without doing anything. A progress of -1, the default, leaves the
        /// current progress unchanged. The plain SetState runs before the timed overload, which
        /// receives the hour, minute and second components of the TimeSpan.
        /// </summary>
        public void SetTransferState(ushort id, TimeSpan time ,WaykFileTransferState state, long progress = -1)
        {
            WaykCustomListItem item = GetCustomListItem(id);

            if (item == null)
            {
                return;
            }

            item.State = state;
            item.SetState();

            if (progress > -1)
            {
                item.TransferProgress = (ulong)progress;
            }
            
            item.SetState(time.Hours, time.Minutes, time.Seconds);

            if (state == WaykFileTransferState.FILE_TRANSFER_STATE_KILLED)
            {   
                // A killed transfer gets a different image on its stop control.
                item.ImgStopTransfer = ImageResources.RibbonGroupSmall.ToPixbuf();
            }
        }

        /// <summary>
        /// Checks by Id the same way ContainsRemoteCommand checks by Name; an empty list returns
        /// false without searching.
        /// </summary>
        public bool ContainsTransfer(int id)
        {
            return lstTransfers.Children.Length != 0 
                   && lstTransfers.Children.Contains(lstTransfers.Children
                       .OfType<ListBoxRow>()
                       .FirstOrDefault(s => ((WaykCustomListItem) s.Child).Id == id));
        }

        /// <summary>
        /// Returns null when no row has this id, so callers such as UpdateTransfer and
        /// SetTransferState can ignore unknown ids.
        /// </summary>
        public WaykCustomListItem GetCustomListItem(int id)
        {
            return (WaykCustomListItem)lstTransfers
                .Children
                .OfType<ListBoxRow>()
                .FirstOrDefault(s => ((WaykCustomListItem) s.Child).Id == id)?.Child;
        }

        public ListBoxRow GetRowFromId(int id)
        {
            // First throws InvalidOperationException when no row matches, so ClearFileTransfer
            // requires an id that is present.
            return lstTransfers.Children.OfType<ListBoxRow>().First(x => ((WaykCustomListItem)x.Child).Id == id);
        }
        
        public void ClearFileTransfer(int id)
        {
             lstTransfers.Remove(GetRowFromId(id));
        }

        public void ToggleFileTransfers()
        {
            // Switches to the page holding the given view and shows the window; ToggleChat does
            // the same for the chat view.
            activityNotebook.Page = activityNotebook.PageNum(fileTransferView);
            ShowAll();
        }

        public void ToggleChat()
        {
            activityNotebook.Page = activityNotebook.PageNum(chatView);
            ShowAll();
        }

        /// <summary>
        /// Produces "time name", then the text on its own line, then a blank line. Example: ("hi",
        /// "Bob", "10:00") appends "10:00 " in gray, "Bob" in black if Bob is not the local name,
        /// then "\nhi\n\n" in blue.
        /// </summary>
        public void WriteMessage(string text ,string from, string time)
        {
            AppendText($"{time} ", "time");

            if (from == localFriendlyName)
            {
                AppendText(from, "local");    
            }
            else
            {
                AppendText(from, "remote");
            }
            
            AppendText($"{Environment.NewLine}{text}{Environment.NewLine}{Environment.NewLine}", "chat");
        }

        private string GetColorRGB(System.Drawing.Color color)
        {
            // BitConverter.ToString on one byte gives two uppercase hex digits, such as "8B" for
            // 139; ToLower makes it "8b".
            string rHex = BitConverter.ToString(new byte[] { color.R }).ToLower();
            string gHex = BitConverter.ToString(new byte[] { color.G }).ToLower();
            string bHex = BitConverter.ToString(new byte[] { color.B }).ToLower();

            return $"#{rHex}{gHex}{bHex}";
        }

        private void AppendText(string text, string tag)
        {
            TextIter iter = txtChat.Buffer.EndIter;
            txtChat.Buffer.InsertWithTagsByName(ref iter, text, tag);

            // The scrolled window's vertical position is set to the text view's upper bound, so
            // the newest text stays in view.
            scrolledWindow.Vadjustment.Value = txtChat.Vadjustment.Upper;
        }

        private void TxtChatMessageOnKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Only a Return key release with non-empty text sends anything; other keys and empty
            // input are ignored.
            if (args.Event.Key != Gdk.Key.Return || string.IsNullOrEmpty(txtChatMessage.Text))
            {
                return;
            }

            OnSendText?.Invoke(txtChatMessage.Text);
            // The timestamp uses the invariant culture. A null local name is written as an empty
            // string.
            WriteMessage(txtChatMessage.Text, localFriendlyName ?? string.Empty, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            txtChatMessage.Text = string.Empty;
        }
    }
}
