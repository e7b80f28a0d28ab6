/* Stand-in for the session recorder's native library (DaldevelDuc, NativeDuc.cs): the three entry
 * points that DucRecorder calls. Frames (the recorder's size, 4 bytes a pixel, RGBA as a Pixbuf
 * holds them) are piped to Debian's ffmpeg, which encodes them into a WebM (VP8) file; a frame
 * region updates the last whole frame before it is written. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct
{
	pid_t encoder;
	int pipe;
	uint16_t width, height;
	uint8_t *frame;
} recorder;

void *DaldevelRec_Initialize(const char *filename, int type, uint16_t width, uint16_t height, uint32_t frame_rate)
{
	char size[16], rate[16];
	int fds[2];
	recorder *rec;

	if (pipe2(fds, O_CLOEXEC) != 0)
		return NULL;
	snprintf(size, sizeof size, "%ux%u", width, height);
	snprintf(rate, sizeof rate, "%u", frame_rate ? frame_rate : 1);
	rec = calloc(1, sizeof(recorder));
	rec->encoder = fork();
	if (rec->encoder == 0)
	{
		dup2(fds[0], 0);
		execlp("ffmpeg", "ffmpeg", "-loglevel", "error", "-y", "-f", "rawvideo", "-pixel_format", "rgba", "-video_size", size,
		       "-framerate", rate, "-i", "-", "-f", "webm", "-c:v", "libvpx", "-pix_fmt", "yuv420p", filename, (char *)NULL);
		_exit(127);
	}
	close(fds[0]);
	rec->pipe = fds[1];
	rec->width = width;
	rec->height = height;
	rec->frame = calloc((size_t)width * height, 4);
	return rec;
}

int DaldevelRec_Encode(recorder *rec, const uint8_t *data, uint16_t x, uint16_t y, uint16_t w, uint16_t h, uint32_t frame_time)
{
	size_t size = (size_t)rec->width * rec->height * 4, done = 0;
	ssize_t n;

	if (!data || !w || !h)
		return 0;
	for (int row = y; row < y + h; row++)
		memcpy(rec->frame + ((size_t)row * rec->width + x) * 4, data + ((size_t)row * rec->width + x) * 4, (size_t)w * 4);
	while (done < size && (n = write(rec->pipe, rec->frame + done, size - done)) > 0)
		done += (size_t)n;
	return done == size ? 0 : -1;
}

void DaldevelRec_Uninitialize(recorder *rec)
{
	if (!rec)
		return;
	close(rec->pipe);
	waitpid(rec->encoder, NULL, 0);
	free(rec->frame);
	free(rec);
}
