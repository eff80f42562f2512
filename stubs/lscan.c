/* Stand-in for the scanner's native live-scan library (libLScan.so), for machines without the
 * scanner. It plays the devices and their driver for Norrorel.LiveScan's LiveScanExternals.
 *
 * Settings (environment variables):
 *   LSCAN_DEVICES  devices, "make,model,serial,type[,date];..."; default one device. An entry
 *                  that begins with '+' is plugged in about 200 ms after the library initializes:
 *                  enumeration leaves it out until then, and the device-added callback gets it.
 *   LSCAN_HIDS     HID triggers present, "productId:vendorId,..."; default none
 *   LSCAN_PLATEN   a PGM (P5) file: what lies on the platen; with none the platen is blank and
 *                  only a trigger captures
 * Return values are the ResultCode numbers of the managed library. Images are handed over as
 * Mono's HBITMAP, a libgdiplus bitmap, and freed after the callback returns. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { OK = 0, CALIBRATION = 1, DEVICE_ERROR = 2, NOT_OPEN = 5, INVALID_HANDLE = 7,
       INVALID_OPERATION = 10, INVALID_PARAMETER = 11, NULL_PARAMETER = 15, NOT_INITIALIZED = 13 };

typedef void (*event_cb)(void *args, void *data);
typedef void (*end_cb)(intptr_t result, void *data);
typedef void (*init_end_cb)(int result, void *data);
typedef void (*enum_cb)(void *device, void *data, int *cancel);

/* libgdiplus */
int GdiplusStartup(uintptr_t *token, const void *input, void *output);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
int GdipCreateHBITMAPFromBitmap(void *bitmap, void **hbitmap, uint32_t background);
int GdipDisposeImage(void *image);

#define MAX_DEVICES 8
#define MAX_TRIGGERS 16

typedef struct {            /* NativeDeviceInformation */
    intptr_t handle;
    int type;
    char make[64], date[32], model[64], serial[64];
} device_info;

typedef struct {
    device_info info;
    int pending, open, acquiring, trigger, cancel;
    int auto_trigger, blank_recal, buttons, data_present, hid_enabled, keep_light, roll_one_way, splicer;
    int still_ms, bandwidth, slap_speed, print_type, manual;
    double clear_threshold;
    int usage[12];
    end_cb acquire_end;
    event_cb frame, capture_end;
    void *data;
    pthread_t worker;
} device;

typedef struct { intptr_t handle; int product, vendor; } hid_args;              /* connected change */
typedef struct { void *report; int size; int state; } hid_report;              /* custom data */
typedef struct { void *bitmap; int width, height, resolution; } frame_args;
typedef struct { void *bitmap; void *raw; int schema, reset_ms, width, height, resolution; } capture_args;
typedef struct { int used, product, vendor; event_cb data_cb; void *data; } trigger;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized, init_count, device_count;
static device devices[MAX_DEVICES];
static trigger triggers[MAX_TRIGGERS];
static event_cb device_added, hid_changed;
static char last_error[256] = "";

static int fail(int code, const char *text)
{
    snprintf(last_error, sizeof last_error, "%s", text);
    return code;
}

static device *find(intptr_t handle)
{
    return handle >= 1 && handle <= device_count && !devices[handle - 1].pending ? &devices[handle - 1] : NULL;
}

#define CHECK_DEVICE(d, h) \
    if (!initialized) return fail(NOT_INITIALIZED, "The library is not initialized."); \
    device *d = find(h); \
    if (!d) return fail(INVALID_HANDLE, "Unknown device handle.");

static void load_devices(void)
{
    const char *list = getenv("LSCAN_DEVICES");
    char buf[1024];
    snprintf(buf, sizeof buf, "%s", list && *list ? list : "Norrorel,LS1000,SN00001,1,2014-05-01");
    device_count = 0;
    for (char *save = NULL, *item = strtok_r(buf, ";", &save); item && device_count < MAX_DEVICES;
         item = strtok_r(NULL, ";", &save)) {
        device *d = &devices[device_count];
        memset(d, 0, sizeof *d);
        if ((d->pending = *item == '+'))
            ++item;
        char *f[5] = { "", "", "", "0", "" };
        char *s2 = NULL, *p = strtok_r(item, ",", &s2);
        for (int i = 0; p && i < 5; ++i, p = strtok_r(NULL, ",", &s2))
            f[i] = p;
        snprintf(d->info.make, 64, "%s", f[0]);
        snprintf(d->info.model, 64, "%s", f[1]);
        snprintf(d->info.serial, 64, "%s", f[2]);
        d->info.type = atoi(f[3]);
        snprintf(d->info.date, 32, "%s", f[4]);
        d->info.handle = ++device_count;
        d->still_ms = 500;
        d->clear_threshold = 0.5;
        d->buttons = 1;
    }
}

