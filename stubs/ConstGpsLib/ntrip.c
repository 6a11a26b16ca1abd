/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: the NTRIP caster simulated in-process (source table,
 * streams, VRS), the receivers' cellular modem with its PPP link, and the receivers' own
 * NTRIP client and server.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <math.h>
#include <stdio.h>
#include <string.h>

#define PPP_STARTING_MS 500
#define PPP_UP_MS 1500
#define MAX_STREAMS 16
#define VRS_OFFSET (4.0 / 6378137.0)   /* a virtual base a few metres from the rover */

struct stream {
    char name[100], desc[200];
    int type, fee, vrs, nmea;
    double lat, lng;
    const struct base *base;
};

/* The caster's fixed streams; VRS streams have no base of their own. */
static const struct stream g_fixed[] = {
    { "FIELD_CMRP", "Field base, CMR+", STREAM_CMRPLUS, 0, 0, 0, 44.5510 * DEG, -123.2710 * DEG, &g_simbase },
    { "VRS_RTCM3", "Network VRS, RTCM 3", STREAM_RTCM30, 0, 1, 1, HOME_LAT, HOME_LNG, NULL },
    { "PREMIUM_CMRX", "Fee-based network, CMRx", STREAM_CMRX, 1, 0, 0, 44.5510 * DEG, -123.2710 * DEG, &g_simbase },
    { "NET_INFO", "Network information", STREAM_UNKNOWN, 0, 0, 0, HOME_LAT, HOME_LNG, NULL },
};

static int ppp_state(const struct rxdev *d);

/* The source table: fixed streams, then the mount point of every receiver serving one. */
static int streams(struct stream *out, int max)
{
    int n = 0;
    for (size_t i = 0; i < sizeof g_fixed / sizeof g_fixed[0] && n < max; i++)
        out[n++] = g_fixed[i];
    for (int i = 0; i < RX_COUNT && n < max; i++) {
        struct rxdev *d = &g_rx[i];
        if (!d->powered || d->mode != MODE_BASE || d->server_target != NTRIP_RUNNING || ppp_state(d) != 6)
            continue;
        struct stream *s = &out[n++];
        memset(s, 0, sizeof *s);
        snprintf(s->name, sizeof s->name, "%s", d->server_mount);
        snprintf(s->desc, sizeof s->desc, "%s", d->base_desc[0] ? d->base_desc : d->base.name);
        s->type = d->base.type > 0 ? d->base.type : STREAM_CMRPLUS;
        s->lat = d->base.lat;
        s->lng = d->base.lng;
        s->base = &d->base;
    }
    return n;
}

static int find_stream(const char *name, struct stream *out)
{
    struct stream all[MAX_STREAMS];
    int n = streams(all, MAX_STREAMS);
    for (int i = 0; i < n; i++)
        if (!strcmp(all[i].name, name)) {
            *out = all[i];
            return 1;
        }
    return 0;
}

static void stream_info(const struct stream *s, RTK_STREAMINFO *info)
{
    memset(info, 0, sizeof *info);
    w_put(info->sName, 100, s->name);
    w_put(info->sDescription, 200, s->desc);
    info->eStreamType = s->type;
    info->bFeeBased = s->fee;
    info->bIsVrs = s->vrs;
    info->bNeedNMEAPosition = s->nmea;
    info->cAuthenticationType = 1;
    info->dLat = s->lat;
    info->dLng = s->lng;
}

/* The caster connection behind an NTRIP server handle (or the connection itself). */
static struct conn *caster_conn(const void *handle)
{
    struct server *s = obj_get(handle, K_NTRIPSERVER);
    struct conn *c = s ? s->conn : obj_get(handle, K_CONN);
    return c && c->type == C_NTRIP ? c : NULL;
}

void server_release(struct obj *o)
{
    obj_unref(((struct server *)o)->conn);
}

/* ---- caster connections (rover side, through the controller) ---- */

