/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: the receivers' WiFi (modes, scan, access points) and the
 * TCP/IP correction link between a WiFi base and a WiFi rover.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <stdio.h>
#include <string.h>

enum { WLAN_OFF, WLAN_AP, WLAN_CLIENT, WLAN_AP_CLIENT };
enum { ENC_NONE, ENC_WEP64, ENC_WPA2 = 4 };

static struct rxdev *wifi_rx(const void *handle)
{
    struct rxdev *d = rx_get(handle);
    return rx_has(d, OPT_WIFI) ? d : NULL;
}

static int is_client(const struct rxdev *d)
{
    return d->wifi_mode == WLAN_CLIENT || d->wifi_mode == WLAN_AP_CLIENT;
}

static int is_ap(const struct rxdev *d)
{
    return d->wifi_mode == WLAN_AP || d->wifi_mode == WLAN_AP_CLIENT;
}

API int32_t rtkGetWiFiMode(void *handle, int32_t *mode)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    if (mode)
        *mode = d ? d->wifi_mode : WLAN_OFF;
    unlock();
    return d != NULL;
}

API int32_t rtkSetWiFiMode(void *handle, int32_t mode)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && mode >= WLAN_OFF && mode <= WLAN_AP_CLIENT;
    if (ok) {
        d->wifi_mode = mode;
        if (!is_client(d))
            d->client_connected = 0;
    }
    unlock();
    return ok;
}

static void add_network(struct rxdev *d, const char *ssid, int enc, int rssi)
{
    if (d->nscan < (int)(sizeof d->scan / sizeof d->scan[0])) {
        struct scanentry *e = &d->scan[d->nscan++];
        snprintf(e->ssid, sizeof e->ssid, "%s", ssid);
        e->enc = enc;
        e->rssi = rssi;
    }
}

/* Takes a snapshot of the networks in range; indexes stay valid until the next scan. */
API int32_t rtkStartWiFiNetworkScan(void *handle)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && is_client(d);
    if (ok) {
        d->nscan = 0;
        add_network(d, SIM_WIFI_SSID, ENC_WEP64, 200);
        add_network(d, "SITE_OFFICE", ENC_WPA2, 150);
        for (int i = 0; i < RX_COUNT; i++) {
            struct rxdev *o = &g_rx[i];
            if (o != d && o->powered && is_ap(o) && o->ap_ssid[0])
                add_network(d, o->ap_ssid, o->ap_enc, 180);
        }
    }
    unlock();
    return ok;
}

API int32_t rtkGetWiFiNetworkScanResult(void *handle, int32_t *count)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    if (count)
        *count = d ? d->nscan : 0;
    unlock();
    return d != NULL;
}

API int32_t rtkGetWiFiScanResultName(void *handle, int32_t index, SSID_INFO *info)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && info && index >= 0 && index < d->nscan;
    if (info) {
        memset(info, 0, sizeof *info);
        if (ok) {
            w_put(info->ssid, 40, d->scan[index].ssid);
            info->eType = d->scan[index].enc;
            info->RSSI = d->scan[index].rssi;
        }
    }
    unlock();
    return ok;
}

API int32_t rtkConnectToAccessPoint(void *handle, int32_t index, const u16 *key)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && is_client(d) && index >= 0 && index < d->nscan &&
             (d->scan[index].enc == ENC_NONE || (key && key[0]));
    if (ok) {
        snprintf(d->client_ssid, sizeof d->client_ssid, "%s", d->scan[index].ssid);
        d->client_rssi = d->scan[index].rssi;
        d->client_connected = 1;
    }
    unlock();
    return ok;
}

API int32_t rtkDisconnectFromAccessPoint(void *handle)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    if (d)
        d->client_connected = 0;
    unlock();
    return d != NULL;
}

API int32_t rtkGetWiFilClientConnectionStatus(void *handle, int32_t *rssi, u16 *ip)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && is_client(d) && d->client_connected;
    if (rssi)
        *rssi = ok ? d->client_rssi : 0;
    w_put(ip, 20, ok ? "192.168.142.23" : "");
    unlock();
    return ok;
}

API int32_t rtkGetWiFiClientConfiguration(void *handle, u16 *ssid)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && is_client(d) && d->client_connected;
    w_put(ssid, 40, ok ? d->client_ssid : "");
    unlock();
    return ok;
}

API int32_t rtkSetWiFiSSIDAndEncryption(void *handle, const u16 *ssid, int32_t type, const u16 *key)
{
    (void)key;
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && ssid && ssid[0];
    if (ok) {
        w_get(d->ap_ssid, sizeof d->ap_ssid, ssid, SIZE_MAX);
        d->ap_enc = type;
    }
    unlock();
    return ok;
}

/* ---- TCP/IP corrections over WiFi (port 2101) ---- */

API int32_t rtkSetTcpIpBase(void *handle, int32_t port)
{
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && port > 0;
    if (ok)
        d->tcp_base = port;
    unlock();
    return ok;
}

API int32_t rtkDisableTcpIpBase(void *handle, int32_t port)
{
    (void)port;
    lock();
    struct rxdev *d = wifi_rx(handle);
    if (d)
        d->tcp_base = 0;
    unlock();
    return d != NULL;
}

API int32_t rtkSetTcpIpRover(void *handle, int32_t port, const u16 *remote_ip, int32_t remote_port)
{
    (void)remote_ip;
    (void)remote_port;
    lock();
    struct rxdev *d = wifi_rx(handle);
    int ok = d && port > 0;
    if (ok)
        d->tcp_rover = port;
    unlock();
    return ok;
}

/* The base a WiFi rover receives over TCP/IP from the access point it joined. */
const struct base *wifi_base(struct rxdev *d)
{
    if (!is_client(d) || !d->client_connected || !d->tcp_rover)
        return NULL;
    if (!strcmp(d->client_ssid, SIM_WIFI_SSID))
        return &g_simbase;
    for (int i = 0; i < RX_COUNT; i++) {
        struct rxdev *o = &g_rx[i];
        if (o != d && o->powered && o->mode == MODE_BASE && o->tcp_base && is_ap(o) && !strcmp(o->ap_ssid, d->client_ssid))
            return &o->base;
    }
    return NULL;
}
