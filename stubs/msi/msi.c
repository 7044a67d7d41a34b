/*
 * Stand-in for the Windows Installer API library msi.dll (no Windows Installer on Linux).
 * Built with gcc as libmsi-standin.so by msi.targets (imported by stubs/msiexec and stubs/ProductSetup) and mapped
 * with <dllmap dll="msi.dll" target="libmsi-standin.so"/> (msi.dll.config) in the .config file beside each assembly
 * that declares the DllImports (stubs/tools/build-patch.sh puts it beside torneTec.SetupGen.Helpers.dll).
 * Only the functions the patch installer's jobs reach (and the msiexec/seed stand-ins use).
 * Strings of the W functions are UTF-16 (uint16_t); backslashes in paths are read as '/'.
 *
 * Store: the folder named by the environment variable MSI_STANDIN_STORE (else ./msi-store).
 *   <store>/<{PRODUCTCODE}>/product.ini        Name=Value lines read by MsiGetProductInfoW
 *                                               (VersionString, LocalPackage, InstalledProductName, ...)
 *   <store>/<{PRODUCTCODE}>/package.msi         the cached package (LocalPackage points here)
 *   <store>/<{PRODUCTCODE}>/patches/<{PATCHCODE}>.ini   one file per applied patch
 *   <store>/<{PRODUCTCODE}>/patches/<{PATCHCODE}>.msp   the cached patch package
 * Codes are stored upper-case. MsiInstallProductW reads ProductCode, ProductVersion and ProductName
 * from the package's Property table with msiinfo (msitools).
 *
 * Patch code of an .msp: as in a real patch package, the first GUID of the summary information's
 * Revision number is the patch code and the Template lists the target product codes, ';'-separated
 * (read with `msiinfo suminfo`; stubs/tools/build-patch.sh writes them with `msibuild -s`).
 * A patch whose Template names codes but not the product fails with 1642.
 *
 * Transactions: MsiBeginTransactionW opens one per process; patches applied or removed inside it are
 * journaled, MsiEndTransaction(1) keeps them, MsiEndTransaction(0) undoes them.
 * Logging: MsiEnableLogW names the log file; every later call appends what it did there, and with
 * INSTALLLOGMODE_VERBOSE also each property of its command line.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <ctype.h>
#include <time.h>
#include <dirent.h>
#include <unistd.h>
#include <errno.h>
#include <fcntl.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>

typedef uint16_t WCHAR;
typedef uint32_t UINT;

#define ERROR_SUCCESS 0u
#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_INSTALL_FAILURE 1603u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define ERROR_UNKNOWN_PROPERTY 1608u
#define ERROR_INVALID_HANDLE_STATE 1609u
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619u
#define ERROR_INSTALL_PACKAGE_INVALID 1620u
#define ERROR_PATCH_PACKAGE_OPEN_FAILED 1635u
#define ERROR_PATCH_PACKAGE_INVALID 1636u
#define ERROR_INSTALL_ALREADY_RUNNING 1618u
#define ERROR_PATCH_TARGET_NOT_FOUND 1642u
#define ERROR_UNKNOWN_PATCH 1647u
#define INSTALLLOGMODE_VERBOSE 0x1000u
#define INSTALLLOGATTRIBUTES_APPEND 0x1u
#define INSTALLSTATE_ABSENT 2
#define INSTALLUILEVEL_DEFAULT 1

#define MAXP 4096

static char g_log[MAXP];
static UINT g_logMode;
static int g_uiLevel = INSTALLUILEVEL_DEFAULT;
static int g_inTransaction;
static UINT g_transactionId;

/* journal of the open transaction: kind 'a' = patch applied, 'r' = patch removed (files kept as *.removed) */
struct op { char kind; char product[64]; char patch[64]; };
static struct op g_journal[256];
static int g_journalCount;

/* ---------- strings ---------- */

static char *to_utf8(const WCHAR *w)
{
    if (!w) return NULL;
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) { c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00); }
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

