/* Stand-in for the native XpqUnity package library: packages are plain ustar tar archives. */
/* Only getPkgFunction is exported; it hands out the entry points by index (see the table below).
 * Handles are small ids (never reused), so a stale or closed handle is detected, not dereferenced.
 * An entry's index is its position among the archive's regular files; its name is the path with
 * a leading "./" removed. One global lock serialises all calls. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct { char *name; int64_t size, off; unsigned mode; int64_t mtime; } Entry;
typedef struct { Entry *e; int n, cap; } Index;
typedef struct Pkg { intptr_t id; int patch; int fd; char *path; Index ix; char *info; struct Pkg *next; } Pkg;

static pthread_mutex_t lk = PTHREAD_MUTEX_INITIALIZER;
static Pkg *pkgs;
static intptr_t next_id = 0x1000;
static char *data_path;

static void ix_free(Index *ix) { for (int i = 0; i < ix->n; i++) free(ix->e[i].name); free(ix->e); ix->e = NULL; ix->n = ix->cap = 0; }

static int rd(int fd, void *buf, int64_t len, int64_t off) { /* read exactly len bytes at off */
  char *p = buf;
  while (len > 0) { ssize_t r = pread(fd, p, len > (1 << 30) ? (1 << 30) : (size_t)len, off); if (r <= 0) return -1; p += r; off += r; len -= r; }
  return 0;
}

static int64_t num(const unsigned char *f, int len) { /* octal, or GNU base-256 */
  int64_t v = 0;
  if (f[0] & 0x80) { for (int i = 1; i < len; i++) v = (v << 8) | f[i]; return v; }
  int i = 0;
  while (i < len && (f[i] == ' ' || f[i] == 0)) i++;
  for (; i < len && f[i] >= '0' && f[i] <= '7'; i++) v = v * 8 + (f[i] - '0');
  return v;
}

static int cksum_ok(const unsigned char *h) {
  int64_t want = num(h + 148, 8), u = 0, s = 0;
  for (int i = 0; i < 512; i++) { int c = (i >= 148 && i < 156) ? ' ' : h[i]; u += c; s += (i >= 148 && i < 156) ? ' ' : (signed char)h[i]; }
  return want == u || want == s;
}

static char *fieldstr(const unsigned char *f, int len) { char *s = malloc(len + 1); memcpy(s, f, len); s[len] = 0; return s; }

/* Reads the index of the tar on fd. Returns 0, or -1 if it is not a (readable) tar. */
static int read_index(int fd, Index *ix) {
  unsigned char h[512];
  int64_t pos = 0;
  char *longname = NULL;
  struct stat st;
  memset(ix, 0, sizeof *ix);
  if (fstat(fd, &st)) return -1;
  for (;;) {
    if (rd(fd, h, 512, pos) < 0) { if (pos) break; goto bad; } /* EOF without end blocks: accepted */
    int zero = 1;
    for (int i = 0; i < 512 && zero; i++) zero = !h[i];
    if (zero) break; /* end of archive (only zero blocks: an empty archive) */
    if (!cksum_ok(h)) goto bad;
    int64_t size = num(h + 124, 12), data = pos + 512;
    char type = h[156];
    if (size < 0 || data + size > st.st_size) goto bad;
    if (type == 'L' || type == 'x') { /* GNU long name / pax header: take the path from it */
      char *buf = malloc(size + 1);
      if (!buf || rd(fd, buf, size, data) < 0) { free(buf); goto bad; }
      buf[size] = 0;
      free(longname); longname = NULL;
      if (type == 'L') longname = buf;
      else {
        for (char *p = buf; p < buf + size;) { /* records: "<len> key=value\n" */
          long rl = strtol(p, NULL, 10);
          char *kv = strchr(p, ' ');
          if (rl <= 0 || !kv || p + rl > buf + size) break;
          if (!strncmp(kv + 1, "path=", 5)) { int vl = (int)(p + rl - (kv + 6) - 1); longname = malloc(vl + 1); memcpy(longname, kv + 6, vl); longname[vl] = 0; }
          p += rl;
        }
        free(buf);
      }
    } else if (type == '0' || type == 0 || type == '7') {
      char *name;
      if (longname) { name = longname; longname = NULL; }
      else {
        char *nm = fieldstr(h, 100);
        if (!memcmp(h + 257, "ustar", 6) && h[345]) { /* POSIX ustar: prefix/name */
          char *pf = fieldstr(h + 345, 155);
          name = malloc(strlen(pf) + strlen(nm) + 2);
          sprintf(name, "%s/%s", pf, nm);
          free(pf); free(nm);
        } else name = nm;
      }
      char *s = name;
      while (s[0] == '.' && s[1] == '/') s += 2;
      while (s[0] == '/') s++;
      memmove(name, s, strlen(s) + 1);
      if (ix->n == ix->cap) { ix->cap = ix->cap ? ix->cap * 2 : 64; ix->e = realloc(ix->e, ix->cap * sizeof(Entry)); }
      ix->e[ix->n++] = (Entry){ name, size, data, (unsigned)num(h + 100, 8) & 07777, num(h + 136, 12) };
    } else { free(longname); longname = NULL; } /* directories, links, 'g', 'K', ...: skipped */
    pos = data + (size + 511) / 512 * 512;
  }
  free(longname);
  return 0;
bad:
  free(longname);
  ix_free(ix);
  return -1;
}

