/*
 * Stand-in for the Windows HID API and for the unit itself, so that the program runs under
 * Mono on Linux with no unit attached. It is not the unit's firmware and not Windows: it exports
 * only the kernel32, hid.dll, setupapi and user32 entry points that the program calls (App.config
 * maps those DLLs to this library) and answers the unit's commands the way HIDfunctions.cs reads
 * the answers.
 *
 * The unit is chosen by the environment variable HIDUNIT, naming a unit file of key=value
 * lines; it is read at the first call and again whenever HIDUNIT names another file:
 *   product=1258            1258 or 1267; 0, no file or no HIDUNIT means no unit
 *   firmware=001.002.003.004  version text, bootloader BBB.bbb then firmware FFF.fff
 *   hardware=2              hardware version text
 *   netinfo=...             net info text
 *   layout=2                layout version of the factory setup block 0
 * Saved setup blocks are kept beside it as <unit file>.block0 and .block1; deleting them (or
 * command 0x0A for block 0) goes back to the factory blocks.
 *
 * Reports are 65 bytes: report ID 0, then 64 bytes. Commands start 0x55 0xAA cmd ~cmd; their
 * argument is at byte 9 of the report. Replies are report ID 0, ACK (6) or NACK (15), data.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_IO_PENDING 997
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFF
#define HIDP_STATUS_SUCCESS 0x110000

#define VENDOR_ID 7739
#define REPORT_LEN 65
#define PAYLOAD_LEN 64
#define ACK 6
#define NACK 15
#define MAX_HANDLES 1024
#define MAX_REPLIES 256

typedef int32_t BOOL;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; void *hEvent; } OVERLAPPED;
typedef struct { int32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct { uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength, rest[27]; } HIDP_CAPS;
typedef struct { int32_t cbSize; GUID InterfaceClassGuid; int32_t Flags; void *Reserved; } SP_DEVICE_INTERFACE_DATA;

static const GUID hid_guid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

enum kind { FREE, DEVICE, EVENT, NOTIFICATION };
static struct { enum kind kind; int signaled; int manual_reset; } handles[MAX_HANDLES];

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

/* The unit, read from the unit file on first use. */
static int loaded, product, layout, terminal_mode;
static char unit_file[1024], device_path[128], firmware[64], hardware[64], netinfo[4096];
static uint8_t version[4];
static uint8_t block[2][512];
static int block_len[2];
static char keys[256];
static int key_count;

/* Replies waiting to be read, and the one overlapped read waiting for a reply. */
static uint8_t replies[MAX_REPLIES][REPORT_LEN];
static int reply_first, reply_count;
static struct { int active, handle; uint8_t *buffer; int length; void *event; } pending;

/* A firmware or setup frame that is still arriving. */
static uint8_t *frame;
static long frame_got, frame_total;

static uint16_t crc16(const uint8_t *data, int length)
{
    uint16_t crc = 0xFFFF;
    for (int i = 0; i < length; i++) {
        crc ^= (uint16_t)(data[i] << 8);
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 0x8000) ? (uint16_t)((crc << 1) ^ 0x1021) : (uint16_t)(crc << 1);
    }
    return crc;
}

static void put16(uint8_t *p, int value) { p[0] = value & 0xFF; p[1] = (value >> 8) & 0xFF; }

static void factory_block(int n)
{
    int len = n == 1 ? 0x12 : layout == 1 ? 0xCC : layout == 2 ? 0x16E : 0x172;
    memset(block[n], 0, sizeof block[n]);
    put16(block[n], n == 1 ? 1 : layout);
    if (n == 1) {
        put16(block[n] + 0x02, VENDOR_ID);
        put16(block[n] + 0x0E, product);
    }
    put16(block[n] + len - 2, crc16(block[n], len - 2));
    block_len[n] = len;
}

static void block_path(int n, char *path, size_t size) { snprintf(path, size, "%s.block%d", unit_file, n); }

static void load_block(int n)
{
    char path[1100];
    block_path(n, path, sizeof path);
    FILE *f = fopen(path, "rb");
    if (f == NULL) {
        factory_block(n);
        return;
    }
    block_len[n] = (int)fread(block[n], 1, sizeof block[n], f);
    fclose(f);
}

static void save_block(int n, const uint8_t *data, int len)
{
    char path[1100];
    memcpy(block[n], data, len);
    block_len[n] = len;
    block_path(n, path, sizeof path);
    FILE *f = fopen(path, "wb");
    if (f != NULL) {
        fwrite(data, 1, len, f);
        fclose(f);
    }
}

