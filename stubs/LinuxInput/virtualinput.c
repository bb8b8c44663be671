/* Stand-in for the Linux kernel's evdev joystick devices and for libudev: serves virtual
   /dev/input/event nodes and their udev records to the backend's libc and libudev imports;
   every libc call on anything else goes to the real libc. */
#define ioctl sys_ioctl_unused
#define select sys_select_unused
#include <linux/input.h>
#undef ioctl
#undef select
#include <errno.h>
#include <string.h>
#include <stdlib.h>
#include <stdio.h>
#include <pthread.h>
#include <dlfcn.h>

#define O_NONBLOCK_ 0x800
#define O_CLOEXEC_ 0x80000
#define F_GETFL_ 3
#define F_SETFL_ 4
#define NFF 16 /* force-feedback effect slots, as EVIOCGEFFECTS reports */
#define NOSIZE(r) ((r) & ~(unsigned long)IOCSIZE_MASK)

int pipe2(int *fds, int flags);

typedef struct Ent { struct Ent *next; char *name, *value; } Ent; /* udev_list_entry */

typedef struct {
    int present, joyprop, jsnode, unopenable, rumble, hasabs;
    char name[128], *usb[3], *bt; /* usb manufacturer, product, serial; bluetooth address */
    struct input_id id;
    unsigned char ev[8], key[96], rel[8], abs[8], ff[16], keys[96];
    struct input_absinfo ai[ABS_CNT];
    int uploads, plays, playing, fftype, ffid, strong, weak, ffused;
} Dev;

typedef struct { int dev, flags, n, head, cap; struct input_event *q; } VFd;

/* kind: 0 event node, 1 input device, 2 bluetooth link, 3 usb device */
typedef struct Rec {
    int refs, dev, kind, pdone;
    const char *subsys, *devtype, *action, *sysname;
    char syspath[96], devnode[40];
    Ent *attrs, *props;
    struct Rec *parent;
} Rec;

typedef struct Mon { struct Mon *next; int rfd, wfd, n, head, cap; Rec **q; } Mon;
typedef struct { int refs; } Udev;
typedef struct { Ent *subs, *names, *list; } Enum;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Dev **devs;
static int ndev, devcap;
static VFd **fds;
static int nfds;
static Mon *mons;

static int (*r_open)(const char *, int, ...);
static int (*r_close)(int);
static int (*r_ioctl)(int, unsigned long, ...);
static ssize_t (*r_read)(int, void *, size_t);
static ssize_t (*r_write)(int, const void *, size_t);
static int (*r_fcntl)(int, int, ...);
static int (*r_select)(int, void *, void *, void *, void *);

__attribute__((constructor)) static void init(void)
{
    void *h = dlopen("libc.so.6", RTLD_NOW);
    r_open = dlsym(h, "open");
    r_close = dlsym(h, "close");
    r_ioctl = dlsym(h, "ioctl");
    r_read = dlsym(h, "read");
    r_write = dlsym(h, "write");
    r_fcntl = dlsym(h, "fcntl");
    r_select = dlsym(h, "select");
}

#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)

static void *grow(void *p, int n, int *cap, size_t size)
{
    if (n < *cap) return p;
    *cap = *cap ? *cap * 2 : 16;
    return realloc(p, (size_t)*cap * size);
}

static void setbit(unsigned char *b, int bit, int on)
{
    if (on) b[bit / 8] |= 1 << bit % 8;
    else b[bit / 8] &= ~(1 << bit % 8);
}

static Ent *addent(Ent **l, const char *name, const char *value)
{
    Ent *e = calloc(1, sizeof *e);
    while (*l) l = &(*l)->next;
    *l = e;
    e->name = strdup(name);
    e->value = value ? strdup(value) : NULL;
    return e;
}

static void freeents(Ent *e)
{
    while (e) {
        Ent *next = e->next;
        free(e->name);
        free(e->value);
        free(e);
        e = next;
    }
}

static Ent *findent(Ent *e, const char *name)
{
    for (; e; e = e->next)
        if (!strcmp(e->name, name)) return e;
    return NULL;
}

