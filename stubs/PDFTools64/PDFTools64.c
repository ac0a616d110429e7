/*
 * Stand-in for PDFTools64.dll, the native library of PDFTools (the Xpdf tools built as a
 * library), written from the DllImport declarations in App.xaml.cs, MainWindow.xaml.cs and
 * SubWindow.xaml.cs and from their callers. The work is handed on to child processes:
 * poppler-utils' tools of the same names and options, and ImageMagick's convert.
 * Strings: InitFile and the tools take the program's ANSI strings (UTF-8 here); PDF_Images,
 * ImageConv and the notify callback take UTF-16.
 */
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <libgen.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <dirent.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

extern char **environ;

typedef void (*MsgNotify)(const uint16_t *msg);

static int out_fd = -1;     /* the tools' standard output, after InitFile */
static int err_fd = -1;     /* the tools' standard error, after InitFile */
static MsgNotify notify;

/* Runs argv[0] (found on PATH) with the redirected output; its exit code, 127 when it can't start. */
static int run(char *const argv[])
{
    posix_spawn_file_actions_t actions;
    pid_t pid;
    int status;

    posix_spawn_file_actions_init(&actions);
    if (0 <= out_fd) posix_spawn_file_actions_adddup2(&actions, out_fd, STDOUT_FILENO);
    if (0 <= err_fd) posix_spawn_file_actions_adddup2(&actions, err_fd, STDERR_FILENO);
    int rc = posix_spawnp(&pid, argv[0], &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    if (0 != rc) {
        dprintf(0 <= err_fd ? err_fd : STDERR_FILENO, "%s: %s\n", argv[0], strerror(rc));
        return 127;
    }
    while (waitpid(pid, &status, 0) < 0)
        if (EINTR != errno) return 127;
    return WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
}

EXPORT void CloseFile(void)
{
    if (0 <= out_fd) close(out_fd);
    if (0 <= err_fd) close(err_fd);
    out_fd = err_fd = -1;
}

/* From now on the tools' output and errors go to these files, which start empty. */
EXPORT int InitFile(const char *out, const char *err)
{
    CloseFile();
    out_fd = open(out, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC, 0644);
    err_fd = open(err, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC, 0644);
    if (0 <= out_fd && 0 <= err_fd)
        return 1;
    CloseFile();
    return 0;
}

/*
 * Runs the tool exe with the arguments of line, split as App.Command joins them: at spaces,
 * double quotes keep spaces. The line's first word is the tool name and gives way to exe and,
 * when given, option.
 */
static int tool(const char *exe, const char *option, const char *line)
{
    size_t size = strlen(line) + 1;
    char *text = malloc(size);
    char **argv = calloc(size + 3, sizeof(char *));
    char *to = text;
    int argc = 0;

    for (const char *from = line; *from;) {
        while (' ' == *from) from++;
        if (!*from) break;
        argv[argc++] = to;
        for (int quoted = 0; *from && (quoted || ' ' != *from); from++) {
            if ('"' == *from) quoted = !quoted;
            else *to++ = *from;
        }
        *to++ = '\0';
    }
    int first = 0 < argc ? 1 : 0;       /* the tool name */
    int n = 0;
    char **args = calloc(argc + 3, sizeof(char *));
    args[n++] = (char *)exe;
    if (option) args[n++] = (char *)option;
    for (int i = first; i < argc; i++) args[n++] = argv[i];

    int code = run(args);
    free(args);
    free(argv);
    free(text);
    return code;
}

EXPORT int pdfdetach(const char *argv) { return tool("pdfdetach", NULL, argv); }
EXPORT int pdffonts(const char *argv) { return tool("pdffonts", NULL, argv); }
EXPORT int pdfimages(const char *argv) { return tool("pdfimages", NULL, argv); }
EXPORT int pdfinfo(const char *argv) { return tool("pdfinfo", NULL, argv); }
EXPORT int pdftohtml(const char *argv) { return tool("pdftohtml", NULL, argv); }
EXPORT int pdftopng(const char *argv) { return tool("pdftoppm", "-png", argv); }
EXPORT int pdftoppm(const char *argv) { return tool("pdftoppm", NULL, argv); }
EXPORT int pdftops(const char *argv) { return tool("pdftops", NULL, argv); }
EXPORT int pdftotext(const char *argv) { return tool("pdftotext", NULL, argv); }

/* UTF-16 to a new UTF-8 string. */
static char *to_utf8(const uint16_t *text)
{
    size_t n = 0;
    while (text && text[n]) n++;
    char *out = malloc(3 * n + 1), *to = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = text[i];
        if (0xD800 <= c && c < 0xDC00 && i + 1 < n && 0xDC00 <= text[i + 1] && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) *to++ = (char)c;
        else if (c < 0x800) { *to++ = (char)(0xC0 | c >> 6); *to++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *to++ = (char)(0xE0 | c >> 12); *to++ = (char)(0x80 | (c >> 6 & 0x3F)); *to++ = (char)(0x80 | (c & 0x3F)); }
        else { *to++ = (char)(0xF0 | c >> 18); *to++ = (char)(0x80 | (c >> 12 & 0x3F)); *to++ = (char)(0x80 | (c >> 6 & 0x3F)); *to++ = (char)(0x80 | (c & 0x3F)); }
    }
    *to = '\0';
    return out;
}

