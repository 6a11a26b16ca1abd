/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: the simulated receivers, connecting to them, their
 * information and options, settings, and the polled position, status and satellites.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RTK_OPTS (OPT(OPT_BT) | OPT(OPT_VRS) | OPT(OPT_CMR_IN) | OPT(OPT_CMR_OUT) | OPT(OPT_RTCM30) | \
                  OPT(OPT_LOGGING) | OPT(OPT_MEMORY) | OPT(OPT_CMRX_IN) | OPT(OPT_CMRX_OUT) |        \
                  OPT(OPT_RTCM_IN) | OPT(OPT_RTCM_OUT))
#define RTK_FLAGS (F_L5 | F_DGPS_OUT | F_DGPS_IN | F_PORTS)
#define REBOOT_MS 2000
#define EARTH_R 6378137.0

struct receiver { struct obj o; struct rxdev *dev; };

struct rxdev g_rx[RX_COUNT];

static const struct {
    int model, opts, flags, loc_mode;
    const char *name, *serial, *fw;
} g_ident[RX_COUNT] = {
    [RX_COM1] = { 27, RTK_OPTS | OPT(OPT_WIFI) | OPT(OPT_RTX), RTK_FLAGS | F_OMNISTAR | F_MODEM | F_INTRADIO, 255,
                  "Brimeto SPS985", "5432A10001", "005.42" },
    [RX_COM2] = { 42, OPT(OPT_BT) | OPT(OPT_CMR_IN) | OPT(OPT_CMR_OUT) | OPT(OPT_LOC1) | OPT(OPT_RTCM30) |
                  OPT(OPT_CMRX_IN) | OPT(OPT_RTCM_IN) | OPT(OPT_WIFI), 0, 65,
                  "Brimeto SPS585", "5432A10002", "005.42" },
    [RX_COM3] = { 46, RTK_OPTS | OPT(OPT_WIFI) | OPT(OPT_RTX) | OPT(OPT_EBUBBLE) | OPT(OPT_TILT),
                  RTK_FLAGS | F_OMNISTAR | F_MODEM | F_INTRADIO, 255, "Brimeto SPS986", "5432A10003", "005.45" },
    [RX_R10] = { 36, RTK_OPTS | OPT(OPT_RTX) | OPT(OPT_EBUBBLE), RTK_FLAGS | F_INTRADIO, 255,
                 "Brimeto R10", "5432A10004", "005.42" },
    [RX_SPS851] = { 15, RTK_OPTS, RTK_FLAGS, 255, "Brimeto SPS851", "5432A10006", "001.68" },
    [RX_NET] = { 27, (RTK_OPTS & ~OPT(OPT_MEMORY)) | OPT(OPT_RTX), RTK_FLAGS | F_OMNISTAR | F_MODEM, 255,
                 "Brimeto SPS985", "5432A10005", "005.42" },
    [RX_NMEA] = { 4, 0, F_NMEA, 0, "", "INTGPS01", "000.00" },
};

/* Sky: PRN, system (0 GPS, 1 SBAS, 2 GLONASS, 3 Galileo, 4 QZSS, 5 BeiDou), azimuth, elevation. */
static const struct { int prn, sys; double az, el; } g_sky[] = {
    { 2, 0, 40, 62 }, { 5, 0, 110, 35 }, { 6, 0, 200, 48 }, { 12, 0, 290, 25 }, { 13, 0, 330, 70 },
    { 15, 0, 150, 15 }, { 19, 0, 250, 8 }, { 25, 0, 70, 55 },
    { 66, 2, 20, 40 }, { 67, 2, 95, 22 }, { 75, 2, 180, 60 }, { 82, 2, 300, 33 },
    { 11, 3, 130, 45 }, { 24, 3, 230, 30 }, { 193, 4, 170, 70 }, { 14, 5, 60, 50 },
    { 131, 1, 160, 32 }, { 135, 1, 215, 28 },
};

