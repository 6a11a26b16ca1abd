/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: Bluetooth devices around the controller and around a
 * receiver, scans, addresses as text, links to receivers and radios, and utility locators.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SCAN_MS 100
#define NAME_UNITS 50
#define MAX_FOUND 8

enum { BT_RECEIVER, BT_LOCATOR, BT_RADIO, BT_OTHER };

static struct btdev {
    uint64_t addr;
    const char *name;
    int kind, near_controller, near_receiver, rx;
    struct radiodev radio;
} g_bt[] = {
    { 0x0017E9A01004ull, "R8-BT1 5432A10004", BT_RECEIVER, 1, 0, RX_R10, { 0 } },
    { 0x0017E9A01003ull, "GM-SPS986 5432A10003", BT_RECEIVER, 1, 0, RX_COM3, { 0 } },
    { 0x0017E9B06001ull, "SPPM-A 6001", BT_LOCATOR, 1, 0, 0, { 0 } },
    { 0x0017E9B06002ull, "SPPM-B 6002", BT_LOCATOR, 1, 0, 0, { 0 } },
    { 0x0017E9C09001ull, "Field Phone", BT_OTHER, 1, 1, 0, { 0 } },
    { 0x0017E9D07001ull, "Trm-UHF 7001", BT_RADIO, 0, 1, 0, { 0 } },
    { 0x0017E9D07002ull, "Trm-928 7002", BT_RADIO, 0, 1, 0, { 0 } },
    { 0x0017E9A01006ull, "R8-BT2 5432A10006", BT_RECEIVER, 1, 0, RX_SPS851, { 0 } },
    { 0x0017E9E08001ull, "NS-501N 8001", BT_OTHER, 1, 0, 0, { 0 } },
    { 0x0017E9E08002ull, "GS-52N 8002", BT_OTHER, 1, 0, 0, { 0 } },
};
#define BT_COUNT ((int)(sizeof g_bt / sizeof g_bt[0]))

static int g_found[MAX_FOUND], g_nfound;      /* last controller scan */
static int g_rfound[MAX_FOUND], g_nrfound;    /* last scan by a receiver */
static int g_controller_bt = 1;

void bt_world_init(void)
{
    struct radiodev *uhf = &g_bt[5].radio;
    radio_init(uhf, "BT UHF 7001", R_BT, 450, 16);
    uhf->pac = 1;
    uhf->supported = 0;
    radio_init(&g_bt[6].radio, "BT 900 7002", R_BT, 900, 0);
    g_nfound = g_nrfound = 0;
}

/* CONSTGPS_BT_NONE=1 puts every device out of range. */
static int out_of_range(void)
{
    const char *v = getenv("CONSTGPS_BT_NONE");
    return v && !strcmp(v, "1");
}

static struct btdev *find(uint64_t addr)
{
    for (int i = 0; i < BT_COUNT; i++)
        if (g_bt[i].addr == addr)
            return &g_bt[i];
    return NULL;
}

static int device_info(const int *list, int count, int index, uint64_t *addr, u16 *name)
{
    int ok = index >= 0 && index < count;
    if (addr)
        *addr = ok ? g_bt[list[index]].addr : 0;
    w_put(name, NAME_UNITS, ok ? g_bt[list[index]].name : "");
    return ok;
}

/* ---- the controller's scan: the filter is called here, once per device, then forgotten ---- */

API int32_t rtkEnableBTOnController(int32_t on)
{
    lock();
    g_controller_bt = on != 0;
    unlock();
    return 1;
}

API int32_t rtkScanForBluetoothDevicesInfo(void *cancel, bt_filter_fn filter, int32_t *count)
{
    int seen[BT_COUNT], nseen = 0, kept[MAX_FOUND], nkept = 0;
    (void)cancel;
    sleep_ms(SCAN_MS);
    lock();
    int ran = g_controller_bt; /* the scan runs with the controller's Bluetooth on, finding none or more */
    for (int i = 0; i < BT_COUNT && ran && !out_of_range(); i++)
        if (g_bt[i].near_controller)
            seen[nseen++] = i;
    unlock();
    for (int i = 0; i < nseen && nkept < MAX_FOUND; i++) {
        u16 name[NAME_UNITS];
        w_put(name, NAME_UNITS, g_bt[seen[i]].name);
        if (!filter || filter(name, NULL))
            kept[nkept++] = seen[i];
    }
    lock();
    for (g_nfound = 0; g_nfound < nkept; g_nfound++)
        g_found[g_nfound] = kept[g_nfound];
    unlock();
    if (count)
        *count = nkept;
    return ran;
}

