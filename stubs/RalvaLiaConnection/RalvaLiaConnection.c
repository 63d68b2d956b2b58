/*
 * Stand-in for the native RalvaLiaConnection.dll: the channel between BeltaVik and its peer program,
 * both sides of it, plus GetTickCount for BeltaVik's kernel32 import (Mono dllmap).
 * The channel is a folder on this machine (RALVALIA_CHANNEL, default /tmp/RalvaLiaConnection) with one
 * queue folder each for commands, notifications and history file names; a message is a file in its
 * queue, written under a temporary name and renamed, read and removed oldest first.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct {
	char dir[1024];
	unsigned counter;
} Connection;

static void queue_path(Connection *c, const char *queue, char *path, size_t size)
{
	snprintf(path, size, "%s/%s", c->dir, queue);
}

static unsigned long long now_ns(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	return (unsigned long long)ts.tv_sec * 1000000000ULL + ts.tv_nsec;
}

static int enqueue(Connection *c, const char *queue, const char *text, int size)
{
	char dir[1100], tmp[1200], name[1200];
	FILE *f;
	if (c == NULL || text == NULL) return 0;
	queue_path(c, queue, dir, sizeof dir);
	snprintf(name, sizeof name, "%s/%020llu-%08d-%06u", dir, now_ns(), (int)getpid(), c->counter++);
	snprintf(tmp, sizeof tmp, "%s/.tmp-%d-%u", dir, (int)getpid(), c->counter);
	f = fopen(tmp, "wb");
	if (f == NULL) return 0;
	if (size < 0 || size > (int)strlen(text)) size = (int)strlen(text);
	fwrite(text, 1, (size_t)size, f);
	fclose(f);
	return rename(tmp, name) == 0;
}

static int visible(const struct dirent *entry)
{
	return entry->d_name[0] != '.';
}

/* Takes the oldest message of the queue into buffer (at most size-1 characters); 0 when none waits. */
static int dequeue(Connection *c, const char *queue, char *buffer, int size)
{
	char dir[1100], name[1400];
	struct dirent **entries;
	int count, i, taken = 0;
	if (c == NULL || buffer == NULL || size <= 0) return 0;
	queue_path(c, queue, dir, sizeof dir);
	count = scandir(dir, &entries, visible, alphasort);
	if (count < 0) return 0;
	for (i = 0; i < count; i++) {
		if (!taken) {
			FILE *f;
			size_t n;
			snprintf(name, sizeof name, "%s/%s", dir, entries[i]->d_name);
			f = fopen(name, "rb");
			if (f != NULL) {
				n = fread(buffer, 1, (size_t)size - 1, f);
				fclose(f);
				if (unlink(name) == 0) {
					buffer[n] = '\0';
					taken = 1;
				}
			}
		}
		free(entries[i]);
	}
	free(entries);
	return taken;
}

void *InitConnection(void)
{
	const char *queues[] = { "commands", "notifications", "historynames", "history" };
	const char *dir = getenv("RALVALIA_CHANNEL");
	char path[1100];
	int i;
	Connection *c = calloc(1, sizeof(Connection));
	if (c == NULL) return NULL;
	snprintf(c->dir, sizeof c->dir, "%s", dir != NULL && *dir ? dir : "/tmp/RalvaLiaConnection");
	mkdir(c->dir, 0777);
	for (i = 0; i < 4; i++) {
		queue_path(c, queues[i], path, sizeof path);
		mkdir(path, 0777);
	}
	return c;
}

void DeinitConnection(void *connection)
{
	free(connection);
}

int WriteCommand(void *connection, const char *command, int size) { return enqueue(connection, "commands", command, size); }
int ReadCommand(void *connection, char *command, int size) { return dequeue(connection, "commands", command, size); }
int WriteNotification(void *connection, const char *text, int size) { return enqueue(connection, "notifications", text, size); }
int ReadNotification(void *connection, char *text, int size) { return dequeue(connection, "notifications", text, size); }
int WriteHistoryFileName(void *connection, const char *name, int size) { return enqueue(connection, "historynames", name, size); }
int ReadHistoryFileName(void *connection, char *name, int size) { return dequeue(connection, "historynames", name, size); }

/* A new file name in the channel's history folder, for the history the caller writes. */
int GenerateHistoryFileName(void *connection, char *name, int size)
{
	Connection *c = connection;
	if (c == NULL || name == NULL) return 0;
	return snprintf(name, (size_t)size, "%s/history/%020llu-%08d-%06u.txt", c->dir, now_ns(), (int)getpid(), c->counter++) < size;
}

/* Milliseconds since the machine started, as kernel32's GetTickCount. */
unsigned int GetTickCount(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (unsigned int)((unsigned long long)ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000);
}
