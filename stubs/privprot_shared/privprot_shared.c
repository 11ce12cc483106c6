/* Stands in for the product's native encryption engine (privprot_shared.dll), which the P/Invoke
   classes PPEncoderObject and PPDecoderObject call. It packs files under a base folder into one
   encrypted archive and restores them. Built with gcc and libsodium as privprot_shared.dll.so on
   Linux and as privprot_shared.dll on Windows (MinGW); built with -DPPROT_EXTRACTOR it is the
   self-extractor program privprot_extractor.exe, which lies beside the library.

   Archive layout (integers little-endian):
     "PPROTARC" | version 1 (1 byte) | flags (1 byte: 1 = compressed, 2 = self-extracting,
     4 = key from a key file) | salt (16) | secretstream header (24) | frames
   A self-extracting file is the extractor program, then the archive, then the archive's offset
   in the file (u64).
   Each frame is a u32 length and one crypto_secretstream_xchacha20poly1305 message. The first
   message authenticates the 26 bytes from the magic to the salt as additional data. Messages:
     'H' u32 file count, u64 total bytes            first message
     'F' u64 file size, UTF-8 path relative to the base folder
     'D' u8 method (0 stored, 1 LZ), u32 raw length, data    up to 64 KiB of the file's contents
     'Z'                                            last message, tagged FINAL
   Return codes: > 0 success (DoTask: number of files, at least 1); -1 cancelled by the user, or no
   new password given; -2 a source file cannot be read; -3 not an archive; -4 cannot write;
   -5 archive damaged or verify failed; -6 key file unreadable; -7 wrong password and no callback
   to ask; -8 bad arguments or call order; -9 out of memory. */
#define _GNU_SOURCE                                         /* dladdr */
#include <sodium.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#ifdef _WIN32
#include <direct.h>
#include <windows.h>
#else
#include <dlfcn.h>
#endif

#define VERSION 1
#define CHUNK 65536
#define MSGMAX (CHUNK + CHUNK / 64 + 64)
#define MAXPATHLEN 4096
#define SALT 10                                             /* offset of the salt in the header */
#define PLAINHDR (SALT + crypto_pwhash_SALTBYTES)
#define HDRLEN (PLAINHDR + crypto_secretstream_xchacha20poly1305_HEADERBYTES)
#define KEYLEN crypto_secretstream_xchacha20poly1305_KEYBYTES
#define ABYTES crypto_secretstream_xchacha20poly1305_ABYTES
#define TAG_FINAL crypto_secretstream_xchacha20poly1305_TAG_FINAL
#define EXTRACTOR_NAME "privprot_extractor.exe"
typedef crypto_secretstream_xchacha20poly1305_state Stream;

enum { ST_PROGRESS = 0, ST_BEGIN = 1, ST_END = 2, ST_TEXT = 3 };    /* managed Statustype values */
enum { ASK_OVERWRITE = 0x23, ANSWER_CANCEL = 2, ANSWER_NO = 7 };    /* MFC MB_YESNOCANCEL | MB_ICONQUESTION, IDCANCEL, IDNO */

typedef int (*ShowMessageCb)(int, const uint16_t *, const uint16_t *);
typedef uint16_t *(*WrongPasswordCb)(int *, int *, const uint16_t *);
typedef int (*DeleteStringCb)(uint16_t *);
typedef int (*StatusCb)(int, double, double, const uint16_t *);
typedef int (*GetCancelCb)(void);
typedef void (*DeleteOnRebootCb)(const uint16_t *);

typedef struct {
    struct {
        ShowMessageCb showMessage; WrongPasswordCb wrongPassword; DeleteStringCb deleteString;
        StatusCb status; GetCancelCb getCancel; DeleteOnRebootCb deleteOnReboot;
    } cb;
    char *dest, *base, *password;       /* UTF-8; for password types 1 and 2 a key file path */
    int passwordType, compress, selfExtract, verify, nFiles;
    char **files;
} PPObj;

typedef struct { uint8_t raw[CHUNK], msg[MSGMAX], frame[4 + MSGMAX + ABYTES]; } Buffers;

