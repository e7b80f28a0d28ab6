/*
 * Stand-in for the native library that part 006 loads as lib/libPosix (SharedMemoryBuffer): the
 * three entry points that create, open and remove a named POSIX shared memory object, which the
 * session then maps itself.
 */
#include <fcntl.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

/* Creates the object, or opens it again, with the given size; returns its descriptor or -1. */
int csharp_create_shared_buffer(const char *name, int size)
{
	int fd = shm_open(name, O_CREAT | O_RDWR, S_IRUSR | S_IWUSR);
	if (fd < 0)
		return -1;

	if (ftruncate(fd, size) < 0)
	{
		close(fd);
		shm_unlink(name);
		return -1;
	}
	return fd;
}

/* Opens an existing object for reading; returns its descriptor or -1. */
int csharp_open_shared_buffer(const char *name)
{
	return shm_open(name, O_RDONLY, 0);
}

void csharp_destroy_shared_buffer(const char *name)
{
	shm_unlink(name);
}
