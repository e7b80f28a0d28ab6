/*
 * Data for one Wayk file transfer: native session handle, file name, id, length and progress,
 * state, type, icon, and start and finish times. UpdateProgress only replaces Progress.
 */
using System;
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Controls.WaykNow
{
    public class Transfer
    {
        public string Filename { get; set; }
        
        public DateTime FinishedTime { get; set; }
        
        public ushort Id { get; set; }
        
        public Gtk.Image Image { get; set; }
        
        public ulong Length { get; set; }
        
        public ulong Progress { get; set; }
        
        public IntPtr Session { get; set; }
        
        public DateTime StartTime { get; set; }

        public WaykFileTransferState State { get; set; }
        
        public int TransferType { get; set; }

        public void UpdateProgress(ulong progress)
        {
            Progress = progress;
        }
    }
}