static void put32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = v >> 8 * i; }
static void put64(uint8_t *p, uint64_t v) { for (int i = 0; i < 8; i++) p[i] = v >> 8 * i; }
static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint64_t get64(const uint8_t *p) { return get32(p) | (uint64_t)get32(p + 4) << 32; }

/* UTF-16 (with surrogate pairs) to a malloc'ed UTF-8 string; NULL reads as empty. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0, i, o = 0;
    while (s && s[n]) n++;
    char *r = malloc(n * 3 + 1);
    if (!r) return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000) c = 0xFFFD;
        if (c < 0x80) r[o++] = c;
        else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 63); r[o++] = 0x80 | (c & 63); }
        else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 63); r[o++] = 0x80 | (c >> 6 & 63); r[o++] = 0x80 | (c & 63); }
    }
    r[o] = 0;
    return r;
}

/* UTF-8 to a malloc'ed UTF-16 string; invalid bytes become U+FFFD. */
static uint16_t *to_utf16(const char *s)
{
    size_t n = strlen(s), i = 0, o = 0;
    uint16_t *r = malloc((n + 1) * sizeof *r);
    if (!r) return NULL;
    while (i < n) {
        const unsigned char *p = (const unsigned char *)s + i;
        uint32_t c = p[0];
        int k = c < 0x80 ? 0 : c >= 0xF8 ? -1 : c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : -1, j, ok = k >= 0 && i + k < n;
        for (j = 1; ok && j <= k; j++) ok = (p[j] & 0xC0) == 0x80;
        if (!ok) { r[o++] = 0xFFFD; i++; continue; }
        if (k) c &= 0x3F >> k;
        for (j = 1; j <= k; j++) c = c << 6 | (p[j] & 63);
        i += k + 1;
        if (c > 0x10FFFF) c = 0xFFFD;
        if (c >= 0x10000) { c -= 0x10000; r[o++] = 0xD800 + (c >> 10); r[o++] = 0xDC00 + (c & 0x3FF); }
        else r[o++] = c;
    }
    r[o] = 0;
    return r;
}

#ifdef _WIN32
/* Windows opens non-ASCII file names only through its UTF-16 calls: these take the UTF-8 paths
   used everywhere here. stat names the struct with 64-bit sizes, and a stat() call then ends in
   u_call. */
static FILE *u_fopen(const char *path, const char *mode)
{
    uint16_t *p = to_utf16(path), *m = to_utf16(mode);
    FILE *f = p && m ? _wfopen((LPCWSTR)p, (LPCWSTR)m) : NULL;
    free(p);
    free(m);
    return f;
}

static int u_call(char op, const char *path, struct _stat64 *sb)
{
    uint16_t *p = to_utf16(path);
    int r = !p ? -1 : op == 's' ? _wstat64((LPCWSTR)p, sb) : op == 'm' ? _wmkdir((LPCWSTR)p) : _wunlink((LPCWSTR)p);
    free(p);
    return r;
}
#define fopen u_fopen
#define stat _stat64
#define _stat64(path, sb) u_call('s', path, sb)
#define fstat _fstat64
#define mkdir(path, mode) u_call('m', path, NULL)
#define unlink(path) u_call('u', path, NULL)
#define chmod(path, mode) (void)0
#endif

/* The path in a file URI ("file:///abs/path", "file:///C:/path", not escaped) or a plain path. */
static const char *uri_path(const char *s)
{
    if (!strncmp(s, "file://", 7)) s += 7;
    return s[0] == '/' && s[1] && s[2] == ':' ? s + 1 : s;
}

/* A Peru.Uri text or a plain path, as a native path with '/' separators and without a trailing
   '/'. */
static char *local_path(const uint16_t *uri)
{
    char *s = to_utf8(uri), *p;
    if (!s) return NULL;
    memmove(s, uri_path(s), strlen(uri_path(s)) + 1);
#ifdef _WIN32
    for (p = s; *p; p++) if (*p == '\\') *p = '/';
#endif
    for (p = s + strlen(s); p > s + 1 && p[-1] == '/'; ) *--p = 0;
    return s;
}

