// Stand-in for the unit's serial port driver: preloaded (LD_PRELOAD) into the service, it lets
// Mono's SerialPort use socat pty pairs as serial ports. Ptys have no modem lines, so the modem
// line ioctls (TIOCMGET/TIOCMSET) succeed with DSR/CTS/CD up instead of failing with ENOTTY; ptys
// drop the parity bit (glibc then reports EINVAL), so a setting with parity counts as set. When
// SERIAL_DEVICES_DIR names a folder, the machine's serial ports (/dev/ttyS*, ttyUSB*, ttyACM*)
// are the entries of that folder (links to ptys) and no real serial device is listed or opened.
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stddef.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>

#define REAL(name) static __typeof__(name) *real_##name; if (!real_##name) real_##name = dlsym(RTLD_NEXT, #name)

int ioctl(int fd, unsigned long req, ...) {
    REAL(ioctl);
    va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
    int r = real_ioctl(fd, req, arg);
    if (r == -1 && errno == ENOTTY && (req == TIOCMGET || req == TIOCMSET)) {
        if (req == TIOCMGET && arg) *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return r;
}

static int is_serial_name(const char *n) {
    return !strncmp(n, "ttyS", 4) || !strncmp(n, "ttyUSB", 6) || !strncmp(n, "ttyACM", 6);
}

/* "/dev/ttyUSB0" -> "$SERIAL_DEVICES_DIR/ttyUSB0" when the folder is set; else path unchanged. */
static const char *map_path(const char *path, char *buf, size_t size) {
    const char *dir = getenv("SERIAL_DEVICES_DIR");
    if (!dir || !*dir || !path || strncmp(path, "/dev/", 5) || !is_serial_name(path + 5)) return path;
    snprintf(buf, size, "%s/%s", dir, path + 5);
    return buf;
}

int open(const char *path, int flags, ...) {
    REAL(open);
    va_list ap; va_start(ap, flags); mode_t mode = va_arg(ap, mode_t); va_end(ap);
    char buf[4096];
    return real_open(map_path(path, buf, sizeof buf), flags, mode);
}

int tcsetattr(int fd, int when, const struct termios *t) {
    REAL(tcsetattr);
    int r = real_tcsetattr(fd, when, t);
    /* glibc reports EINVAL when the pty dropped PARENB; everything else was set. */
    if (r == -1 && errno == EINVAL && (t->c_cflag & PARENB)) r = 0;
    return r;
}

int stat(const char *path, struct stat *st) {
    REAL(stat);
    char buf[4096];
    return real_stat(map_path(path, buf, sizeof buf), st);
}

/* A listing of /dev hides the real serial ports and ends with the entries of the folder. */
#define SLOTS 16
static struct { DIR *dev, *extra; } lists[SLOTS];

DIR *opendir(const char *name) {
    REAL(opendir);
    DIR *d = real_opendir(name);
    const char *dir = getenv("SERIAL_DEVICES_DIR");
    if (d && dir && *dir && (!strcmp(name, "/dev") || !strcmp(name, "/dev/")))
        for (int i = 0; i < SLOTS; i++)
            if (__sync_bool_compare_and_swap(&lists[i].dev, NULL, d)) { lists[i].extra = real_opendir(dir); break; }
    return d;
}

static int slot_of(DIR *d) {
    for (int i = 0; i < SLOTS; i++) if (lists[i].dev == d) return i;
    return -1;
}

struct dirent *readdir(DIR *d) {
    REAL(readdir);
    int s = slot_of(d);
    struct dirent *e;
    if (s < 0) return real_readdir(d);
    while ((e = real_readdir(d)) && is_serial_name(e->d_name)) {}
    if (e) return e;
    while (lists[s].extra && (e = real_readdir(lists[s].extra)) && !is_serial_name(e->d_name)) {}
    return e;
}

int readdir_r(DIR *d, struct dirent *entry, struct dirent **result) {
    int s = slot_of(d);
    if (s < 0) { REAL(readdir_r); return real_readdir_r(d, entry, result); }
    struct dirent *e = readdir(d);
    if (e) memcpy(entry, e, offsetof(struct dirent, d_name) + strlen(e->d_name) + 1);
    *result = e ? entry : NULL;
    return 0;
}

int closedir(DIR *d) {
    REAL(closedir);
    int s = slot_of(d);
    if (s >= 0) {
        if (lists[s].extra) real_closedir(lists[s].extra);
        lists[s].dev = lists[s].extra = NULL;
    }
    return real_closedir(d);
}
