/*
 * Plain stand-in for the monitoring centre server's client library (MS_ServerClientLib): the ten
 * exports ProtoMscLib takes, answering from files in a data folder. The server itself is not
 * rebuilt; no network connection is opened.
 * Build: gcc -shared -fPIC -O2 -o MS_ServerClientLib.dll MS_ServerClientLib.c
 *        (Windows x64: cl /LD /utf-8 MS_ServerClientLib.c)
 * Data folder: environment variable MS_SERVERCLIENTLIB_DATA, else the first line of
 * MS_ServerClientLib.cfg beside the library. Files: <code>_<id>.xml for int32 id requests,
 * 20.xml, 24.bin, 500_<first word of objectname>.json; the id lists 0, 1 and 14 list the ids of the
 * 2_<id>.xml, 5_<id>.xml and 15_<id>.xml files. Where-strings are not evaluated.
 * Texts are handed out in the code page the program reads them in: on Windows the system's ANSI
 * code page, elsewhere UTF-8.
 */
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#ifdef _WIN32
#include <windows.h>
#define MSC_API(type) __declspec(dllexport) type __stdcall
#else
#include <dirent.h>
#include <dlfcn.h>
#define MSC_API(type) __attribute__((visibility("default"))) type
#endif

// ClientLibResult
enum { Ok = 0, Error = 1, ConnectFailed = 4, QueueEmpty = 6, InvalidHandle = 8 };

#define MAX_CLIENTS 16

typedef struct
{
    int created;
    int connected;
    char host[256];
    int port;
    char login[256];
    char dir[1024];
    char error[1024];
} Client;

static Client _clients[MAX_CLIENTS];

static Client *GetClient(int hClient)
{
    return (hClient >= 0 && hClient < MAX_CLIENTS && _clients[hClient].created) ? &_clients[hClient] : NULL;
}

static int Fail(Client *client, int result, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(client->error, sizeof(client->error), format, args);
    va_end(args);
    return result;
}

// The texts are written in UTF-8.
static void CopyText(char *buffer, int size, const char *text)
{
#ifdef _WIN32
    WCHAR wide[1024];
    MultiByteToWideChar(CP_UTF8, 0, text, -1, wide, 1024);
    WideCharToMultiByte(CP_ACP, 0, wide, -1, buffer, size, NULL, NULL);
#else
    snprintf(buffer, size, "%s", text);
#endif
}

static int FindDataDir(char *dir, int size)
{
    char path[1024];
    char *name = path;
    FILE *file;
    const char *env = getenv("MS_SERVERCLIENTLIB_DATA");
    if (env != NULL && env[0] != 0)
    {
        snprintf(dir, size, "%s", env);
        return 1;
    }
#ifdef _WIN32
    HMODULE module = NULL;
    GetModuleHandleExA(GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS | GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, (LPCSTR)FindDataDir, &module);
    GetModuleFileNameA(module, path, sizeof(path));
    if (strrchr(path, '\\') != NULL) { name = strrchr(path, '\\') + 1; }
#else
    Dl_info info;
    path[0] = 0;
    if (dladdr((void *)FindDataDir, &info) && info.dli_fname != NULL) { snprintf(path, sizeof(path), "%s", info.dli_fname); }
#endif
    if (strrchr(name, '/') != NULL) { name = strrchr(name, '/') + 1; }
    snprintf(name, sizeof(path) - (name - path), "MS_ServerClientLib.cfg");
    file = fopen(path, "r");
    if (file == NULL) { return 0; }
    if (fgets(dir, size, file) == NULL) { dir[0] = 0; }
    fclose(file);
    dir[strcspn(dir, "\r\n")] = 0;
    return dir[0] != 0;
}

// A reply larger than the buffer is cut to outSize; ProtoMscLib takes a full buffer as overflow.
static int ReplyFile(Client *client, const char *name, char *out, int outSize, unsigned int *returned)
{
    char path[2048];
    long size;
    FILE *file;
    snprintf(path, sizeof(path), "%s/%s", client->dir, name);
    file = fopen(path, "rb");
    if (file == NULL) { return Fail(client, Error, "Нет данных: файл %s не найден в папке %s", name, client->dir); }
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    *returned = (unsigned int)fread(out, 1, (size < outSize) ? size : outSize, file);
    fclose(file);
    return Ok;
}

static int CompareInt(const void *a, const void *b)
{
    int x = *(const int *)a;
    int y = *(const int *)b;
    return (x > y) - (x < y);
}

static void AddId(const char *name, int prefix, int *ids, int capacity, int *count)
{
    int code;
    int id;
    int end = 0;
    if (sscanf(name, "%d_%d.xml%n", &code, &id, &end) == 2 && end > 0 && name[end] == 0 && code == prefix)
    {
        if (*count < capacity) { ids[*count] = id; }
        (*count)++;
    }
}

// Packed int32 ids, ascending, of the <prefix>_<id>.xml files.
static int ReplyIdList(Client *client, int prefix, char *out, int outSize, unsigned int *returned)
{
    int *ids = (int *)out;
    int capacity = outSize / 4;
    int count = 0;
#ifdef _WIN32
    char pattern[1100];
    WIN32_FIND_DATAA data;
    HANDLE find;
    snprintf(pattern, sizeof(pattern), "%s/*.xml", client->dir);
    find = FindFirstFileA(pattern, &data);
    if (find == INVALID_HANDLE_VALUE && GetLastError() != ERROR_FILE_NOT_FOUND) { return Fail(client, Error, "Папка данных недоступна: %s", client->dir); }
    if (find != INVALID_HANDLE_VALUE)
    {
        do { AddId(data.cFileName, prefix, ids, capacity, &count); } while (FindNextFileA(find, &data));
        FindClose(find);
    }
#else
    struct dirent *entry;
    DIR *dir = opendir(client->dir);
    if (dir == NULL) { return Fail(client, Error, "Папка данных недоступна: %s", client->dir); }
    while ((entry = readdir(dir)) != NULL) { AddId(entry->d_name, prefix, ids, capacity, &count); }
    closedir(dir);
#endif
    if (count <= capacity) { qsort(ids, count, sizeof(int), CompareInt); }
    *returned = (count * 4 < outSize) ? count * 4 : outSize;
    return Ok;
}