/* Plugs in the pending devices, each reported to the device-added callback. */
static void *plug_worker(void *arg)
{
    usleep(200000);
    for (int i = 0; i < device_count; ++i)
        if (devices[i].pending) {
            devices[i].pending = 0;
            if (device_added)
                device_added(&devices[i].info, NULL);
        }
    return NULL;
}

/* Initialize and Uninitialize are counted: the library stops at the last Uninitialize. */
int LScan_Initialize(void)
{
    pthread_mutex_lock(&lock);
    if (init_count++ == 0) {
        uintptr_t token;
        struct { uint32_t version; void *debug; int no_thread, no_codecs; } input = { 1, NULL, 0, 0 };
        GdiplusStartup(&token, &input, NULL);
        load_devices();
        initialized = 1;
        pthread_t t;
        pthread_create(&t, NULL, plug_worker, NULL);
        pthread_detach(t);
    }
    pthread_mutex_unlock(&lock);
    return OK;
}

typedef struct { init_end_cb cb; void *data; } init_job;

static void *initialize_worker(void *arg)
{
    init_job job = *(init_job *)arg;
    free(arg);
    usleep(50000);
    job.cb(LScan_Initialize(), job.data);
    return NULL;
}

int LScan_InitializeAsync(init_end_cb cb, void *data)
{
    pthread_t t;
    init_job *job = malloc(sizeof *job);
    job->cb = cb;
    job->data = data;
    pthread_create(&t, NULL, initialize_worker, job);
    pthread_detach(t);
    return OK;
}

int LScan_Uninitialize(void)
{
    if (!initialized)
        return fail(INVALID_OPERATION, "The library is not initialized.");
    if (--init_count > 0)
        return OK;
    initialized = 0;
    device_added = hid_changed = NULL;
    memset(triggers, 0, sizeof triggers);
    return OK;
}

int LScan_EnumerateDevices(enum_cb cb, void *data)
{
    if (!initialized)
        return fail(NOT_INITIALIZED, "The library is not initialized.");
    int cancel = 0;
    for (int i = 0; i < device_count && !cancel; ++i)
        if (!devices[i].pending)
            cb(&devices[i].info, data, &cancel);
    return OK;
}

int LScan_AddDeviceAdded(event_cb cb, void *data) { if (!initialized) return NOT_INITIALIZED; device_added = cb; return OK; }
int LScan_RemoveDeviceAdded(event_cb cb) { if (device_added == cb) device_added = NULL; return OK; }
int LScan_AddHidConnectedChange(event_cb cb, void *data) { if (!initialized) return NOT_INITIALIZED; hid_changed = cb; return OK; }
int LScan_RemoveHidConnectedChange(event_cb cb) { if (hid_changed == cb) hid_changed = NULL; return OK; }

static int hid_present(int product, int vendor)
{
    const char *list = getenv("LSCAN_HIDS");
    for (const char *p = list; p && *p; p = strchr(p, ',') ? strchr(p, ',') + 1 : "") {
        int pid, vid;
        if (sscanf(p, "%i:%i", &pid, &vid) == 2 && pid == product && vid == vendor)
            return 1;
    }
    return 0;
}

int LScan_HidTriggerConnected(int *connected)
{
    if (!initialized)
        return fail(NOT_INITIALIZED, "The library is not initialized.");
    *connected = 0;
    for (int i = 0; i < MAX_TRIGGERS; ++i)
        *connected |= triggers[i].used;
    return OK;
}

/* Adds a present HID; the new trigger reports itself connected. */
static int add_trigger(int product, int vendor, event_cb data_cb, void *data, intptr_t *handle)
{
    if (!initialized)
        return fail(NOT_INITIALIZED, "The library is not initialized.");
    if (!hid_present(product, vendor))
        return fail(INVALID_PARAMETER, "The HID is not present.");
    int i = 0;
    while (i < MAX_TRIGGERS && triggers[i].used)
        ++i;
    if (i == MAX_TRIGGERS)
        return fail(INVALID_OPERATION, "Too many HID triggers.");
    triggers[i] = (trigger){ 1, product, vendor, data_cb, data };
    *handle = i + 1;
    hid_args args = { i + 1, product, vendor };
    if (hid_changed)
        hid_changed(&args, NULL);
    return OK;
}

int LScan_AddHidTrigger(int product, int vendor, int pressed, int released, int size, intptr_t *handle)
{
    if (size <= 0 || size > 4)
        return fail(INVALID_PARAMETER, "Invalid report size.");
    return add_trigger(product, vendor, NULL, NULL, handle);
}

