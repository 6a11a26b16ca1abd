/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: lock, handles, time and text helpers, logging, the
 * callback threads, generic connections, and the two host imports mapped to this library.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAGIC 0x53494d31u   /* "SIM1" */
#define GPS_EPOCH_UNIX 315964800LL
#define NTRIP_BYTES_PER_S 180

static pthread_mutex_t g_mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static int g_world;
static struct obj *g_objs;
static logger_fn g_logger;
static uint64_t g_rand;
static unsigned g_ticker_gen;
static int g_ticker_running;

void lock(void)
{
    pthread_mutex_lock(&g_mutex);
    if (!g_world) {
        g_world = 1;
        g_rand = (uint64_t)time(NULL) * 2654435761u | 1;
        world_init();
    }
}

void unlock(void)
{
    pthread_mutex_unlock(&g_mutex);
}

/* ---- time ---- */

uint64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000 + (uint64_t)ts.tv_nsec / 1000000;
}

void sleep_ms(int ms)
{
    struct timespec ts = { ms / 1000, (long)(ms % 1000) * 1000000L };
    nanosleep(&ts, NULL);
}

void gps_now(struct gpstime *t)
{
    struct timespec ts;
    struct tm tm;
    clock_gettime(CLOCK_REALTIME, &ts);
    time_t unix_s = ts.tv_sec;
    long long gps_s = (long long)unix_s - GPS_EPOCH_UNIX + UTC_OFFSET;
    int ms = (int)(ts.tv_nsec / 1000000);
    t->seconds = (int32_t)gps_s;
    t->week = (int32_t)(gps_s / 604800);
    t->ms = (int32_t)((gps_s % 604800) * 1000 + ms);
    t->tick = (uint32_t)now_ms();
    gmtime_r(&unix_s, &tm);
    t->utc = (SYSTEMTIME){ (u16)(tm.tm_year + 1900), (u16)(tm.tm_mon + 1), (u16)tm.tm_wday,
                           (u16)tm.tm_mday, (u16)tm.tm_hour, (u16)tm.tm_min, (u16)tm.tm_sec, (u16)ms };
}

/* Uniform in [-amplitude, amplitude]; caller holds the lock. */
double noise(double amplitude)
{
    g_rand ^= g_rand << 13;
    g_rand ^= g_rand >> 7;
    g_rand ^= g_rand << 17;
    return amplitude * ((double)(g_rand >> 11) / 4503599627370496.0 - 1.0);
}

void llh_to_ecef(double lat, double lng, double ht, double *x, double *y, double *z)
{
    const double a = 6378137.0, f = 1.0 / 298.257223563, e2 = f * (2 - f);
    double n = a / sqrt(1 - e2 * sin(lat) * sin(lat));
    *x = (n + ht) * cos(lat) * cos(lng);
    *y = (n + ht) * cos(lat) * sin(lng);
    *z = (n * (1 - e2) + ht) * sin(lat);
}

/* ---- text: UTF-8 inside, UTF-16 at the interface ---- */

/* Writes src as UTF-16 into dst, at most cap units including the terminating NUL. */
void w_put(u16 *dst, size_t cap, const char *src)
{
    const unsigned char *s = (const unsigned char *)(src ? src : "");
    size_t n = 0;
    if (!dst || cap == 0)
        return;
    while (*s) {
        uint32_t cp = 0xFFFD;
        int len = *s < 0x80 ? 1 : (*s >> 5) == 6 ? 2 : (*s >> 4) == 14 ? 3 : (*s >> 3) == 30 ? 4 : 0;
        if (len == 1) {
            cp = *s;
        } else if (len) {
            cp = *s & (0x7F >> len);
            for (int i = 1; i < len; i++) {
                if ((s[i] & 0xC0) != 0x80) {
                    len = i;
                    cp = 0xFFFD;
                    break;
                }
                cp = cp << 6 | (s[i] & 0x3F);
            }
        } else {
            len = 1;
        }
        s += len;
        if (cp < 0x10000) {
            if (n + 1 >= cap)
                break;
            dst[n++] = (u16)cp;
        } else {
            if (n + 2 >= cap)
                break;
            cp -= 0x10000;
            dst[n++] = (u16)(0xD800 + (cp >> 10));
            dst[n++] = (u16)(0xDC00 + (cp & 0x3FF));
        }
    }
    dst[n] = 0;
}