/* Creates every folder above the last '/' of path, below its drive if it has one. */
static int make_dirs(char *path)
{
    for (char *p = strchr(path + (path[1] == ':' ? 3 : 1), '/'); p; p = strchr(p + 1, '/')) {
        *p = 0;
        int r = mkdir(path, 0777);
        *p = '/';
        if (r && errno != EEXIST) return -1;
    }
    return 0;
}

static void status(PPObj *o, int type, double v1, double v2, const char *text)
{
    uint16_t *t = text ? to_utf16(text) : NULL;
    if (o->cb.status) o->cb.status(type, v1, v2, t);
    free(t);
}

static int cancelled(PPObj *o) { return o->cb.getCancel && o->cb.getCancel(); }

/* Tiny LZ77: a control byte c < 128 is followed by c + 1 literal bytes; c >= 128 copies c - 124
   bytes from a 16-bit distance back. out must hold n + n / 128 + 1 bytes. */
static size_t lz_pack(const uint8_t *in, size_t n, uint8_t *out)
{
    uint32_t table[1 << 13] = { 0 };                        /* position + 1 of a 4-byte prefix */
    size_t i = 0, o = 0, lit = 0, end, k;
    while (i <= n) {
        size_t c = 0, len = 0;
        if (i + 4 <= n) {
            uint32_t v, h;
            memcpy(&v, in + i, 4);
            h = (v * 2654435761u) >> 19;
            c = table[h];
            table[h] = i + 1;
            if (c && i - (c - 1) <= 65535 && !memcmp(in + c - 1, in + i, 4))
                for (c--, len = 4; len < 131 && i + len < n && in[c + len] == in[i + len]; len++) ;
        }
        if (!len && i < n) { i++; continue; }
        for (end = len ? i : n; lit < end; lit += k) {    /* flush the pending literals */
            k = end - lit < 128 ? end - lit : 128;
            out[o++] = k - 1;
            memcpy(out + o, in + lit, k);
            o += k;
        }
        if (!len) break;
        out[o++] = 128 + len - 4;
        out[o++] = (i - c) & 255;
        out[o++] = (i - c) >> 8;
        i += len;
        lit = i;
    }
    return o;
}

static long lz_unpack(const uint8_t *in, size_t n, uint8_t *out, size_t cap)
{
    size_t i = 0, o = 0, k, d;
    while (i < n) {
        unsigned c = in[i++];
        if (c < 128) {
            if (i + c + 1 > n || o + c + 1 > cap) return -1;
            memcpy(out + o, in + i, c + 1);
            i += c + 1;
            o += c + 1;
        } else {
            if (i + 2 > n) return -1;
            d = in[i] | in[i + 1] << 8;
            i += 2;
            if (!d || d > o || o + c - 124 > cap) return -1;
            for (k = 0; k < c - 124; k++, o++) out[o] = out[o - d];
        }
    }
    return o;
}

/* The key is Argon2id (crypto_pwhash, interactive limits) over the archive's salt and the key
   material: the UTF-8 password for type 0, and for types 1 and 2 the BLAKE2b hash
   (crypto_generichash) of the whole key file, so a key file of any size works. */
static int derive_key(uint8_t *key, const uint8_t *salt, const char *password, int type)
{
    uint8_t hash[32], buf[4096];
    const char *material = password;
    size_t n = strlen(password), got;
    if (type != 0) {
        crypto_generichash_state h;
        FILE *f = fopen(uri_path(password), "rb");
        if (!f) return -6;
        crypto_generichash_init(&h, NULL, 0, sizeof hash);
        while ((got = fread(buf, 1, sizeof buf, f)) > 0) crypto_generichash_update(&h, buf, got);
        int err = ferror(f);
        fclose(f);
        if (err) return -6;
        crypto_generichash_final(&h, hash, sizeof hash);
        material = (const char *)hash;
        n = sizeof hash;
    }
    return crypto_pwhash(key, KEYLEN, material, n, salt, crypto_pwhash_OPSLIMIT_INTERACTIVE,
                         crypto_pwhash_MEMLIMIT_INTERACTIVE, crypto_pwhash_ALG_ARGON2ID13) ? -9 : 0;
}

