/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a simulation,
 * not the real library. This file: the receivers' tilt sensor (electronic bubble and its
 * calibration, option 20), tilt compensation and INS (option 21), and their callbacks.
 */
#define _GNU_SOURCE
#include "sim.h"

#include <math.h>
#include <string.h>

#define ACCEL_OK 0x23          /* initialised | calibration complete | 3D calibration ok */
#define ACCEL_CALIBRATING 0x25 /* initialised | calibration in progress | 3D calibration ok */
#define BUBBLE_DATA_VALID 1
#define CAL_STEP 25
#define CAL_DONE 255
#define RAD2DEG (180.0 / 3.14159265358979323846)

static struct rxdev *tilt_rx(const void *handle, int option)
{
    struct rxdev *d = rx_get(handle);
    return rx_has(d, option) ? d : NULL;
}

API int32_t rtkSetFilteredTiltDataCallback(void *handle, tilt_fn callback)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    if (d) {
        d->cb_tilt = callback;
        ticker_need();
    }
    unlock();
    return d != NULL;
}

API int32_t rtkSetTiltCompensatedPosDataCallback(void *handle, comp_fn callback)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_TILT);
    if (d) {
        d->cb_comp = callback;
        ticker_need();
    }
    unlock();
    return d != NULL;
}

API int32_t rtkSetTiltINSsolutionCallback(void *handle, ins_fn callback)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_TILT);
    if (d) {
        d->cb_ins = callback;
        ticker_need();
    }
    unlock();
    return d != NULL;
}

/* One round of callback data for every connected receiver (caller holds the lock). */
int tilt_collect(struct event *ev, int max, unsigned tick)
{
    int n = 0;
    for (int i = 0; i < RX_COUNT; i++) {
        struct rxdev *d = &g_rx[i];
        struct gpstime t;
        if (!d->powered || !d->handles || !(d->cb_tilt || d->cb_comp || d->cb_ins))
            continue;
        gps_now(&t);
        d->tilt_x = fmax(-TILT_MAX, fmin(TILT_MAX, d->tilt_x + noise(0.0005)));
        d->tilt_y = fmax(-TILT_MAX, fmin(TILT_MAX, d->tilt_y + noise(0.0005)));
        if (d->cb_tilt && n < max) {
            ev[n].type = EV_TILT;
            ev[n].fn.tilt = d->cb_tilt;
            ev[n].d.tilt = (RTK_TILT_DATA_FILTERED){
                t.ms, t.week, UTC_OFFSET, t.tick, d->cal_running ? ACCEL_CALIBRATING : ACCEL_OK, BUBBLE_DATA_VALID,
                d->tilt_x, d->tilt_y, 0, 0, 0, d->tilt_x, d->tilt_y, hypot(d->tilt_x, d->tilt_y), 0 };
            n++;
        }
        if (tick % 2)
            continue;
        const struct base *b;
        int sol = rx_solution(d, &b);
        double gx, gy, gz, ax, ay, az, pole = d->antenna.dMeasured;
        llh_to_ecef(HOME_LAT, HOME_LNG, HOME_HT, &gx, &gy, &gz);
        llh_to_ecef(HOME_LAT, HOME_LNG, HOME_HT + (pole > 0 && pole < 100 ? pole : 0), &ax, &ay, &az);
        if (d->cb_comp && n < max) {
            uint8_t flags = (d->ins ? 0 : 0x01) | (sol == SOL_FIXED ? 0 : 0x20);
            ev[n].type = EV_COMP;
            ev[n].fn.comp = d->cb_comp;
            ev[n].d.comp = (RTK_TILT_COMPENSATED_POS_DATA){
                t.ms, t.week, UTC_OFFSET, t.tick, ACCEL_OK, ACCEL_OK, 1, flags, gx, gy, gz,
                1e-4f, 0, 0, 1e-4f, 0, 4e-4f, d->tilt_x, d->tilt_y, 0.0, 1e-5f, 0, 0, 1e-5f, 0, 1e-4f, 3, 3, ax, ay, az };
            n++;
        }
        if (d->cb_ins && n < max) {
            ev[n].type = EV_INS;
            ev[n].fn.ins = d->cb_ins;
            ev[n].d.ins = (RTK_TILT_INS_SOLUTION_DATA){
                UTC_OFFSET, t.tick, t.ms, t.week, d->ins ? 4 : 0, sol == SOL_FIXED ? 4 : sol == SOL_FLOAT ? 5 : 1,
                HOME_LAT * RAD2DEG, HOME_LNG * RAD2DEG, HOME_HT, 0, 0, 0, 0,
                d->tilt_y * RAD2DEG, d->tilt_x * RAD2DEG, 90.0, 0.0, 0, 0, 0, 0, 0, 0 };
            n++;
        }
    }
    return n;
}

