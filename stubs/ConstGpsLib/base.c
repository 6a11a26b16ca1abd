/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: base stations, which of them a radio hears, the rover's
 * correction stream and RTK solution, base mode, and the base information a rover reports.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <stdio.h>
#include <string.h>

#define TUNE_MS 150
#define FLOAT_MS 3000
#define FIXED_MS 7000
#define MAX_BASES 8

const struct base g_simbase = { "FIELD BASE", 44.5510 * DEG, -123.2710 * DEG, 48.2, 1.80, 3, STREAM_CMRPLUS };

/* The air protocol of a UHF radio: PacCrest protocol and link speed, or the mode code
 * turned into them the way the driver does (0 -> 6/2, 5 -> 9/3, others -> 6/3). */
static int air(int pac, int protocol, int link, int mode)
{
    if (pac)
        return protocol * 100 + link;
    return mode == 0 ? 602 : mode == 5 ? 903 : 603;
}

/* Whether a listening UHF radio decodes a transmitter set to (pac, protocol, link, mode). */
static int same_air(const struct radiodev *r, int pac, int protocol, int link, int mode)
{
    if (!r->pac && !pac)
        return r->basemode == mode;
    return air(r->pac, r->pac_protocol, r->pac_link, r->basemode) == air(pac, protocol, link, mode);
}

/* A user base transmits while its receiver is on, in base mode, with a radio for its output. */
static int user_base_on(const struct rxdev *d, const struct radiodev *r)
{
    const struct radiodev *out = d->base_radio;
    if (!d->powered || d->mode != MODE_BASE || !out || out == r || out->mhz != r->mhz)
        return 0;
    if (r->mhz == 900)
        return out->network == r->network;
    return out->channel == r->channel && same_air(r, out->pac, out->pac_protocol, out->pac_link, out->basemode);
}

/* Bases a radio hears (caller holds the lock). */
static int radio_bases(const struct radiodev *r, const struct base **out, int max)
{
    int n = 0;
    if (!r->rover || !r->present)
        return 0;
    if (r->kind == R_THIRDPARTY || r->kind == R_CONTROLLER) {
        out[n++] = &g_simbase;
        return n;
    }
    if (r->mhz == 900 ? r->network == SIM_NETWORK : r->channel == SIM_CHANNEL && same_air(r, 0, 0, 0, SIM_MODE))
        out[n++] = &g_simbase;
    for (int i = 0; i < RX_COUNT && n < max; i++)
        if (user_base_on(&g_rx[i], r))
            out[n++] = &g_rx[i].base;
    return n;
}

int conn_bases(struct conn *c, const struct base **out, int max)
{
    if (c->type == C_NTRIP)
        return ntrip_bases(c, out);
    return c->rdev ? radio_bases(c->rdev, out, max) : 0;
}

int conn_streaming(struct conn *c)
{
    const struct base *b[MAX_BASES];
    if (!conn_bases(c, b, MAX_BASES))
        return 0;
    return c->type == C_NTRIP || now_ms() - c->rdev->tuned_at >= TUNE_MS;
}

/* The base whose corrections reach the receiver now (through any input), or NULL. */
static const struct base *heard(struct rxdev *d)
{
    const struct base *list[MAX_BASES];
    if (d->incoming && conn_streaming(d->incoming)) {
        int n = conn_bases(d->incoming, list, MAX_BASES);
        for (int i = 0; i < n; i++)
            if (d->selected_station < 0 || list[i]->station == d->selected_station)
                return list[i];
    }
    const struct base *b = ntrip_client_base(d);
    return b ? b : wifi_base(d);
}

/* The RTK solution: autonomous (or SBAS) -> float after 3 s of corrections -> fixed after 7 s. */
int rx_solution(struct rxdev *d, const struct base **b)
{
    uint64_t now = now_ms();
    const struct base *src = d->mode == MODE_ROVER ? heard(d) : NULL;
    if (src != d->corr_base) {
        d->corr_base = src;
        d->corr_since = now;
    }
    if (src != d->last_base) {
        d->last_base = src;
        d->new_base = src != NULL;
    }
    *b = src;
    if (src && now - d->corr_since >= FIXED_MS)
        return SOL_FIXED;
    if (src && now - d->corr_since >= FLOAT_MS)
        return SOL_FLOAT;
    return d->waas ? SOL_SBAS : SOL_AUTONOMOUS;
}

/* ---- correction streams ---- */

API int32_t rtkIsStreamingCorrections(void *connection, int32_t *streaming, void *cancel)
{
    (void)cancel;
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    int s = c && conn_streaming(c);
    unlock();
    sleep_ms(60);
    if (streaming)
        *streaming = s;
    return c != NULL;
}

static int corrections_type(struct conn *c)
{
    const struct base *b[MAX_BASES];
    if (c->corr_type >= 0)
        return c->corr_type;
    return conn_bases(c, b, MAX_BASES) ? b[0]->type : STREAM_UNKNOWN;
}