/* UTF-8 to a new UTF-16 string. */
static uint16_t *to_utf16(const char *text)
{
    const unsigned char *from = (const unsigned char *)text;
    uint16_t *out = malloc((strlen(text) + 1) * sizeof(uint16_t)), *to = out;
    while (*from) {
        uint32_t c = *from++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        for (; more && (*from & 0xC0) == 0x80; more--) c = c << 6 | (*from++ & 0x3F);
        if (c < 0x10000) *to++ = (uint16_t)c;
        else { c -= 0x10000; *to++ = (uint16_t)(0xD800 | c >> 10); *to++ = (uint16_t)(0xDC00 | (c & 0x3FF)); }
    }
    *to = 0;
    return out;
}

EXPORT void NotifyCallback(MsgNotify callback)
{
    notify = callback;
}

/* Converts the first frame of source to target's format; ascii writes PBM/PGM/PPM plain. */
static int convert(const char *source, const char *target, int ascii)
{
    char first[PATH_MAX + 4];
    char *argv[6];
    int n = 0;
    struct stat st;

    snprintf(first, sizeof first, "%s[0]", source);
    argv[n++] = "convert";
    argv[n++] = first;
    if (ascii) {
        argv[n++] = "-compress";
        argv[n++] = "none";
    }
    argv[n++] = (char *)target;
    argv[n] = NULL;
    return 0 == run(argv) && 0 == stat(target, &st);
}

EXPORT int ImageConv(const uint16_t *img, const uint16_t *cnv, int ascii)
{
    char *source = to_utf8(img), *target = to_utf8(cnv);
    int ok = *source && *target && convert(source, target, ascii);
    free(source);
    free(target);
    return ok;
}

/*
 * The PDF's images, through pdfimages into a folder of their own beside img, become
 * img-NNN in their own format (ext empty) or in ext's; each is reported through the
 * callback. 0 success, 1 bad parameters, 2 no valid PDF, 3 an image that could not be
 * converted, 4 an unknown ext.
 */
static int images(const char *pdf, const char *img, const char *ext)
{
    static const char *types[] = { ".jpg", ".gif", ".png", ".bmp" };
    int known = !*ext;
    for (size_t i = 0; i < sizeof types / sizeof *types; i++)
        known |= 0 == strcasecmp(ext, types[i]);
    if (!*pdf || !*img) return 1;
    if (!known) return 4;

    char folder[PATH_MAX], root[PATH_MAX], source[PATH_MAX], target[PATH_MAX];
    strncpy(folder, img, sizeof folder - 1);
    folder[sizeof folder - 1] = '\0';
    snprintf(root, sizeof root, "%s/.pdfimagesXXXXXX", dirname(folder));
    if (!mkdtemp(root)) return 1;
    strcpy(folder, root);

    snprintf(root, sizeof root, "%s/img", folder);
    char *argv[] = { "pdfimages", *ext ? "-png" : "-all", (char *)pdf, root, NULL };
    int read = 0 == run(argv);
    int rc = read ? 0 : 2;

    struct dirent **list;
    int n = scandir(folder, &list, NULL, alphasort);
    for (int i = 0; i < n; i++) {
        const char *name = list[i]->d_name;    /* img-NNN.type */
        const char *dot = strrchr(name, '.');
        snprintf(source, sizeof source, "%s/%s", folder, name);
        if (read && 0 == strncmp(name, "img-", 4) && dot) {
            snprintf(target, sizeof target, "%s%.*s%s", img, (int)(dot - name - 3), name + 3, *ext ? ext : dot);
            int ok = *ext && 0 != strcasecmp(ext, ".png")
                ? convert(source, target, 0)
                : 0 == rename(source, target);
            if (!ok) {
                rc = 3;
            } else if (notify) {
                uint16_t *msg = to_utf16(target);
                notify(msg);
                free(msg);
            }
        }
        if ('.' != name[0]) unlink(source);
        free(list[i]);
    }
    if (0 <= n) free(list);
    rmdir(folder);
    return rc;
}

EXPORT int PDF_Images(const uint16_t *pdf, const uint16_t *img, const uint16_t *ext)
{
    char *p = to_utf8(pdf), *i = to_utf8(img), *e = to_utf8(ext);
    int rc = images(p, i, e);
    free(p);
    free(i);
    free(e);
    return rc;
}