int LScan_AddCustomHidTrigger(int product, int vendor, event_cb cb, void *data, intptr_t *handle)
{
    if (!cb)
        return fail(NULL_PARAMETER, "The callback is null.");
    return add_trigger(product, vendor, cb, data, handle);
}

int LScan_RemoveHidTrigger(intptr_t handle)
{
    if (!initialized)
        return fail(NOT_INITIALIZED, "The library is not initialized.");
    if (handle < 1 || handle > MAX_TRIGGERS || !triggers[handle - 1].used)
        return fail(INVALID_HANDLE, "Unknown HID trigger.");
    triggers[handle - 1].used = 0;
    return OK;
}

int LScan_GetLastErrorText(char *buffer, int size, int clear)
{
    snprintf(buffer, size, "%s", last_error);
    if (clear)
        last_error[0] = 0;
    return OK;
}

/* Options: each getter and setter checks the handle; setters check the range. */
#define OPTION(name, field, type, lo, hi) \
    int LScan_DeviceGet##name(intptr_t h, type *value) { CHECK_DEVICE(d, h); *value = d->field; return OK; } \
    int LScan_DeviceSet##name(intptr_t h, type value) { CHECK_DEVICE(d, h); \
        if (value < lo || value > hi) return fail(INVALID_PARAMETER, "Value out of range."); \
        d->field = value; return OK; }
OPTION(AutoTriggerEnabled, auto_trigger, int, 0, 1)
OPTION(AutoTriggerStillTime, still_ms, int, 100, 10000)
OPTION(BandwidthControlMode, bandwidth, int, 0, 2)
OPTION(BlankFrameRecalibration, blank_recal, int, 0, 1)
OPTION(ButtonsEnabled, buttons, int, 0, 1)
OPTION(CalculateDataPresent, data_present, int, 0, 1)
OPTION(HidTriggerEnabled, hid_enabled, int, 0, 1)
OPTION(KeepLightOn, keep_light, int, 0, 1)
OPTION(PlatenClearThreshold, clear_threshold, double, 0.0, 1.0)
OPTION(RollOneWay, roll_one_way, int, 0, 1)
OPTION(SlapSpeed, slap_speed, int, 0, 3)
OPTION(SplicerEnabled, splicer, int, 0, 1)

int LScan_DeviceSetUsageData(intptr_t h, int usage, int value)
{
    CHECK_DEVICE(d, h);
    if (!d->open)
        return fail(NOT_OPEN, "The device is not open.");
    if (usage < 0 || usage > 11 || usage == 9 || value < 0)
        return fail(INVALID_PARAMETER, "Invalid usage value.");
    d->usage[usage] = value;
    return OK;
}

int LScan_DeviceClearUsageData(intptr_t h, int category)
{
    CHECK_DEVICE(d, h);
    if (!d->open)
        return fail(NOT_OPEN, "The device is not open.");
    for (int i = 0; i < 12; ++i)
        if (((category & 1) && i >= 2 && i <= 4) || ((category & 2) && !(i >= 2 && i <= 4)))
            d->usage[i] = 0;
    return OK;
}

int LScan_DeviceGetFileInformation(intptr_t h, char *api_version, int size)
{
    CHECK_DEVICE(d, h);
    snprintf(api_version, size, "%s", "1.0.0 (stand-in)");
    return OK;
}

int LScan_DeviceGetFirmwareInformation(intptr_t h, char *camera, char *data_store, int size)
{
    CHECK_DEVICE(d, h);
    if (!d->open)
        return fail(NOT_OPEN, "The device is not open.");
    snprintf(camera, size, "%s", "CAM-1.0");
    snprintf(data_store, size, "%s", "DS-1.0");
    return OK;
}

typedef struct { device *d; end_cb cb; void *data; } open_job;

static void *open_worker(void *arg)
{
    open_job job = *(open_job *)arg;
    free(arg);
    usleep(100000);
    job.d->open = 1;
    job.cb(OK, job.data);
    return NULL;
}

int LScan_DeviceOpenAsync(intptr_t h, int full, int calibrate, end_cb cb, void *data)
{
    CHECK_DEVICE(d, h);
    pthread_t t;
    open_job *job = malloc(sizeof *job);
    *job = (open_job){ d, cb, data };
    pthread_create(&t, NULL, open_worker, job);
    pthread_detach(t);
    return OK;
}

int LScan_DeviceCancelOperation(intptr_t h);

int LScan_DeviceClose(intptr_t h)
{
    CHECK_DEVICE(d, h);
    if (!d->open)
        return fail(NOT_OPEN, "The device is not open.");
    LScan_DeviceCancelOperation(h);
    d->open = 0;
    return OK;
}