API int32_t rtkSetCorrectionsType(void *connection, int32_t type)
{
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    if (c)
        c->corr_type = type;
    unlock();
    return c != NULL;
}

API int32_t rtkGetCorrectionsType(void *connection)
{
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    int type = c ? corrections_type(c) : STREAM_UNKNOWN;
    unlock();
    return type;
}

/* RTCM 2.x (types 3 to 6) carries DGPS corrections. */
API int32_t rtkIsRTCMDGPS(void *connection)
{
    int type = rtkGetCorrectionsType(connection);
    return type >= 3 && type <= 6;
}

API int32_t rtkSetRoverIncomingCorrectionStream(void *handle, void *connection)
{
    lock();
    struct rxdev *d = rx_get(handle);
    struct conn *c = obj_get(connection, K_CONN);
    int ok = d && (c || !connection);
    if (ok && c != d->incoming) {
        obj_ref(c);
        obj_unref(d->incoming);
        d->incoming = c;
    }
    unlock();
    return ok;
}

API int32_t rtkGetRoverIncomingCorrectionStream(void *handle, void **connection)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (connection)
        *connection = d ? d->incoming : NULL;
    unlock();
    return d != NULL;
}

API int32_t rtkSetBaseOutgoingCorrectionStream(void *handle, void *connection, int32_t type)
{
    lock();
    struct rxdev *d = rx_get(handle);
    struct conn *c = obj_get(connection, K_CONN);
    if (d) {
        d->base_radio = c ? c->rdev : NULL;
        d->base.type = type;
        if (c)
            c->corr_type = type;
    }
    unlock();
    if (d && d->base_radio)
        sim_log(LOG_INFO, "%s %s: base \"%s\" transmits corrections (type %d) by %s on %s %u", d->name, d->serial, d->base.name,
                type, d->base_radio->id, d->base_radio->mhz == 900 ? "network" : "channel",
                d->base_radio->mhz == 900 ? d->base_radio->network : d->base_radio->channel);
    return d != NULL;
}

/* Restarting the engine with corrections flowing goes straight back to float. */
API int32_t rtkRestartRoverRtkEngine(void *handle, RTK_ANTENNAINFO *antenna)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        const struct base *b;
        if (antenna)
            d->antenna = *antenna;
        rx_solution(d, &b);
        d->corr_since = now_ms() - FLOAT_MS;
    }
    unlock();
    return d != NULL;
}

/* Input configuration commands: accepted by any receiver, no effect on the simulation. */
static int receiver_command(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d != NULL;
}

API int32_t rtkSetRTCMDGPSRover(void *handle) { return receiver_command(handle); }
API int32_t rtkTurnOffCMRInputOnAllPorts(void *handle) { return receiver_command(handle); }
API int32_t rtkTurnOffRTCMInputOnAllPorts(void *handle) { return receiver_command(handle); }

/* ---- base and rover modes ---- */

API int32_t rtkReceiverSetBaseModeNew(void *handle, RTK_BASEINPUTDATA_NEW *in)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && in && !(d->flags & F_NMEA);
    if (ok) {
        d->mode = MODE_BASE;
        w_get(d->base.name, sizeof d->base.name, in->strName, 100);
        w_get(d->base_desc, sizeof d->base_desc, in->strDescription, 200);
        d->base.lat = in->dLat;
        d->base.lng = in->dLng;
        d->base.ht = in->dHt;
        d->base.ant_ht = in->Antenna.dMeasured;
        d->base.station = in->iStationId;
        d->base.type = in->correctionType;
        d->antenna = in->Antenna;
    }
    unlock();
    if (ok)
        sim_log(LOG_INFO, "%s %s: base mode, \"%s\" at %.8f %.8f %.3f m, antenna %.3f m", d->name, d->serial,
                d->base.name, d->base.lat / DEG, d->base.lng / DEG, d->base.ht, d->base.ant_ht);
    return ok;
}

API int32_t rtkReceiverSetRoverMode(void *handle, RTK_ROVERINPUTDATA *in)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && in && !(d->flags & F_NMEA);
    if (ok) {
        d->mode = MODE_ROVER;
        d->antenna = in->Antenna;
        d->selected_station = in->iSelectedStationIndex;
        if (in->bOmnistar && (d->flags & F_OMNISTAR))
            d->omnistar = 1;
        d->base_radio = NULL;
        d->server_target = NTRIP_NOT_RUNNING;
    }
    unlock();
    return ok;
}

API int32_t rtkSetShouldBeRoving(void *handle, int32_t roving)
{
    (void)roving;
    return receiver_command(handle);
}

API int32_t rtkGetAutoBaseFlagValue(void *handle, int32_t *flag)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (flag)
        *flag = d ? d->auto_base : 0;
    unlock();
    return d != NULL;
}

API int32_t rtkSetAutoBaseFlagValue(void *handle, int32_t flag)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->auto_base = flag;
    unlock();
    return d != NULL;
}