/* Encrypts b->msg[0..n) and writes it as one frame. */
static int put_msg(FILE *f, Stream *st, Buffers *b, size_t n, const uint8_t *ad, size_t adn, uint8_t tag)
{
    unsigned long long len;
    crypto_secretstream_xchacha20poly1305_push(st, b->frame + 4, &len, b->msg, n, ad, adn, tag);
    put32(b->frame, len);
    return fwrite(b->frame, 1, len + 4, f) == len + 4 ? 0 : -4;
}

/* Reads one frame into b->frame; its length goes to *len. */
static int read_frame(FILE *f, Buffers *b, size_t *len)
{
    if (fread(b->frame, 1, 4, f) != 4) return -5;
    *len = get32(b->frame);
    return *len >= ABYTES && *len <= MSGMAX + ABYTES && fread(b->frame, 1, *len, f) == *len ? 0 : -5;
}

/* Decrypts b->frame into b->msg. */
static int open_msg(Stream *st, Buffers *b, size_t len, size_t *n, uint8_t *tag, const uint8_t *ad, size_t adn)
{
    unsigned long long m;
    if (crypto_secretstream_xchacha20poly1305_pull(st, b->msg, &m, tag, b->frame, len, ad, adn)) return -5;
    *n = m;
    return 0;
}

/* Opens an archive, also one in a self-extracting file, and reads its header and first frame. */
static int open_archive(const char *path, FILE **in, uint8_t *hdr, Buffers *b, size_t *len)
{
    uint64_t at = 0;
    int r;
    if (!(*in = fopen(path, "rb"))) return -2;
    if (fread(hdr, 1, 8, *in) == 8 && memcmp(hdr, "PPROTARC", 8) && !fseek(*in, -8, SEEK_END) && fread(hdr, 1, 8, *in) == 8)
        at = get64(hdr);
    if (fseek(*in, (long)at, SEEK_SET) || fread(hdr, 1, HDRLEN, *in) != HDRLEN || memcmp(hdr, "PPROTARC", 8) || hdr[8] != VERSION) r = -3;
    else r = read_frame(*in, b, len);
    if (r) { fclose(*in); *in = NULL; }
    return r;
}

/* Starts decryption with key and reads the 'H' message; fails on a wrong key. */
static int start_pull(Stream *st, const uint8_t *hdr, const uint8_t *key, Buffers *b, size_t len,
                      uint64_t *nFiles, uint64_t *total)
{
    size_t n;
    uint8_t tag;
    if (crypto_secretstream_xchacha20poly1305_init_pull(st, hdr + PLAINHDR, key)
        || open_msg(st, b, len, &n, &tag, hdr, PLAINHDR) || n != 13 || b->msg[0] != 'H') return -5;
    *nFiles = get32(b->msg + 1);
    *total = get64(b->msg + 5);
    return 0;
}

/* Asks through the show-message callback whether an existing file is to be overwritten; returns
   the button chosen. */
static int ask_overwrite(PPObj *o, const char *path)
{
    char *s = malloc(strlen(path) + 64);
    uint16_t *text = NULL, *caption = to_utf16("Privacy Protector");
    int r;
    if (s) {
        sprintf(s, "The file \"%s\" already exists.\nDo you want to overwrite it?", path);
        text = to_utf16(s);
    }
    r = o->cb.showMessage(ASK_OVERWRITE, text, caption);
    free(s);
    free(text);
    free(caption);
    return r;
}

/* Reads the messages after 'H' and restores each file under dest, or only checks them when dest
   is NULL. An existing file is overwritten unless the show-message callback answers No (skip it)
   or Cancel. Returns the number of files (at least 1) or an error. */
