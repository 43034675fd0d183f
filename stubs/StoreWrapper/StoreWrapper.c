/* Stand-in for the store's native engine StoreWrapper.dll, which can't be had here. It downloads and
   installs nothing: it reports made-up progress, and keeps the installed programs in StoreWrapper.txt
   beside the DLL, each with an update. Built as in the README; exports keep their undecorated names. */
#include <windows.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef BOOL (__stdcall *DownloadPercentNotify)(int softId, int percent, int speed);
typedef BOOL (__stdcall *InstallPercentNotify)(int softId, int percent);
typedef BOOL (__stdcall *InstallCompleteNotify)(int softId, int result);
typedef BOOL (__stdcall *WorkStateNotify)(int softId, int workState, int errorCode);
typedef BOOL (__stdcall *ListDelNotify)(int softId);
typedef BOOL (__stdcall *IconNotify)(int softId);

#define MAX_SOFT 128

/* One line of StoreWrapper.txt: the eight fields of an update record, then the program's path. */
typedef struct { int id; char record[1024]; char path[MAX_PATH]; } Soft;

typedef struct {
    int id;
    DownloadPercentNotify download;
    InstallPercentNotify install;
    InstallCompleteNotify complete;
    WorkStateNotify state;
} Task;

static CRITICAL_SECTION guard;
static char dataPath[MAX_PATH];
static Soft softs[MAX_SOFT];
static int softCount = -1;
static int installed[MAX_SOFT], installedCount; /* installed through the stand-in: up to date */
static int cancelled[MAX_SOFT], cancelledCount;

BOOL WINAPI DllMain(HINSTANCE dll, DWORD reason, LPVOID reserved)
{
    if (reason == DLL_PROCESS_ATTACH) {
        InitializeCriticalSection(&guard);
        GetModuleFileNameA(dll, dataPath, MAX_PATH);
        strcpy(strrchr(dataPath, '\\') + 1, "StoreWrapper.txt");
    }
    return TRUE;
}

static int Find(const int *ids, int count, int id)
{
    int i;
    for (i = 0; i < count; i++)
        if (ids[i] == id) return i;
    return -1;
}

static void Add(int *ids, int *count, int id)
{
    if (Find(ids, *count, id) < 0 && *count < MAX_SOFT) ids[(*count)++] = id;
}

static int Remove(int *ids, int *count, int id)
{
    int i = Find(ids, *count, id);
    if (i >= 0) ids[i] = ids[--*count];
    return i >= 0;
}

static void Load(void)
{
    char line[2048], *p;
    int commas;
    FILE *f = fopen(dataPath, "r");
    softCount = 0;
    while (f && softCount < MAX_SOFT && fgets(line, sizeof line, f)) {
        Soft *s = &softs[softCount];
        line[strcspn(line, "\r\n")] = 0;
        for (p = line, commas = 0; *p && commas < 8; p++)
            if (*p == ',') commas++;
        if (line[0] == '#' || commas < 8) continue;
        lstrcpynA(s->path, p, MAX_PATH);
        p[-1] = 0;
        lstrcpynA(s->record, line, sizeof s->record);
        s->id = atoi(line);
        softCount++;
    }
    if (f) fclose(f);
}

static void EnsureLoaded(void)
{
    if (softCount < 0) Load();
}

static Soft *FindSoft(int id)
{
    int i;
    EnsureLoaded();
    for (i = 0; i < softCount; i++)
        if (softs[i].id == id) return &softs[i];
    return NULL;
}

/* DownloadInstall.GetSoftIcon throws where its logo folder, on the system drive, is missing. */
static void MakeLogoFolder(void)
{
    char dir[MAX_PATH], *p;
    GetSystemDirectoryA(dir, MAX_PATH);
    strcpy(dir + 2, "\\ProgramData\\Tencent\\SoftMgr_Evritra\\SoftMgr\\logo\\");
    for (p = dir + 3; *p; p++)
        if (*p == '\\') { *p = 0; CreateDirectoryA(dir, NULL); *p = '\\'; }
}