void world_init(void)
{
    for (int i = 0; i < RX_COUNT; i++) {
        struct rxdev *d = &g_rx[i];
        memset(d, 0, sizeof *d);
        d->model = g_ident[i].model;
        d->opts = g_ident[i].opts;
        d->flags = g_ident[i].flags;
        d->loc_mode = g_ident[i].loc_mode;
        d->name = g_ident[i].name;
        d->serial = g_ident[i].serial;
        d->fw = g_ident[i].fw;
        d->powered = 1;
        d->mode = (d->flags & F_NMEA) ? MODE_NMEA : MODE_ROVER;
        d->elev_mask = 10;
        d->glonass = !(d->flags & F_NMEA);
        d->thr_h = 0.05;
        d->thr_v = 0.10;
        d->selected_station = -1;
        d->cal_time = -1;
        d->cal_expiry = 720;
        d->antenna.dMeasured = 2.0;
        snprintf(d->last_key, sizeof d->last_key, "-");
        if (d->model == 36)
            radio_init(&d->intradio, "INTERNAL 900", R_INTERNAL, 900, 0);
        else
            radio_init(&d->intradio, "INTERNAL UHF 450", R_INTERNAL, 450, 20);
        if (i == RX_COM3) {     /* a cabled PacCrest radio */
            radio_init(&d->cabled, "CABLED PC UHF 450", R_CABLED, 450, 16);
            d->cabled.pac = 1;
            d->cabled.supported = 0;
        } else if (i == RX_R10) {
            /* An IP radio is set up on its own: it stays on the field base's network. Its id
             * holds the identifier the driver looks for (the host's text of strIPRadioID). */
            radio_init(&d->cabled, "EXTERNAL 900 strIPRadioID", R_CABLED, 900, 0);
            d->cabled.network = SIM_NETWORK;
        } else {
            radio_init(&d->cabled, "EXTERNAL UHF 450", R_CABLED, 450, 20);
        }
        radio_init(&d->geo, "", R_THIRDPARTY, 450, 0);
        radio_init(&d->empty, "", R_THIRDPARTY, 450, 0);
        d->empty.present = 0;
    }
    radio_world_init();
    bt_world_init();
}

struct rxdev *rx_get(const void *handle)
{
    struct receiver *r = obj_get(handle, K_RECEIVER);
    return r && r->dev->powered ? r->dev : NULL;
}

int rx_has(const struct rxdev *d, int option)
{
    return d && option >= 0 && option < OPT_COUNT && (d->opts & OPT(option)) != 0;
}

/* The last handle gone: the controller no longer listens to this receiver, nor feeds it the
 * correction stream it took from the controller's side. */
void rx_release(struct obj *o)
{
    struct rxdev *d = ((struct receiver *)o)->dev;
    if (--d->handles <= 0) {
        d->handles = 0;
        obj_unref(d->incoming);
        d->incoming = NULL;
        d->async = 0;
        d->cb_tilt = NULL;
        d->cb_comp = NULL;
        d->cb_ins = NULL;
    }
}

/* ---- connecting ---- */

static struct rxdev *receiver_on(struct conn *c, int model)
{
    switch (c->type) {
    case C_COM:
        if (c->nmea) {
            g_rx[RX_NMEA].model = model;
            return &g_rx[RX_NMEA];
        }
        return c->port >= 1 && c->port <= 3 ? &g_rx[RX_COM1 + c->port - 1] : NULL;
    case C_TCP:
        return &g_rx[RX_NET];
    case C_BT:
        return c->bt_connected ? c->rx : NULL;
    default:
        return NULL;
    }
}

API void *rtkConnectToReceiver(int32_t brand, int32_t model, void *connection, void *cancel, int32_t *error)
{
    struct receiver *r = NULL;
    (void)brand;
    (void)cancel;
    sleep_ms(100);
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    struct rxdev *d = c ? receiver_on(c, model) : NULL;
    if (d && (r = obj_new(K_RECEIVER, sizeof *r))) {
        r->dev = d;
        d->handles++;
        d->powered = 1;
    }
    if (error)
        *error = r ? 0 : c ? 46 /* rtkFailedToConnect */ : 56 /* rtkErrorBadHandle */;
    unlock();
    if (r)
        sim_log(LOG_DEBUG, "connected to %s %s", d->name[0] ? d->name : "internal GPS", d->serial);
    else
        sim_log(LOG_ERROR, "no receiver answers on this connection");
    return r;
}

API int32_t rtkGetReceiverInfo(void *handle, RTK_RECEIVERINFO *info)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (info) {
        w_put(info->strSerialNumber, 100, d ? d->serial : "");
        w_put(info->strFirmwareVersion, 100, d ? d->fw : "");
        w_put(info->strModelName, 100, d ? d->name : "");
    }
    unlock();
    return d != NULL;
}

API int32_t rtkGetReceiverModel(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int model = d ? d->model : -1;
    unlock();
    return model;
}