/* Called with the lock held. */
static void load_unit(void)
{
    const char *name = getenv("HIDUNIT");
    if (name == NULL)
        name = "";
    if (loaded && strcmp(name, unit_file) == 0)
        return;
    /* A new unit file (a test may name one per test) is a new unit, in factory state. */
    loaded = 1;
    snprintf(unit_file, sizeof unit_file, "%s", name);
    product = terminal_mode = key_count = reply_count = pending.active = 0;
    firmware[0] = hardware[0] = netinfo[0] = 0;
    layout = 1;
    free(frame);
    frame = NULL;
    FILE *f = fopen(name, "r");
    if (f == NULL)
        return;
    char line[4200];
    while (fgets(line, sizeof line, f) != NULL) {
        line[strcspn(line, "\r\n")] = 0;
        char *value = strchr(line, '=');
        if (value == NULL)
            continue;
        *value++ = 0;
        if (strcmp(line, "product") == 0) product = atoi(value);
        else if (strcmp(line, "layout") == 0) layout = atoi(value);
        else if (strcmp(line, "firmware") == 0) snprintf(firmware, sizeof firmware, "%s", value);
        else if (strcmp(line, "hardware") == 0) snprintf(hardware, sizeof hardware, "%s", value);
        else if (strcmp(line, "netinfo") == 0) snprintf(netinfo, sizeof netinfo, "%s", value);
    }
    fclose(f);
    unsigned v[4] = { 0, 0, 0, 0 };
    sscanf(firmware, "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]);
    for (int i = 0; i < 4; i++)
        version[i] = (uint8_t)v[i];
    snprintf(device_path, sizeof device_path,
             "\\\\?\\hid#vid_%04x&pid_%04x#stand-in#{4d1e55b2-f16f-11cf-88cb-001111000030}", VENDOR_ID, product);
    load_block(0);
    load_block(1);
}

static int unit_present(void) { load_unit(); return product != 0; }

static int new_handle(enum kind kind)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (handles[i].kind == FREE) {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].kind = kind;
            return 0x100 + i;
        }
    return -1;
}

static int valid(intptr_t handle, enum kind kind)
{
    return handle >= 0x100 && handle < 0x100 + MAX_HANDLES && handles[handle - 0x100].kind == kind;
}

static void signal_event(void *event)
{
    intptr_t h = (intptr_t)event;
    if (valid(h, EVENT)) {
        handles[h - 0x100].signaled = 1;
        pthread_cond_broadcast(&changed);
    }
}

/* Hands a reply to the waiting read, or queues it. */
static void reply(const uint8_t *report)
{
    if (pending.active) {
        memcpy(pending.buffer, report, pending.length < REPORT_LEN ? pending.length : REPORT_LEN);
        pending.active = 0;
        signal_event(pending.event);
    } else if (reply_count < MAX_REPLIES) {
        memcpy(replies[(reply_first + reply_count++) % MAX_REPLIES], report, REPORT_LEN);
    }
}

static void reply_status(int status, const void *data, int len)
{
    uint8_t report[REPORT_LEN] = { 0, (uint8_t)status };
    memcpy(report + 2, data, len < REPORT_LEN - 2 ? len : REPORT_LEN - 2);
    reply(report);
}

/* Sends data in 64-byte reports after the report ID, the last one padded with zeros. */
static void reply_data(const uint8_t *data, int len)
{
    for (int sent = 0; sent < len; sent += PAYLOAD_LEN) {
        uint8_t report[REPORT_LEN] = { 0 };
        memcpy(report + 1, data + sent, len - sent < PAYLOAD_LEN ? len - sent : PAYLOAD_LEN);
        reply(report);
    }
}

static void frame_done(void)
{
    int command = frame[2];
    int len = (int)(frame_total - 8);
    if (command == 0x01) {
        reply_status(ACK, "", 0);
    } else {
        int n = command == 0x04 ? 0 : 1;
        const uint8_t *data = frame + 8;
        if (len < 2 || len > (int)sizeof block[n] || crc16(data, len - 2) != (data[len - 2] | data[len - 1] << 8)) {
            reply_status(NACK, "", 0);
        } else {
            save_block(n, data, len);
            reply_status(ACK, "", 0);
        }
    }
    free(frame);
    frame = NULL;
}