API int32_t rtkUpdateBaseLocation(void *handle, double lat, double lng, double ht)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int base = d && d->mode == MODE_BASE;
    if (base) {
        d->base.lat = lat;
        d->base.lng = lng;
        d->base.ht = ht;
    }
    unlock();
    if (d)
        sim_log(LOG_INFO, "%s %s: base location %.8f %.8f %.3f m %s", d->name, d->serial, lat / DEG, lng / DEG, ht,
                base ? "stored" : "ignored: not a base");
    return d != NULL;
}

/* ---- the base a receiver hears ---- */

API int32_t rtkBrimetoGetBaseInfoFromRover(void *handle, RTK_BASEINFO *info)
{
    lock();
    struct rxdev *d = rx_get(handle);
    const struct base *b = d ? heard(d) : NULL;
    if (info) {
        memset(info, 0, sizeof *info);
        if (b) {
            RTK_POSITIONOUTPUTDATA_V3 p;
            pos_fill(d, SOL_AUTONOMOUS, NULL, b->lat, b->lng, b->ht, &p);
            p.dLat = b->lat;
            p.dLng = b->lng;
            p.dHt = b->ht;
            llh_to_ecef(b->lat, b->lng, b->ht, &p.dEcefX, &p.dEcefY, &p.dEcefZ);
            memcpy(&info->basePosition, &p, offsetof(RTK_POSITIONOUTPUTDATA_V3, RoverBaseAntenna_Ht));
            info->basePosition.RoverBaseAntenna.dMeasured = b->ant_ht;
            info->bBaseInfoReceived = 1;
            info->bBasePosReceived = 1;
            info->dX = p.dEcefX;
            info->dY = p.dEcefY;
            info->dZ = p.dEcefZ;
            info->bBaseStationIndex = (uint8_t)b->station;
            w_put(info->strBaseName, 100, b->name);
        }
    }
    unlock();
    if (!b)
        sleep_ms(60);
    return b && info;
}

/* Read and clear: true once each time the rover starts hearing another base. */
API int32_t rtkReceiverHasNewBaseInfo(void *handle)
{
    int r = 0;
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        const struct base *b;
        rx_solution(d, &b);
        r = d->new_base;
        d->new_base = 0;
    }
    unlock();
    return r;
}

/* A base reports its own reference position, a rover the base it hears. */
API int32_t rtkGetBasePositionFromRoverNoUIV3(void *handle, RTK_POSITIONOUTPUTDATA_V3 *p, u16 *id, u16 *name)
{
    char text[16];
    lock();
    struct rxdev *d = rx_get(handle);
    const struct base *b = !d ? NULL : d->mode == MODE_BASE ? &d->base : heard(d);
    if (p && b) {
        pos_fill(d, SOL_AUTONOMOUS, NULL, b->lat, b->lng, b->ht, p);
        p->dLat = b->lat;
        p->dLng = b->lng;
        p->dHt = b->ht;
        p->RoverBaseAntenna_Ht = b->ant_ht;
    } else if (p) {
        memset(p, 0, sizeof *p);
    }
    snprintf(text, sizeof text, "%d", b ? b->station : 0);
    w_put(id, 16, b ? text : "");
    w_put(name, 16, b ? b->name : "");
    unlock();
    return b && p;
}

/* ---- several bases on one channel ---- */

static int heard_bases(struct rxdev *d, const struct base **list)
{
    return d->incoming && conn_streaming(d->incoming) ? conn_bases(d->incoming, list, MAX_BASES) : 0;
}

API int32_t rtkGetMultipleBases(void *handle, int32_t *count, int32_t *selected)
{
    const struct base *list[MAX_BASES];
    lock();
    struct rxdev *d = rx_get(handle);
    const struct base *b = NULL;
    int n = 0;
    if (d) {
        n = heard_bases(d, list);
        rx_solution(d, &b);
    }
    if (count)
        *count = n;
    if (selected)
        *selected = b ? b->station : d ? d->selected_station : -1;
    unlock();
    return d != NULL;
}

API int32_t rtkGetBaseInfoByIndex(void *handle, int32_t index, RTK_BASESTATIONINFO *info)
{
    const struct base *list[MAX_BASES];
    lock();
    struct rxdev *d = rx_get(handle);
    int n = d ? heard_bases(d, list) : 0;
    int ok = info && index >= 0 && index < n;
    if (info)
        *info = ok ? (RTK_BASESTATIONINFO){ list[index]->station, list[index] == &g_simbase ? 95 : 80, 1 }
                   : (RTK_BASESTATIONINFO){ 0, 0, 0 };
    unlock();
    return ok;
}

API int32_t rtkGetSpecifiedBase(void *handle, RTK_ANTENNAINFO *antenna, int32_t station)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        d->selected_station = station;
        if (antenna)
            d->antenna = *antenna;
    }
    unlock();
    return d != NULL;
}