API int32_t rtkDoesReceiverSupportOption(void *handle, int32_t option)
{
    lock();
    int r = rx_has(rx_get(handle), option);
    unlock();
    return r;
}

static int has_flag(void *handle, int flag)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int r = d && (d->flags & flag) != 0;
    unlock();
    return r;
}

static int has_option(void *handle, int option)
{
    lock();
    int r = rx_has(rx_get(handle), option);
    unlock();
    return r;
}

API int32_t rtkIsUsingNMEA(void *h) { return has_flag(h, F_NMEA); }
API int32_t rtkBrimetoSupportsL5(void *h) { return has_flag(h, F_L5); }
API int32_t rtkBrimetoSupportsDGPSOutput(void *h) { return has_flag(h, F_DGPS_OUT); }
API int32_t rtkSupportsDGPSInput(void *h) { return has_flag(h, F_DGPS_IN); }
API int32_t rtkBrimetoHasInternalRadio(void *h) { return has_flag(h, F_INTRADIO); }
API int32_t rtkSupportsRTCMInput(void *h) { return has_option(h, OPT_RTCM_IN); }

API int32_t rtkHasVersion3Firmware(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int r = d && !(d->flags & F_NMEA);
    unlock();
    return r;
}

API int32_t rtkSupportsGlonass(void *handle)
{
    return rtkHasVersion3Firmware(handle);
}

API int32_t rtkNoStaticCMROutputEnabled(void *handle)
{
    (void)handle;
    return 0;
}

API int32_t rtkBrimetoGetSupportedLocationRTKMode(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int mode = d ? d->loc_mode : 0;
    unlock();
    return mode;
}

API int32_t rtkGetReceiverMode(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int mode = d ? d->mode : 0;
    unlock();
    return mode;
}

/* ---- data flow and power ---- */

API int32_t rtkStartAsyncUpdate(void *handle, uint32_t what)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->async = what != 0;
    unlock();
    return d != NULL;
}

API int32_t rtkStopAsyncUpdate(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->async = 0;
    unlock();
    return d != NULL;
}

static void set_status_paused(void *handle, int paused)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->status_paused = paused;
    unlock();
}

API void rtkPauseStatusThread(void *handle) { set_status_paused(handle, 1); }
API void rtkResumeStatusThread(void *handle) { set_status_paused(handle, 0); }

API int32_t rtkPowerOffReceiver(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        d->powered = 0;
        d->async = 0;
        d->cal_running = 0;
    }
    unlock();
    if (d)
        sim_log(LOG_INFO, "%s %s powered off", d->name, d->serial);
    return d != NULL;
}

/* Reboots: no data for REBOOT_MS, then the RTK engine starts again. */
API int32_t rtkPowerCycleReceiver(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        d->reboot_until = now_ms() + REBOOT_MS;
        d->corr_base = NULL;
        d->cal_running = 0;
    }
    unlock();
    if (d)
        sim_log(LOG_DEBUG, "%s restarts: no data for %d ms", d->name, REBOOT_MS);
    return d != NULL;
}

API int32_t rtkSetOptionFileOutputRate(void *handle, int32_t rate)
{
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d && rate > 0;
}

/* ---- settings ---- */

API void rtkSetElevationMask(void *handle, int32_t mask)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->elev_mask = mask;
    unlock();
}

API int32_t rtkChangeElevationMask(void *handle, int32_t mask)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->elev_mask = mask;
    unlock();
    return d != NULL;
}

API int32_t rtkSetReceiverPrecisionThresholds(void *handle, double h, double v)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        d->thr_h = h;
        d->thr_v = v;
    }
    unlock();
    return d != NULL;
}

API int32_t rtkSetRoverAntenna(void *handle, RTK_ANTENNAINFO *antenna)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && antenna) {
        char name[100], to[120];
        d->antenna = *antenna;
        w_get(name, sizeof name, antenna->strName, 50);
        w_get(to, sizeof to, antenna->strMeasureTo, 120);
        sim_log(LOG_DEBUG, "rover antenna \"%s\" (type %d), %.3f m to \"%s\"", name, antenna->iType,
                antenna->dMeasured, to);
    }
    unlock();
    return d && antenna;
}

/* Only the SPS985L (model 35) dithers; no simulated receiver is one. */
API int32_t rtkSetDitherForSPS985L(void *handle, int32_t dither)
{
    (void)dither;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && d->model == 35;
    unlock();
    return ok;
}