static Dev *dev(int i) { return i >= 0 && i < ndev ? devs[i] : NULL; }
static VFd *vfd(int fd) { return fd >= 0 && fd < nfds ? fds[fd] : NULL; }

/* ---- udev records ---- */

static int haskind(Dev *d, int k) { return k < 2 || (k == 2 ? d->bt != NULL : d->usb[0] || d->usb[1] || d->usb[2]); }

static void syspath(int i, int k, char *out)
{
    int n = 100 + i;
    if (k == 0) sprintf(out, "/sys/devices/virtual/input/input%d/event%d", n, n);
    else if (k == 1) sprintf(out, "/sys/devices/virtual/input/input%d", n);
    else if (k == 2) sprintf(out, "/sys/devices/virtual/bluetooth/hci%d/hci%d:1", n, n);
    else sprintf(out, "/sys/devices/virtual/usb/%d-1", n);
}

/* kernel style: the bitmap's longs in hex, highest first, leading zero longs skipped */
static void bitstr(char *out, const unsigned char *b, int bytes)
{
    unsigned long w[12];
    int i;
    memcpy(w, b, bytes);
    for (i = bytes / 8 - 1; i > 0 && !w[i]; i--) ;
    for (; i >= 0; i--) out += sprintf(out, "%lx%s", w[i], i ? " " : "");
}

static Rec *mkrec(int i, int k)
{
    static const char *usbattr[3] = { "manufacturer", "product", "serial" };
    static const unsigned char zero[8];
    Dev *d = devs[i];
    Rec *r = calloc(1, sizeof *r);
    char buf[1024];
    int j;
    r->refs = 1;
    r->dev = i;
    r->kind = k;
    syspath(i, k, r->syspath);
    r->sysname = strrchr(r->syspath, '/') + 1;
    r->subsys = k < 2 ? "input" : k == 2 ? "bluetooth" : "usb";
    r->devtype = k == 2 ? "link" : k == 3 ? "usb_device" : NULL;
    if (k == 0) sprintf(r->devnode, "/dev/input/%s", r->sysname);
    if (k == 1) {
        addent(&r->attrs, "name", d->name);
        sprintf(buf, "%04x", d->id.vendor);
        addent(&r->attrs, "id/vendor", buf);
        sprintf(buf, "%04x", d->id.product);
        addent(&r->attrs, "id/product", buf);
        sprintf(buf, "%04x", d->id.version);
        addent(&r->attrs, "id/version", buf);
        sprintf(buf, "%04x", d->id.bustype);
        addent(&r->attrs, "id/bustype", buf);
        bitstr(buf, d->ev, 8);
        addent(&r->attrs, "capabilities/ev", buf);
        bitstr(buf, d->key, 96);
        addent(&r->attrs, "capabilities/key", buf);
        bitstr(buf, d->abs, 8);
        addent(&r->attrs, "capabilities/abs", buf);
        bitstr(buf, d->rel, 8);
        addent(&r->attrs, "capabilities/rel", buf);
        bitstr(buf, d->ff, 16);
        addent(&r->attrs, "capabilities/ff", buf);
        bitstr(buf, zero, 8);
        addent(&r->attrs, "capabilities/led", buf);
        addent(&r->attrs, "capabilities/msc", buf);
        addent(&r->attrs, "capabilities/snd", buf);
        addent(&r->attrs, "capabilities/sw", buf);
        if (d->jsnode) addent(&r->attrs, "js0/dev", "13:0");
    }
    if (k == 2) addent(&r->attrs, "address", d->bt);
    for (j = 0; k == 3 && j < 3; j++)
        if (d->usb[j]) addent(&r->attrs, usbattr[j], d->usb[j]);
    addent(&r->props, "DEVPATH", r->syspath + 4);
    addent(&r->props, "SUBSYSTEM", r->subsys);
    if (k == 0) addent(&r->props, "DEVNAME", r->devnode);
    if (k < 2) addent(&r->props, "ID_INPUT", "1");
    if (k < 2 && d->joyprop) addent(&r->props, "ID_INPUT_JOYSTICK", "1");
    return r;
}