API int32_t rtkGetBluetoothDeviceInfo(int32_t index, uint64_t *addr, u16 *name)
{
    lock();
    int ok = device_info(g_found, g_nfound, index, addr, name);
    unlock();
    return ok;
}

API void *rtkCreateBtConnection(uint64_t *addr, int32_t nmea)
{
    struct conn *c = NULL;
    (void)nmea;
    lock();
    if (addr && (c = conn_new(C_BT)))
        c->bt_addr = *addr;
    unlock();
    return c;
}

API int32_t rtkConnectToBtDevice(void *connection)
{
    sleep_ms(SCAN_MS);
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    struct btdev *b = c && c->type == C_BT ? find(c->bt_addr) : NULL;
    int ok = b && b->near_controller && g_controller_bt && !out_of_range();
    if (ok) {
        c->bt_connected = c->open = 1;
        c->rx = b->kind == BT_RECEIVER ? &g_rx[b->rx] : NULL;
    }
    unlock();
    return ok;
}

/* ---- addresses as text: "00:17:E9:A0:10:04" ---- */

API int32_t rtkBTDeviceToString(uint64_t *addr, u16 *text)
{
    char buf[24];
    uint64_t a = addr ? *addr : 0;
    snprintf(buf, sizeof buf, "%02X:%02X:%02X:%02X:%02X:%02X", (unsigned)(a >> 40 & 0xFF), (unsigned)(a >> 32 & 0xFF),
             (unsigned)(a >> 24 & 0xFF), (unsigned)(a >> 16 & 0xFF), (unsigned)(a >> 8 & 0xFF), (unsigned)(a & 0xFF));
    w_put(text, 25, addr ? buf : "");
    return addr != NULL;
}

/* Accepts six hex pairs separated by ':' or '-', or twelve hex digits. */
API int32_t rtkStringToBTDevice(uint64_t *addr, const u16 *text)
{
    char buf[40];
    uint64_t a = 0;
    int digits = 0, ok = 1;
    w_get(buf, sizeof buf, text, SIZE_MAX);
    size_t len = strlen(buf);
    for (size_t i = 0; i < len && ok; i++) {
        char ch = buf[i];
        int v = ch >= '0' && ch <= '9' ? ch - '0' : ch >= 'a' && ch <= 'f' ? ch - 'a' + 10
              : ch >= 'A' && ch <= 'F' ? ch - 'A' + 10 : -1;
        if (v >= 0) {
            a = a << 4 | (uint64_t)v;
            digits++;
        } else {
            ok = (ch == ':' || ch == '-') && len == 17 && i % 3 == 2;
        }
    }
    ok = ok && digits == 12 && (len == 12 || len == 17);
    if (addr)
        *addr = ok ? a : 0;
    return ok && addr;
}

/* ---- Bluetooth radios linked through a receiver ([0] rover port 1, [1] base port 2) ---- */

API int32_t rtkReceiverScanForBtDevicesInfo(void *handle, void *cancel, int32_t *count)
{
    (void)cancel;
    sleep_ms(SCAN_MS);
    lock();
    struct rxdev *d = rx_get(handle);
    g_nrfound = 0;
    for (int i = 0; i < BT_COUNT && rx_has(d, OPT_BT) && !out_of_range(); i++)
        if (g_bt[i].near_receiver && g_nrfound < MAX_FOUND)
            g_rfound[g_nrfound++] = i;
    int n = g_nrfound;
    unlock();
    if (count)
        *count = n;
    return n > 0;
}

