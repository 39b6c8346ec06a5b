/* Stand-in for the three members of the Windows shell32.dll that MiscForm.GetDisplayName calls,
   for Mono on Linux (loaded as libshell32.so). An item id names a special folder by its CSIDL,
   and its display name is the one the Windows shell shows for that folder. */
#include <stdlib.h>
#include <string.h>

#define E_INVALIDARG ((int)0x80070057)
#define SHGFI_DISPLAYNAME 0x200
#define SHGFI_PIDL 0x8

typedef struct {
    void *hIcon;
    int iIcon;
    unsigned int dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

static const char *display_name(int csidl)
{
    switch (csidl) {
    case 0x00: return "Desktop";        /* CSIDL_DESKTOP */
    case 0x05: return "Documents";      /* CSIDL_PERSONAL */
    case 0x06: return "Favorites";      /* CSIDL_FAVORITES */
    case 0x0d: return "Music";          /* CSIDL_MYMUSIC */
    case 0x0e: return "Videos";         /* CSIDL_MYVIDEO */
    case 0x10: return "Desktop";        /* CSIDL_DESKTOPDIRECTORY */
    case 0x15: return "Templates";      /* CSIDL_TEMPLATES */
    case 0x1a: return "Roaming";        /* CSIDL_APPDATA */
    case 0x1c: return "Local";          /* CSIDL_LOCAL_APPDATA */
    case 0x23: return "ProgramData";    /* CSIDL_COMMON_APPDATA */
    case 0x27: return "Pictures";       /* CSIDL_MYPICTURES */
    default: return 0;
    }
}

int SHGetFolderLocation(void *hwnd, int nFolder, void *token, int reserved, void **pidl)
{
    *pidl = 0;
    if (!display_name(nFolder))
        return E_INVALIDARG;
    *pidl = malloc(sizeof(int));
    *(int *)*pidl = nFolder;
    return 0;
}

/* Only SHGFI_PIDL | SHGFI_DISPLAYNAME is served; returns 0 otherwise. */
int SHGetFileInfo(void *pidl, unsigned int attributes, SHFILEINFO *info, unsigned int size, unsigned int flags)
{
    if (!pidl || flags != (SHGFI_PIDL | SHGFI_DISPLAYNAME))
        return 0;
    memset(info, 0, sizeof(SHFILEINFO));
    strcpy(info->szDisplayName, display_name(*(int *)pidl));
    return 1;
}

void ILFree(void *pidl)
{
    free(pidl);
}
