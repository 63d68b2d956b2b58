/*
 * Stand-in for BeltaVik's peer program: sends each line it reads on standard input as a command
 * (a line "sleep N" waits N seconds instead), sends "ping" every 10 seconds, and prints every
 * notification and every history file it is handed, with the file's lines.
 */
#include <poll.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

void *InitConnection(void);
void DeinitConnection(void *connection);
int WriteCommand(void *connection, const char *command, int size);
int ReadNotification(void *connection, char *text, int size);
int ReadHistoryFileName(void *connection, char *name, int size);

static void drain(void *connection)
{
	char text[2048];
	while (ReadNotification(connection, text, sizeof text))
		printf("notification: %s\n", text);
	while (ReadHistoryFileName(connection, text, sizeof text)) {
		char line[1024];
		FILE *f = fopen(text, "r");
		printf("history file: %s\n", text);
		while (f != NULL && fgets(line, sizeof line, f) != NULL)
			printf("  %s", line);
		if (f != NULL) fclose(f);
	}
	fflush(stdout);
}

int main(void)
{
	void *connection = InitConnection();
	char line[1024];
	int open = 1, done = 0;
	time_t lastPing = 0, wakeAt = 0;
	while (!done) {
		struct pollfd input = { 0, POLLIN, 0 };
		if (time(NULL) - lastPing >= 10) {
			WriteCommand(connection, "ping", 4);
			lastPing = time(NULL);
		}
		drain(connection);
		if (!open || time(NULL) < wakeAt) {
			usleep(100000);
			done = !open && time(NULL) >= wakeAt;
			continue;
		}
		if (poll(&input, 1, 100) <= 0) continue;
		if (fgets(line, sizeof line, stdin) == NULL) {
			open = 0;
			continue;
		}
		line[strcspn(line, "\r\n")] = '\0';
		if (strncmp(line, "sleep ", 6) == 0) {
			int seconds = 0;
			sscanf(line + 6, "%d", &seconds);
			wakeAt = time(NULL) + seconds;
		} else if (*line) {
			WriteCommand(connection, line, (int)strlen(line));
			printf("command: %s\n", line);
		}
	}
	drain(connection);
	DeinitConnection(connection);
	return 0;
}
