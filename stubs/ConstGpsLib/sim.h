/*
 * Stand-in for the receiver library (ConstGpsLib) and the devices behind it: a small
 * in-process simulation written from the driver's calls, not the real library.
 * It opens no network connection; addresses typed by the user are only checked.
 *
 * The simulated world (for test writers)
 * --------------------------------------
 * Receivers (model numbers as in GpsAPIWrapper.BrimetoModel; names start "Brimeto "):
 *   COM1  Brimeto SPS985  serial 5432A10001  fw 005.42  model 27  internal UHF radio, WiFi, modem
 *   COM2  Brimeto SPS585  serial 5432A10002  fw 005.42  model 42  ("Tennisball") WiFi; no radio,
 *         no radio ports, no modem
 *   COM3  Brimeto SPS986  serial 5432A10003  fw 005.45  model 46  ("Chinstrap") internal UHF
 *         radio, WiFi, modem, options 20 (e-bubble) and 21 (dynamic tilt, INS)
 *   COM4  nothing: rtkConnectToReceiver fails with rtkFailedToConnect (46)
 *   Bluetooth "R8-BT1 5432A10004": Brimeto R10, model 36, fw 005.42, internal 900 MHz radio,
 *         option 20; Bluetooth "GM-SPS986 5432A10003" is the same SPS986 as on COM3
 *   Bluetooth "R8-BT2 5432A10006": Brimeto SPS851, model 15, fw 001.68 (older than some
 *         antennas need), no internal radio and no internal antenna: it uses an external one
 *   TCP/IP: rtkCreateTcpIpConnection(address, port) with a dotted IPv4 address or host name
 *         and port > 0 reaches the internet receiver, Brimeto SPS985 serial 5432A10005 (data
 *         logging option, but no memory installed: option 9 false)
 *   NMEA: any COM port opened with bNMEA = 1 is the internal GPS (serial INTGPS01, firmware
 *         "000.00", empty model name, model = the number passed to rtkConnectToReceiver).
 *         The driver finds its port by probing serial devices named like COM<n> for
 *         "$GP" (e.g. a socat pty linked as /dev/ttyUSBCOM5).
 *   Options 17-19 (subscriptions) are always false. Receivers start as rovers, elevation mask
 *   10, GLONASS on, WAAS/OmniSTAR/RTX off, WiFi off, no calibration (time -1, expiry 720 h).
 * Bluetooth, controller scan: the receivers above, locators "SPPM-A 6001" and
 *   "SPPM-B 6002", "Field Phone", and "NS-501N 8001" and "GS-52N 8002" (receiver names the driver
 *   accepts; no receiver answers a link to them). Receiver scan (option 0): "Trm-UHF 7001" (UHF PacCrest-type
 *   radio, 16 channels), "Trm-928 7002" (900 MHz radio), "Field Phone". Addresses print as
 *   "00:17:E9:A0:10:04". Locators send a text line every 0.5 s until disconnected.
 * Receiver ports (not SPS585, not NMEA): rtkExternalBrimetoRadio and rtkExternalRadio give
 *   ports 2, 3; rtkExternalThirdPartyRadio gives 44, 2, 3. Port 2: cabled UHF radio; port 44:
 *   third-party radio; port 3: empty (only a third-party link opens, and hears nothing).
 *   The port-2 radio of the SPS986 is a PacCrest UHF radio (16 channels), that of the R10 a
 *   900 MHz IP radio (id "EXTERNAL 900 strIPRadioID") set up on network 12.
 * Radios start on channel index 0, network 1, mode 0, rover. UHF: 20 channels, index i =
 *   464.5000 MHz + i * 12.5 kHz (16..19 receive only), modes {0, 1, 2, 5}, spacing 12500,
 *   country 1. 900 MHz: networks 1..40, no channel list.
 * The simulated base "FIELD BASE", station id 3, CMR+, 44.5510 N 123.2710 W 48.2 m (about
 *   130 m from the default position 44.55 N 123.27 W 50 m), antenna 1.80 m, transmits on UHF
 *   channel index 4 in mode 0 (PacCrest radios: protocol 6, link speed 2) and on 900 MHz
 *   network 12; the port-44 radio and the controller radio always hear it; a radio set for a
 *   base (rtkSetRadioMode rover = false) hears nothing. rtkIsStreamingCorrections turns true
 *   150 ms after tuning (each call takes 60 ms). A rover whose incoming correction stream
 *   carries a base goes autonomous (2) -> float (4) after 3 s -> fixed (5) after 7 s. A
 *   receiver put in base mode with an outgoing stream on a radio is a second base on that
 *   radio's channel/network (both on index 4: rtkGetMultipleBases gives 2).
 *   rtkReceiverHasNewBaseInfo turns true (until read) when a rover starts hearing a base after
 *   hearing none or another one.
 * Caster (any well-formed address, port > 0): FIELD_CMRP (CMR+, the field base), VRS_RTCM3
 *   (VRS, RTCM 3, streams after rtkInitializeNonRadioConnection), PREMIUM_CMRX (fee based,
 *   CMRx), NET_INFO (type 0, no data), plus the mount point of each receiver serving one.
 *   Opening with an empty user name or password: rtkConnErrBadUserNameOrPassword (3); an
 *   unknown or type-0 stream: rtkConnErrUnknownVrsStream (2). The receiver's NTRIP client and
 *   server need its modem's PPP link (rtkStartPPP; up 1.5 s later); the first status read
 *   after a start says NTRIP_CONNECTION_IN_PROGRESS (32), then the result.
 * WiFi scan (client or AP+client mode): "BRIMETO_BASE_FIELD" (WEP64; the field base over
 *   TCP/IP once rtkSetTcpIpRover is set), "SITE_OFFICE" (WPA2), and the SSID of each other
 *   receiver in AP mode. Encrypted networks need a non-empty key.
 * Subscriptions: none. RTX/RTX-RAM/xFill dates and the warranty date have wYear 0; OmniSTAR
 *   and VBS report a subscription that expired (2019-01-01 to 2020-01-01).
 * WAAS on: PRNs 131 and 135 tracked; without RTK corrections the solution is SBAS (14).
 * Position, status and satellites need rtkStartAsyncUpdate; rtkPowerCycleReceiver makes them
 * invalid for 2 s. Accuracy h/v: fixed 0.01/0.02, float 0.3/0.5, SBAS 0.6/1.0, autonomous
 * 2.5/5.0. UTC offset 18, battery 85 %, about 12 satellites.
 * Environment: CONSTGPS_BT_NONE=1 (read at scan/connect time) puts every Bluetooth device
 * out of range: scans find 0 devices (a receiver's scan returns false) and Bluetooth connects fail.
 * CONSTGPS_OBSTRUCTION=<degrees> (read at each poll) hides the sky below that elevation: such
 * satellites are not tracked (60 leaves 3 in use: fewer than the four a calibration or a base
 * needs). CONSTGPS_BATTERY=<percent> (read at each status poll) is the receivers' battery level.
 * Tilt (option 20): filtered tilt every tick, within 0.5 degrees of plumb; the e-bubble
 * calibration runs over four progress polls (25..100, then 255) and stores the GPS time it
 * ended, which rtkGetSecondsSinceLastEbubbleCal gives (seconds since the GPS epoch, -1 before
 * any); a calibration lasts rtkGetEbubbleCalibExpiry hours (720 unless set). INS, dynamic
 * model and the INS antenna height (option 21) are kept as set and logged.
 */