API void *rtkConnectToNtripServer(RTK_NTRIPSETTINGS *settings)
{
    char host[100];
    struct server *s = NULL;
    if (!settings)
        return NULL;
    w_get(host, sizeof host, settings->sServerName, 100);
    sleep_ms(100);
    lock();
    if (settings->iPort > 0 && addr_valid(host) && (s = obj_new(K_NTRIPSERVER, sizeof *s))) {
        struct conn *c = s->conn = conn_new(C_NTRIP);
        snprintf(c->host, sizeof c->host, "%s", host);
        c->host_port = settings->iPort;
        w_get(c->user, sizeof c->user, settings->sUserName, 50);
        w_get(c->pass, sizeof c->pass, settings->sPassword, 50);
        w_get(c->stream, sizeof c->stream, settings->sStream, 100);
    }
    unlock();
    return s;
}

API int32_t rtkGetNtripSettings(void *handle, RTK_NTRIPSETTINGS *settings)
{
    lock();
    struct conn *c = caster_conn(handle);
    if (settings) {
        memset(settings, 0, sizeof *settings);
        if (c) {
            w_put(settings->sServerName, 100, c->host);
            settings->iPort = c->host_port;
            w_put(settings->sUserName, 50, c->user);
            w_put(settings->sPassword, 50, c->pass);
            w_put(settings->sStream, 100, c->stream);
        }
    }
    unlock();
    return c && settings;
}

API int32_t rtkGetNtripStreamCount(void *handle, uint32_t *count)
{
    struct stream all[MAX_STREAMS];
    lock();
    struct conn *c = caster_conn(handle);
    if (count)
        *count = c ? (uint32_t)streams(all, MAX_STREAMS) : 0;
    unlock();
    return c != NULL;
}

API int32_t rtkGetNtripStreamName(void *handle, uint32_t index, u16 *name)
{
    struct stream all[MAX_STREAMS];
    lock();
    struct conn *c = caster_conn(handle);
    int n = c ? streams(all, MAX_STREAMS) : 0;
    int ok = index < (uint32_t)n;
    w_put(name, 100, ok ? all[index].name : "");
    unlock();
    return ok;
}

API int32_t rtkGetNtripStreamInfo(void *handle, const u16 *name, RTK_STREAMINFO *info)
{
    char text[100];
    struct stream s;
    w_get(text, sizeof text, name, SIZE_MAX);
    lock();
    int ok = caster_conn(handle) && name && find_stream(text, &s);
    if (info) {
        if (ok)
            stream_info(&s, info);
        else
            memset(info, 0, sizeof *info);
    }
    unlock();
    return ok;
}

/* Opening checks the login and the stream, as a caster answers the request. */
int ntrip_open(struct conn *c)
{
    struct stream s;
    if (!c->user[0] || !c->pass[0])
        c->last_err = CONN_ERR_LOGIN;
    else if (!find_stream(c->stream, &s) || s.type == STREAM_UNKNOWN)
        c->last_err = CONN_ERR_STREAM;
    else
        c->last_err = CONN_ERR_NONE;
    c->open = c->last_err == CONN_ERR_NONE;
    return c->open;
}

/* Sends the rover's position to the caster (needed by VRS streams). */
API int32_t rtkInitializeNonRadioConnection(void *connection, double lat, double lng, double elev, double hdop,
                                            int32_t sats, int32_t retry)
{
    (void)hdop;
    (void)sats;
    (void)retry;
    lock();
    struct conn *c = caster_conn(connection);
    int ok = c && c->open;
    if (ok) {
        c->vrs_init = 1;
        snprintf(c->vrs.name, sizeof c->vrs.name, "VRS %.90s", c->stream);
        c->vrs.lat = lat + VRS_OFFSET;
        c->vrs.lng = lng + VRS_OFFSET / cos(lat);
        c->vrs.ht = elev;
        c->vrs.ant_ht = 0.0;
        c->vrs.station = 0;
        c->vrs.type = STREAM_RTCM30;
    } else if (c) {
        c->last_err = CONN_ERR;
    }
    unlock();
    return ok;
}