/* UTF-8 -> UTF-16 into buf (cap chars incl. NUL); returns the UTF-16 length */
static size_t from_utf8(const char *s, WCHAR *buf, size_t cap)
{
    size_t n = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) {
            if (buf && n + 1 < cap) buf[n] = 0xD800 + ((c - 0x10000) >> 10);
            n++;
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        if (buf && n + 1 < cap) buf[n] = (WCHAR)c;
        n++;
    }
    if (buf && cap) buf[n < cap ? n : cap - 1] = 0;
    return n;
}

static void unix_path(char *s)
{
    for (; s && *s; s++) if (*s == '\\') *s = '/';
}

static void upper(char *s)
{
    for (; s && *s; s++) *s = (char)toupper((unsigned char)*s);
}

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n && (s[n - 1] == '\n' || s[n - 1] == '\r' || s[n - 1] == ' ')) s[--n] = 0;
}

/* a code as the installer takes it: {8-4-4-4-12} */
static int is_guid(const char *s)
{
    if (!s || strlen(s) != 38 || s[0] != '{' || s[37] != '}') return 0;
    for (int i = 1; i < 37; i++) {
        if (i == 9 || i == 14 || i == 19 || i == 24) { if (s[i] != '-') return 0; }
        else if (!isxdigit((unsigned char)s[i])) return 0;
    }
    return 1;
}

/* ---------- store ---------- */

static const char *store(void)
{
    static char dir[MAXP];
    const char *e = getenv("MSI_STANDIN_STORE");
    snprintf(dir, sizeof dir, "%s", e && *e ? e : "msi-store");
    unix_path(dir);
    mkdir(dir, 0777);
    return dir;
}

static void product_dir(const char *product, char *out)
{
    snprintf(out, MAXP, "%s/%s", store(), product);
}

static int exists(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0;
}

/* value of key in a Name=Value file, or NULL */
static char *ini_get(const char *file, const char *key)
{
    FILE *f = fopen(file, "r");
    if (!f) return NULL;
    char line[MAXP * 2];
    size_t kl = strlen(key);
    char *res = NULL;
    while (fgets(line, sizeof line, f)) {
        trim(line);
        if (strncmp(line, key, kl) == 0 && line[kl] == '=') { res = strdup(line + kl + 1); break; }
    }
    fclose(f);
    return res;
}