// Request: UTF-8 JSON {"objectname":"...","fieldlist":"...","where":"..."}; only objectname is used.
static int ReplyDbSelect(Client *client, const char *in, int inSize, char *out, int outSize, unsigned int *returned)
{
    char name[1024];
    char file[1100];
    int length = 0;
    const char *p;
    char *request = (char *)malloc(inSize + 1);
    memcpy(request, in, inSize);
    request[inSize] = 0;
    p = strstr(request, "\"objectname\":\"");
    if (p != NULL)
    {
        // The object name may be a whole FROM clause ("ServiceOrder so LEFT JOIN ..."): its
        // first word names the file.
        for (p += 14; *p != 0 && *p != '"' && *p != ' ' && length < (int)sizeof(name) - 1; p++)
        {
            if (*p == '\\' && p[1] != 0) { p++; }
            name[length++] = *p;
        }
    }
    name[length] = 0;
    free(request);
    if (p == NULL) { return Fail(client, Error, "Запрос выборки без objectname"); }
    snprintf(file, sizeof(file), "500_%s.json", name);
    return ReplyFile(client, file, out, outSize, returned);
}

MSC_API(int) msc_Initialize(void *callback)
{
    return Ok;
}

MSC_API(int) msc_Finalize(void)
{
    memset(_clients, 0, sizeof(_clients));
    return Ok;
}

MSC_API(int) msc_GetInfo(char *buffer, int size)
{
    CopyText(buffer, size, "MS_ServerClientLib (заменитель: ответы из папки данных, без сервера)");
    return Ok;
}

MSC_API(int) msc_Create(void *callbackParam, int *hClient)
{
    int index;
    for (index = 0; index < MAX_CLIENTS; index++)
    {
        if (!_clients[index].created)
        {
            memset(&_clients[index], 0, sizeof(Client));
            _clients[index].created = 1;
            *hClient = index;
            return Ok;
        }
    }
    return Error;
}

MSC_API(int) msc_Open(int hClient, const char *host, int port, const char *login, const char *pass)
{
    struct stat info;
    Client *client = GetClient(hClient);
    if (client == NULL) { return InvalidHandle; }
    snprintf(client->host, sizeof(client->host), "%s", host);
    client->port = port;
    snprintf(client->login, sizeof(client->login), "%s", login);
    if (!FindDataDir(client->dir, sizeof(client->dir)))
    {
        return Fail(client, ConnectFailed, "Папка данных не задана: нет ни MS_SERVERCLIENTLIB_DATA, ни MS_ServerClientLib.cfg рядом с библиотекой");
    }
    if (stat(client->dir, &info) != 0 || (info.st_mode & S_IFDIR) == 0)
    {
        return Fail(client, ConnectFailed, "Папка данных не найдена: %s", client->dir);
    }
    client->connected = 1;
    return Ok;
}

MSC_API(int) msc_Close(int hClient)
{
    Client *client = GetClient(hClient);
    if (client == NULL) { return InvalidHandle; }
    client->connected = 0;
    return Ok;
}

MSC_API(int) msc_IsConnected(int hClient)
{
    Client *client = GetClient(hClient);
    if (client == NULL) { return InvalidHandle; }
    return client->connected ? Ok : Error;
}

MSC_API(int) msc_IOCtrl(int hClient, int nCode, void *pInBuffer, int nInBufferSize, void *pOutBuffer, int nOutBufferSize, unsigned int *pnReturnBytes)
{
    char name[64];
    int id;
    Client *client = GetClient(hClient);
    if (client == NULL) { return InvalidHandle; }
    *pnReturnBytes = 0;
    // Client type (int32 in, no output), sent before Open.
    if (nCode == 19) { return Ok; }
    if (!client->connected) { return Fail(client, Error, "Нет подключения к серверу"); }
    switch (nCode)
    {
        case 0: return ReplyIdList(client, 2, (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
        case 1: return ReplyIdList(client, 5, (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
        case 14: return ReplyIdList(client, 15, (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
        case 20: return ReplyFile(client, "20.xml", (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
        case 24: return ReplyFile(client, "24.bin", (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
        case 500: return ReplyDbSelect(client, (const char *)pInBuffer, nInBufferSize, (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
    }
    if (nInBufferSize != 4) { return Fail(client, Error, "Запрос %d не поддерживается заменителем библиотеки", nCode); }
    memcpy(&id, pInBuffer, 4);
    snprintf(name, sizeof(name), "%d_%d.xml", nCode, id);
    return ReplyFile(client, name, (char *)pOutBuffer, nOutBufferSize, pnReturnBytes);
}

MSC_API(int) msc_GetLastError(int hClient, char *buffer, int size)
{
    Client *client = GetClient(hClient);
    if (client == NULL) { return InvalidHandle; }
    CopyText(buffer, size, client->error);
    return Ok;
}

MSC_API(int) msc_ReadEvent(int hClient, char *buffer, int nBufferSize)
{
    return (GetClient(hClient) == NULL) ? InvalidHandle : QueueEmpty;
}
