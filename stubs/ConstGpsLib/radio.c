/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: radios (internal, cabled on receiver ports, third-party,
 * Bluetooth, the controller's own), their ports, channels, networks and modes.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <string.h>

#define UHF_BASE_HZ 464500000u
#define UHF_STEP_HZ 12500u
#define UHF_TX_CHANNELS 16
#define COUNTRY_CODE 1

static struct radiodev g_ctrl_radio;

/* Modes a UHF radio offers, and the mode codes it accepts. */
static const int g_uhf_modes[] = { 0, 1, 2, 5 };

static int mode_valid(int mode)
{
    return mode == 0 || mode == 1 || mode == 2 || mode == 4 || mode == 5 || (mode >= 37 && mode <= 61);
}

void radio_init(struct radiodev *r, const char *id, int kind, int mhz, int nchan)
{
    memset(r, 0, sizeof *r);
    r->id = id;
    r->kind = kind;
    r->mhz = mhz;
    r->nchan = nchan;
    r->supported = kind != R_THIRDPARTY;
    r->present = 1;
    r->network = 1;
    r->rover = 1;
    r->pac_protocol = 6;
    r->pac_link = 2;
}

void radio_world_init(void)
{
    radio_init(&g_ctrl_radio, "CONTROLLER 900", R_CONTROLLER, 900, 0);
}

/* A radio handle on a connection; the radio keeps its own reference to the connection. */
void *radio_open(struct radiodev *dev, struct conn *c)
{
    struct radio *r = obj_new(K_RADIO, sizeof *r);
    if (r) {
        r->dev = dev;
        r->conn = c;
        c->rdev = dev;
        obj_ref(c);
    }
    return r;
}

void radio_release(struct obj *o)
{
    obj_unref(((struct radio *)o)->conn);
}

struct radiodev *radio_dev(const void *handle)
{
    struct radio *r = obj_get(handle, K_RADIO);
    return r ? r->dev : NULL;
}

static void retuned(struct radiodev *r)
{
    r->tuned_at = now_ms();
}

/* ---- receiver ports ---- */

static const int g_ports_radio[] = { 2, 3, 0 };
static const int g_ports_third[] = { 44, 2, 3, 0 };

static const int *port_list(int type)
{
    return type == 1 ? g_ports_third : type == 0 || type == 2 ? g_ports_radio : NULL;
}

static struct radiodev *port_radio(struct rxdev *d, int port)
{
    return port == 2 ? &d->cabled : port == 44 ? &d->geo : &d->empty;
}

/* A new connection (one reference for the caller) on the receiver's next port, or NULL. */
static void *next_port(struct rxdev *d, int32_t *port)
{
    const int *list = port_list(d->iter_type);
    if (!list || !list[d->iter_idx])
        return NULL;
    struct conn *c = conn_new(C_PORT);
    if (c) {
        c->port = list[d->iter_idx++];
        c->rx = d;
        c->rdev = port_radio(d, c->port);
        if (port)
            *port = c->port;
    }
    return c;
}

API void *rtkGetFirstReceiverConnection(void *handle, int32_t type, int32_t *port)
{
    void *c = NULL;
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && (d->flags & F_PORTS)) {
        d->iter_type = type;
        d->iter_idx = 0;
        c = next_port(d, port);
    }
    unlock();
    return c;
}

API void *rtkGetNextReceiverConnection(void *handle, int32_t *port)
{
    void *c = NULL;
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && (d->flags & F_PORTS))
        c = next_port(d, port);
    unlock();
    return c;
}

API int32_t rtkSetReceiverRadioPortBaudRate(void *handle, void *connection, int32_t baud)
{
    (void)connection;
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d && baud > 0;
}

API int32_t rtkTurnOffAllOutputOnPort(void *handle, int32_t port)
{
    (void)port;
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d != NULL;
}

/* ---- opening radios ---- */

API void *rtkGetInternalRadio(void *handle)
{
    void *r = NULL;
    lock();
    struct rxdev *d = rx_get(handle);
    struct conn *c = d && (d->flags & F_INTRADIO) ? conn_new(C_PORT) : NULL;
    if (c) {
        c->rx = d;
        r = radio_open(&d->intradio, c);
        obj_unref(c);
    }
    unlock();
    return r;
}

/* A third-party link opens on any receiver port; a Brimeto or PacCrest radio must answer. */
API void *rtkConnectToRadio(void *connection, int32_t third_party, int32_t pac_crest)
{
    void *r = NULL;
    (void)pac_crest;
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    struct radiodev *dev = c && c->type == C_PORT ? c->rdev : NULL;
    if (dev && (third_party || (dev->present && (dev->supported || dev->pac))))
        r = radio_open(dev, c);
    unlock();
    return r;
}

API void *rtkConnectToControllerRadio(void *connection, int32_t network, int32_t channel)
{
    void *r = NULL;
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    if (c && c->type == C_COM && !c->nmea) {
        if (network >= 1 && network <= 40)
            g_ctrl_radio.network = (unsigned)network;
        g_ctrl_radio.channel = channel >= 0 ? (unsigned)channel : 0;
        retuned(&g_ctrl_radio);
        r = radio_open(&g_ctrl_radio, c);
    }
    unlock();
    return r;
}

/* ---- radio information ---- */

API int32_t rtkGetRadioInfo(void *handle, RTK_RADIOINFO *info)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (info) {
        memset(info, 0, sizeof *info);
        if (r) {
            info->bIsSupportedBrimetoRadio = r->supported;
            info->bIsInternalToReceiver = r->kind == R_INTERNAL;
            info->bIsInternalToController = r->kind == R_CONTROLLER;
            info->eRadioSpeed = r->mhz == 900 ? 1 : 0;
            info->bIsPacCrestRadio = r->pac;
            w_put(info->strRadioId, 100, r->id);
        }
    }
    unlock();
    return r && info;
}