static int extract(PPObj *o, FILE *in, Stream *st, Buffers *b, const char *dest, uint64_t nFiles, uint64_t total)
{
    uint64_t done = 0, count = 0, size = 0, got = 0;
    size_t len, n;
    uint8_t tag;
    int r, answer;
    char *path = NULL, *rel = (char *)b->msg + 9;
    struct stat sb;
    FILE *out = NULL;
    for (;;) {
        if (cancelled(o)) { r = -1; break; }
        if ((r = read_frame(in, b, &len)) || (r = open_msg(st, b, len, &n, &tag, NULL, 0))) break;
        if (got == size && b->msg[0] == 'Z' && n == 1 && tag == TAG_FINAL && count == nFiles) break;
        if (got == size && b->msg[0] == 'F' && n > 9 && n < 9 + MAXPATHLEN) {
            b->msg[n] = 0;
            if (strlen(rel) != n - 9 || rel[0] == '/' || !strcmp(rel, "..") || !strncmp(rel, "../", 3)
                || strstr(rel, "/../") || (n >= 12 && !strcmp(rel + n - 12, "/.."))) { r = -5; break; }
            size = get64(b->msg + 1);
            got = 0;
            count++;
            status(o, ST_TEXT, 0, 0, rel);
            if (dest) {
                if (!(path = malloc(strlen(dest) + n - 7))) { r = -9; break; }
                sprintf(path, "%s/%s", dest, rel);
                answer = o->cb.showMessage && !stat(path, &sb) ? ask_overwrite(o, path) : 0;
                if (answer == ANSWER_CANCEL) { r = -1; break; }
                if (make_dirs(path) || (answer != ANSWER_NO && !(out = fopen(path, "wb")))) { r = -4; break; }
            }
        } else if (got < size && b->msg[0] == 'D' && n >= 6) {
            long k = b->msg[1] == 1 ? lz_unpack(b->msg + 6, n - 6, b->raw, CHUNK) : b->msg[1] == 0 ? (long)n - 6 : -1;
            if (k < 0 || k > CHUNK || (uint32_t)k != get32(b->msg + 2) || got + k > size) { r = -5; break; }
            if (out && fwrite(b->msg[1] ? b->raw : b->msg + 6, 1, k, out) != (size_t)k) { r = -4; break; }
            got += k;
            done += k;
        } else { r = -5; break; }
        status(o, ST_PROGRESS, size ? (double)got / size : 1.0, total ? (double)done / total : 1.0, NULL);
        if (got == size && path) {                          /* the file is complete */
            if (out && fclose(out)) r = -4;
            out = NULL;
            free(path);
            path = NULL;
            if (r) break;
        }
    }
    if (out) { fclose(out); unlink(path); }                  /* drop a partly written file */
    free(path);
    return r ? r : count ? (int)count : 1;
}

/* Asks the wrong-password callback; on "retry" (nResult 1) takes the answer as the new password.
   The entries' names are encrypted, so the archive's own name is passed as the path. */
static int ask_password(PPObj *o, char **password, int *type, const char *archive)
{
    int result = 0, newType = *type;
    const char *name = strrchr(archive, '/');
    uint16_t *text, *answer;
    char *p;
    if (!o->cb.wrongPassword) return -7;
    text = to_utf16(name ? name + 1 : archive);
    answer = o->cb.wrongPassword(&result, &newType, text);
    free(text);
    if (!answer) return -1;
    if (result == 1 && (p = to_utf8(answer))) {
        sodium_memzero(*password, strlen(*password));
        free(*password);
        *password = p;
        *type = newType;
    }
    if (o->cb.deleteString) o->cb.deleteString(answer);    /* CoTaskMem: freed by its owner */
    return result == 1 ? 0 : -1;
}

/* Writes one file as an 'F' message and its 'D' chunks. */
static int add_file(PPObj *o, FILE *out, Stream *st, Buffers *b, const char *file, uint64_t *done, uint64_t total)
{
    size_t bl = o->base ? strlen(o->base) : 0, k, packed;
    const char *rel = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    struct stat sb;
    uint64_t size, got = 0;
    int r;
    FILE *in = fopen(file, "rb");
    if (!in || fstat(fileno(in), &sb)) { if (in) fclose(in); return -2; }
    if (bl && !strncmp(file, o->base, bl) && (file[bl] == '/' || o->base[bl - 1] == '/'))
        rel = file + bl + (file[bl] == '/');                /* inside the base folder */
    size = sb.st_size;
    status(o, ST_TEXT, 0, 0, rel);
    b->msg[0] = 'F';
    put64(b->msg + 1, size);
    memcpy(b->msg + 9, rel, strlen(rel));
    r = strlen(rel) < MAXPATHLEN ? put_msg(out, st, b, 9 + strlen(rel), NULL, 0, 0) : -2;
    while (!r && got < size) {
        if (cancelled(o)) { r = -1; break; }
        if (!(k = fread(b->raw, 1, size - got < CHUNK ? size - got : CHUNK, in))) { r = -2; break; }
        packed = o->compress ? lz_pack(b->raw, k, b->msg + 6) : k;
        if (packed >= k) { memcpy(b->msg + 6, b->raw, k); packed = k; }
        b->msg[0] = 'D';
        b->msg[1] = packed < k;
        put32(b->msg + 2, k);
        r = put_msg(out, st, b, 6 + packed, NULL, 0, 0);
        got += k;
        *done += k;
        status(o, ST_PROGRESS, (double)got / size, total ? (double)*done / total : 1.0, NULL);
    }
    if (!size) status(o, ST_PROGRESS, 1.0, total ? (double)*done / total : 1.0, NULL);
    fclose(in);
    return r;
}

