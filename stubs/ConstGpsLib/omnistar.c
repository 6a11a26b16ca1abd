/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: SBAS (WAAS), OmniSTAR, RTX and xFill, and the checks
 * behind them. No receiver holds a valid subscription or a warranty date, and nothing
 * here changes that.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <string.h>

enum { OS_OFF = 0, OS_TRACKING = 5 };
enum { SEED_GOOD = 1, SEED_NONE = 6 };

/* ---- SBAS ---- */

API int32_t rtkSupportsWAAS(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d != NULL;
}

API int32_t rtkEnableWAAS(void *handle, int32_t on)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->waas = on != 0;
    unlock();
    return d != NULL;
}

API int32_t rtkIsWAASEnabled(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int r = d && d->waas;
    unlock();
    return r;
}

/* SBAS system of a satellite: 0 WAAS, 1 EGNOS, 2 MSAS, 3 GAGAN. */
API int32_t rtkGetWAASMode(int32_t prn, int32_t *mode)
{
    static const struct { int prn, mode; } table[] = {
        { 131, 0 }, { 133, 0 }, { 135, 0 }, { 138, 0 },
        { 120, 1 }, { 121, 1 }, { 123, 1 }, { 124, 1 }, { 126, 1 }, { 136, 1 },
        { 129, 2 }, { 137, 2 }, { 127, 3 }, { 128, 3 }, { 132, 3 },
    };
    for (size_t i = 0; i < sizeof table / sizeof table[0]; i++)
        if (table[i].prn == prn) {
            if (mode)
                *mode = table[i].mode;
            return 1;
        }
    return 0;
}

/* ---- OmniSTAR: the satellite is tracked once enabled, but no service is subscribed ---- */

static struct rxdev *omni_rx(const void *handle)
{
    struct rxdev *d = rx_get(handle);
    return d && (d->flags & F_OMNISTAR) ? d : NULL;
}

API int32_t rtkSupportsOmnistar(void *handle)
{
    lock();
    struct rxdev *d = omni_rx(handle);
    unlock();
    return d != NULL;
}

API int32_t rtkEnableOmnistar(void *handle, int32_t on)
{
    lock();
    struct rxdev *d = omni_rx(handle);
    if (d)
        d->omnistar = on != 0;
    unlock();
    return d != NULL;
}

API int32_t rtkIsOmnistarEnabled(void *handle)
{
    lock();
    struct rxdev *d = omni_rx(handle);
    int r = d && d->omnistar;
    unlock();
    return r;
}

API int32_t rtkGetOmnistarSv(void *handle, RTK_OMNISTARINFO *info)
{
    lock();
    struct rxdev *d = omni_rx(handle);
    if (info) {
        memset(info, 0, sizeof *info);
        if (d) {
            info->bValidData = 1;
            info->bIsOmnistarOn = d->omnistar;
            w_put(info->strOmnistarSv, 20, d->omnistar ? "LBAND-W" : "");
            info->dEbNo = d->omnistar ? 12.5 : 0.0;
            info->dCNo = d->omnistar ? 45.0 : 0.0;
            info->eStatus = d->omnistar ? OS_TRACKING : OS_OFF;
        }
    }
    unlock();
    return d && info;
}

/* Every receiver reports a subscription that ran from 2019-01-01 to 2020-01-01: expired
 * (a failed read would count as subscribed in the driver). */
API int32_t rtkGetOmnistarEngineStatus(void *handle, RTK_OMNISTARSTATUSINFO *info)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (info) {
        memset(info, 0, sizeof *info);
        if (d) {
            info->iStartingYear = 2019;
            info->iStartingMonth = 1;
            info->iStartingDate = 1;
            info->iExpirationYear = 2020;
            info->iExpirationMonth = 1;
            info->iExpirationDate = 1;
            info->dThresholdH = d->thr_h;
            info->dThresholdV = d->thr_v;
            info->iReceiverOperationMode = d->motion_static;
            info->bAutoSeeding = d->auto_seed;
            info->bDynamicSeeding = d->dyn_seed;
            info->eSeedQuality = d->seeded ? SEED_GOOD : SEED_NONE;
            info->bValidData = 1;
        }
    }
    unlock();
    return d && info;
}