/* ---- electronic bubble calibration: progress 25, 50, 75, 100 over four polls, then 255 ---- */

API int32_t rtkCalibrateTiltEbubble(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    if (d) {
        d->cal_running = 1;
        d->cal_calls = 0;
    }
    unlock();
    return d != NULL;
}

API int32_t rtkGetEbubbleCalibProgress(void *handle)
{
    int progress = -1;
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    if (d && d->cal_running && ++d->cal_calls * CAL_STEP <= 100) {
        progress = d->cal_calls * CAL_STEP;
    } else if (d && d->cal_running) {
        struct gpstime t;
        gps_now(&t);
        d->cal_running = 0;
        d->cal_ok = 1;
        d->cal_time = t.seconds;
        progress = CAL_DONE;
    } else if (d) {
        progress = d->cal_ok ? CAL_DONE : 0;
    }
    unlock();
    return progress;
}

API int32_t rtkGetEbubbleCalibStatus(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    int ok = d && d->cal_ok && !d->cal_running;
    unlock();
    return ok;
}

API int32_t rtkAbortCalibrateEbubble(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    if (d)
        d->cal_running = 0;
    unlock();
    return d != NULL;
}

/* Time of the last calibration in seconds since the GPS epoch, -1 before any. */
API int32_t rtkGetSecondsSinceLastEbubbleCal(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    int r = d ? d->cal_time : -1;
    unlock();
    return r;
}

API int32_t rtkGetEbubbleCalibExpiry(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    int r = d ? d->cal_expiry : -1;
    unlock();
    return r;
}

API int32_t rtkSetEbubbleCalibExpiry(void *handle, int32_t hours)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    if (d)
        d->cal_expiry = hours;
    unlock();
    return d != NULL;
}

API int32_t rtkSendEbubbleSmoothingDepth(void *handle, int32_t depth)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_EBUBBLE);
    unlock();
    return d && depth >= 0;
}

/* ---- INS and dynamic model ---- */

API int32_t rtkINSenabled(void *handle)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_TILT);
    int r = d ? d->ins : -1;
    unlock();
    return r;
}

API int32_t rtkEnableINS(void *handle, int32_t enable)
{
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_TILT);
    if (d)
        d->ins = enable != 0;
    unlock();
    if (d)
        sim_log(LOG_DEBUG, "%s: INS %s", d->name, enable ? "enabled" : "disabled");
    return d != NULL;
}

API int32_t rtkSetINSantennaHeight(void *handle, RTK_ANTENNAINFO *antenna)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d && antenna)
        d->antenna = *antenna;
    unlock();
    if (d && antenna)
        sim_log(LOG_DEBUG, "%s: INS antenna height %.3f m", d->name, antenna->dMeasured);
    return d && antenna;
}

API int32_t rtkCurrentDynamicModel(void *handle)
{
    lock();
    struct rxdev *d = rx_get(handle);
    int r = d ? d->dyn_model : -1;
    unlock();
    return r;
}

API int32_t rtkSetDynamicModel(void *handle, int32_t model)
{
    lock();
    struct rxdev *d = rx_get(handle);
    if (d)
        d->dyn_model = model;
    unlock();
    if (d)
        sim_log(LOG_DEBUG, "%s: dynamic model %d", d->name, model);
    return d != NULL;
}

API int32_t rtkEnableStaticBenchTestingINS(void *handle, int32_t enable, float heading)
{
    (void)enable;
    (void)heading;
    lock();
    struct rxdev *d = tilt_rx(handle, OPT_TILT);
    unlock();
    return d != NULL;
}
