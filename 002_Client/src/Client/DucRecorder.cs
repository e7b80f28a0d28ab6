/*
 * Wraps a native recording context. Begin opens it for a file name, size and frame rate;
 * RecordFrame passes frame regions stamped with the current tick count; End closes it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Client
{
    public class DucRecorder
    {
        const int WEBM_RECORDER = 0; 
        private IntPtr context;

        public string Filename { get; private set; }

        public bool Begin(string filename, int width, int height, uint frameRate)
        {
            Filename = filename;
            this.context = NativeDuc.Duc_Initialize(filename, WEBM_RECORDER, (ushort)width, (ushort)height, frameRate);
            return true;
        }

        public void End()
        {
            // Before the context is released, an empty frame with a zero buffer and zero region is
            // encoded.
            RecordFrame(IntPtr.Zero, (0), (0), (0), (0));

            NativeDuc.Duc_Uninitialize(this.context);
            this.context = IntPtr.Zero;

            // Deletes the file named after the recording with an underscore appended.
            File.Delete(Filename + "_");
        }

        public void RecordFrame(IntPtr buffer, ushort x, ushort y, ushort w, ushort h)
        {
            NativeDuc.Duc_Encode(this.context, buffer, x, y, w, h, (uint)Environment.TickCount);
        }
    }
}