static int set_static(void *handle, int on)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->static_mode = on;
    unlock();
    return d != NULL;
}

API int32_t rtkStartStaticMode(void *handle) { return set_static(handle, 1); }
API int32_t rtkStartRovingMode(void *handle) { return set_static(handle, 0); }

API int32_t rtkStartSurvey(void *handle, RTK_STATICRECORDINFO *info)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = info && rx_has(d, OPT_LOGGING);
    if (ok)
        d->surveying = 1;
    unlock();
    return ok;
}

API int32_t rtkEndSurvey(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && d->surveying;
    if (ok)
        d->surveying = 0;
    unlock();
    return ok;
}

/* Satellite constellations: GLONASS, Galileo, BeiDou and QZSS can be switched. */
static int enable_system(void *handle, int sys, int on)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = d && !(d->flags & F_NMEA);
    if (ok) {
        int *flag = sys == 2 ? &d->glonass : sys == 3 ? &d->galileo : sys == 4 ? &d->qzss : &d->compass;
        *flag = on != 0;
    }
    unlock();
    return ok;
}

API int32_t rtkEnableGlonassSvs(void *h, int32_t on) { return enable_system(h, 2, on); }
API int32_t rtkEnableGalileoSvs(void *h, int32_t on) { return enable_system(h, 3, on); }
API int32_t rtkEnableQZSSSvs(void *h, int32_t on) { return enable_system(h, 4, on); }
API int32_t rtkEnableCompassSvs(void *h, int32_t on) { return enable_system(h, 5, on); }

API int32_t rtkAreGlonassSvsEnabled(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int r = d && d->glonass;
    unlock();
    return r;
}

/* ---- satellites ---- */

/* CONSTGPS_OBSTRUCTION=<degrees>: trees or buildings hide the sky below that elevation. */
static double obstruction(void)
{
    const char *v = getenv("CONSTGPS_OBSTRUCTION");
    return v ? atof(v) : 0.0;
}

/* CONSTGPS_BATTERY=<percent>: the receivers' battery level (85 % without it). */
static int battery(void)
{
    const char *v = getenv("CONSTGPS_BATTERY");
    return v ? atoi(v) : 85;
}

static int sat_list(struct rxdev *d, RTK_SVINFO *out, int max, int *used, int *fix)
{
    int n = 0;
    double hidden = obstruction();
    double drift = (double)(now_ms() / 1000 % 86400) / 240.0;   /* degrees of azimuth */
    *used = *fix = 0;
    for (size_t i = 0; i < sizeof g_sky / sizeof g_sky[0] && n < max; i++) {
        int sys = g_sky[i].sys;
        int on = sys == 0 || (sys == 1 && d->waas) || (!(d->flags & F_NMEA) &&
                 ((sys == 2 && d->glonass) || (sys == 3 && d->galileo) || (sys == 4 && d->qzss) || (sys == 5 && d->compass)));
        if (!on)
            continue;
        double el = g_sky[i].el;
        if (el < hidden)
            continue;
        int in_pos = sys != 1 && el >= d->elev_mask;
        int in_fix = in_pos && el > d->elev_mask + 5;
        out[n] = (RTK_SVINFO){ g_sky[i].prn, fmod(g_sky[i].az + drift, 360.0) * DEG, el * DEG,
                               30.0 + el / 3.0 + noise(1.0), in_pos, in_fix, 1, sys };
        *used += in_pos;
        *fix += in_fix;
        n++;
    }
    return n;
}

static int data_ready(struct rxdev *d)
{
    return d && d->async && now_ms() >= d->reboot_until;
}

/* ---- position and status ---- */

static void accuracy(int sol, double *h, double *v, double *jitter)
{
    switch (sol) {
    case SOL_FIXED: *h = 0.01; *v = 0.02; *jitter = 0.003; break;
    case SOL_FLOAT: *h = 0.3; *v = 0.5; *jitter = 0.02; break;
    case SOL_SBAS: *h = 0.6; *v = 1.0; *jitter = 0.03; break;
    default: *h = 2.5; *v = 5.0; *jitter = 0.05; break;
    }
}