static Pkg *find(void *h) { for (Pkg *p = pkgs; p; p = p->next) if (p->id == (intptr_t)h) return p; return NULL; }

static Pkg *entry_of(void *h, int idx) { Pkg *p = find(h); return p && !p->patch && idx >= 0 && idx < p->ix.n ? p : NULL; }

static void *open_any(const char *path, int patch) {
  if (!path) return NULL;
  int fd = open(path, O_RDONLY | O_CLOEXEC);
  if (fd < 0) return NULL;
  Pkg *p = calloc(1, sizeof *p);
  struct stat st;
  if (fstat(fd, &st) || !S_ISREG(st.st_mode) || read_index(fd, &p->ix) < 0) { close(fd); free(p); return NULL; }
  if (patch) { close(fd); fd = -1; ix_free(&p->ix); } /* the patch handle rereads the package per patch */
  p->fd = fd; p->patch = patch; p->path = strdup(path); p->id = next_id++;
  p->next = pkgs; pkgs = p;
  return (void *)p->id;
}

static void close_any(void *h, int patch) {
  for (Pkg **pp = &pkgs; *pp; pp = &(*pp)->next) {
    Pkg *p = *pp;
    if (p->id != (intptr_t)h || p->patch != patch) continue;
    *pp = p->next;
    if (p->fd >= 0) close(p->fd);
    ix_free(&p->ix); free(p->info); free(p->path); free(p);
    return;
  }
}

#define LOCKED(T, body) { T r_; pthread_mutex_lock(&lk); body; pthread_mutex_unlock(&lk); return r_; }

/* 0 */
static void initPkgSystem(const char *dataPath) { pthread_mutex_lock(&lk); free(data_path); data_path = strdup(dataPath ? dataPath : ""); pthread_mutex_unlock(&lk); }
/* 1 */
static void *openPkg(const char *path, int *offset) { if (offset) *offset = 0; LOCKED(void *, r_ = open_any(path, 0)) }
/* 2 */
static void *openPkgInAssets(const char *name, int *offset) {
  if (offset) *offset = 0;
  if (!name) return NULL;
  pthread_mutex_lock(&lk);
  const char *dp = data_path ? data_path : ".";
  char *path = malloc(strlen(dp) + strlen(name) + 32);
  sprintf(path, "%s/StreamingAssets/%s", dp, name);
  void *r = open_any(path, 0);
  pthread_mutex_unlock(&lk);
  free(path);
  return r;
}
/* 3 */
static void closePkg(void *h) { pthread_mutex_lock(&lk); close_any(h, 0); pthread_mutex_unlock(&lk); }