static void logf_(int verboseOnly, const char *fmt, ...)
{
    if (!g_log[0] || (verboseOnly && !(g_logMode & INSTALLLOGMODE_VERBOSE))) return;
    FILE *f = fopen(g_log, "a");
    if (!f) return;
    time_t t = time(NULL);
    char ts[32];
    strftime(ts, sizeof ts, "%H:%M:%S", localtime(&t));
    fprintf(f, "MSI (s) (%d) [%s]: ", (int)getpid(), ts);
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* logs each NAME=value of a command line (verbose only) */
static void log_properties(const char *cmd)
{
    if (!cmd) return;
    char *c = strdup(cmd), *save = NULL;
    for (char *tok = strtok_r(c, " ", &save); tok; tok = strtok_r(NULL, " ", &save)) {
        char *eq = strchr(tok, '=');
        if (eq) { *eq = 0; logf_(1, "PROPERTY CHANGE: Adding %s property. Its value is '%s'.", tok, eq + 1); }
    }
    free(c);
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb");
    if (!in) return -1;
    FILE *out = fopen(to, "wb");
    if (!out) { fclose(in); return -1; }
    char buf[65536];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

static void remove_tree(const char *path)
{
    DIR *d = opendir(path);
    if (d) {
        struct dirent *e;
        char p[MAXP];
        while ((e = readdir(d))) {
            if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
            snprintf(p, sizeof p, "%s/%s", path, e->d_name);
            remove_tree(p);
        }
        closedir(d);
        rmdir(path);
    } else {
        unlink(path);
    }
}

/* runs msiinfo with the given arguments and returns its stdout (malloc'ed) or NULL on failure */
static char *run_msiinfo(const char *a1, const char *a2, const char *a3)
{
    int fds[2];
    if (pipe(fds)) return NULL;
    pid_t pid = fork();
    if (pid == 0) {
        dup2(fds[1], 1);
        int dn = open("/dev/null", 1);
        if (dn >= 0) dup2(dn, 2);
        close(fds[0]);
        close(fds[1]);
        execlp("msiinfo", "msiinfo", a1, a2, a3, (char *)NULL);
        _exit(127);
    }
    close(fds[1]);
    size_t cap = 4096, len = 0;
    char *out = malloc(cap);
    ssize_t n;
    while ((n = read(fds[0], out + len, cap - len - 1)) > 0) {
        len += (size_t)n;
        if (cap - len < 2) out = realloc(out, cap *= 2);
    }
    close(fds[0]);
    out[len] = 0;
    int status = 0;
    waitpid(pid, &status, 0);
    if (!WIFEXITED(status) || WEXITSTATUS(status) != 0) { free(out); return NULL; }
    return out;
}

/* value of a property in the package's Property table (msiinfo export), or NULL */
static char *package_property(const char *package, const char *name)
{
    char *out = run_msiinfo("export", package, "Property");
    if (!out) return NULL;
    char *res = NULL, *save = NULL;
    size_t nl = strlen(name);
    for (char *line = strtok_r(out, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        trim(line);
        if (strncmp(line, name, nl) == 0 && line[nl] == '\t') { res = strdup(line + nl + 1); break; }
    }
    free(out);
    return res;
}

/* patch code (first GUID of the Revision number) and target products (Template) of an .msp */
static int patch_info(const char *msp, char *patchCode, char *targets)
{
    char *out = run_msiinfo("suminfo", msp, NULL);
    if (!out) return -1;
    patchCode[0] = targets[0] = 0;
    char *save = NULL;
    for (char *line = strtok_r(out, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        trim(line);
        const char *rev = "Revision number (UUID): ", *tpl = "Template: ";
        if (!strncmp(line, rev, strlen(rev))) { snprintf(patchCode, 39, "%s", line + strlen(rev)); upper(patchCode); }
        if (!strncmp(line, tpl, strlen(tpl))) { snprintf(targets, MAXP, "%s", line + strlen(tpl)); upper(targets); }
    }
    free(out);
    return is_guid(patchCode) ? 0 : -1;
}

/* ---------- exported API ---------- */

UINT MsiEnableLogW(UINT logMode, const WCHAR *logFile, UINT attributes)
{
    char *f = to_utf8(logFile);
    g_log[0] = 0;
    g_logMode = logMode;
    if (f && *f) {
        unix_path(f);
        snprintf(g_log, sizeof g_log, "%s", f);
        FILE *lf = fopen(g_log, (attributes & INSTALLLOGATTRIBUTES_APPEND) ? "a" : "w");
        if (lf) fclose(lf);
        time_t t = time(NULL);
        char ts[32];
        strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&t));
        logf_(0, "=== Logging started: %s (mode 0x%x, %s) ===", ts, logMode,
              (logMode & INSTALLLOGMODE_VERBOSE) ? "verbose" : "standard");
    }
    free(f);
    return ERROR_SUCCESS;
}

int MsiSetInternalUI(int uiLevel, void **phWnd)
{
    int old = g_uiLevel;
    g_uiLevel = uiLevel;
    logf_(1, "Internal UI level set to 0x%x (was 0x%x), owner window %p.", uiLevel, old, phWnd ? *phWnd : NULL);
    return old;
}

UINT MsiGetProductInfoW(const WCHAR *product, const WCHAR *property, WCHAR *valueBuf, UINT *pcchValueBuf)
{
    char *p = to_utf8(product), *prop = to_utf8(property);
    UINT res;
    if (!is_guid(p) || !prop || (valueBuf && !pcchValueBuf)) {
        res = ERROR_INVALID_PARAMETER;
    } else {
        char dir[MAXP], ini[MAXP + 16];
        upper(p);
        product_dir(p, dir);
        snprintf(ini, sizeof ini, "%s/product.ini", dir);
        if (!exists(ini)) {
            res = ERROR_UNKNOWN_PRODUCT;
        } else {
            char *v = ini_get(ini, prop);
            if (!v) {
                res = ERROR_UNKNOWN_PROPERTY;
            } else {
                size_t need = from_utf8(v, NULL, 0);
                res = ERROR_SUCCESS;
                if (valueBuf) {
                    if (*pcchValueBuf <= need) {
                        res = ERROR_MORE_DATA;
                        if (*pcchValueBuf) from_utf8(v, valueBuf, *pcchValueBuf);
                    } else {
                        from_utf8(v, valueBuf, *pcchValueBuf);
                    }
                }
                if (pcchValueBuf) *pcchValueBuf = (UINT)need;
                free(v);
            }
        }
    }
    logf_(1, "MsiGetProductInfo(%s, %s) = %u", p ? p : "(null)", prop ? prop : "(null)", res);
    free(p);
    free(prop);
    return res;
}

UINT MsiBeginTransactionW(const WCHAR *name, UINT attributes, UINT *transactionId, void **changeOfOwnerEvent)
{
    char *n = to_utf8(name);
    if (changeOfOwnerEvent) *changeOfOwnerEvent = NULL;
    UINT res = ERROR_SUCCESS;
    if (g_inTransaction) {
        res = ERROR_INSTALL_ALREADY_RUNNING;
    } else {
        g_inTransaction = 1;
        g_journalCount = 0;
        g_transactionId = (UINT)getpid() ^ (UINT)time(NULL);
        if (transactionId) *transactionId = g_transactionId;
    }
    logf_(0, "Transaction \"%s\" begin (attributes %u): %u", n ? n : "", attributes, res);
    free(n);
    return res;
}

static void patch_files(const char *product, const char *patch, char *ini, char *msp, const char *suffix)
{
    char dir[MAXP];
    product_dir(product, dir);
    snprintf(ini, MAXP * 2, "%s/patches/%s.ini%s", dir, patch, suffix);
    snprintf(msp, MAXP * 2, "%s/patches/%s.msp%s", dir, patch, suffix);
}

UINT MsiEndTransaction(UINT state)
{
    if (!g_inTransaction) {
        logf_(0, "Transaction end without a transaction: %u", ERROR_INVALID_HANDLE_STATE);
        return ERROR_INVALID_HANDLE_STATE;
    }
    char ini[MAXP * 2], msp[MAXP * 2], ini2[MAXP * 2], msp2[MAXP * 2];
    for (int i = g_journalCount - 1; i >= 0; i--) {
        struct op *o = &g_journal[i];
        patch_files(o->product, o->patch, ini, msp, "");
        patch_files(o->product, o->patch, ini2, msp2, ".removed");
        if (o->kind == 'a' && state != 1) { unlink(ini); unlink(msp); }
        if (o->kind == 'r' && state == 1) { unlink(ini2); unlink(msp2); }
        if (o->kind == 'r' && state != 1) { rename(ini2, ini); rename(msp2, msp); }
    }
    logf_(0, "Transaction end: %s (%d operations).", state == 1 ? "commit" : "rollback", g_journalCount);
    g_inTransaction = 0;
    g_journalCount = 0;
    return ERROR_SUCCESS;
}

UINT MsiApplyPatchW(const WCHAR *patchPackage, const WCHAR *installPackage, UINT installType, const WCHAR *commandLine)
{
    char *msp = to_utf8(patchPackage), *pkg = to_utf8(installPackage), *cmd = to_utf8(commandLine);
    char patchCode[64], targets[MAXP], product[64] = "";
    UINT res = ERROR_SUCCESS;
    unix_path(msp);
    if (!msp || !exists(msp)) {
        res = ERROR_PATCH_PACKAGE_OPEN_FAILED;
    } else if (patch_info(msp, patchCode, targets)) {
        res = ERROR_PATCH_PACKAGE_INVALID;
    } else {
        if (installType == 2) {                       /* INSTALLTYPE_SINGLE_INSTANCE: a product code */
            snprintf(product, sizeof product, "%s", pkg ? pkg : "");
        } else if (pkg && *pkg) {                     /* a package path */
            unix_path(pkg);
            char *pc = package_property(pkg, "ProductCode");
            snprintf(product, sizeof product, "%s", pc ? pc : "");
            free(pc);
        } else {                                      /* the first installed target of the patch */
            char *t = strdup(targets), *save = NULL, dir[MAXP];
            for (char *c = strtok_r(t, ";", &save); c; c = strtok_r(NULL, ";", &save)) {
                product_dir(c, dir);
                if (is_guid(c) && exists(dir)) { snprintf(product, sizeof product, "%s", c); break; }
            }
            free(t);
        }
        upper(product);
        char dir[MAXP];
        product_dir(product, dir);
        if (!is_guid(product) || !exists(dir)) {
            res = ERROR_UNKNOWN_PRODUCT;
        } else if (targets[0] && !strstr(targets, product)) {
            res = ERROR_PATCH_TARGET_NOT_FOUND;
        } else {
            char ini[MAXP * 2], cached[MAXP * 2], pdir[MAXP + 16];
            snprintf(pdir, sizeof pdir, "%s/patches", dir);
            mkdir(pdir, 0777);
            patch_files(product, patchCode, ini, cached, "");
            FILE *f = fopen(ini, "w");
            if (!f || copy_file(msp, cached)) {
                res = ERROR_INSTALL_FAILURE;
                if (f) fclose(f);
            } else {
                time_t t = time(NULL);
                char date[16];
                strftime(date, sizeof date, "%Y%m%d", localtime(&t));
                fprintf(f, "PatchCode=%s\nLocalPackage=%s\nSourcePackage=%s\nCommandLine=%s\nInstallDate=%s\nState=1\n",
                        patchCode, cached, msp, cmd ? cmd : "", date);
                fclose(f);
                if (g_inTransaction && g_journalCount < 256) {
                    struct op *o = &g_journal[g_journalCount++];
                    o->kind = 'a';
                    snprintf(o->product, sizeof o->product, "%s", product);
                    snprintf(o->patch, sizeof o->patch, "%s", patchCode);
                }
            }
        }
    }
    logf_(0, "Applying patch %s (%s) to product %s: %u", msp ? msp : "(null)", res == ERROR_PATCH_PACKAGE_INVALID ? "?" : patchCode,
          product[0] ? product : (pkg ? pkg : "(null)"), res);
    log_properties(cmd);
    free(msp);
    free(pkg);
    free(cmd);
    return res;
}

UINT MsiRemovePatchesW(const WCHAR *patchList, const WCHAR *productCode, UINT uninstallType, const WCHAR *propertyList)
{
    char *list = to_utf8(patchList), *p = to_utf8(productCode), *props = to_utf8(propertyList);
    UINT res = ERROR_SUCCESS;
    char dir[MAXP];
    upper(p);
    upper(list);
    if (!is_guid(p) || !list || !*list) {
        res = ERROR_INVALID_PARAMETER;
    } else if (product_dir(p, dir), !exists(dir)) {
        res = ERROR_UNKNOWN_PRODUCT;
    } else {
        char ini[MAXP * 2], msp[MAXP * 2], ini2[MAXP * 2], msp2[MAXP * 2];
        char *c = strdup(list), *save = NULL;
        for (char *code = strtok_r(c, ";", &save); code && res == ERROR_SUCCESS; code = strtok_r(NULL, ";", &save)) {
            patch_files(p, code, ini, msp, "");
            if (!is_guid(code) || !exists(ini)) { res = ERROR_UNKNOWN_PATCH; break; }
            if (g_inTransaction && g_journalCount < 256) {
                patch_files(p, code, ini2, msp2, ".removed");
                rename(ini, ini2);
                rename(msp, msp2);
                struct op *o = &g_journal[g_journalCount++];
                o->kind = 'r';
                snprintf(o->product, sizeof o->product, "%s", p);
                snprintf(o->patch, sizeof o->patch, "%s", code);
            } else {
                unlink(ini);
                unlink(msp);
            }
            logf_(0, "Removed patch %s from product %s.", code, p);
        }
        free(c);
    }
    logf_(0, "Removing patches %s from product %s (type %u): %u", list ? list : "(null)", p ? p : "(null)", uninstallType, res);
    log_properties(props);
    free(list);
    free(p);
    free(props);
    return res;
}

/* installs a package: the product with its ProductCode/ProductVersion/ProductName goes into the store */
UINT MsiInstallProductW(const WCHAR *packagePath, const WCHAR *commandLine)
{
    char *pkg = to_utf8(packagePath), *cmd = to_utf8(commandLine);
    UINT res = ERROR_SUCCESS;
    char *code = NULL, *version = NULL, *name = NULL;
    unix_path(pkg);
    if (!pkg || !exists(pkg)) {
        res = ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    } else if (!(code = package_property(pkg, "ProductCode")) || !is_guid(code)
               || !(version = package_property(pkg, "ProductVersion"))) {
        res = ERROR_INSTALL_PACKAGE_INVALID;
    } else {
        char dir[MAXP], ini[MAXP + 16], cached[MAXP + 16];
        name = package_property(pkg, "ProductName");
        upper(code);
        product_dir(code, dir);
        mkdir(dir, 0777);
        snprintf(ini, sizeof ini, "%s/product.ini", dir);
        snprintf(cached, sizeof cached, "%s/package.msi", dir);
        FILE *f = fopen(ini, "w");
        if (!f || copy_file(pkg, cached)) {
            res = ERROR_INSTALL_FAILURE;
            if (f) fclose(f);
        } else {
            time_t t = time(NULL);
            char date[16];
            strftime(date, sizeof date, "%Y%m%d", localtime(&t));
            const char *base = strrchr(pkg, '/');
            fprintf(f, "ProductCode=%s\nVersionString=%s\nInstalledProductName=%s\nLocalPackage=%s\nPackageName=%s\n"
                       "InstallDate=%s\nCommandLine=%s\n",
                    code, version, name ? name : "", cached, base ? base + 1 : pkg, date, cmd ? cmd : "");
            fclose(f);
        }
    }
    logf_(0, "Installing product %s (%s, version %s): %u", pkg ? pkg : "(null)", code ? code : "?", version ? version : "?", res);
    log_properties(cmd);
    free(pkg); free(cmd); free(code); free(version); free(name);
    return res;
}

/* INSTALLSTATE_ABSENT removes the product and its patches from the store; other states reconfigure it in place */
UINT MsiConfigureProductExW(const WCHAR *product, int installLevel, int installState, const WCHAR *commandLine)
{
    char *p = to_utf8(product), *cmd = to_utf8(commandLine);
    char dir[MAXP];
    UINT res = ERROR_SUCCESS;
    upper(p);
    if (!is_guid(p)) res = ERROR_INVALID_PARAMETER;
    else if (product_dir(p, dir), !exists(dir)) res = ERROR_UNKNOWN_PRODUCT;
    else if (installState == INSTALLSTATE_ABSENT) remove_tree(dir);
    logf_(0, "Configuring product %s (level %d, state %d): %u", p ? p : "(null)", installLevel, installState, res);
    log_properties(cmd);
    free(p);
    free(cmd);
    return res;
}

UINT MsiConfigureProductW(const WCHAR *product, int installLevel, int installState)
{
    return MsiConfigureProductExW(product, installLevel, installState, NULL);
}

/* repairs an installed product: the store has nothing to repair, so it checks the product and logs */
UINT MsiReinstallProductW(const WCHAR *product, UINT reinstallMode)
{
    char *p = to_utf8(product);
    char dir[MAXP];
    UINT res = ERROR_SUCCESS;
    upper(p);
    if (!is_guid(p)) res = ERROR_INVALID_PARAMETER;
    else if (product_dir(p, dir), !exists(dir)) res = ERROR_UNKNOWN_PRODUCT;
    logf_(0, "Reinstalling product %s (mode 0x%x): %u", p ? p : "(null)", reinstallMode, res);
    free(p);
    return res;
}

UINT MsiCloseAllHandles(void)
{
    return 0;
}

/* DLLVERSIONINFO {cbSize, major, minor, build, platform}: the stand-in reports Windows Installer 5.0 */
typedef struct { uint32_t cbSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformID; } DLLVERSIONINFO;

UINT DllGetVersion(DLLVERSIONINFO *info)
{
    if (!info || info->cbSize < sizeof(DLLVERSIONINFO)) return 0x80070057u; /* E_INVALIDARG */
    info->dwMajorVersion = 5;
    info->dwMinorVersion = 0;
    info->dwBuildNumber = 19041;
    info->dwPlatformID = 2; /* DLLVER_PLATFORM_NT */
    return 0;
}
