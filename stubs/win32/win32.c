/*
 * Windows host stand-in for running the client under Mono on Linux.
 *
 * Stands in for exactly the Windows functions the client calls through P/Invoke and that
 * Mono does not provide: kernel32's GetVolumeInformation, advapi32's AllocateAndInitializeSid,
 * SetEntriesInAcl, SetNamedSecurityInfo and FreeSid, and shell32's SHGetFileInfo. The
 * assembly's config file maps each entry point to this library (Mono dllmap).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define SE_FILE_OBJECT 1
#define DACL_SECURITY_INFORMATION 4
#define FULL_CONTROL 0x001FFFFFu

/* The volume serial number is the file system id of the volume that holds the root path. */
int GetVolumeInformation(const char *root, void *volumeName, uint32_t volumeNameSize,
                         uint32_t *serialNumber, void *maxComponentLength, void *fileSystemFlags,
                         void *fileSystemName, uint32_t fileSystemNameSize)
{
    struct statvfs st;
    if (root == NULL || statvfs(root, &st) != 0)
        return 0;
    *serialNumber = (uint32_t) st.f_fsid;
    return 1;
}

/* A SID is kept as its six authority bytes followed by its sub-authorities. */
int AllocateAndInitializeSid(const uint8_t *authority, uint8_t count, int32_t sub0, int32_t sub1,
                             int32_t sub2, int32_t sub3, int32_t sub4, int32_t sub5, int32_t sub6,
                             int32_t sub7, void **sid)
{
    int32_t subs[8] = { sub0, sub1, sub2, sub3, sub4, sub5, sub6, sub7 };
    uint8_t *p;
    if (count > 8 || (p = malloc(7 + 4 * 8)) == NULL)
        return 0;
    memcpy(p, authority, 6);
    p[6] = count;
    memcpy(p + 7, subs, 4 * 8);
    *sid = p;
    return 1;
}

void *FreeSid(void *sid)
{
    free(sid);
    return NULL;
}

/* Leading part of EXPLICIT_ACCESS: the rights, the mode and the inheritance flags. */
struct explicit_access
{
    uint32_t permissions;
    int32_t mode;
    uint32_t inheritance;
};

/* The new ACL holds the rights of the single entry the client passes; the caller frees it. */
int SetEntriesInAcl(uint32_t count, const struct explicit_access *entries, void *oldAcl, void **newAcl)
{
    uint32_t *acl;
    if (count != 1 || (acl = malloc(sizeof(uint32_t))) == NULL)
        return 87; /* ERROR_INVALID_PARAMETER */
    *acl = entries->permissions;
    *newAcl = acl;
    return 0;
}

/* A file object given full control in its DACL is opened to everyone. */
uint32_t SetNamedSecurityInfo(const char *name, int32_t objectType, uint32_t securityInfo,
                              void *owner, void *group, const uint32_t *dacl, void *sacl)
{
    if (objectType != SE_FILE_OBJECT || !(securityInfo & DACL_SECURITY_INFORMATION) || dacl == NULL)
        return 0;
    if ((*dacl & FULL_CONTROL) == FULL_CONTROL && chmod(name, 0777) != 0)
        return 5; /* ERROR_ACCESS_DENIED */
    return 0;
}

/* No shell icon is found; the caller then shows none. */
intptr_t SHGetFileInfo(const char *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags)
{
    return 0;
}