/* 4: "index\tname\n" per entry whose name starts with path; returns the count */
static int listPkgFile(void *h, const char *path, void **out) {
  if (out) *out = NULL;
  pthread_mutex_lock(&lk);
  Pkg *p = find(h);
  int n = -1;
  if (p && !p->patch) {
    const char *pre = path ? path : "";
    while (pre[0] == '.' && pre[1] == '/') pre += 2;
    size_t pl = strlen(pre), len = 1;
    for (int i = 0; i < p->ix.n; i++) if (!strncmp(p->ix.e[i].name, pre, pl)) len += strlen(p->ix.e[i].name) + 13;
    char *buf = malloc(len), *w = buf;
    n = 0; *w = 0;
    for (int i = 0; i < p->ix.n; i++) if (!strncmp(p->ix.e[i].name, pre, pl)) { w += sprintf(w, "%d\t%s\n", i, p->ix.e[i].name); n++; }
    if (out) *out = buf; else free(buf);
  }
  pthread_mutex_unlock(&lk);
  return n;
}

/* 5: "name\tsize\n" per entry in index order, owned by the package */
static void *getAllFileInfo(void *h) {
  pthread_mutex_lock(&lk);
  Pkg *p = find(h);
  char *r = NULL;
  if (p && !p->patch) {
    if (!p->info) {
      size_t len = 1;
      for (int i = 0; i < p->ix.n; i++) len += strlen(p->ix.e[i].name) + 24;
      char *w = p->info = malloc(len);
      *w = 0;
      for (int i = 0; i < p->ix.n; i++) w += sprintf(w, "%s\t%lld\n", p->ix.e[i].name, (long long)p->ix.e[i].size);
    }
    r = p->info;
  }
  pthread_mutex_unlock(&lk);
  return r;
}

/* 6 */
static int getFileContent(void *h, int idx, void **out) {
  if (out) *out = NULL;
  pthread_mutex_lock(&lk);
  Pkg *p = entry_of(h, idx);
  int r = -1;
  if (p && out && p->ix.e[idx].size <= INT_MAX) {
    Entry *e = &p->ix.e[idx];
    char *buf = malloc(e->size ? e->size : 1);
    if (buf && rd(p->fd, buf, e->size, e->off) == 0) { *out = buf; r = (int)e->size; } else free(buf);
  }
  pthread_mutex_unlock(&lk);
  return r;
}
/* 7 */
static int getFileSize(void *h, int idx) { LOCKED(int, Pkg *p = entry_of(h, idx); r_ = p && p->ix.e[idx].size <= INT_MAX ? (int)p->ix.e[idx].size : -1) }
/* 8 */
static int readBuffer(void *h, int idx, int offset, void *buf, int bufSize) {
  LOCKED(int, Pkg *p = entry_of(h, idx); r_ = -1;
    if (p && buf && bufSize >= 0 && offset >= 0 && offset <= p->ix.e[idx].size) {
      int64_t n = p->ix.e[idx].size - offset; if (n > bufSize) n = bufSize;
      r_ = rd(p->fd, buf, n, p->ix.e[idx].off + offset) ? -1 : (int)n; })
}
/* 9 */
static int getFileIntoBuffer(void *h, int idx, uint8_t *buf, int bufSize) {
  LOCKED(int, Pkg *p = entry_of(h, idx); r_ = -1;
    if (p && (buf || !p->ix.e[idx].size) && p->ix.e[idx].size <= bufSize)
      r_ = rd(p->fd, buf, p->ix.e[idx].size, p->ix.e[idx].off) ? -1 : (int)p->ix.e[idx].size)
}
/* 10 */
static int getRawFileInfo(void *h, int idx) { LOCKED(int, Pkg *p = entry_of(h, idx); r_ = p && p->ix.e[idx].off <= INT_MAX ? (int)p->ix.e[idx].off : -1) }
/* 11 */
static void destroyBuffer(void *ptr) { free(ptr); }
/* 12 */
static void releaseAllPkg(void) { pthread_mutex_lock(&lk); while (pkgs) close_any((void *)pkgs->id, pkgs->patch); pthread_mutex_unlock(&lk); }
/* 13 */
static int countOfFileOpened(void) { LOCKED(int, r_ = 0; for (Pkg *p = pkgs; p; p = p->next) r_++) }
/* 100 */
static void *openPackage(const char *path) { LOCKED(void *, r_ = open_any(path, 1)) }