/* Reads UTF-16 (up to NUL or max_units) into dst as UTF-8, truncated to fit cap bytes. */
void w_get(char *dst, size_t cap, const u16 *src, size_t max_units)
{
    size_t n = 0;
    if (!dst || cap == 0)
        return;
    for (size_t i = 0; src && i < max_units && src[i]; i++) {
        uint32_t cp = src[i];
        char buf[4];
        int len;
        if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < max_units && src[i + 1] >= 0xDC00 && src[i + 1] < 0xE000)
            cp = 0x10000 + ((cp - 0xD800) << 10) + (src[++i] - 0xDC00);
        else if (cp >= 0xD800 && cp < 0xE000)
            cp = 0xFFFD;
        if (cp < 0x80) {
            buf[0] = (char)cp;
            len = 1;
        } else if (cp < 0x800) {
            buf[0] = (char)(0xC0 | cp >> 6);
            buf[1] = (char)(0x80 | (cp & 0x3F));
            len = 2;
        } else if (cp < 0x10000) {
            buf[0] = (char)(0xE0 | cp >> 12);
            buf[1] = (char)(0x80 | (cp >> 6 & 0x3F));
            buf[2] = (char)(0x80 | (cp & 0x3F));
            len = 3;
        } else {
            buf[0] = (char)(0xF0 | cp >> 18);
            buf[1] = (char)(0x80 | (cp >> 12 & 0x3F));
            buf[2] = (char)(0x80 | (cp >> 6 & 0x3F));
            buf[3] = (char)(0x80 | (cp & 0x3F));
            len = 4;
        }
        if (n + len >= cap)
            break;
        memcpy(dst + n, buf, len);
        n += len;
    }
    dst[n] = 0;
}

/* A dotted IPv4 address or a host name. */
int addr_valid(const char *a)
{
    size_t len = strlen(a);
    int digits_only = 1;
    if (len == 0 || len > 253)
        return 0;
    for (const char *p = a; *p; p++)
        if (!isdigit((unsigned char)*p) && *p != '.')
            digits_only = 0;
    if (digits_only) {
        int parts = 0, value = -1;
        for (const char *p = a;; p++) {
            if (isdigit((unsigned char)*p)) {
                value = (value < 0 ? 0 : value) * 10 + (*p - '0');
                if (value > 255)
                    return 0;
            } else {
                if (value < 0)
                    return 0;
                parts++;
                value = -1;
                if (!*p)
                    break;
            }
        }
        return parts == 4;
    }
    for (const char *label = a; *label;) {
        const char *end = strchr(label, '.');
        size_t n = end ? (size_t)(end - label) : strlen(label);
        if (n == 0 || n > 63 || label[0] == '-' || label[n - 1] == '-')
            return 0;
        for (size_t i = 0; i < n; i++)
            if (!isalnum((unsigned char)label[i]) && label[i] != '-')
                return 0;
        if (!end)
            break;
        label = end + 1;
        if (!*label)
            return 0;
    }
    return 1;
}

/* ---- logging through the driver's hook (never called with the lock held) ---- */

void sim_log(int level, const char *fmt, ...)
{
    char text[256];
    u16 wide[256];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    lock();
    logger_fn hook = g_logger;
    unlock();
    if (hook) {
        w_put(wide, 256, text);
        hook(level, wide);
    }
}

/* ---- handles: registered objects with magic, kind and reference count ---- */

void *obj_new(int kind, size_t size)
{
    struct obj *o = calloc(1, size);
    if (!o)
        return NULL;
    o->magic = MAGIC;
    o->kind = kind;
    o->refs = 1;
    o->next = g_objs;
    g_objs = o;
    return o;
}

