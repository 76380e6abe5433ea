/*
 * Stand-in for Windows' wintrust.dll under Mono on Linux (built as libwintrust.so). Only
 * WinVerifyTrust for a file (WTD_CHOICE_FILE) is given: it checks the file's Authenticode
 * signature and its certificate chain against the machine's trusted roots
 * (/etc/ssl/certs/ca-certificates.crt) by running Debian's `osslsigncode verify`. A close call
 * (WTD_STATEACTION_CLOSE) has no state to free and succeeds. Paths built with backslashes, which
 * Mono maps for managed code (MONO_IOMAP), are mapped here too when no file has that very name.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <spawn.h>
#include <sys/wait.h>
#include <errno.h>

extern char **environ;

typedef struct {
	uint32_t cbStruct;
	const uint16_t *pcwszFilePath;
	void *hFile;
	void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
	uint32_t cbStruct;
	void *pPolicyCallbackData;
	void *pSIPClientData;
	uint32_t dwUIChoice;
	uint32_t fdwRevocationChecks;
	uint32_t dwUnionChoice;
	WINTRUST_FILE_INFO *pFile;
	uint32_t dwStateAction;
	void *hWVTStateData;
	uint16_t *pwszURLReference;
	uint32_t dwProvFlags;
	uint32_t dwUIContext;
} WINTRUST_DATA;

#define WTD_CHOICE_FILE 1
#define WTD_REVOKE_NONE 0
#define WTD_STATEACTION_CLOSE 2
#define TRUST_E_PROVIDER_UNKNOWN ((int32_t)0x800B0001)
#define TRUST_E_SUBJECT_NOT_TRUSTED ((int32_t)0x800B0004)

/* UTF-16 path to UTF-8; the caller frees the result. */
static char *to_utf8(const uint16_t *w)
{
	size_t n = 0, o = 0;
	while (w[n]) n++;
	char *s = malloc(n * 3 + 1);
	if (!s) return NULL;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) s[o++] = c;
		else if (c < 0x800) { s[o++] = 0xC0 | c >> 6; s[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { s[o++] = 0xE0 | c >> 12; s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
		else { s[o++] = 0xF0 | c >> 18; s[o++] = 0x80 | (c >> 12 & 0x3F); s[o++] = 0x80 | (c >> 6 & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
	}
	s[o] = 0;
	return s;
}

int32_t WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *data)
{
	(void)hwnd; (void)pgActionID;
	if (!data) return TRUST_E_PROVIDER_UNKNOWN;
	if (data->dwStateAction == WTD_STATEACTION_CLOSE) return 0;
	if (data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath)
		return TRUST_E_PROVIDER_UNKNOWN;

	char *path = to_utf8(data->pFile->pcwszFilePath);
	if (!path) return TRUST_E_SUBJECT_NOT_TRUSTED;
	if (access(path, F_OK) != 0)
		for (char *c = path; *c; c++)
			if (*c == '\\') *c = '/';

	char *argv[] = { "osslsigncode", "verify", "-ignore-crl", "-in", path, NULL };
	if (data->fdwRevocationChecks != WTD_REVOKE_NONE)
		memmove(&argv[2], &argv[3], 3 * sizeof(char *));
	posix_spawn_file_actions_t actions;
	posix_spawn_file_actions_init(&actions);
	posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
	posix_spawn_file_actions_adddup2(&actions, 1, 2);
	pid_t pid;
	int status = -1;
	int spawned = posix_spawnp(&pid, "osslsigncode", &actions, NULL, argv, environ) == 0;
	posix_spawn_file_actions_destroy(&actions);
	if (spawned)
		while (waitpid(pid, &status, 0) < 0 && errno == EINTR);
	free(path);
	return spawned && WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