/* One output report's 64 bytes from the program. */
static void unit_receive(const uint8_t *p)
{
    if (frame != NULL) {
        memcpy(frame + frame_got, p, PAYLOAD_LEN);
        frame_got += PAYLOAD_LEN;
        if (frame_got >= frame_total)
            frame_done();
        return;
    }
    int command = p[2];
    if (p[0] != 0x55 || p[1] != 0xAA || (uint8_t)(command + p[3]) != 0xFF) {
        reply_status(NACK, "", 0);
        return;
    }
    if (command == 0x01 || command == 0x04 || command == 0x0B) {
        frame_total = 8 + (long)((uint32_t)p[4] | (uint32_t)p[5] << 8 | (uint32_t)p[6] << 16 | (uint32_t)p[7] << 24);
        frame = malloc(frame_total + PAYLOAD_LEN);
        frame_got = 0;
        unit_receive(p);
        return;
    }
    uint8_t answer[REPORT_LEN] = { 0 };
    int n = p[8];
    switch (command) {
    case 0x02:
        reply_status(ACK, firmware, (int)strlen(firmware));
        break;
    case 0x03:
        if (n > 1) {
            reply_status(NACK, "", 0);
            break;
        }
        put16(answer, block_len[n]);
        memcpy(answer + 2, version, 4);
        reply_status(ACK, answer, 6);
        reply_data(block[n], block_len[n]);
        break;
    case 0x05:
        reply_status(ACK, hardware, (int)strlen(hardware));
        break;
    case 0x06:
        put16(answer, (int)strlen(netinfo));
        reply_status(ACK, answer, 2);
        reply_data((const uint8_t *)netinfo, (int)strlen(netinfo));
        break;
    case 0x07:
        terminal_mode = n == 0x01;
        reply_status(ACK, "", 0);
        break;
    case 0x08:
        if (terminal_mode && key_count < (int)sizeof keys)
            keys[key_count++] = (char)n;
        reply_status(ACK, "", 0);
        break;
    case 0x09: {
        /* At most 62 keys a reply, so that a zero always ends them. */
        int count = key_count < REPORT_LEN - 3 ? key_count : REPORT_LEN - 3;
        reply_status(ACK, keys, count);
        memmove(keys, keys + count, key_count - count);
        key_count -= count;
        break;
    }
    case 0x0A: {
        char path[1100];
        block_path(0, path, sizeof path);
        remove(path);
        factory_block(0);
        reply_status(ACK, "", 0);
        break;
    }
    default:
        reply_status(NACK, "", 0);
    }
}

/* ---- kernel32 ---- */

int CreateFile(const char *name, uint32_t access, int share, void *security, int disposition, int flags, int template_file)
{
    pthread_mutex_lock(&lock);
    int handle = -1;
    if (name != NULL && unit_present() && strcasecmp(name, device_path) == 0)
        handle = new_handle(DEVICE);
    pthread_mutex_unlock(&lock);
    if (handle == -1)
        errno = ERROR_FILE_NOT_FOUND;
    return handle;
}