static void freerec(Rec *r)
{
    if (!r) return;
    freerec(r->parent);
    freeents(r->attrs);
    freeents(r->props);
    free(r);
}

static void raise_event(int i, const char *action)
{
    Mon *m;
    for (m = mons; m; m = m->next) {
        Rec *r = mkrec(i, 0);
        r->action = action;
        m->q = grow(m->q, m->n, &m->cap, sizeof *m->q);
        m->q[m->n++] = r;
        r_write(m->wfd, "x", 1);
    }
}

static void queue(int i, int type, int code, int value)
{
    struct input_event ev;
    struct timeval tv;
    int fd;
    gettimeofday(&tv, NULL);
    memset(&ev, 0, sizeof ev);
    ev.input_event_sec = tv.tv_sec;
    ev.input_event_usec = tv.tv_usec;
    ev.type = type;
    ev.code = code;
    ev.value = value;
    for (fd = 0; fd < nfds; fd++) {
        VFd *f = fds[fd];
        if (!f || f->dev != i) continue;
        f->q = grow(f->q, f->n, &f->cap, sizeof ev);
        f->q[f->n++] = ev;
    }
}

/* ---- libudev ---- */

Udev *udev_new(void)
{
    Udev *u = calloc(1, sizeof *u);
    u->refs = 1;
    return u;
}

Udev *udev_ref(Udev *u)
{
    LOCK;
    if (u) u->refs++;
    UNLOCK;
    return u;
}

Udev *udev_unref(Udev *u)
{
    int last;
    if (!u) return NULL;
    LOCK;
    last = --u->refs == 0;
    UNLOCK;
    if (last) free(u);
    return NULL;
}

Enum *udev_enumerate_new(Udev *u) { return u ? calloc(1, sizeof(Enum)) : NULL; }

int udev_enumerate_add_match_subsystem(Enum *e, const char *s)
{
    if (!e || !s) return -EINVAL;
    addent(&e->subs, s, NULL);
    return 0;
}

int udev_enumerate_add_match_sysname(Enum *e, const char *s)
{
    if (!e || !s) return -EINVAL;
    addent(&e->names, s, NULL);
    return 0;
}

static int globmatch(const char *pat, const char *s)
{
    size_t n = strlen(pat);
    return n && pat[n - 1] == '*' ? !strncmp(pat, s, n - 1) : !strcmp(pat, s);
}

int udev_enumerate_scan_devices(Enum *e)
{
    int i;
    if (!e) return -EINVAL;
    freeents(e->list);
    e->list = NULL;
    if (e->subs && !findent(e->subs, "input")) return 0;
    LOCK;
    for (i = 0; i < ndev; i++) {
        char path[96], name[32];
        Ent *p;
        int ok = !e->names;
        if (!devs[i]->present) continue;
        sprintf(name, "event%d", 100 + i);
        for (p = e->names; p; p = p->next) ok |= globmatch(p->name, name);
        syspath(i, 0, path);
        if (ok) addent(&e->list, path, NULL);
    }
    UNLOCK;
    return 0;
}

Ent *udev_enumerate_get_list_entry(Enum *e) { return e ? e->list : NULL; }

Enum *udev_enumerate_unref(Enum *e)
{
    if (e) {
        freeents(e->subs);
        freeents(e->names);
        freeents(e->list);
        free(e);
    }
    return NULL;
}

Ent *udev_list_entry_get_next(Ent *e) { return e ? e->next : NULL; }
const char *udev_list_entry_get_name(Ent *e) { return e ? e->name : NULL; }
const char *udev_list_entry_get_value(Ent *e) { return e ? e->value : NULL; }

Rec *udev_device_new_from_syspath(Udev *u, const char *path)
{
    Rec *r = NULL;
    int i, k;
    char buf[96];
    if (!u || !path) return NULL;
    LOCK;
    for (i = 0; i < ndev && !r; i++)
        for (k = 0; k < 4 && !r && devs[i]->present; k++) {
            syspath(i, k, buf);
            if (haskind(devs[i], k) && !strcmp(buf, path)) r = mkrec(i, k);
        }
    UNLOCK;
    if (!r) errno = ENODEV;
    return r;
}