/* The file of this library, or of the extractor program when built as that. */
static char *module_file(void)
{
#ifdef _WIN32
    uint16_t w[MAX_PATH];
    HMODULE m;
    return GetModuleHandleExW(GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS | GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT,
                              (LPCWSTR)(void *)module_file, &m) && GetModuleFileNameW(m, (LPWSTR)w, MAX_PATH) ? to_utf8(w) : NULL;
#elif defined PPROT_EXTRACTOR
    return strdup("/proc/self/exe");
#else
    Dl_info info;
    return dladdr((void *)module_file, &info) ? strdup(info.dli_fname) : NULL;
#endif
}

/* Copies the extractor program beside this library to out; its size goes to *size. */
static int put_extractor(FILE *out, Buffers *b, uint64_t *size)
{
    char *path = module_file(), *p;
    FILE *in;
    size_t k;
    int r = 0;
    if (!path || !(p = realloc(path, strlen(path) + sizeof EXTRACTOR_NAME))) { free(path); return -9; }
    for (path = p, p += strlen(p); p > path && p[-1] != '/' && p[-1] != '\\'; p--) ;
    strcpy(p, EXTRACTOR_NAME);
    if (!(in = fopen(path, "rb"))) r = -2;
    while (!r && (k = fread(b->raw, 1, CHUNK, in)) > 0) {
        r = fwrite(b->raw, 1, k, out) == k ? 0 : -4;
        *size += k;
    }
    if (in && ferror(in)) r = -2;
    if (in) fclose(in);
    free(path);
    return r;
}

/* Reopens the written archive and authenticates all of it without writing files. */
static int verify(PPObj *o, const uint8_t *key, Buffers *b)
{
    uint8_t hdr[HDRLEN];
    uint64_t nFiles, total;
    size_t len;
    Stream st;
    FILE *in;
    int r = open_archive(o->dest, &in, hdr, b, &len);
    if (!r) r = start_pull(&st, hdr, key, b, len, &nFiles, &total);
    if (!r) r = extract(o, in, &st, b, NULL, nFiles, total);
    if (in) fclose(in);
    return r == -1 ? -1 : r < 0 ? -5 : 0;
}

static void clear_password(PPObj *o)
{
    if (o->password) sodium_memzero(o->password, strlen(o->password));
    free(o->password);
    o->password = NULL;
}

static void clear_files(PPObj *o)
{
    for (int i = 0; i < o->nFiles; i++) free(o->files[i]);
    free(o->files);
    o->files = NULL;
    o->nFiles = 0;
}

static void *create(void) { return sodium_init() < 0 ? NULL : calloc(1, sizeof(PPObj)); }
void *PPROT_CreateEncoder(void) { return create(); }
void *PPROT_CreateDecoder(void) { return create(); }

void PPROT_DeleteObject(void *obj)
{
    PPObj *o = obj;
    if (!o) return;
    clear_password(o);
    clear_files(o);
    free(o->dest);
    free(o->base);
    free(o);
}

int PPROT_EN_InitCallbacks(void *obj, ShowMessageCb showMessage, DeleteStringCb deleteString,
                           StatusCb status, GetCancelCb getCancel, DeleteOnRebootCb deleteOnReboot)
{
    PPObj *o = obj;
    if (!o) return -8;
    o->cb.showMessage = showMessage;
    o->cb.deleteString = deleteString;
    o->cb.status = status;
    o->cb.getCancel = getCancel;
    o->cb.deleteOnReboot = deleteOnReboot;
    return 1;
}