#ifndef SIM_H
#define SIM_H

#include <stddef.h>
#include <stdint.h>

#define API __attribute__((visibility("default")))

typedef uint16_t u16;

/* Structures shared with the driver (natural C layout, same order as the C# structs). */
typedef struct { u16 wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

typedef struct {
    u16 strIdentity[20], strName[50], strMeasureTo[120];
    int32_t iType, iMeasureTo, iNotch;
    double dMeasured, dRadius, dOffset;
    u16 strCharCode[10];
    int32_t iIniTypeIndex;
    double dTrueVerticalOffset;
    int32_t eErrorCode;
} RTK_ANTENNAINFO;

typedef struct { u16 strSerialNumber[100], strFirmwareVersion[100], strModelName[100]; } RTK_RECEIVERINFO;
typedef struct { int32_t iBaudRate, iParity, iPort, bNMEA; } RTK_COMSETTINGS;
typedef struct { int32_t bOpen, bPaused; uint32_t dwBytesRead; } RTK_CONNECTIONSTATUS;

typedef struct {
    u16 sServerName[100];
    uint32_t iPort;
    u16 sUserName[50], sPassword[50], sStream[100];
} RTK_NTRIPSETTINGS;

typedef struct {
    u16 sServerName[100];
    uint32_t iPort;
    u16 sUserName[50], sPassword[50], sStream[100];
    int32_t iIBSSMode;
} RTK_NTRIPCLIENT_SETTINGS;

typedef struct {
    u16 strCasterAddress[50], strMountPoint[50], sUserName[50], sPassword[50];
    int32_t iPort, iCMRType, iRTCMType;
} RTK_NTRIPSERVER_SETTINGS;

typedef struct {
    u16 sName[100], sDescription[200];
    int32_t eStreamType, bFeeBased, bIsVrs, bNeedNMEAPosition, cAuthenticationType;
    double dLat, dLng;
} RTK_STREAMINFO;

typedef struct {
    int32_t bIsSupportedBrimetoRadio, bIsInternalToReceiver, bIsInternalToController, eRadioSpeed;
    u16 strRadioId[100];
    int32_t bIsPacCrestRadio;
} RTK_RADIOINFO;

typedef struct { int32_t iChannel; uint32_t dwFrequency; int32_t bTx; } RTK_RADIOCHANNELINFO;
typedef struct { RTK_ANTENNAINFO Antenna; int32_t iSelectedStationIndex, bOmnistar; } RTK_ROVERINPUTDATA;

typedef struct {
    u16 strName[100], strDescription[200];
    double dLat, dLng, dHt;
    RTK_ANTENNAINFO Antenna;
    int32_t iTimeDelay, iNumOfBases, iIndexOfBase, correctionType, iStationId;
} RTK_BASEINPUTDATA_NEW;

/* Fields common to the V3 position output and the full one (up to the antenna). */
#define POSITION_FIELDS                                                            \
    int32_t bValidData;                                                            \
    double dLat, dLng, dHt, dEcefX, dEcefY, dEcefZ, dHdop, dVdop, dPdop, dHRms, dVRms; \
    float fSigmaN, fSigmaE, fSigmaU;                                               \
    int32_t iNumSatLock, iNumSatAvail, lGpsTime, iGpsWeek, iUTCOffset;             \
    SYSTEMTIME gpsTimeInUTC;                                                       \
    uint32_t dwTickCount;                                                          \
    int32_t eQuality, eSolutionType;                                               \
    double dHeading, dSpeed, dLocalHeading, dVelocity, dVerticalVelocity;         \
    double dBaseLatitude, dBaseLongitude, dBaseHeight;                             \
    int32_t eBaseQuality, iReceiverOperationMode, iOmnistarOperationMode, iElevCutoff, iNumSatsUsedInPos;

typedef struct { POSITION_FIELDS double RoverBaseAntenna_Ht; } RTK_POSITIONOUTPUTDATA_V3;
typedef struct { POSITION_FIELDS RTK_ANTENNAINFO RoverBaseAntenna; } RTK_POSITIONOUTPUTDATA;

typedef struct {
    int32_t bBaseInfoReceived, bBasePosReceived;
    double dX, dY, dZ;
    u16 strBaseName[100];
    uint8_t bBaseStationIndex;
    RTK_POSITIONOUTPUTDATA basePosition;
} RTK_BASEINFO;

typedef struct {
    int32_t bValidData;
    double dLat, dLng, dHt, dHdop, dVdop, dPdop, dHRms, dVRms;
    float fSigmaN, fSigmaE, fSigmaU;
    int32_t iNumSatLock, iNumSatAvail, lGpsTime, iGpsWeek, iUTCOffset, eQuality, eSolutionType, eMode, iBattery;
    double dFreeMemoryInDecHrs;
    int32_t iReception;
    double dSignalLatency;
    int32_t iPortStatus;
} RTK_STATUSOUTPUTDATA_V3;

typedef struct {
    int32_t iPrn;
    double dAzi, dElev, dSnr;
    int32_t bUsedInPos, bUsedInFix, bHealthy, eSvType;
} RTK_SVINFO;

typedef struct { int32_t bValidData, iNumSatsLocked, iNumSatsUsedInPos, iNumSatsUsedInFix; RTK_SVINFO SvList[50]; } RTK_SVOUTPUTDATA;
typedef struct { u16 sFileName[9]; int32_t iRecordInterval; u16 sStationName[16], sStationCode[16]; } RTK_STATICRECORDINFO;

typedef struct {
    int32_t bValidData, bIsOmnistarOn;
    u16 strOmnistarSv[20];
    double dEbNo, dCNo;
    int32_t eStatus;
} RTK_OMNISTARINFO;

typedef struct {
    int32_t bActive, eEngineModeUsed, iStartingYear, iStartingMonth, iStartingDate;
    int32_t iExpirationYear, iExpirationMonth, iExpirationDate, eSubscribedEngineMode;
    double dThresholdH, dThresholdV;
    int32_t iReceiverOperationMode, iOmnistarOperationMode, bAutoSeeding, bDynamicSeeding, eSeedQuality, bValidData;
} RTK_OMNISTARSTATUSINFO;

typedef struct { int32_t iStartingYear, iStartingMonth, iStartingDate, iExpirationYear, iExpirationMonth, iExpirationDate; } RTK_OMNISTARVBSINFO;
typedef struct { u16 strCPN[50], strUsername[50], strPassword[50]; int32_t iCID; } RTK_PPP_SETTINGS;
typedef struct { int32_t ppp, client, server; } RTK_NTRIP_STATUS;
typedef struct { int32_t bPresent, bPower, sim, network, ppp; } RTK_KNEX_STATUS;
typedef struct { u16 ssid[40]; int32_t eType, RSSI; } SSID_INFO;
typedef struct { int32_t iBaseStationId, iReceptionPercentage, iLastHeardTime; } RTK_BASESTATIONINFO;

typedef struct {
    int32_t lGpsTime, iGpsWeek, iUTCOffset;
    uint32_t dwTickCount;
    uint8_t bAccelerometerStatus, bBubbleFlags;
    double dAccelX_Pitch, dAccelY_Roll, dResidualX2, dResidualY2, dResidualXY, dTiltX, dTiltY, dTilt, dResidual;
} RTK_TILT_DATA_FILTERED;

typedef struct {
    int32_t lGpsTime, iGpsWeek, iUTCOffset;
    uint32_t dwTickCount;
    uint8_t bAccelerometerStatus, bGyroStatus, bMagnetometerStatus, bCompensatedPosFlags;
    double dEcefGroundX, dEcefGroundY, dEcefGroundZ;
    float fVarianceX2, fVarianceXY, fVarianceXZ, fVarianceY2, fVarianceYZ, fVarianceZZ;
    double dRotationX, dRotationY, dRotationZ;
    float fRotationX2, fRotationXY, fRotationXZ, fRotationY2, fRotationYZ, fRotationZZ;
    uint8_t bMagnetometerStrengthQuality, bMagnetometerDirectionQuality;
    double dEcefApcX, dEcefApcY, dEcefApcZ;
} RTK_TILT_COMPENSATED_POS_DATA;

typedef struct {
    int32_t iUTCOffset;
    uint32_t dwTickCount;
    int32_t lGpsTime, iGpsWeek;
    uint8_t bIMUalignmentStatus, bGPSquality;
    double dLatitudeDegrees, dLongitudeDegrees, dAltitudeMeters;
    float fNorthVelocityMperS, fEastVelocityMperS, fDownVelocityMperS, fTotalSpeedMperS;
    double dRollDegrees, dPitchDegrees, dHeadingDegrees, dTrackAngleDegrees;
    float fAngularRateXdegPerS, fAngularRateYdegPerS, fAngularRateZdegPerS;
    float fLongitudinalAccelX, fTraverseAccelY, fDownAccelZ;
} RTK_TILT_INS_SOLUTION_DATA;

typedef struct { u16 utilityLocatorString[100]; } RTK_UTILITY_LOCATOR_DATA;

typedef void (*logger_fn)(int32_t level, const u16 *message);
typedef int32_t (*bt_filter_fn)(const u16 *name, void *context);
typedef void (*tilt_fn)(RTK_TILT_DATA_FILTERED *data);
typedef void (*comp_fn)(RTK_TILT_COMPENSATED_POS_DATA *data);
typedef void (*ins_fn)(RTK_TILT_INS_SOLUTION_DATA *data);
typedef void (*locator_fn)(RTK_UTILITY_LOCATOR_DATA *data);

/* Values of the driver's enums used here. */
enum { LOG_DEBUG = 1, LOG_ERROR = 2, LOG_INFO = 4 };
enum { SOL_AUTONOMOUS = 2, SOL_FLOAT = 4, SOL_FIXED = 5, SOL_SBAS = 14 };
enum { MODE_BASE = 1, MODE_ROVER = 2, MODE_NMEA = 4 };
enum { STREAM_UNKNOWN = 0, STREAM_CMRPLUS = 2, STREAM_RTCM30 = 7, STREAM_CMRX = 8 };
enum { NTRIP_NOT_RUNNING = 0, NTRIP_RUNNING = 1, NTRIP_UNKNOWN_STREAM = 2, NTRIP_UNAUTHORIZED = 3,
       NTRIP_UNSOLVED_DOMAIN = 9, NTRIP_CASTER_UNAVAILABLE = 11, NTRIP_ALREADY_CONNECTED = 13,
       NTRIP_NO_OUTPUT_STREAM = 14, NTRIP_IN_PROGRESS = 32 };
enum { CONN_ERR_NONE = 0, CONN_ERR = 1, CONN_ERR_STREAM = 2, CONN_ERR_LOGIN = 3, CONN_ERR_HANDLE = 4 };
enum { OPT_BT, OPT_VRS, OPT_CMR_IN, OPT_CMR_OUT, OPT_FORCE_FLOAT, OPT_LOC1, OPT_LOC2, OPT_RTCM30,
       OPT_LOGGING, OPT_MEMORY, OPT_CMRX_IN, OPT_CMRX_OUT, OPT_L2_OFF, OPT_RTCM_IN, OPT_RTCM_OUT,
       OPT_WIFI, OPT_RTX, OPT_RTX_SUB, OPT_XFILL_SUB, OPT_RTXRAM_SUB, OPT_EBUBBLE, OPT_TILT, OPT_COUNT };
#define OPT(x) (1u << (x))

/* Constants of the simulated world. */
#define DEG (3.14159265358979323846 / 180.0)
#define HOME_LAT (44.55 * DEG)
#define HOME_LNG (-123.27 * DEG)
#define HOME_HT 50.0
#define SIM_CHANNEL 4
#define SIM_MODE 0
#define SIM_NETWORK 12
#define SIM_WIFI_SSID "BRIMETO_BASE_FIELD"
#define UTC_OFFSET 18
#define TILT_MAX (0.5 * DEG)

/* A base station as a rover sees it. */
struct base {
    char name[100];
    double lat, lng, ht, ant_ht;
    int station, type;
};

enum radio_kind { R_INTERNAL, R_CABLED, R_BT, R_CONTROLLER, R_THIRDPARTY };

struct radiodev {
    const char *id;
    int kind, mhz, pac, supported, present, nchan;
    unsigned channel, network;
    int basemode, rover, pac_protocol, pac_link;
    uint64_t tuned_at;
};

struct obj {
    uint32_t magic;
    int kind, refs;
    struct obj *next;
};

enum obj_kind { K_CONN = 1, K_RECEIVER, K_RADIO, K_NTRIPSERVER, K_LOCATOR };
enum conn_type { C_COM, C_TCP, C_BT, C_PORT, C_NTRIP };

struct rxdev;

struct conn {
    struct obj o;
    int type, open, paused, corr_type;
    uint32_t bytes;
    uint64_t bytes_at;
    int port, nmea;                 /* COM and receiver ports */
    uint64_t bt_addr;               /* Bluetooth */
    int bt_connected;
    struct rxdev *rx;               /* receiver port: its receiver */
    struct radiodev *rdev;          /* the radio behind the connection, if any */
    char host[100], user[50], pass[50], stream[100];   /* NTRIP */
    uint32_t host_port;
    int last_err, vrs_init;
    struct base vrs;
};

/* Handles other than receivers and connections. */
struct radio { struct obj o; struct radiodev *dev; struct conn *conn; };
struct server { struct obj o; struct conn *conn; };
struct locator { struct obj o; struct conn *conn; const char *name; locator_fn cb; unsigned lines; };

struct scanentry { char ssid[40]; int enc, rssi; };

struct rxdev {
    /* identity */
    int model, opts, flags, loc_mode;
    const char *name, *serial, *fw;
    struct radiodev intradio, cabled, geo, empty;
    /* connection state */
    int handles, powered, async, status_paused, iter_type, iter_idx;
    uint64_t reboot_until;
    /* receiver settings */
    int mode, static_mode, surveying, elev_mask, auto_base;
    int glonass, galileo, compass, qzss, waas, omnistar, rtx, dyn_seed, auto_seed, motion_static, seeded;
    double thr_h, thr_v;
    RTK_ANTENNAINFO antenna;
    char last_key[12];
    RTK_STATUSOUTPUTDATA_V3 last_status;   /* what a paused status thread keeps reporting */
    /* corrections */
    struct conn *incoming;
    int selected_station, new_base;
    const struct base *corr_base, *last_base;
    uint64_t corr_since;
    /* base mode */
    struct base base;
    char base_desc[200];
    struct radiodev *base_radio;
    int tcp_base;
    /* WiFi */
    int wifi_mode, ap_enc, client_connected, client_rssi, tcp_rover, nscan;
    char ap_ssid[40], client_ssid[40];
    struct scanentry scan[8];
    /* modem and NTRIP */
    int ppp_on, client_target, client_reads, server_target, server_reads;
    uint64_t ppp_since;
    char client_host[100], client_user[50], client_pass[50], client_stream[100];
    char server_mount[50];
    struct base client_vrs;
    /* Bluetooth radios linked by the receiver: [0] rover, [1] base */
    struct radiodev *bt_link[2];
    /* tilt */
    tilt_fn cb_tilt;
    comp_fn cb_comp;
    ins_fn cb_ins;
    double tilt_x, tilt_y;
    int cal_running, cal_calls, cal_ok, cal_time, cal_expiry, ins, dyn_model;
};

enum rx_flags { F_L5 = 1, F_DGPS_OUT = 2, F_DGPS_IN = 4, F_OMNISTAR = 8, F_PORTS = 16, F_MODEM = 32, F_NMEA = 64, F_INTRADIO = 128 };
enum { RX_COM1, RX_COM2, RX_COM3, RX_R10, RX_SPS851, RX_NET, RX_NMEA, RX_COUNT };

enum { EV_TILT, EV_COMP, EV_INS, EV_LOCATOR };
struct event {
    int type;
    union { tilt_fn tilt; comp_fn comp; ins_fn ins; locator_fn loc; } fn;
    union {
        RTK_TILT_DATA_FILTERED tilt;
        RTK_TILT_COMPENSATED_POS_DATA comp;
        RTK_TILT_INS_SOLUTION_DATA ins;
        RTK_UTILITY_LOCATOR_DATA loc;
    } d;
};
#define MAX_EVENTS 32

struct gpstime { int32_t week, ms; int32_t seconds; uint32_t tick; SYSTEMTIME utc; };

/* Internal helpers, shared by the source files but not exported. */
#pragma GCC visibility push(hidden)

extern struct rxdev g_rx[RX_COUNT];
extern const struct base g_simbase;

/* core.c */
void lock(void);
void unlock(void);
uint64_t now_ms(void);
void sleep_ms(int ms);
void gps_now(struct gpstime *t);
double noise(double amplitude);
void w_put(u16 *dst, size_t cap, const char *src);
void w_get(char *dst, size_t cap, const u16 *src, size_t max_units);
int addr_valid(const char *address);
void sim_log(int level, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
void *obj_new(int kind, size_t size);
void *obj_get(const void *handle, int kind);
struct obj *obj_list(void);
void obj_ref(void *o);
void obj_unref(void *o);
struct conn *conn_new(int type);
void ticker_need(void);
void llh_to_ecef(double lat, double lng, double ht, double *x, double *y, double *z);

/* receiver.c */
void world_init(void);
struct rxdev *rx_get(const void *handle);
int rx_has(const struct rxdev *d, int option);
void rx_release(struct obj *o);
void pos_fill(struct rxdev *d, int sol, const struct base *b, double lat, double lng, double ht,
              RTK_POSITIONOUTPUTDATA_V3 *p);

/* radio.c */
void radio_world_init(void);
void radio_init(struct radiodev *r, const char *id, int kind, int mhz, int nchan);
void *radio_open(struct radiodev *dev, struct conn *c);
void radio_release(struct obj *o);
struct radiodev *radio_dev(const void *handle);

/* base.c */
int conn_bases(struct conn *c, const struct base **out, int max);
int conn_streaming(struct conn *c);
int rx_solution(struct rxdev *d, const struct base **b);

/* ntrip.c */
int ntrip_open(struct conn *c);
int ntrip_bases(struct conn *c, const struct base **out);
const struct base *ntrip_client_base(struct rxdev *d);
void server_release(struct obj *o);

/* wifi.c */
const struct base *wifi_base(struct rxdev *d);

/* tilt.c */
int tilt_collect(struct event *ev, int max, unsigned tick);

/* bt.c */
void bt_world_init(void);
int locator_collect(struct event *ev, int max, unsigned tick);
void locator_release(struct obj *o);

#pragma GCC visibility pop

#endif