API int32_t rtkGetBrimetoRadioVersion(void *handle, u16 *version)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && r->supported;
    w_put(version, 16, ok ? "1.20" : "");
    unlock();
    return ok;
}

API int32_t rtkBrimetoRadioCanTransmit(void *handle)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && (r->supported || r->pac) && r->kind != R_CONTROLLER;
    unlock();
    return ok;
}

/* ---- channels (index into the channel list) and networks ---- */

static uint32_t channel_hz(unsigned index)
{
    return UHF_BASE_HZ + index * UHF_STEP_HZ;
}

API int32_t rtkGetNumOfRadioChannels(void *handle, int32_t *count, int32_t *current)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (count)
        *count = r ? r->nchan : 0;
    if (current)
        *current = r ? (int32_t)r->channel : 0;
    unlock();
    return r && r->nchan > 0;
}

API int32_t rtkGetRadioChannel(void *handle, int32_t index, RTK_RADIOCHANNELINFO *info)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && info && index >= 0 && index < r->nchan;
    if (info)
        *info = ok ? (RTK_RADIOCHANNELINFO){ index, channel_hz((unsigned)index), index < UHF_TX_CHANNELS }
                   : (RTK_RADIOCHANNELINFO){ 0, 0, 0 };
    unlock();
    return ok;
}

API int32_t rtkSetCurrentRadioChannel(void *handle, uint32_t index)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && index < (unsigned)r->nchan;
    if (ok) {
        r->channel = index;
        retuned(r);
    }
    unlock();
    return ok;
}

API int32_t rtkGetCurrentRadioChannel(void *handle, uint32_t *index, uint32_t *frequency)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && r->nchan > 0;
    if (index)
        *index = ok ? r->channel : 0;
    if (frequency)
        *frequency = ok ? channel_hz(r->channel) : 0;
    unlock();
    return ok;
}

API int32_t rtkSetCurrentRadioNetworkNumber(void *handle, uint32_t network)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && network >= 1 && network <= 40;
    if (ok) {
        r->network = network;
        retuned(r);
    }
    unlock();
    return ok;
}

API int32_t rtkGetCurrentRadioNetworkNumber(void *handle, uint32_t *network)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (network)
        *network = r ? r->network : 0;
    unlock();
    return r != NULL;
}

/* ---- modes ---- */

static int uhf_brimeto(const struct radiodev *r)
{
    return r && r->supported && r->mhz == 450;
}

API int32_t rtkGetCurrentRadioBaseMode(void *handle, int32_t *mode)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (mode)
        *mode = r ? r->basemode : 0;
    unlock();
    return r != NULL;
}

API int32_t rtkSetCurrentRadioBaseMode(void *handle, int32_t mode)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && mode_valid(mode);
    if (ok) {
        r->basemode = mode;
        retuned(r);
    }
    unlock();
    return ok;
}

API int32_t rtkGetSupportedRadioModes(void *handle, int32_t *count)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (count)
        *count = uhf_brimeto(r) ? (int32_t)(sizeof g_uhf_modes / sizeof g_uhf_modes[0]) : 0;
    unlock();
    return r != NULL;
}

API int32_t rtkGetSupportedRadioModeByIndex(void *handle, int32_t index, int32_t *mode)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = uhf_brimeto(r) && index >= 0 && index < (int)(sizeof g_uhf_modes / sizeof g_uhf_modes[0]);
    if (mode)
        *mode = ok ? g_uhf_modes[index] : 0;
    unlock();
    return ok;
}

API int32_t rtkGetRadioCountryCode(void *handle, int32_t *code)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    if (code)
        *code = r ? COUNTRY_CODE : 0;
    unlock();
    return r != NULL;
}

API int32_t rtkGetBrimetoRadioChannelSpacing(void *handle, int32_t *spacing)
{
    lock();
    int ok = uhf_brimeto(radio_dev(handle));
    if (spacing && ok)
        *spacing = UHF_STEP_HZ;
    unlock();
    return ok;
}

/* Rover radios listen; a radio set for a base transmits and hears nothing. */
API int32_t rtkSetRadioMode(void *handle, int32_t rover, int32_t repeaters)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    (void)repeaters;
    if (r) {
        r->rover = rover != 0;
        retuned(r);
    }
    unlock();
    return r != NULL;
}

API int32_t rtkSetPacCrestRadioMode(void *handle, int32_t rover, int32_t protocol, int32_t link_speed)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && r->pac;
    if (ok) {
        r->rover = rover != 0;
        r->pac_protocol = protocol;
        r->pac_link = link_speed;
        retuned(r);
    }
    unlock();
    return ok;
}

API int32_t rtkGetPacCrestCountryCodeChannelSpacing(void *handle, int32_t *code, int32_t *spacing)
{
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && r->pac;
    if (code)
        *code = ok ? COUNTRY_CODE : 0;
    if (spacing)
        *spacing = ok ? 1 : 0;
    unlock();
    return ok;
}

API int32_t rtkSetPacCrestSensitivity(void *handle, int32_t sensitivity, int32_t save)
{
    (void)sensitivity;
    (void)save;
    lock();
    struct radiodev *r = radio_dev(handle);
    int ok = r && r->pac;
    unlock();
    return ok;
}

/* ---- controller hardware probes: a desktop controller has none of these ---- */

API int32_t rtkIsBrimetoTabletRadioConnected(uint32_t port)
{
    (void)port;
    return 0;
}

API int32_t rtkGetEmpowerModuleRadioPort(int32_t *port)
{
    if (port)
        *port = -1;
    return 0;
}

API int32_t rtkIsEmpowerModuleInstalled(void)
{
    return 0;
}