/* The platen: the PGM file's pixels as 32bpp ARGB, or a blank (white) one. */
static uint32_t *read_platen(int *w, int *h, int *finger)
{
    const char *name = getenv("LSCAN_PLATEN");
    FILE *f = name && *name ? fopen(name, "rb") : NULL;
    int max = 255;
    *finger = f && fscanf(f, "P5 %d %d %d", w, h, &max) == 3 && fgetc(f) != EOF;
    if (!*finger) {
        *w = 400;
        *h = 500;
    }
    uint32_t *pixels = malloc((size_t)*w * *h * 4);
    for (int i = 0; i < *w * *h; ++i) {
        int v = *finger ? fgetc(f) : 255;
        pixels[i] = 0xFF000000u | (uint32_t)v * 0x010101u;
    }
    if (f)
        fclose(f);
    return pixels;
}

static void *make_bitmap(uint32_t *pixels, int w, int h)
{
    void *bitmap = NULL, *hbitmap = NULL;
    GdipCreateBitmapFromScan0(w, h, w * 4, 0x0026200A, pixels, &bitmap);
    GdipCreateHBITMAPFromBitmap(bitmap, &hbitmap, 0);
    GdipDisposeImage(bitmap);
    return hbitmap;
}

/* While a device with HID triggers on acquires, each custom trigger's HID sends a report with
 * every frame; the caller's callback gives back the state, and pressed captures. */
static void poll_triggers(device *d)
{
    for (int i = 0; i < MAX_TRIGGERS && d->hid_enabled; ++i)
        if (triggers[i].used && triggers[i].data_cb) {
            unsigned char bytes[2] = { 1, 0 };
            hid_report report = { bytes, 2, 0 };
            triggers[i].data_cb(&report, triggers[i].data);
            if (report.state == 1)
                d->trigger = 1;
        }
}

/* Acquire: a frame about every 100 ms; with a finger on the platen the capture ends after a few
 * frames, unless only a trigger may capture; a trigger captures at once; a cancel completes the acquire (the caller knows it). */
static void *acquire_worker(void *arg)
{
    device *d = arg;
    int w, h, finger;
    uint32_t *pixels = read_platen(&w, &h, &finger);
    int frames = 0;
    while (!d->cancel && !d->trigger && !(finger && !d->manual && frames >= 3)) {
        frame_args fa = { make_bitmap(pixels, w, h), w, h, 500 };
        d->frame(&fa, d->data);
        GdipDisposeImage(fa.bitmap);
        poll_triggers(d);
        ++frames;
        usleep(100000);
    }
    if (!d->cancel) {
        capture_args ca = { make_bitmap(pixels, w, h), pixels, 0, 0, w, h, 500 };
        d->capture_end(&ca, d->data);
        GdipDisposeImage(ca.bitmap);
        d->usage[d->print_type == 0 ? 7 : 8]++;  /* ScannedRolls, ScannedSlaps */
    }
    free(pixels);
    pthread_mutex_lock(&lock);
    d->acquiring = 0;
    pthread_mutex_unlock(&lock);
    d->acquire_end(OK, d->data);
    return NULL;
}

int LScan_DeviceAcquireAsync(intptr_t h, int print_type, int manual, end_cb end, event_cb frame,
                             event_cb capture_end, void *data)
{
    CHECK_DEVICE(d, h);
    if (!d->open)
        return fail(NOT_OPEN, "The device is not open.");
    if (print_type < 0 || print_type > 4)
        return fail(INVALID_PARAMETER, "Invalid print type.");
    pthread_mutex_lock(&lock);
    int busy = d->acquiring;
    d->acquiring = 1;
    pthread_mutex_unlock(&lock);
    if (busy)
        return fail(INVALID_OPERATION, "An acquire is already running.");
    d->trigger = d->cancel = 0;
    d->print_type = print_type;
    d->manual = manual;
    d->acquire_end = end;
    d->frame = frame;
    d->capture_end = capture_end;
    d->data = data;
    pthread_create(&d->worker, NULL, acquire_worker, d);
    pthread_detach(d->worker);
    return OK;
}

int LScan_DeviceCancelOperation(intptr_t h)
{
    CHECK_DEVICE(d, h);
    if (d->acquiring)
        d->cancel = 1;
    return OK;
}

int LScan_DevicePerformTrigger(intptr_t h)
{
    CHECK_DEVICE(d, h);
    if (!d->acquiring)
        return fail(INVALID_OPERATION, "No acquire is running.");
    d->trigger = 1;
    return OK;
}
