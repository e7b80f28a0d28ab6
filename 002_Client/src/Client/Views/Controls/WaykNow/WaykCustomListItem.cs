/*
 * A transfer row built from the "grdCustomListItem" Gtk.Builder object. The builder fills the [UI]
 * fields, labels are translated, and the action button starts with a check-in icon. Length must be
 * set before TransferProgress, because its setter redraws the progress label and bar from both
 * values. SizeSuffix formats sizes in bytes, KB, MB or GB, and SetState shows a pending transfer's
 * size and time.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using System;
using Daldevel.RemoteDesktopManager.Renderers;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Controls.WaykNow
{
    public class WaykCustomListItem : Grid
    {
        [UI] private readonly Image imgFile;
        [UI] private readonly Label lblFilename;
        [UI] private readonly ProgressBar progressBar;
        [UI] private readonly Label lblProgress;
        [UI] private readonly Button butAction;

        private ulong transferProgress;
        
        public WaykCustomListItem() : this(BuilderHelper.CreateBuilder())
        {
        }
        
        private readonly string[] sizeSuffixes = { "bytes", "KB", "MB", "GB" };

        private WaykCustomListItem(Builder builder) : base(builder.GetRawOwnedObject("grdCustomListItem"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            butAction.Image = new Image(ImageResources.RibbonCheckInSmall.ToPixbuf());
        }
        
        public string Filename
        {
            set => lblFilename.Text = value;
        }
        
        public int Id { get; set; }
        
        public Pixbuf ImgAction
        {
            set => butAction.Image = new Image(value);
        }
        
        public Pixbuf ImgFile
        {
            set => imgFile.Pixbuf = value;
        }
        
        public Pixbuf ImgStopTransfer
        {
            set => butAction.Image = new Image(value);
        }
        
        public Button ButAction => butAction; 
        
        public ulong Length { get; set; }
        
        public int MaxValueProgress { get; set; }

        /// <summary>
        /// Example: 512 bytes of a 2048-byte file reads "512.0 bytes of 2.0 KB (25%)".
        /// </summary>
        public string ProgressText
        {
            get
            {
                var percent = (double)TransferProgress / Length;
                
                return $"{SizeSuffix(TransferProgress)} of {SizeSuffix(Length)} ({percent * 100:0.##}%)";
            }
        }

        public WaykFileTransferState State { get; set; }
        public ulong TransferProgress
        {
            get => transferProgress;
            set
            {
                transferProgress = value;
                
                lblProgress.Text = ProgressText;
                // The fraction is progress over Length, from 0 to 1 while progress stays within
                // Length.
                progressBar.Fraction =  (double)value / Length;
            }
        }
        
        public int TransferType { get; set; }

        /// <summary>
        /// Only a Pending item's label changes, for example "Pending - 1.5 KB in 2 minute(s) and 5
        /// second(s)".
        /// </summary>
        public void SetState(int hours = 0, int minutes = 0, int seconds = 0)
        {
            if (State == WaykFileTransferState.Pending)
            {
                this.lblProgress.Text = $"{State} - {SizeSuffix(Length)} in {GetTime(hours, minutes, seconds)}";
            }
        }

        /// <summary>
        /// Starts from the largest non-zero unit; once hours are shown, minutes and seconds are
        /// shown even when zero.
        /// </summary>
        private string GetTime(int hours, int minutes, int seconds)
        {
            if (hours > 0)
            {
                return $"{hours} hour(s) {minutes} minute(s) and {seconds} second(s)";
            }

            if (minutes > 0)
            {
                return $"{minutes} minute(s) and {seconds} second(s)";
            }

            return $"{seconds} second(s)";
        }

        /// <summary>
        /// Picks the unit from the base-1024 logarithm: 1536 gives 1, so the text is 1.5 KB. A
        /// scaled value that rounds to 1000 or more moves up one unit, so 1,048,000 bytes, which is
        /// 1023.4 KB, becomes 1.0 MB. The unit is clamped to bytes through GB. The text always has
        /// one decimal (n1), whatever decimalPlaces is.
        /// </summary>
        private string SizeSuffix(ulong value, int decimalPlaces = 1)
        {
            int sizeLocation = (int) Math.Log(value, 1024); ;
            decimal adjustedSize = (decimal)value / (1L << (sizeLocation * 10));

            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                sizeLocation += 1;
                adjustedSize /= 1024;
            }

            if (sizeLocation < 0)
                sizeLocation = 0;
            
            if (sizeLocation > 3)
                sizeLocation = 3;

            return $"{adjustedSize:n1} {this.sizeSuffixes[sizeLocation]}";
        }
    }
}