API int32_t rtkReceiverGetBtDeviceInfo(int32_t index, uint64_t *addr, u16 *name)
{
    lock();
    int ok = device_info(g_rfound, g_nrfound, index, addr, name);
    unlock();
    return ok;
}

static struct conn *link_conn(struct rxdev *d, int slot)
{
    struct conn *c = conn_new(C_PORT);
    if (c) {
        c->rx = d;
        c->port = slot + 1;
        c->rdev = d->bt_link[slot];
    }
    return c;
}

API void *rtkReceiverConnectToBtDevice(int32_t rover, void *handle, uint64_t *addr, const u16 *pin)
{
    struct conn *c = NULL;
    (void)pin;
    sleep_ms(SCAN_MS);
    lock();
    struct rxdev *d = rx_get(handle);
    struct btdev *b = addr ? find(*addr) : NULL;
    if (rx_has(d, OPT_BT) && b && b->kind == BT_RADIO && !out_of_range()) {
        int slot = rover ? 0 : 1;
        d->bt_link[slot] = &b->radio;
        c = link_conn(d, slot);
    }
    unlock();
    return c;
}

API void *rtkCheckReceiverConnectedBTPortsForRadio(int32_t rover, void *handle, int32_t *port, u16 *name)
{
    void *radio = NULL;
    const char *text = "";
    lock();
    struct rxdev *d = rx_get(handle);
    int slot = rover ? 0 : 1;
    struct conn *c = d && d->bt_link[slot] ? link_conn(d, slot) : NULL;
    if (c) {
        radio = radio_open(c->rdev, c);
        obj_unref(c);
        for (int i = 0; i < BT_COUNT; i++)
            if (&g_bt[i].radio == d->bt_link[slot])
                text = g_bt[i].name;
        if (port)
            *port = slot + 1;
    }
    w_put(name, NAME_UNITS, text);
    unlock();
    return radio;
}

API int32_t rtkDisconnectBTRadio(void *handle, int32_t port)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && (port == 1 || port == 2))
        d->bt_link[port - 1] = NULL;
    unlock();
    return d != NULL;
}

/* ---- utility locators: a text line every half second until disconnected ---- */

API void *rtkConnectToUtilityLocator(void *connection)
{
    struct locator *l = NULL;
    lock();
    struct conn *c = obj_get(connection, K_CONN);
    struct btdev *b = c && c->type == C_BT && c->bt_connected ? find(c->bt_addr) : NULL;
    if (b && b->kind == BT_LOCATOR && (l = obj_new(K_LOCATOR, sizeof *l))) {
        l->conn = c;
        l->name = b->name;
        obj_ref(c);
    }
    unlock();
    return l;
}

API int32_t rtkSetUtilityLocatorDataCallback(void *handle, locator_fn callback)
{
    lock();
    struct locator *l = obj_get(handle, K_LOCATOR);
    if (l) {
        l->cb = callback;
        ticker_need();
    }
    unlock();
    return l != NULL;
}

API int32_t rtkDisconnectUtilityLocator(void *handle)
{
    lock();
    struct locator *l = obj_get(handle, K_LOCATOR);
    if (l)
        l->cb = NULL;
    unlock();
    return l != NULL;
}

void locator_release(struct obj *o)
{
    struct locator *l = (struct locator *)o;
    l->cb = NULL;
    obj_unref(l->conn);
}

int locator_collect(struct event *ev, int max, unsigned tick)
{
    int n = 0;
    if (tick % 2)
        return 0;
    for (struct obj *o = obj_list(); o && n < max; o = o->next) {
        struct locator *l = (struct locator *)o;
        char line[100];
        if (o->kind != K_LOCATOR || o->refs <= 0 || !l->cb)
            continue;
        l->lines++;
        snprintf(line, sizeof line, "%s depth=%.2fm current=%.1fmA signal=%d freq=33kHz #%u", l->name,
                 1.20 + noise(0.05), 42.0 + noise(2.0), 78 + (int)noise(4.0), l->lines);
        ev[n].type = EV_LOCATOR;
        ev[n].fn.loc = l->cb;
        w_put(ev[n].d.loc.utilityLocatorString, 100, line);
        n++;
    }
    return n;
}