Rec *udev_device_ref(Rec *r)
{
    LOCK;
    if (r) r->refs++;
    UNLOCK;
    return r;
}

Rec *udev_device_unref(Rec *r)
{
    int last;
    if (!r) return NULL;
    LOCK;
    last = --r->refs == 0;
    UNLOCK;
    if (last) freerec(r);
    return NULL;
}

Rec *udev_device_get_parent(Rec *r)
{
    Rec *p;
    if (!r) return NULL;
    LOCK;
    if (!r->pdone) {
        Dev *d = devs[r->dev];
        int k = r->kind == 0 ? 1 : r->kind < 2 && d->bt ? 2 : r->kind < 3 && haskind(d, 3) ? 3 : -1;
        r->parent = k < 0 ? NULL : mkrec(r->dev, k);
        r->pdone = 1;
    }
    p = r->parent;
    UNLOCK;
    return p;
}

Rec *udev_device_get_parent_with_subsystem_devtype(Rec *r, const char *subsys, const char *devtype)
{
    if (!r || !subsys) return NULL;
    for (r = udev_device_get_parent(r); r; r = udev_device_get_parent(r))
        if (!strcmp(r->subsys, subsys) && (!devtype || (r->devtype && !strcmp(r->devtype, devtype))))
            return r;
    errno = ENOENT;
    return NULL;
}

const char *udev_device_get_sysname(Rec *r) { return r ? r->sysname : NULL; }
const char *udev_device_get_syspath(Rec *r) { return r ? r->syspath : NULL; }
const char *udev_device_get_devpath(Rec *r) { return r ? r->syspath + 4 : NULL; }
const char *udev_device_get_devnode(Rec *r) { return r && r->devnode[0] ? r->devnode : NULL; }
const char *udev_device_get_subsystem(Rec *r) { return r ? r->subsys : NULL; }
const char *udev_device_get_devtype(Rec *r) { return r ? r->devtype : NULL; }
const char *udev_device_get_action(Rec *r) { return r ? r->action : NULL; }
int udev_device_get_is_initialized(Rec *r) { return r ? 1 : -EINVAL; }
Ent *udev_device_get_properties_list_entry(Rec *r) { return r ? r->props : NULL; }

const char *udev_device_get_sysnum(Rec *r)
{
    const char *p;
    if (!r) return NULL;
    for (p = r->sysname + strlen(r->sysname); p > r->sysname && p[-1] >= '0' && p[-1] <= '9'; p--) ;
    return *p ? p : NULL;
}

const char *udev_device_get_sysattr_value(Rec *r, const char *name)
{
    Ent *e = r && name ? findent(r->attrs, name) : NULL;
    return e ? e->value : NULL;
}

const char *udev_device_get_property_value(Rec *r, const char *name)
{
    Ent *e = r && name ? findent(r->props, name) : NULL;
    return e ? e->value : NULL;
}

Mon *udev_monitor_new_from_netlink(Udev *u, const char *name)
{
    int p[2];
    Mon *m;
    if (!u || pipe2(p, O_NONBLOCK_ | O_CLOEXEC_) < 0) return NULL;
    m = calloc(1, sizeof *m);
    m->rfd = p[0];
    m->wfd = p[1];
    LOCK;
    m->next = mons;
    mons = m;
    UNLOCK;
    return m;
}

int udev_monitor_filter_add_match_subsystem_devtype(Mon *m, const char *subsys, const char *devtype) { return m ? 0 : -EINVAL; }
int udev_monitor_enable_receiving(Mon *m) { return m ? 0 : -EINVAL; }
int udev_monitor_get_fd(Mon *m) { return m ? m->rfd : -EINVAL; }

Rec *udev_monitor_receive_device(Mon *m)
{
    Rec *r = NULL;
    char c;
    if (!m) return NULL;
    LOCK;
    if (m->head < m->n) {
        r_read(m->rfd, &c, 1);
        r = m->q[m->head++];
        if (m->head == m->n) m->head = m->n = 0;
    }
    UNLOCK;
    if (!r) errno = EAGAIN;
    return r;
}

