/*
 * Declares a recorder that reports its frame size and timer, can be started with a success flag,
 * takes Pixbuf frames, and can be ended.
 */
using Gdk;

namespace Client
{
    public interface ISessionRecorder
    {
        int Height { get; }
        RecorderTimer Timer { get; }
        int Width { get; }

        void EndRecording();
        void RecordFrame(Pixbuf pix);
        bool StartRecording();
        void UpdateRecordingTime();
    }
}