API int32_t rtkEndNonRadioConnection(void *connection)
{
    lock();
    struct conn *c = caster_conn(connection);
    if (c)
        c->vrs_init = 0;
    unlock();
    return c != NULL;
}

/* The base an open caster connection carries (caller holds the lock). */
int ntrip_bases(struct conn *c, const struct base **out)
{
    struct stream s;
    if (!c->open || c->paused || !find_stream(c->stream, &s) || s.type == STREAM_UNKNOWN)
        return 0;
    if (s.vrs && !c->vrs_init)
        return 0;
    out[0] = s.vrs ? &c->vrs : s.base;
    return 1;
}

/* ---- the receiver's modem ---- */

static int ppp_state(const struct rxdev *d)
{
    uint64_t t;
    if (!d->ppp_on)
        return 0;
    t = now_ms() - d->ppp_since;
    return t < PPP_STARTING_MS ? 1 : t < PPP_UP_MS ? 3 : 6;
}

/* Polled in loops: each call takes 50 ms. */
API int32_t rtkGetKnexStatus(void *handle, RTK_KNEX_STATUS *status)
{
    sleep_ms(50);
    lock();
    struct rxdev *d = rx_get(handle);
    int present = d && (d->flags & F_MODEM);
    if (status)
        *status = (RTK_KNEX_STATUS){ present, present, present, present, present ? ppp_state(d) : 0 };
    unlock();
    return d != NULL;
}

API int32_t rtkSetKnexGPRSConnectivity(void *handle, int32_t type)
{
    (void)type;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && (d->flags & F_MODEM);
    unlock();
    return ok;
}

API int32_t rtkStartPPP(void *handle, RTK_PPP_SETTINGS *settings)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && settings && (d->flags & F_MODEM);
    if (ok && !d->ppp_on) {
        d->ppp_on = 1;
        d->ppp_since = now_ms();
    }
    unlock();
    return ok;
}

/* The link goes down at once, and the receiver's NTRIP sessions with it. */
API int32_t rtkStopPPP(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        d->ppp_on = 0;
        d->client_target = NTRIP_NOT_RUNNING;
        d->server_target = NTRIP_NOT_RUNNING;
    }
    unlock();
    return d != NULL;
}

/* ---- the receiver's NTRIP client (corrections straight into the receiver) ---- */

static int login_result(struct rxdev *d, const char *host, int port, const char *user, const char *pass)
{
    if (!addr_valid(host) || port <= 0)
        return NTRIP_UNSOLVED_DOMAIN;
    if (ppp_state(d) != 6)
        return NTRIP_CASTER_UNAVAILABLE;
    if (!user[0] || !pass[0])
        return NTRIP_UNAUTHORIZED;
    return NTRIP_RUNNING;
}

API int32_t rtkStartNtripClient(void *handle, RTK_NTRIPCLIENT_SETTINGS *settings, int32_t info_only)
{
    struct stream s;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && settings && (d->flags & F_MODEM);
    if (ok) {
        w_get(d->client_host, sizeof d->client_host, settings->sServerName, 100);
        w_get(d->client_user, sizeof d->client_user, settings->sUserName, 50);
        w_get(d->client_pass, sizeof d->client_pass, settings->sPassword, 50);
        w_get(d->client_stream, sizeof d->client_stream, settings->sStream, 100);
        if (!info_only) {
            int r = login_result(d, d->client_host, (int)settings->iPort, d->client_user, d->client_pass);
            if (r == NTRIP_RUNNING && (!find_stream(d->client_stream, &s) || s.type == STREAM_UNKNOWN))
                r = NTRIP_UNKNOWN_STREAM;
            d->client_target = r;
            d->client_reads = 0;
        }
    }
    unlock();
    return ok;
}

API int32_t rtkStopNtripClient(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->client_target = NTRIP_NOT_RUNNING;
    unlock();
    return d != NULL;
}