Mon *udev_monitor_unref(Mon *m)
{
    Mon **p;
    if (!m) return NULL;
    LOCK;
    for (p = &mons; *p; p = &(*p)->next)
        if (*p == m) { *p = m->next; break; }
    UNLOCK;
    while (m->head < m->n) freerec(m->q[m->head++]);
    free(m->q);
    r_close(m->rfd);
    r_close(m->wfd);
    free(m);
    return NULL;
}

/* ---- libc ---- */

int open(const char *path, int flags, int mode)
{
    int i, fd, err;
    char buf[40];
    if (!path || strncmp(path, "/dev/input/event", 16)) return r_open(path, flags, mode);
    i = (int)strtol(path + 16, NULL, 10) - 100;
    sprintf(buf, "/dev/input/event%d", i + 100);
    LOCK;
    if (!dev(i) || strcmp(buf, path)) {
        UNLOCK;
        return r_open(path, flags, mode);
    }
    err = !devs[i]->present ? ENOENT : devs[i]->unopenable ? EACCES : (flags & 3) == 3 ? EINVAL : 0;
    fd = err ? -1 : r_open("/dev/null", 2 | (flags & O_CLOEXEC_));
    if (!err && fd < 0) err = errno;
    if (!err) {
        if (fd >= nfds) {
            fds = realloc(fds, (fd + 64) * sizeof *fds);
            memset(fds + nfds, 0, (fd + 64 - nfds) * sizeof *fds);
            nfds = fd + 64;
        }
        fds[fd] = calloc(1, sizeof(VFd));
        fds[fd]->dev = i;
        fds[fd]->flags = flags & (3 | O_NONBLOCK_);
    }
    UNLOCK;
    if (err) errno = err;
    return err ? -1 : fd;
}

int close(int fd)
{
    VFd *f;
    LOCK;
    f = vfd(fd);
    if (f) {
        fds[fd] = NULL;
        free(f->q);
        free(f);
    }
    UNLOCK;
    return r_close(fd);
}

int fcntl(int fd, int cmd, long arg)
{
    VFd *f;
    int ret = 0;
    LOCK;
    f = vfd(fd);
    if (f && cmd == F_GETFL_) ret = f->flags;
    else if (f && cmd == F_SETFL_) f->flags = (f->flags & 3) | (arg & O_NONBLOCK_);
    UNLOCK;
    if (f && (cmd == F_GETFL_ || cmd == F_SETFL_)) return ret;
    return r_fcntl(fd, cmd, arg);
}

ssize_t read(int fd, void *buf, size_t count)
{
    VFd *f;
    ssize_t got = 0;
    int err = 0;
    LOCK;
    f = vfd(fd);
    if (!f) {
        UNLOCK;
        return r_read(fd, buf, count);
    }
    if (!devs[f->dev]->present) err = ENODEV;
    else if (count < sizeof(struct input_event)) err = EINVAL;
    else if (f->head == f->n) err = EAGAIN;
    while (!err && f->head < f->n && count - got >= sizeof(struct input_event)) {
        memcpy((char *)buf + got, &f->q[f->head++], sizeof(struct input_event));
        got += sizeof(struct input_event);
    }
    if (f->head == f->n) f->head = f->n = 0;
    UNLOCK;
    if (err) errno = err;
    return err ? -1 : got;
}

ssize_t write(int fd, const void *buf, size_t count)
{
    VFd *f;
    Dev *d;
    ssize_t done = 0;
    int err = 0;
    LOCK;
    f = vfd(fd);
    if (!f) {
        UNLOCK;
        return r_write(fd, buf, count);
    }
    d = devs[f->dev];
    if (!d->present) err = ENODEV;
    else if (count < sizeof(struct input_event)) err = EINVAL;
    for (; !err && count - done >= sizeof(struct input_event); done += sizeof(struct input_event)) {
        struct input_event ev;
        memcpy(&ev, (const char *)buf + done, sizeof ev);
        if (ev.type != EV_FF || !d->rumble || ev.code >= NFF || !(d->ffused >> ev.code & 1)) continue;
        if (ev.value > 0) d->plays++;
        d->playing = ev.value > 0;
    }
    UNLOCK;
    if (err) errno = err;
    return err ? -1 : done;
}

