/* Stand-in for kernel32.dll's GetVolumeInformation (Windows only), for PDCViewerShellExt's
 * NativeMethods: the volume serial number comes from statvfs's f_fsid for the path it is given, the
 * name length limit from f_namemax. Non-zero on success, 0 on failure, as the C# signature returns long. */
#include <stdint.h>
#include <sys/statvfs.h>

int64_t GetVolumeInformation(const char *path, char *volume_name, uint32_t volume_name_size, uint32_t *serial_number,
    uint32_t *maximum_component_length, uint32_t *file_system_flags, char *file_system_name, uint32_t file_system_name_size)
{
    struct statvfs volume;

    if (statvfs(path, &volume) != 0)
        return 0;
    *serial_number = (uint32_t)volume.f_fsid;
    *maximum_component_length = (uint32_t)volume.f_namemax;
    return 1;
}