/* The base a running NTRIP client receives (caller holds the lock). */
const struct base *ntrip_client_base(struct rxdev *d)
{
    struct stream s;
    if (d->client_target != NTRIP_RUNNING || ppp_state(d) != 6 || !find_stream(d->client_stream, &s))
        return NULL;
    if (!s.vrs)
        return s.base;
    snprintf(d->client_vrs.name, sizeof d->client_vrs.name, "VRS %.90s", s.name);
    d->client_vrs.lat = HOME_LAT + VRS_OFFSET;
    d->client_vrs.lng = HOME_LNG + VRS_OFFSET / cos(HOME_LAT);
    d->client_vrs.ht = HOME_HT;
    d->client_vrs.type = s.type;
    return &d->client_vrs;
}

/* ---- the receiver's NTRIP server (a base publishing a mount point) ---- */

API int32_t rtkStartNtripServer(void *handle, RTK_NTRIPSERVER_SETTINGS *settings, int32_t info_only)
{
    char host[50], user[50], pass[50], mount[50];
    struct stream s;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && settings && (d->flags & F_MODEM);
    if (ok) {
        w_get(host, sizeof host, settings->strCasterAddress, 50);
        w_get(user, sizeof user, settings->sUserName, 50);
        w_get(pass, sizeof pass, settings->sPassword, 50);
        w_get(mount, sizeof mount, settings->strMountPoint, 50);
        snprintf(d->server_mount, sizeof d->server_mount, "%s", mount);
        if (!info_only) {
            int r = login_result(d, host, settings->iPort, user, pass);
            d->server_target = NTRIP_NOT_RUNNING;
            if (r == NTRIP_RUNNING && !mount[0])
                r = NTRIP_UNKNOWN_STREAM;
            else if (r == NTRIP_RUNNING && find_stream(mount, &s))
                r = NTRIP_ALREADY_CONNECTED;
            else if (r == NTRIP_RUNNING && d->mode != MODE_BASE)
                r = NTRIP_NO_OUTPUT_STREAM;
            d->server_target = r;
            d->server_reads = 0;
        }
    }
    unlock();
    return ok;
}

/* A started session reads "in progress" once, then its result. */
static int session_state(int target, int *reads, int ppp)
{
    if (target == NTRIP_NOT_RUNNING)
        return NTRIP_NOT_RUNNING;
    if ((*reads)++ == 0)
        return NTRIP_IN_PROGRESS;
    return target == NTRIP_RUNNING && ppp != 6 ? NTRIP_CASTER_UNAVAILABLE : target;
}

API int32_t rtkReturnNtripStatus(void *handle, RTK_NTRIP_STATUS *status)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (status) {
        memset(status, 0, sizeof *status);
        if (d) {
            int ppp = ppp_state(d);
            *status = (RTK_NTRIP_STATUS){ ppp, session_state(d->client_target, &d->client_reads, ppp),
                                          session_state(d->server_target, &d->server_reads, ppp) };
        }
    }
    unlock();
    return d && status;
}

/* ---- the source table as the receiver's modem reads it ---- */

API int32_t rtkGetKnexNtripStreamCount(void *handle, uint32_t *count)
{
    struct stream all[MAX_STREAMS];
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && (d->flags & F_MODEM);
    if (count)
        *count = ok ? (uint32_t)streams(all, MAX_STREAMS) : 0;
    unlock();
    return ok;
}

API int32_t rtkGetKnexNtripStreamName(void *handle, uint32_t index, u16 *name, RTK_STREAMINFO *info)
{
    struct stream all[MAX_STREAMS];
    lock();
    struct rxdev *d = rx_get(handle);
    int n = d && (d->flags & F_MODEM) ? streams(all, MAX_STREAMS) : 0;
    int ok = index < (uint32_t)n;
    w_put(name, 100, ok ? all[index].name : "");
    if (info) {
        if (ok)
            stream_info(&all[index], info);
        else
            memset(info, 0, sizeof *info);
    }
    unlock();
    return ok;
}