int PPROT_DE_InitCallbacks(void *obj, ShowMessageCb showMessage, WrongPasswordCb wrongPassword,
                           DeleteStringCb deleteString, StatusCb status, GetCancelCb getCancel,
                           DeleteOnRebootCb deleteOnReboot)
{
    int r = PPROT_EN_InitCallbacks(obj, showMessage, deleteString, status, getCancel, deleteOnReboot);
    if (r > 0) ((PPObj *)obj)->cb.wrongPassword = wrongPassword;
    return r;
}

int PPROT_EN_BreakCallbacks(void *obj)
{
    if (!obj) return -8;
    memset(&((PPObj *)obj)->cb, 0, sizeof ((PPObj *)obj)->cb);
    return 1;
}

int PPROT_DE_BreakCallbacks(void *obj) { return PPROT_EN_BreakCallbacks(obj); }

int PPROT_EN_Encryption_SetPassword(void *obj, const uint16_t *password, int type)
{
    PPObj *o = obj;
    if (!o || type < 0 || type > 2) return -8;
    clear_password(o);
    o->password = to_utf8(password);
    o->passwordType = type;
    return o->password ? 1 : -9;
}

int PPROT_EN_Encryption_StartTask(void *obj, const uint16_t *destination, int compress, int selfExtract, int verify)
{
    PPObj *o = obj;
    if (!o || !destination || !destination[0]) return -8;
    free(o->dest);
    free(o->base);
    o->base = NULL;
    clear_files(o);
    o->compress = compress;
    o->selfExtract = selfExtract;
    o->verify = verify;
    return (o->dest = local_path(destination)) ? 1 : -9;
}

/* Mode 0 sets the base folder, mode 1 adds a file. */
int PPROT_EN_Encryption_AddItem(void *obj, const uint16_t *item, int mode)
{
    PPObj *o = obj;
    struct stat sb;
    char *path, **files;
    if (!o || !item || mode < 0 || mode > 1) return -8;
    if (!(path = local_path(item))) return -9;
    if (mode == 0) { free(o->base); o->base = path; return 1; }
    if (stat(path, &sb) || !S_ISREG(sb.st_mode)) { free(path); return -2; }
    if (!(files = realloc(o->files, (o->nFiles + 1) * sizeof *files))) { free(path); return -9; }
    o->files = files;
    o->files[o->nFiles++] = path;
    return 1;
}

int PPROT_EN_Encryption_DoTask(void *obj)
{
    PPObj *o = obj;
    uint8_t hdr[HDRLEN], key[KEYLEN];
    uint64_t total = 0, done = 0, at = 0;
    struct stat sb;
    Stream st;
    FILE *out = NULL;
    Buffers *b;
    int i, r;
    if (!o || !o->dest || !o->password) return -8;
    for (i = 0; i < o->nFiles; i++) {
        if (stat(o->files[i], &sb) || !S_ISREG(sb.st_mode)) return -2;
        total += sb.st_size;
    }
    if (!(b = malloc(sizeof *b))) return -9;
    memcpy(hdr, "PPROTARC", 8);
    hdr[8] = VERSION;
    hdr[9] = (o->compress ? 1 : 0) | (o->selfExtract ? 2 : 0) | (o->passwordType ? 4 : 0);
    randombytes_buf(hdr + SALT, crypto_pwhash_SALTBYTES);
    status(o, ST_BEGIN, 1, o->verify ? 2 : 1, NULL);       /* encrypting is 1/2 of the bar with verify */
    r = derive_key(key, hdr + SALT, o->password, o->passwordType);
    if (!r && !(out = fopen(o->dest, "wb"))) r = -4;
    if (!r && o->selfExtract) r = put_extractor(out, b, &at);
    if (!r) {
        crypto_secretstream_xchacha20poly1305_init_push(&st, hdr + PLAINHDR, key);
        b->msg[0] = 'H';
        put32(b->msg + 1, o->nFiles);
        put64(b->msg + 5, total);
        r = fwrite(hdr, 1, HDRLEN, out) == HDRLEN ? put_msg(out, &st, b, 13, hdr, PLAINHDR, 0) : -4;
    }
    for (i = 0; !r && i < o->nFiles; i++)
        r = cancelled(o) ? -1 : add_file(o, out, &st, b, o->files[i], &done, total);
    if (!r) {
        b->msg[0] = 'Z';
        r = put_msg(out, &st, b, 1, NULL, 0, TAG_FINAL);
    }
    if (!r && o->selfExtract) {                             /* the archive's offset ends the file */
        put64(b->frame, at);
        r = fwrite(b->frame, 1, 8, out) == 8 ? 0 : -4;
    }
    if (out && fclose(out) && !r) r = -4;
    if (!r && o->selfExtract) chmod(o->dest, 0755);
    status(o, ST_END, 0, 0, NULL);
    if (!r && o->verify) {
        status(o, ST_BEGIN, 1, 2, NULL);
        r = verify(o, key, b);
        status(o, ST_END, 0, 0, NULL);
    }
    if (r && out) unlink(o->dest);                          /* no partial or unverified archive */
    sodium_memzero(key, sizeof key);
    free(b);
    return r ? r : o->nFiles > 0 ? o->nFiles : 1;
}