/* Fills a position output for a solution at (lat, lng, ht); b is the base in use or NULL. */
void pos_fill(struct rxdev *d, int sol, const struct base *b, double lat, double lng, double ht,
              RTK_POSITIONOUTPUTDATA_V3 *p)
{
    RTK_SVINFO sv[50];
    struct gpstime t;
    double h, v, jitter;
    int used, fix;
    int locked = sat_list(d, sv, 50, &used, &fix);
    accuracy(sol, &h, &v, &jitter);
    gps_now(&t);
    memset(p, 0, sizeof *p);
    p->bValidData = 1;
    p->dLat = lat + noise(jitter) / EARTH_R;
    p->dLng = lng + noise(jitter) / (EARTH_R * cos(lat));
    p->dHt = ht + noise(jitter * 1.5);
    llh_to_ecef(p->dLat, p->dLng, p->dHt, &p->dEcefX, &p->dEcefY, &p->dEcefZ);
    p->dHdop = 0.9;
    p->dVdop = 1.4;
    p->dPdop = 1.7;
    p->dHRms = h;
    p->dVRms = v;
    p->fSigmaN = p->fSigmaE = (float)(h / sqrt(2.0));
    p->fSigmaU = (float)v;
    p->iNumSatLock = p->iNumSatAvail = locked;
    p->lGpsTime = t.ms;
    p->iGpsWeek = t.week;
    p->iUTCOffset = UTC_OFFSET;
    p->gpsTimeInUTC = t.utc;
    p->dwTickCount = t.tick;
    p->eQuality = sol == SOL_FIXED ? 3 : sol == SOL_FLOAT ? 1 : 0;
    p->eSolutionType = sol;
    if (b) {
        p->dBaseLatitude = b->lat;
        p->dBaseLongitude = b->lng;
        p->dBaseHeight = b->ht;
        p->eBaseQuality = 1;
    }
    p->iReceiverOperationMode = d->static_mode;
    p->iElevCutoff = d->elev_mask;
    p->iNumSatsUsedInPos = used;
    p->RoverBaseAntenna_Ht = d->mode == MODE_BASE ? d->base.ant_ht : d->antenna.dMeasured;
}

/* The current fix (a base reports its reference position); returns the base in use. */
static const struct base *current_fix(struct rxdev *d, RTK_POSITIONOUTPUTDATA_V3 *p)
{
    const struct base *b;
    int sol = rx_solution(d, &b);
    if (d->mode == MODE_BASE)
        pos_fill(d, sol, b, d->base.lat, d->base.lng, d->base.ht, p);
    else
        pos_fill(d, sol, b, HOME_LAT, HOME_LNG, HOME_HT, p);
    return b;
}

API int32_t rtkReturnGpsPositionV3(void *handle, RTK_POSITIONOUTPUTDATA_V3 *p)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = data_ready(d) && p;
    if (ok)
        current_fix(d, p);
    else if (p)
        memset(p, 0, sizeof *p);
    unlock();
    return ok;
}

API int32_t rtkReceiverGetAutoPosForBaseV3(void *handle, int32_t epochs, RTK_ANTENNAINFO *antenna,
                                           RTK_POSITIONOUTPUTDATA_V3 *p)
{
    (void)epochs;
    sleep_ms(100);
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && p) {
        pos_fill(d, SOL_AUTONOMOUS, NULL, HOME_LAT, HOME_LNG, HOME_HT, p);
        p->RoverBaseAntenna_Ht = antenna ? antenna->dMeasured : 0.0;
    } else if (p) {
        memset(p, 0, sizeof *p);
    }
    unlock();
    return d && p;
}

/* Correction latency: 1 s while corrections flow, 10 s when they are expected but missing. */
static double latency(struct rxdev *d, const struct base *b)
{
    if (b)
        return 1.0 + noise(0.2);
    return d->incoming || d->client_target || d->tcp_rover ? 10.0 : 0.0;
}

/* While the status thread is paused the last status is reported again. */
API int32_t rtkReturnReceiverStatusV3(void *handle, RTK_STATUSOUTPUTDATA_V3 *s)
{
    RTK_POSITIONOUTPUTDATA_V3 p;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = data_ready(d) && s;
    if (s)
        memset(s, 0, sizeof *s);
    if (ok && d->status_paused && d->last_status.bValidData) {
        *s = d->last_status;
    } else if (ok) {
        const struct base *b = current_fix(d, &p);
        *s = d->last_status = (RTK_STATUSOUTPUTDATA_V3){ 1, p.dLat, p.dLng, p.dHt, p.dHdop, p.dVdop, p.dPdop, p.dHRms, p.dVRms,
                                        p.fSigmaN, p.fSigmaE, p.fSigmaU, p.iNumSatLock, p.iNumSatAvail, p.lGpsTime,
                                        p.iGpsWeek, p.iUTCOffset, p.eQuality, p.eSolutionType, d->mode, battery(), 120.5,
                                        b ? 100 : 0, latency(d, b), 1 };
    }
    unlock();
    return ok;
}