int CloseHandle(int handle)
{
    pthread_mutex_lock(&lock);
    int ok = handle >= 0x100 && handle < 0x100 + MAX_HANDLES && handles[handle - 0x100].kind != FREE;
    if (ok) {
        handles[handle - 0x100].kind = FREE;
        if (pending.active && pending.handle == handle)
            pending.active = 0;
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = ERROR_INVALID_HANDLE;
    return ok;
}

void *CreateEvent(void *security, BOOL manual_reset, BOOL initial_state, const char *name)
{
    pthread_mutex_lock(&lock);
    int handle = new_handle(EVENT);
    if (handle != -1) {
        handles[handle - 0x100].manual_reset = manual_reset;
        handles[handle - 0x100].signaled = initial_state;
    }
    pthread_mutex_unlock(&lock);
    return handle == -1 ? NULL : (void *)(intptr_t)handle;
}

uint32_t WaitForSingleObject(void *event, int milliseconds)
{
    intptr_t h = (intptr_t)event;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    uint32_t result = WAIT_TIMEOUT;
    pthread_mutex_lock(&lock);
    for (;;) {
        if (!valid(h, EVENT)) {
            result = WAIT_FAILED;
            break;
        }
        if (handles[h - 0x100].signaled) {
            if (!handles[h - 0x100].manual_reset)
                handles[h - 0x100].signaled = 0;
            result = WAIT_OBJECT_0;
            break;
        }
        if (pthread_cond_timedwait(&changed, &lock, &until) == ETIMEDOUT)
            break;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

BOOL ReadFile(int handle, uint8_t *buffer, int length, int *read, OVERLAPPED *overlapped)
{
    pthread_mutex_lock(&lock);
    int result = 0, error = 0;
    if (!valid(handle, DEVICE) || overlapped == NULL) {
        error = ERROR_INVALID_HANDLE;
    } else if (reply_count > 0) {
        memcpy(buffer, replies[reply_first], length < REPORT_LEN ? length : REPORT_LEN);
        reply_first = (reply_first + 1) % MAX_REPLIES;
        reply_count--;
        *read = length < REPORT_LEN ? length : REPORT_LEN;
        signal_event(overlapped->hEvent);
        result = 1;
    } else {
        pending.active = 1;
        pending.handle = handle;
        pending.buffer = buffer;
        pending.length = length;
        pending.event = overlapped->hEvent;
        error = ERROR_IO_PENDING;
    }
    pthread_mutex_unlock(&lock);
    if (!result)
        errno = error;
    return result;
}

BOOL WriteFile(int handle, const uint8_t *buffer, int length, int *written, void *overlapped)
{
    pthread_mutex_lock(&lock);
    int ok = valid(handle, DEVICE) && length >= REPORT_LEN;
    if (ok) {
        unit_receive(buffer + 1);
        *written = length;
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = ERROR_INVALID_HANDLE;
    return ok;
}

BOOL CancelIo(int handle)
{
    pthread_mutex_lock(&lock);
    if (pending.active && pending.handle == handle)
        pending.active = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- hid.dll ---- */

void HidD_GetHidGuid(GUID *guid) { *guid = hid_guid; }

uint8_t HidD_GetAttributes(int handle, HIDD_ATTRIBUTES *attributes)
{
    pthread_mutex_lock(&lock);
    int ok = valid(handle, DEVICE);
    if (ok) {
        attributes->VendorID = VENDOR_ID;
        attributes->ProductID = (uint16_t)product;
        attributes->VersionNumber = 0x0100;
    }
    pthread_mutex_unlock(&lock);
    return (uint8_t)ok;
}

static HIDP_CAPS unit_caps = { 0x0001, 0xFF00, REPORT_LEN, REPORT_LEN, 0, { 0 } };

uint8_t HidD_GetPreparsedData(int handle, void **preparsed)
{
    pthread_mutex_lock(&lock);
    int ok = valid(handle, DEVICE);
    pthread_mutex_unlock(&lock);
    if (ok)
        *preparsed = &unit_caps;
    return (uint8_t)ok;
}

int HidP_GetCaps(void *preparsed, HIDP_CAPS *caps)
{
    *caps = *(HIDP_CAPS *)preparsed;
    return HIDP_STATUS_SUCCESS;
}

uint8_t HidD_FreePreparsedData(void *preparsed) { return 1; }

uint8_t HidD_GetNumInputBuffers(int handle, int *count)
{
    *count = MAX_REPLIES;
    return 1;
}

uint8_t HidD_FlushQueue(int handle)
{
    pthread_mutex_lock(&lock);
    reply_count = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- setupapi ---- */

void *SetupDiGetClassDevs(GUID *guid, void *enumerator, void *parent, int flags) { return (void *)1; }

BOOL SetupDiEnumDeviceInterfaces(void *set, void *info, GUID *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    pthread_mutex_lock(&lock);
    int ok = index == 0 && unit_present() && memcmp(guid, &hid_guid, sizeof hid_guid) == 0;
    pthread_mutex_unlock(&lock);
    if (!ok) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->InterfaceClassGuid = hid_guid;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetail(void *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, int size, int *required, void *info)
{
    int need = 4 + (int)strlen(device_path) + 1;
    if (required != NULL)
        *required = need;
    if (detail == NULL || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(detail + 4, device_path, need - 4);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *set) { return 1; }

/* ---- user32 ---- */

void *RegisterDeviceNotification(void *recipient, void *filter, int flags)
{
    pthread_mutex_lock(&lock);
    int handle = new_handle(NOTIFICATION);
    pthread_mutex_unlock(&lock);
    return handle == -1 ? NULL : (void *)(intptr_t)handle;
}

BOOL UnregisterDeviceNotification(void *notification)
{
    return CloseHandle((int)(intptr_t)notification);
}