/* --- writing --- */
static void oct(char *f, int len, int64_t v) { f[len - 1] = 0; for (int i = len - 2; i >= 0; i--, v >>= 3) f[i] = '0' + (v & 7); }

static int put_header(FILE *o, const char *name, int64_t size, unsigned mode, int64_t mtime, char type) {
  char h[512];
  memset(h, 0, 512);
  size_t nl = strlen(name);
  if (nl <= 100) memcpy(h, name, nl);
  else { /* split at a '/' into prefix (<=155) and name (<=100), else a GNU long-name entry first */
    const char *cut = NULL;
    for (const char *s = name; (s = strchr(s, '/')); s++) if (s - name <= 155 && nl - (s - name) - 1 <= 100 && s > name) cut = s;
    if (cut && cut[1]) { memcpy(h + 345, name, cut - name); memcpy(h, cut + 1, nl - (cut - name) - 1); }
    else {
      if (put_header(o, "././@LongLink", nl + 1, 0644, 0, 'L')) return -1;
      char pad[512] = {0};
      if (fwrite(name, 1, nl + 1, o) != nl + 1 || fwrite(pad, 1, (512 - (nl + 1) % 512) % 512, o) != (512 - (nl + 1) % 512) % 512) return -1;
      memcpy(h, name, 100);
    }
  }
  oct(h + 100, 8, mode ? mode : 0644); oct(h + 108, 8, 0); oct(h + 116, 8, 0);
  oct(h + 124, 12, size); oct(h + 136, 12, mtime < 0 ? 0 : mtime);
  h[156] = type; memcpy(h + 257, "ustar", 6); memcpy(h + 263, "00", 2);
  memset(h + 148, ' ', 8);
  unsigned sum = 0;
  for (int i = 0; i < 512; i++) sum += (unsigned char)h[i];
  snprintf(h + 148, 8, "%06o", sum); /* six digits, NUL, space */
  h[155] = ' ';
  return fwrite(h, 1, 512, o) == 512 ? 0 : -1;
}

static int put_entry(FILE *o, int fd, const Entry *e) {
  static char buf[65536];
  if (put_header(o, e->name, e->size, e->mode, e->mtime, '0')) return -1;
  for (int64_t done = 0; done < e->size;) {
    int64_t n = e->size - done; if (n > (int64_t)sizeof buf) n = sizeof buf;
    if (rd(fd, buf, n, e->off + done) || fwrite(buf, 1, n, o) != (size_t)n) return -1;
    done += n;
  }
  memset(buf, 0, 512);
  size_t pad = (512 - e->size % 512) % 512;
  return fwrite(buf, 1, pad, o) == pad ? 0 : -1;
}

static Index *sort_ix;
static int by_name(const void *a, const void *b) {
  int x = *(const int *)a, y = *(const int *)b, c = strcmp(sort_ix->e[x].name, sort_ix->e[y].name);
  return c ? c : x - y;
}
static int last_named(const Index *q, const int *ord, const char *name) { /* last patch entry with this name, or -1 */
  int lo = 0, hi = q->n, r = -1;
  while (lo < hi) { int m = (lo + hi) / 2, c = strcmp(q->e[ord[m]].name, name); if (c <= 0) { if (!c) r = ord[m]; lo = m + 1; } else hi = m; }
  return r;
}