static int sff(Dev *d, struct ff_effect *e)
{
    int id = e->id;
    if (!d->rumble) return ENOSYS;
    if (e->type != FF_RUMBLE) return EINVAL;
    if (id == -1)
        for (id = 0; id < NFF && d->ffused >> id & 1; id++) ;
    else if (id < 0 || id >= NFF || !(d->ffused >> id & 1)) return EINVAL;
    if (id == NFF) return ENOSPC;
    d->ffused |= 1 << id;
    e->id = id;
    d->uploads++;
    d->fftype = e->type;
    d->ffid = id;
    d->strong = e->u.rumble.strong_magnitude;
    d->weak = e->u.rumble.weak_magnitude;
    return 0;
}

int ioctl(int fd, unsigned long req, void *arg)
{
    VFd *f;
    Dev *d;
    int err = 0, ret = 0, size = _IOC_SIZE(req), id = (int)(long)arg;
    const unsigned char *bits = NULL;
    LOCK;
    f = vfd(fd);
    if (!f) {
        UNLOCK;
        return r_ioctl(fd, req, arg);
    }
    d = devs[f->dev];
    if (!d->present) err = ENODEV;
    else if ((req & ~((unsigned long)IOCSIZE_MASK | 0x1f)) == EVIOCGBIT(0, 0)) {
        int t = _IOC_NR(req) & 0x1f, n = 8;
        static const unsigned char zero[8];
        if (t == 0) bits = d->ev;
        else if (t == EV_KEY) bits = d->key, n = 96;
        else if (t == EV_REL) bits = d->rel;
        else if (t == EV_ABS) bits = d->abs;
        else if (t == EV_FF) bits = d->ff, n = 16;
        else if (t == EV_MSC || t == EV_SW || t == EV_LED || t == EV_SND) bits = zero;
        else err = EINVAL;
        ret = size < n ? size : n;
    } else if (NOSIZE(req) == NOSIZE(EVIOCGKEY(0))) {
        bits = d->keys;
        ret = size < 96 ? size : 96;
    } else if (NOSIZE(req) == NOSIZE(EVIOCGNAME(0))) {
        bits = (const unsigned char *)d->name;
        ret = strlen(d->name) + 1;
        ret = size < ret ? size : ret;
    } else if (req == EVIOCGID)
        memcpy(arg, &d->id, sizeof d->id);
    else if ((req & ~((unsigned long)IOCSIZE_MASK | ABS_MAX)) == NOSIZE(EVIOCGABS(0))) {
        if (!d->hasabs) err = EINVAL;
        else memcpy(arg, &d->ai[_IOC_NR(req) & ABS_MAX], size < (int)sizeof(struct input_absinfo) ? size : (int)sizeof(struct input_absinfo));
    } else if (req == EVIOCGEFFECTS)
        *(int *)arg = d->rumble ? NFF : 0;
    else if (req == EVIOCSFF)
        err = sff(d, arg);
    else if (req == EVIOCRMFF) {
        err = !d->rumble ? ENOSYS : id < 0 || id >= NFF || !(d->ffused >> id & 1) ? EINVAL : 0;
        if (!err) d->ffused &= ~(1 << id);
        if (!err && id == d->ffid) d->playing = 0;
    } else
        err = EINVAL;
    if (!err && bits) memcpy(arg, bits, ret);
    UNLOCK;
    if (err) errno = err;
    return err ? -1 : ret;
}

int select(int n, void *r, void *w, void *e, void *timeout) { return r_select(n, r, w, e, timeout); }

/* ---- control calls for the managed helper ---- */

static char *dupornull(const char *s) { return s ? strdup(s) : NULL; }