int PPROT_DE_DoTask(void *obj, const uint16_t *source, const uint16_t *password, int type, const uint16_t *destination)
{
    PPObj *o = obj;
    uint8_t hdr[HDRLEN], key[KEYLEN];
    uint64_t nFiles = 0, total = 0;
    size_t len;
    Stream st;
    FILE *in = NULL;
    char *src, *dest, *pw;
    Buffers *b;
    int r;
    if (!o || !source || !destination) return -8;
    src = local_path(source);
    dest = local_path(destination);
    pw = to_utf8(password);
    b = malloc(sizeof *b);
    r = src && dest && pw && b ? open_archive(src, &in, hdr, b, &len) : -9;
    while (!r && (derive_key(key, hdr + SALT, pw, type) || start_pull(&st, hdr, key, b, len, &nFiles, &total)))
        r = ask_password(o, &pw, &type, src);               /* wrong password or unreadable key file */
    if (!r) {
        status(o, ST_BEGIN, 1, 1, NULL);
        r = extract(o, in, &st, b, dest, nFiles, total);
        status(o, ST_END, 0, 0, NULL);
    }
    if (in) fclose(in);
    if (pw) sodium_memzero(pw, strlen(pw));
    sodium_memzero(key, sizeof key);
    free(src);
    free(dest);
    free(pw);
    free(b);
    return r;
}

#ifdef PPROT_EXTRACTOR
/* Shows prompt and reads one line from standard input into line; NULL at the end of input. */
static char *ask(const char *prompt, char *line, int size)
{
    fputs(prompt, stdout);
    fflush(stdout);
    if (!fgets(line, size, stdin)) return NULL;
    line[strcspn(line, "\r\n")] = 0;
    return line;
}

/* The self-extractor: restores the archive appended to its own file with the password (or key
   file) and into the folder given on standard input. */
int main(void)
{
    char *self = module_file(), secret[MAXPATHLEN], dest[MAXPATHLEN];
    uint8_t hdr[HDRLEN];
    Buffers *b = malloc(sizeof *b);
    void *o = create();
    FILE *in;
    size_t len;
    int r, key;
#ifdef _WIN32
    SetConsoleCP(CP_UTF8);                                  /* typed text arrives as UTF-8 */
    SetConsoleOutputCP(CP_UTF8);
#endif
    if (!self || !b || !o || open_archive(self, &in, hdr, b, &len)) { puts("No archive found in this program."); return 1; }
    fclose(in);
    key = hdr[9] & 4;
    if (!ask(key ? "Key file: " : "Password: ", secret, sizeof secret) || !ask("Destination folder: ", dest, sizeof dest)) return 1;
    r = PPROT_DE_DoTask(o, to_utf16(self), to_utf16(secret), key ? 1 : 0, to_utf16(dest));
    if (r > 0) printf("%d file(s) restored.\n", r);
    else if (r == -7) puts("Wrong password or key file.");
    else printf("Restoring failed (error %d).\n", r);
    return r > 0 ? 0 : 1;
}
#endif