/* 101: entries of the patch replace same-named entries of the package, or are added at the end */
static int applyPatch(void *h, const char *patchPath) {
  pthread_mutex_lock(&lk);
  Pkg *p = find(h);
  int ok = 0, pfd = -1, qfd = -1, tfd = -1, made = 0;
  char zero[1024] = {0};
  Index P = {0}, Q = {0};
  int *ord = NULL; char *used = NULL, *tmp = NULL;
  FILE *o = NULL;
  struct stat st;
  if (!p || !p->patch || !patchPath) goto out;
  if ((qfd = open(patchPath, O_RDONLY | O_CLOEXEC)) < 0 || fstat(qfd, &st) || !S_ISREG(st.st_mode) || read_index(qfd, &Q)) goto out;
  if ((pfd = open(p->path, O_RDONLY | O_CLOEXEC)) < 0 || fstat(pfd, &st) || read_index(pfd, &P)) goto out;
  ord = malloc((Q.n + 1) * sizeof(int)); used = calloc(Q.n + 1, 1);
  for (int i = 0; i < Q.n; i++) ord[i] = i;
  sort_ix = &Q; qsort(ord, Q.n, sizeof(int), by_name);
  tmp = malloc(strlen(p->path) + 16);
  sprintf(tmp, "%s.tmpXXXXXX", p->path);
  if ((tfd = mkstemp(tmp)) < 0) goto out;
  made = 1;
  fchmod(tfd, st.st_mode & 07777);
  if (!(o = fdopen(tfd, "wb"))) goto out;
  tfd = -1; /* now owned by o */
  for (int i = 0; i < P.n; i++) {
    int j = last_named(&Q, ord, P.e[i].name);
    if (j < 0) { if (put_entry(o, pfd, &P.e[i])) goto out; }
    else if (!used[j]) { used[j] = 1; if (put_entry(o, qfd, &Q.e[j])) goto out; } /* later duplicates are dropped */
  }
  for (int j = 0; j < Q.n; j++)
    if (!used[j] && last_named(&Q, ord, Q.e[j].name) == j) { used[j] = 1; if (put_entry(o, qfd, &Q.e[j])) goto out; }
  if (fwrite(zero, 1, 1024, o) != 1024 || fflush(o) || fsync(fileno(o))) goto out;
  ok = fclose(o) == 0; o = NULL;
  if (ok && rename(tmp, p->path)) ok = 0;
out:
  if (o) fclose(o);
  if (tfd >= 0) close(tfd);
  if (!ok && made) unlink(tmp);
  if (pfd >= 0) close(pfd);
  if (qfd >= 0) close(qfd);
  ix_free(&P); ix_free(&Q); free(ord); free(used); free(tmp);
  pthread_mutex_unlock(&lk);
  return ok;
}
/* 102 */
static void closePackage(void *h) { pthread_mutex_lock(&lk); close_any(h, 1); pthread_mutex_unlock(&lk); }

__attribute__((visibility("default"))) void *getPkgFunction(int idx) {
  switch (idx) {
  case 0: return (void *)initPkgSystem;     case 1: return (void *)openPkg;
  case 2: return (void *)openPkgInAssets;   case 3: return (void *)closePkg;
  case 4: return (void *)listPkgFile;       case 5: return (void *)getAllFileInfo;
  case 6: return (void *)getFileContent;    case 7: return (void *)getFileSize;
  case 8: return (void *)readBuffer;        case 9: return (void *)getFileIntoBuffer;
  case 10: return (void *)getRawFileInfo;   case 11: return (void *)destroyBuffer;
  case 12: return (void *)releaseAllPkg;    case 13: return (void *)countOfFileOpened;
  case 100: return (void *)openPackage;     case 101: return (void *)applyPatch;
  case 102: return (void *)closePackage;
  default: return NULL;
  }
}