/* axes: 7 ints each: code, value, minimum, maximum, fuzz, flat, resolution */
int vi_add(const char *name, int bustype, int vendor, int product, int version, int joyprop, int jsnode,
           int rumble, int unopenable, const char *usbman, const char *usbprod, const char *usbserial,
           const char *bt, const int *keys, int nkeys, const int *axes, int naxes, const int *rels, int nrels)
{
    Dev *d = calloc(1, sizeof *d);
    int i;
    snprintf(d->name, sizeof d->name, "%s", name ? name : "");
    d->id.bustype = bustype;
    d->id.vendor = vendor;
    d->id.product = product;
    d->id.version = version;
    d->present = 1;
    d->joyprop = joyprop;
    d->jsnode = jsnode;
    d->rumble = rumble;
    d->unopenable = unopenable;
    d->usb[0] = dupornull(usbman);
    d->usb[1] = dupornull(usbprod);
    d->usb[2] = dupornull(usbserial);
    d->bt = dupornull(bt);
    setbit(d->ev, EV_SYN, 1);
    for (i = 0; i < nkeys; i++)
        if (keys[i] >= 0 && keys[i] < KEY_CNT) setbit(d->key, keys[i], 1), setbit(d->ev, EV_KEY, 1);
    for (i = 0; i < nrels; i++)
        if (rels[i] >= 0 && rels[i] < REL_CNT) setbit(d->rel, rels[i], 1), setbit(d->ev, EV_REL, 1);
    for (i = 0; i < naxes; i++) {
        const int *a = axes + 7 * i;
        if (a[0] < 0 || a[0] >= ABS_CNT) continue;
        setbit(d->abs, a[0], 1);
        setbit(d->ev, EV_ABS, 1);
        d->hasabs = 1;
        memcpy(&d->ai[a[0]], a + 1, sizeof(struct input_absinfo));
    }
    if (rumble) {
        setbit(d->ev, EV_FF, 1);
        setbit(d->ff, FF_RUMBLE, 1);
        setbit(d->ff, FF_GAIN, 1);
    }
    LOCK;
    devs = grow(devs, ndev, &devcap, sizeof *devs);
    devs[i = ndev++] = d;
    raise_event(i, "add");
    UNLOCK;
    return i;
}

void vi_remove(int i)
{
    LOCK;
    if (dev(i) && devs[i]->present) {
        devs[i]->present = 0;
        raise_event(i, "remove");
    }
    UNLOCK;
}

void vi_key(int i, int code, int down, int emit)
{
    LOCK;
    if (dev(i) && devs[i]->present && code >= 0 && code < KEY_CNT) {
        setbit(devs[i]->keys, code, down);
        if (emit) queue(i, EV_KEY, code, down), queue(i, EV_SYN, SYN_REPORT, 0);
    }
    UNLOCK;
}

void vi_abs(int i, int code, int value, int emit)
{
    LOCK;
    if (dev(i) && devs[i]->present && code >= 0 && code < ABS_CNT) {
        devs[i]->ai[code].value = value;
        if (emit) queue(i, EV_ABS, code, value), queue(i, EV_SYN, SYN_REPORT, 0);
    }
    UNLOCK;
}

void vi_rel(int i, int code, int delta)
{
    LOCK;
    if (dev(i) && devs[i]->present) queue(i, EV_REL, code, delta), queue(i, EV_SYN, SYN_REPORT, 0);
    UNLOCK;
}

void vi_dropped(int i)
{
    LOCK;
    if (dev(i) && devs[i]->present) queue(i, EV_SYN, SYN_DROPPED, 0);
    UNLOCK;
}

/* out: uploads, plays, playing, type, id, strong, weak */
void vi_rumble(int i, int *out)
{
    LOCK;
    memset(out, 0, 7 * sizeof *out);
    if (dev(i)) memcpy(out, &devs[i]->uploads, 7 * sizeof *out);
    UNLOCK;
}

void vi_reset(void)
{
    int i;
    LOCK;
    for (i = 0; i < ndev; i++)
        if (devs[i]->present) {
            devs[i]->present = 0;
            raise_event(i, "remove");
        }
    for (i = 0; i < nfds; i++)
        if (fds[i]) fds[i]->n = fds[i]->head = 0;
    UNLOCK;
}