/* The live object behind a handle (kind 0: any kind); unknown pointers are never read. */
void *obj_get(const void *handle, int kind)
{
    if (!handle)
        return NULL;
    for (struct obj *o = g_objs; o; o = o->next)
        if (o == handle)
            return o->magic == MAGIC && o->refs > 0 && (!kind || o->kind == kind) ? o : NULL;
    return NULL;
}

struct obj *obj_list(void)
{
    return g_objs;
}

void obj_ref(void *o)
{
    if (o)
        ((struct obj *)o)->refs++;
}

/* Released objects stay registered (dead), so stale handles keep failing softly. */
void obj_unref(void *p)
{
    struct obj *o = p;
    if (!o || o->refs <= 0 || --o->refs > 0)
        return;
    switch (o->kind) {
    case K_RECEIVER: rx_release(o); break;
    case K_RADIO: radio_release(o); break;
    case K_NTRIPSERVER: server_release(o); break;
    case K_LOCATOR: locator_release(o); break;
    default: break;
    }
}

struct conn *conn_new(int type)
{
    struct conn *c = obj_new(K_CONN, sizeof *c);
    if (c) {
        c->type = type;
        c->open = type != C_NTRIP && type != C_BT;
        c->corr_type = -1;
        c->bytes_at = now_ms();
    }
    return c;
}

/* ---- callbacks: a timer thread collects data 4 times a second and hands each batch to a
 * short-lived thread that calls the driver and ends (the runtime waits at exit for threads
 * that have called into it, so none of those may live on) ---- */

struct batch { int n; struct event ev[MAX_EVENTS]; };
static int g_batch_busy;

static void *deliver(void *arg)
{
    struct batch *b = arg;
    for (int i = 0; i < b->n; i++) {
        struct event *e = &b->ev[i];
        switch (e->type) {
        case EV_TILT: e->fn.tilt(&e->d.tilt); break;
        case EV_COMP: e->fn.comp(&e->d.comp); break;
        case EV_INS: e->fn.ins(&e->d.ins); break;
        default: e->fn.loc(&e->d.loc); break;
        }
    }
    free(b);
    lock();
    g_batch_busy = 0;
    unlock();
    return NULL;
}

static int spawn(void *(*fn)(void *), void *arg)
{
    pthread_t t;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    int ok = pthread_create(&t, &attr, fn, arg) == 0;
    pthread_attr_destroy(&attr);
    return ok;
}

static void *ticker_main(void *arg)
{
    unsigned gen = (unsigned)(uintptr_t)arg, tick = 0;
    for (;;) {
        sleep_ms(250);
        lock();
        if (gen != g_ticker_gen) {
            unlock();
            return NULL;
        }
        struct batch *b = g_batch_busy ? NULL : malloc(sizeof *b);
        if (b) {
            tick++;
            b->n = tilt_collect(b->ev, MAX_EVENTS, tick);
            b->n += locator_collect(b->ev + b->n, MAX_EVENTS - b->n, tick);
            g_batch_busy = b->n > 0 && spawn(deliver, b);
            if (!g_batch_busy)
                free(b);
        }
        unlock();
    }
}

/* Caller holds the lock: start the timer thread unless it runs. */
void ticker_need(void)
{
    if (!g_ticker_running)
        g_ticker_running = spawn(ticker_main, (void *)(uintptr_t)g_ticker_gen);
}

/* ---- library lifetime ---- */

API int32_t rtkSetApplicationLoggerHook(logger_fn hook)
{
    lock();
    g_logger = hook;
    unlock();
    return 1;
}

API int32_t rtkInitializeDLL(void)
{
    sim_log(LOG_INFO, "receiver library stand-in ready: simulated receivers on COM1-COM3, Bluetooth and TCP/IP");
    return 1;
}

/* Runs from a finalizer: stops the callback thread without waiting for it. */
API int32_t rtkCleanupDLL(void)
{
    lock();
    g_ticker_gen++;
    g_ticker_running = 0;
    unlock();
    return 1;
}