/* Waits a moment; a cancelled task reports idle and stops. */
static int Step(const Task *t)
{
    int stop;
    Sleep(300);
    EnterCriticalSection(&guard);
    stop = Remove(cancelled, &cancelledCount, t->id);
    LeaveCriticalSection(&guard);
    if (stop) t->state(t->id, 0, 0);
    return !stop;
}

static DWORD WINAPI Work(LPVOID arg)
{
    Task t = *(Task *)arg;
    int percent;
    free(arg);
    for (percent = 10; percent <= 100; percent += 10) {
        if (!Step(&t)) return 0;
        t.download(t.id, percent, 512 * 1024);
    }
    for (percent = 20; percent <= 100; percent += 20) {
        if (!Step(&t)) return 0;
        t.install(t.id, percent);
    }
    EnterCriticalSection(&guard);
    Add(installed, &installedCount, t.id);
    LeaveCriticalSection(&guard);
    t.complete(t.id, 1);
    return 0;
}

__declspec(dllexport) int __stdcall DownloaInstallSoftware(int softId, DownloadPercentNotify download,
    InstallPercentNotify install, InstallCompleteNotify complete, WorkStateNotify state, ListDelNotify listDel)
{
    Task *t = malloc(sizeof *t);
    HANDLE thread;
    t->id = softId;
    t->download = download;
    t->install = install;
    t->complete = complete;
    t->state = state;
    EnterCriticalSection(&guard);
    Remove(cancelled, &cancelledCount, softId);
    LeaveCriticalSection(&guard);
    thread = CreateThread(NULL, 0, Work, t, 0, NULL);
    if (!thread) { free(t); return 0; }
    CloseHandle(thread);
    return 1;
}

__declspec(dllexport) int __stdcall CancelDownloadInstallTask(int softId)
{
    EnterCriticalSection(&guard);
    Add(cancelled, &cancelledCount, softId);
    LeaveCriticalSection(&guard);
    return 1;
}

/* The installed ids, comma-separated, in a buffer of 4096 chars. */
__declspec(dllexport) int __stdcall GetInstalledSoftIDList(char *ids)
{
    int i, n = 0;
    EnterCriticalSection(&guard);
    EnsureLoaded();
    ids[0] = 0;
    for (i = 0; i < softCount; i++)
        n += sprintf(ids + n, "%d,", softs[i].id);
    for (i = 0; i < installedCount; i++)
        if (!FindSoft(installed[i])) n += sprintf(ids + n, "%d,", installed[i]);
    LeaveCriticalSection(&guard);
    return 1;
}

/* The installed program's path, in a buffer of 256 chars; empty where none is known. */
__declspec(dllexport) int __stdcall GetInstalledAppFullPath(int softId, char *path)
{
    Soft *s;
    EnterCriticalSection(&guard);
    s = FindSoft(softId);
    lstrcpynA(path, s ? s->path : "", 256);
    LeaveCriticalSection(&guard);
    return s != NULL;
}

/* The records "id,name,beta,?,installed version,new version,new features,description;" of the
   installed programs not yet updated, in a buffer of 8192 wide chars. */
__declspec(dllexport) int __cdecl GetUpdateSoftList(wchar_t *list)
{
    static char text[8192];
    int i, n = 0;
    MakeLogoFolder();
    EnterCriticalSection(&guard);
    EnsureLoaded();
    for (i = 0; i < softCount; i++) {
        int length = (int)strlen(softs[i].record);
        if (Find(installed, installedCount, softs[i].id) >= 0 || n + length + 2 > (int)sizeof text) continue;
        n += sprintf(text + n, "%s;", softs[i].record);
    }
    text[n] = 0;
    MultiByteToWideChar(CP_UTF8, 0, text, -1, list, 8192);
    LeaveCriticalSection(&guard);
    return 1;
}

/* There is no icon server: it reports the icon done, and the default logo stays. */
__declspec(dllexport) int __stdcall DownloadSingleIcon(int softId, IconNotify notify)
{
    notify(softId);
    return 1;
}

__declspec(dllexport) int __cdecl RefreshLocalInstalledXMLData(void)
{
    EnterCriticalSection(&guard);
    Load();
    LeaveCriticalSection(&guard);
    return 1;
}