API int32_t rtkReturnNumOfSats(void *handle, int32_t *locked, int32_t *used, int32_t *fix)
{
    RTK_SVINFO sv[50];
    int n = 0, u = 0, f = 0;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = data_ready(d);
    if (ok)
        n = sat_list(d, sv, 50, &u, &f);
    unlock();
    if (locked)
        *locked = n;
    if (used)
        *used = u;
    if (fix)
        *fix = f;
    return ok;
}

API int32_t rtkReturnOneSatInfo(void *handle, int32_t index, RTK_SVINFO *info)
{
    RTK_SVINFO sv[50];
    int used, fix, n = 0;
    lock();
    struct rxdev *d = rx_get(handle);
    if (data_ready(d))
        n = sat_list(d, sv, 50, &used, &fix);
    int ok = info && index >= 0 && index < n;
    if (info)
        *info = ok ? sv[index] : (RTK_SVINFO){ 0 };
    unlock();
    return ok;
}

API int32_t rtkReturnSatInfo(void *handle, RTK_SVOUTPUTDATA *out)
{
    int used = 0, fix = 0, n = 0;
    lock();
    struct rxdev *d = rx_get(handle);
    int ok = data_ready(d) && out;
    if (out)
        memset(out, 0, sizeof *out);
    if (ok) {
        n = sat_list(d, out->SvList, 50, &used, &fix);
        out->bValidData = 1;
        out->iNumSatsLocked = n;
        out->iNumSatsUsedInPos = used;
        out->iNumSatsUsedInFix = fix;
    }
    unlock();
    return ok;
}

/* ---- soft panel: a 4 x 40 text display; byte 2 is the degree sign ---- */

static const char *solution_name(int sol)
{
    switch (sol) {
    case SOL_FIXED: return "RTK FIXED";
    case SOL_FLOAT: return "RTK FLOAT";
    case SOL_SBAS: return "SBAS";
    default: return "AUTONOMOUS";
    }
}

API int32_t rtkBrimetoGetSoftPanelImage(void *handle, uint8_t *image, uint8_t *cursor)
{
    char rows[4][41];
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && image) {
        RTK_SVINFO sv[50];
        const struct base *b;
        int used, fix;
        int sol = rx_solution(d, &b);
        int n = sat_list(d, sv, 50, &used, &fix);
        snprintf(rows[0], 41, "%-26s%14s", d->name[0] ? d->name : "Internal GPS", d->serial);
        snprintf(rows[1], 41, "%-12s SVs:%-3d %s", solution_name(sol), n, d->mode == MODE_BASE ? "BASE" : "ROVER");
        snprintf(rows[2], 41, "Key: %s", d->last_key);
        snprintf(rows[3], 41, "Elev mask %d%c  Batt %d%%", d->elev_mask, 2, battery());
        memset(image, ' ', 160);
        for (int r = 0; r < 4; r++)
            memcpy(image + 40 * r, rows[r], strlen(rows[r]));
        if (cursor)
            *cursor = (uint8_t)(80 + strlen(rows[2]));
    }
    unlock();
    return d && image;
}

API int32_t rtkBrimetoSendSoftPanelButtonPress(void *handle, uint8_t key)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d) {
        switch (key) {
        case 0x7F: snprintf(d->last_key, sizeof d->last_key, "DEL"); break;
        case '\r': snprintf(d->last_key, sizeof d->last_key, "ENTER"); break;
        case 0xFD: snprintf(d->last_key, sizeof d->last_key, "UP"); break;
        case 0xFE: snprintf(d->last_key, sizeof d->last_key, "="); break;
        case 0x1D: snprintf(d->last_key, sizeof d->last_key, "("); break;
        case 0x1C: snprintf(d->last_key, sizeof d->last_key, ")"); break;
        default:
            if (key > ' ' && key < 0x7F)
                snprintf(d->last_key, sizeof d->last_key, "%c", key);
            else
                snprintf(d->last_key, sizeof d->last_key, "0x%02X", key);
        }
    }
    unlock();
    return d != NULL;
}
