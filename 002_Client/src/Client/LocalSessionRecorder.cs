/*
 * Records a session to a local file through DucRecorder and registers the result with the session
 * recording manager. StartRecording must come first: it rejects a blank file name, opens the
 * recorder at the stored size and frame rate, and resolves the recording path. RecordFrame sends
 * each pixbuf as one full-size region, and UpdateRecordingTime adds one unit of duration per call.
 * EndRecording closes the recorder and stores the recording info, including a SHA-512 hash of the
 * finished file.
 */
using System;
using Gdk;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client
{
    public class LocalSessionRecorder : ISessionRecorder
    {
        private readonly string connectionID;
        private readonly int connectionType;
        private readonly string fileName;
        private readonly uint framerate;
        private readonly string host;
        private readonly string logID;
        private readonly DucRecorder recorder;
        private readonly string repoId;
        /// <summary>
        /// Counts the calls to UpdateRecordingTime; this count is saved as the duration, with a
        /// start time of 0.
        /// </summary>
        private int recordingTime;
        public LocalSessionRecorder(RecorderTimer timer, int width, int height, uint frameRate, string connectionId, string logID, string repoId, string host, int connectionType, string fileName, Daldevel.RemoteDesktopManager.SessionRecordingType recordingType)
        {
            this.Timer = timer;
            this.recorder = new DucRecorder();
            this.Width = width;
            this.Height = height;
            this.framerate = frameRate;
            this.recordingTime = 0;
            this.connectionID = connectionId;
            this.logID = logID;
            this.repoId = repoId;
            this.host = host;
            this.connectionType = connectionType;
            this.recordingType = recordingType;
            this.fileName = fileName;
        }
        public Daldevel.RemoteDesktopManager.SessionRecordingType recordingType { get; }
        public int Height { get; }
        public RecorderTimer Timer { get; }
        public int Width { get; }
        public void EndRecording()
        {
            recorder.End();
            // Uses the file name that was passed to Begin, and hashes that file only after End has
            // closed it.
            WriteRecordingInfo(connectionID, logID, repoId, 0, recordingTime, recorder.Filename, host, connectionType, recordingType);
        }
        public void RecordFrame(Pixbuf pix)
        {
            // The pixels are sent as a region at 0,0 with the configured Width and Height, so the
            // pixbuf is expected to have that size.
            recorder.RecordFrame(pix.Pixels, 0, 0, (ushort)this.Width, (ushort)this.Height);
        }
        public bool StartRecording()
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                LogManager.LogDebug("SessionRecorder.StartRecording: File is empty.", Daldevel.RemoteDesktopManager.DebugLevel.Error);
                return false;
            }

            recorder.Begin(fileName, Width, Height, framerate);
            // Receives the directory part of the file name, together with the connection and log
            // IDs.
            SessionRecordingManager.ResolveSessionRecordingPath(this.connectionID, this.logID, System.IO.Path.GetDirectoryName(this.fileName));
            return true;
        }
        public void UpdateRecordingTime()
        {
            recordingTime++;
        }
        /// <summary>
        /// Reads the whole file to hash it; File.OpenRead throws when the file does not exist.
        /// </summary>
        private static byte[] ComputeHash(string filename)
        {
            using (var sha512 = new System.Security.Cryptography.SHA512CryptoServiceProvider())
            {
                using (var fileStream = System.IO.File.OpenRead(filename))
                {
                    return sha512.ComputeHash(fileStream);
                }
            }
        }
        private static void WriteRecordingInfo(string connectionId, string logID, string repoId, int startTime, int duration, string filename, string host, int connectionType, Daldevel.RemoteDesktopManager.SessionRecordingType recordingType)
        {
            SessionRecordingManager.CreateRecordingInfo(connectionId, repoId, logID, recordingType, filename, startTime, duration, ComputeHash(filename), host, connectionType);
        }
    }
}
