using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Client;
using Xunit;

namespace Tests
{
    public class SessionRecordingTests
    {
        private static byte[] Run(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            var output = new MemoryStream();
            process.StandardOutput.BaseStream.CopyTo(output);
            process.WaitForExit();
            return output.ToArray();
        }

        [Fact]
        public void RecorderWritesItsFramesToAVideoFileThatPlaysBack()
        {
            var filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".webm");
            var frame = Marshal.AllocHGlobal(64 * 48 * 4);
            try
            {
                for (int i = 0; i < 64 * 48; i++)
                {
                    Marshal.WriteInt32(frame, i * 4, unchecked((int)0xff0000ff));
                }
                var recorder = new DucRecorder();
                Assert.True(recorder.Begin(filename, 64, 48, 10));
                for (int i = 0; i < 5; i++)
                {
                    recorder.RecordFrame(frame, 0, 0, 64, 48);
                }
                recorder.End();

                Assert.Equal("vp8,64,48,5", System.Text.Encoding.ASCII.GetString(Run("ffprobe", $"-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"{filename}\"")).Trim());
                var pixel = Run("ffmpeg", $"-v error -i \"{filename}\" -frames:v 1 -vf crop=2:2:32:24 -f rawvideo -pix_fmt rgb24 -");
                Assert.True(pixel[0] > 200 && pixel[1] < 50 && pixel[2] < 50);
            }
            finally
            {
                Marshal.FreeHGlobal(frame);
                File.Delete(filename);
            }
        }
    }
}