API int32_t rtkUnUseObject(void *handle)
{
    lock();
    struct obj *o = obj_get(handle, 0);
    obj_unref(o);
    unlock();
    return o != NULL;
}

/* Borrowed pointer to the connection under a radio, NTRIP server or locator. */
API void *rtkGetDeviceConnection(void *handle)
{
    void *c = NULL;
    lock();
    struct obj *o = obj_get(handle, 0);
    if (o && o->kind == K_RADIO)
        c = ((struct radio *)o)->conn;
    else if (o && o->kind == K_NTRIPSERVER)
        c = ((struct server *)o)->conn;
    else if (o && o->kind == K_LOCATOR)
        c = ((struct locator *)o)->conn;
    unlock();
    return c;
}

/* ---- connections ---- */

API void *rtkCreateComConnection(RTK_COMSETTINGS *s)
{
    struct conn *c = NULL;
    lock();
    if (s && s->iPort >= 0 && s->iBaudRate > 0 && (c = conn_new(C_COM))) {
        c->port = s->iPort;
        c->nmea = s->bNMEA != 0;
    }
    unlock();
    return c;
}

API void *rtkCreateTcpIpConnection(const u16 *address, uint32_t port)
{
    char host[256];
    struct conn *c = NULL;
    w_get(host, sizeof host, address, SIZE_MAX);
    lock();
    if (port > 0 && addr_valid(host))
        c = conn_new(C_TCP);
    unlock();
    return c;
}

/* Bytes arrive while the connection is open, not paused and carrying corrections. */
static void count_bytes(struct conn *c)
{
    uint64_t now = now_ms();
    if (c->open && !c->paused && conn_streaming(c))
        c->bytes += (uint32_t)((now - c->bytes_at) * NTRIP_BYTES_PER_S / 1000);
    c->bytes_at = now;
}

API int32_t rtkGetConnectionStatus(void *handle, RTK_CONNECTIONSTATUS *st)
{
    lock();
    struct conn *c = obj_get(handle, K_CONN);
    if (c)
        count_bytes(c);
    if (st)
        *st = c ? (RTK_CONNECTIONSTATUS){ c->open, c->paused, c->bytes } : (RTK_CONNECTIONSTATUS){ 0, 0, 0 };
    unlock();
    return c != NULL;
}

static int set_paused(void *handle, int paused)
{
    lock();
    struct conn *c = obj_get(handle, K_CONN);
    if (c) {
        count_bytes(c);
        c->paused = paused;
    }
    unlock();
    return c != NULL;
}

API int32_t rtkPauseDataStream(void *handle)
{
    return set_paused(handle, 1);
}

API int32_t rtkResumeDataStream(void *handle)
{
    return set_paused(handle, 0);
}

API int32_t rtkOpenConnection(void *handle)
{
    int ok = 0;
    lock();
    struct conn *c = obj_get(handle, K_CONN);
    if (c && c->type == C_NTRIP) {
        ok = ntrip_open(c);
    } else if (c) {
        c->open = 1;
        ok = 1;
    }
    unlock();
    return ok;
}

API int32_t rtkCloseConnection(void *handle)
{
    lock();
    struct conn *c = obj_get(handle, K_CONN);
    if (c) {
        c->open = 0;
        c->vrs_init = 0;
    }
    unlock();
    return c != NULL;
}

API int32_t rtkGetLastConnectionError(void *handle)
{
    lock();
    struct conn *c = obj_get(handle, K_CONN);
    int err = c ? c->last_err : CONN_ERR_HANDLE;
    unlock();
    return err;
}

/* ---- imports the host maps to this library ---- */

/* The simulated caster is always reachable: report a LAN connection. */
API int32_t InternetGetConnectedState(int32_t *description, int32_t reserved)
{
    (void)reserved;
    if (description)
        *description = 0x02;
    return 1;
}

/* Powers the controller's expansion bay; 0 = OK. */
API int32_t SetXBayStatus(uint8_t status)
{
    (void)status;
    return 0;
}