API int32_t rtkGetOmnistarVBSInfo(void *handle, RTK_OMNISTARVBSINFO *info)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (info)
        *info = d ? (RTK_OMNISTARVBSINFO){ 2019, 1, 1, 2020, 1, 1 } : (RTK_OMNISTARVBSINFO){ 0 };
    unlock();
    return d && info;
}

API int32_t rtkSetOmnistarSeedingPosition(void *handle, double lat, double lng, double ht, double sn, double se,
                                          double su)
{
    (void)lat, (void)lng, (void)ht, (void)sn, (void)se, (void)su;
    lock();
    struct rxdev *d = omni_rx(handle);
    if (d)
        d->seeded = 1;
    unlock();
    return d != NULL;
}

static int set_seeding(void *handle, int dynamic, int on)
{
    lock();
    struct rxdev *d = omni_rx(handle);
    if (d)
        *(dynamic ? &d->dyn_seed : &d->auto_seed) = on != 0;
    unlock();
    return d != NULL;
}

API int32_t rtkSetOmnistarDynamicSeeding(void *handle, int32_t on) { return set_seeding(handle, 1, on); }
API int32_t rtkSetOmnistarAutoSeeding(void *handle, int32_t on) { return set_seeding(handle, 0, on); }

API int32_t rtkStartOmnistarGSOF(void *handle)
{
    return rtkSupportsOmnistar(handle);
}

API int32_t rtkSetReceiverMotion(void *handle, int32_t is_static)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->motion_static = is_static != 0;
    unlock();
    return d != NULL;
}

/* ---- RTX and xFill: can be switched on, never subscribed ---- */

static struct rxdev *rtx_rx(const void *handle)
{
    struct rxdev *d = rx_get(handle);
    return rx_has(d, OPT_RTX) ? d : NULL;
}

API int32_t rtkEnableRtx(void *handle, int32_t on)
{
    lock();
    struct rxdev *d = rtx_rx(handle);
    if (d)
        d->rtx = on != 0;
    unlock();
    return d != NULL;
}

API int32_t rtkIsRtxEnabled(void *handle)
{
    lock();
    struct rxdev *d = rtx_rx(handle);
    int r = d && d->rtx;
    unlock();
    return r;
}

/* No subscription: both dates come back with wYear 0. */
static int no_dates(void *handle, SYSTEMTIME *start, SYSTEMTIME *end)
{
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    if (start)
        memset(start, 0, sizeof *start);
    if (end)
        memset(end, 0, sizeof *end);
    return d != NULL;
}

API int32_t rtkGetRTXSubscriptionDates(void *h, SYSTEMTIME *s, SYSTEMTIME *e) { return no_dates(h, s, e); }
API int32_t rtkGetRTXRAMSubscriptionDates(void *h, SYSTEMTIME *s, SYSTEMTIME *e) { return no_dates(h, s, e); }
API int32_t rtkGetxFillSubscriptionDates(void *h, SYSTEMTIME *s, SYSTEMTIME *e) { return no_dates(h, s, e); }

/* No warranty date: wYear 0. */
API int32_t rtkBrimetoGetWarrantyExpiryDate(void *handle, SYSTEMTIME *date)
{
    return no_dates(handle, date, NULL);
}

/* Every 2-bit region field of the fence word reads 0 (normal). */
API int32_t rtkGetRTXFenceControls(void *handle, uint16_t *fence)
{
    lock();
    struct rxdev *d = rtx_rx(handle);
    unlock();
    if (fence)
        *fence = 0;
    return d != NULL;
}

API int32_t rtkQuickStartRtx(void *handle, double x, double y, double z, double antenna_height)
{
    (void)x, (void)y, (void)z, (void)antenna_height;
    lock();
    struct rxdev *d = rtx_rx(handle);
    unlock();
    return d != NULL;
}

API int32_t rtkSetBandWidthLimit(void *handle, int32_t port, int32_t limit, int32_t output_type)
{
    (void)port, (void)limit, (void)output_type;
    lock();
    struct rxdev *d = rx_get(handle);
    unlock();
    return d != NULL;
}
