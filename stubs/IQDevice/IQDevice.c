/*
 * Stand-in for the camera maker's native IQDevice library (IQDevice.dll), built as
 * libIQDevice.so so that Mono resolves the program's DllImport("IQDevice.dll") to it.
 *
 * It offers only the exports the program calls, with the signatures and the DEVICE_INFO layout of
 * src/IQDeviceDll/IQDeviceApi.cs and IQDeviceDll.cs. Instead of talking to cameras on the local
 * segment it works on the camera state that the camera simulator (stubs/CameraSimulator) serves:
 * the folder named by the IQLAB_STATE environment variable holds one "<MAC>.cam" file per camera,
 * "key=value" lines keyed by OID (2.4 name, 2.5 firmware, 2.7 MAC, 2.8 product, 2.21 platform in
 * hex, 3.6.1 subnet, 3.6.2 gateway, 3.6.10 address, 4.2 DHCP, 7.1 HTTP port, ...) plus "password",
 * "boot" (time of the last start) and the logging keys, and "<MAC>/ram/" is the folder the
 * camera's FTP side serves as /ram. "dhcp.pool" holds the first and last address DHCP hands out.
 *
 * A login needs the camera's management password. A command runs once its line ends with a
 * carriage return; text sent without one waits for the rest of its line. Commands are answered as
 * a camera does, each reply ending with the "Local_" prompt: "config write /ram/<file>" writes the configuration,
 * "config read /ram/<file>" applies one ("%Error" lines name settings that do not apply),
 * "config default" restores the factory settings, "init del 0" reboots, and the "set log ..." and
 * "monitor logging memory" commands switch the camera's logging. Anything else answers "%Error".
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    SUCCESS = 0,
    FAILURE = -1,
    FAILURE_NOT_LOGGEDIN = -2,
    FAILURE_PARAMETER_INVALID = -3,
    FAILURE_DEVICE_NOT_FOUND = -5,
    FAILURE_MAC_ADDRESS_NOT_FOUND = -8,
    FAILURE_DEVICE_DATABASE_NOT_AVAILABLE = -9,
    FAILURE_NO_PRIVILEGES = -10
};

typedef struct {
    int32_t deviceStatus;
    int32_t deviceFlags;
    uint8_t macAddr[6];
    uint32_t ipAddr;
    uint32_t subnet;
    uint32_t gateway;
    int32_t httpPort;
    uint32_t platform;
    char name[40];
    char company[32];
    char product[16];
    char firmwareVersion[40];
    uint8_t bootFlags;
    uint8_t licenseBytes[12];
} DEVICE_INFO;

#define MAX_ENTRIES 64
#define MAX_CAMERAS 256
#define MAX_SESSIONS 64
#define LINE_LEN 512

typedef struct {
    char key[64];
    char value[LINE_LEN];
} Entry;

typedef struct {
    char file[600];
    char mac[32];
    int count;
    Entry entries[MAX_ENTRIES];
} CameraState;

typedef struct {
    int used;
    char mac[32];
    char response[4096];
    char pending[LINE_LEN];     /* a command line still waiting for its carriage return */
} Session;

static char found[MAX_CAMERAS][32];   /* MACs of the last discovery, by device index */
static int foundCount;
static Session sessions[MAX_SESSIONS];

/* The settings a configuration file carries; the rest of a camera's state is read-only. */
static const char *configOids[] = { "2.4", "3.6.10", "2.11", "3.6.1", "3.6.2", "4.2", "7.1", NULL };

static const char *stateDir(void)
{
    const char *dir = getenv("IQLAB_STATE");
    return dir && *dir ? dir : NULL;
}

static const char *get(const CameraState *cam, const char *key)
{
    for (int i = 0; i < cam->count; i++)
        if (strcmp(cam->entries[i].key, key) == 0)
            return cam->entries[i].value;
    return "";
}

static void set(CameraState *cam, const char *key, const char *value)
{
    for (int i = 0; i < cam->count; i++)
        if (strcmp(cam->entries[i].key, key) == 0) {
            snprintf(cam->entries[i].value, LINE_LEN, "%s", value);
            return;
        }
    if (cam->count < MAX_ENTRIES) {
        snprintf(cam->entries[cam->count].key, sizeof cam->entries[0].key, "%s", key);
        snprintf(cam->entries[cam->count].value, LINE_LEN, "%s", value);
        cam->count++;
    }
}

static int load(const char *mac, CameraState *cam)
{
    const char *dir = stateDir();
    char line[LINE_LEN + 64];
    if (!dir)
        return 0;
    memset(cam, 0, sizeof *cam);
    snprintf(cam->mac, sizeof cam->mac, "%s", mac);
    snprintf(cam->file, sizeof cam->file, "%s/%s.cam", dir, mac);
    FILE *f = fopen(cam->file, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        char *eq = strchr(line, '=');
        if (!eq)
            continue;
        *eq = 0;
        line[strcspn(line, "\r")] = 0;
        eq[1 + strcspn(eq + 1, "\r\n")] = 0;
        set(cam, line, eq + 1);
    }
    fclose(f);
    return 1;
}

/* Written to a new file and renamed, so the simulator never reads half a state. */
static void save(const CameraState *cam)
{
    char tmp[640];
    snprintf(tmp, sizeof tmp, "%s.%d.tmp", cam->file, (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f)
        return;
    for (int i = 0; i < cam->count; i++)
        fprintf(f, "%s=%s\n", cam->entries[i].key, cam->entries[i].value);
    fclose(f);
    rename(tmp, cam->file);
}

static int macFromBytes(const uint8_t *bytes, char *out, size_t len)
{
    return snprintf(out, len, "%02X-%02X-%02X-%02X-%02X-%02X", bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
}

static int compareMac(const void *a, const void *b)
{
    return strcmp((const char *)a, (const char *)b);
}

static uint32_t addr(const char *dotted);

/* Discovery reaches the cameras of the local segment: those in the network of an interface of
   this machine other than loopback, and those without an address yet. */
static int onLocalSegment(const char *mac)
{
    CameraState cam;
    struct ifaddrs *list, *i;
    int local = 0;
    if (!load(mac, &cam))
        return 0;
    uint32_t ip = addr(get(&cam, "3.6.10"));
    if (!ip)
        return 1;
    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i && !local; i = i->ifa_next) {
        if (!i->ifa_addr || !i->ifa_netmask || i->ifa_addr->sa_family != AF_INET || (i->ifa_flags & IFF_LOOPBACK))
            continue;
        uint32_t a = ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr;
        uint32_t m = ((struct sockaddr_in *)i->ifa_netmask)->sin_addr.s_addr;
        local = (a & m) == (ip & m);
    }
    freeifaddrs(list);
    return local;
}

/* Collects the cameras whose last MAC byte lies in [low, high], only those of the local segment
   when localOnly is set. */
static int scan(char list[][32], int *count, int low, int high, int localOnly)
{
    const char *dir = stateDir();
    if (!dir)
        return FAILURE_DEVICE_DATABASE_NOT_AVAILABLE;
    DIR *d = opendir(dir);
    if (!d)
        return FAILURE_DEVICE_DATABASE_NOT_AVAILABLE;
    struct dirent *e;
    *count = 0;
    while ((e = readdir(d)) && *count < MAX_CAMERAS) {
        size_t n = strlen(e->d_name);
        unsigned int last;
        if (n != 21 || strcmp(e->d_name + 17, ".cam") != 0)
            continue;
        if (sscanf(e->d_name + 15, "%2x", &last) != 1 || (int)last < low || (int)last > high)
            continue;
        snprintf(list[*count], 32, "%.17s", e->d_name);
        if (!localOnly || onLocalSegment(list[*count]))
            (*count)++;
    }
    closedir(d);
    qsort(list, *count, sizeof list[0], compareMac);
    return SUCCESS;
}

static uint32_t addr(const char *dotted)
{
    struct in_addr a;
    return inet_pton(AF_INET, dotted, &a) == 1 ? a.s_addr : 0;
}

static void dotted(uint32_t networkOrder, char *out)
{
    struct in_addr a;
    a.s_addr = networkOrder;
    inet_ntop(AF_INET, &a, out, 16);
}

static void reboot(CameraState *cam)
{
    char now[32];
    snprintf(now, sizeof now, "%ld", (long)time(NULL));
    set(cam, "boot", now);
}

/* The first pool address that no camera holds. */
static int leaseAddress(const char *mac, char *out)
{
    char path[600], first[32] = "", last[32] = "";
    snprintf(path, sizeof path, "%s/dhcp.pool", stateDir());
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    int ok = fscanf(f, "%31s %31s", first, last) == 2;
    fclose(f);
    char all[MAX_CAMERAS][32];
    int allCount;
    if (!ok || scan(all, &allCount, 0, 255, 0) != SUCCESS)
        return 0;
    for (uint32_t a = ntohl(addr(first)); a && a <= ntohl(addr(last)); a++) {
        char candidate[16];
        int taken = 0;
        dotted(htonl(a), candidate);
        for (int i = 0; i < allCount && !taken; i++) {
            CameraState other;
            taken = strcmp(all[i], mac) != 0 && load(all[i], &other) && strcmp(get(&other, "3.6.10"), candidate) == 0;
        }
        if (!taken) {
            strcpy(out, candidate);
            return 1;
        }
    }
    return 0;
}

static int findByMacBytes(const uint8_t *macBytes, CameraState *cam)
{
    char mac[32];
    if (!stateDir())
        return FAILURE_DEVICE_DATABASE_NOT_AVAILABLE;
    macFromBytes(macBytes, mac, sizeof mac);
    return load(mac, cam) ? SUCCESS : FAILURE_MAC_ADDRESS_NOT_FOUND;
}

EXPORT int InitDiscovery(uint64_t *outHandleDeviceGroup)
{
    *outHandleDeviceGroup = 1;
    return stateDir() ? SUCCESS : FAILURE_DEVICE_DATABASE_NOT_AVAILABLE;
}

EXPORT int ReinitDiscovery(uint64_t handleDeviceGroup)
{
    foundCount = 0;
    return handleDeviceGroup ? SUCCESS : FAILURE_PARAMETER_INVALID;
}

EXPORT int DiscoverCameras(uint64_t handleDeviceGroup, uint32_t *outNumDevicesFound)
{
    int rc = handleDeviceGroup ? scan(found, &foundCount, 0, 255, 1) : FAILURE_PARAMETER_INVALID;
    *outNumDevicesFound = rc == SUCCESS ? (uint32_t)foundCount : 0;
    return rc;
}

EXPORT int FindDevicesInRange(uint64_t handleDeviceGroup, uint8_t startMac, uint8_t endMac, uint32_t *outNumDevicesFound)
{
    int rc = handleDeviceGroup ? scan(found, &foundCount, startMac, endMac, 1) : FAILURE_PARAMETER_INVALID;
    *outNumDevicesFound = rc == SUCCESS ? (uint32_t)foundCount : 0;
    return rc;
}

EXPORT int GetCameraProperties(uint64_t handleDeviceGroup, uint32_t deviceIndex, DEVICE_INFO *out)
{
    CameraState cam;
    unsigned int b[6];
    if (!handleDeviceGroup || deviceIndex >= (uint32_t)foundCount)
        return FAILURE_PARAMETER_INVALID;
    if (!load(found[deviceIndex], &cam))
        return FAILURE_DEVICE_NOT_FOUND;
    memset(out, 0, sizeof *out);
    sscanf(cam.mac, "%2x-%2x-%2x-%2x-%2x-%2x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]);
    for (int i = 0; i < 6; i++)
        out->macAddr[i] = (uint8_t)b[i];
    out->ipAddr = addr(get(&cam, "3.6.10"));
    out->subnet = addr(get(&cam, "3.6.1"));
    out->gateway = addr(get(&cam, "3.6.2"));
    out->httpPort = atoi(get(&cam, "7.1"));
    out->platform = (uint32_t)strtoul(get(&cam, "2.21"), NULL, 16);
    snprintf(out->name, sizeof out->name, "%s", get(&cam, "2.4"));
    snprintf(out->company, sizeof out->company, "%s", get(&cam, "company"));
    snprintf(out->product, sizeof out->product, "%s", get(&cam, "2.8"));
    snprintf(out->firmwareVersion, sizeof out->firmwareVersion, "%s", get(&cam, "2.5"));
    out->bootFlags = strcmp(get(&cam, "4.2"), "enabled") == 0;
    out->deviceFlags = out->bootFlags;
    return SUCCESS;
}

EXPORT int SetNetworkConfiguration(uint64_t handleDeviceGroup, const uint8_t *macAddr, const char *userName,
    const char *password, uint32_t ipAddr, uint32_t subnetMask, uint32_t gatewayAddr, int rebootAfter)
{
    CameraState cam;
    char text[16];
    int rc = findByMacBytes(macAddr, &cam);
    if (rc != SUCCESS)
        return rc;
    if (!password || strcmp(password, get(&cam, "password")) != 0)
        return FAILURE_NO_PRIVILEGES;
    if (!ipAddr)
        return FAILURE_PARAMETER_INVALID;
    dotted(ipAddr, text);
    set(&cam, "3.6.10", text);
    dotted(subnetMask, text);
    set(&cam, "3.6.1", text);
    dotted(gatewayAddr, text);
    set(&cam, "3.6.2", text);
    set(&cam, "4.2", "disabled");
    if (rebootAfter)
        reboot(&cam);
    save(&cam);
    return SUCCESS;
}

EXPORT int EnableDHCP(uint64_t handleDeviceGroup, const uint8_t *macAddr, const char *userName,
    const char *password, int dhcpEnabled, int rebootAfter)
{
    CameraState cam;
    char lease[16];
    int rc = findByMacBytes(macAddr, &cam);
    if (rc != SUCCESS)
        return rc;
    if (!password || strcmp(password, get(&cam, "password")) != 0)
        return FAILURE_NO_PRIVILEGES;
    set(&cam, "4.2", dhcpEnabled ? "enabled" : "disabled");
    if (dhcpEnabled) {
        if (!leaseAddress(cam.mac, lease))
            return FAILURE;
        set(&cam, "3.6.10", lease);
    }
    if (rebootAfter)
        reboot(&cam);
    save(&cam);
    return SUCCESS;
}

EXPORT int PerformLogin(uint32_t uiIpAddr, const char *devicePassword, const char *privilegePassword, uint64_t *handleConnection)
{
    char ip[16];
    *handleConnection = 0;
    dotted(uiIpAddr, ip);
    char all[MAX_CAMERAS][32];
    int allCount;
    int rc = scan(all, &allCount, 0, 255, 0);
    if (rc != SUCCESS)
        return rc;
    for (int i = 0; i < allCount; i++) {
        CameraState cam;
        if (!load(all[i], &cam) || strcmp(get(&cam, "3.6.10"), ip) != 0)
            continue;
        if (!privilegePassword || strcmp(privilegePassword, get(&cam, "password")) != 0)
            return FAILURE_NO_PRIVILEGES;
        for (int s = 0; s < MAX_SESSIONS; s++)
            if (!sessions[s].used) {
                sessions[s].used = 1;
                snprintf(sessions[s].mac, sizeof sessions[s].mac, "%s", cam.mac);
                sessions[s].response[0] = 0;
                sessions[s].pending[0] = 0;
                *handleConnection = (uint64_t)s + 1;
                return SUCCESS;
            }
        return FAILURE;
    }
    return FAILURE_DEVICE_NOT_FOUND;
}

static Session *session(uint64_t handle)
{
    return handle >= 1 && handle <= MAX_SESSIONS && sessions[handle - 1].used ? &sessions[handle - 1] : NULL;
}

EXPORT int PerformLogout(uint64_t handleConnection)
{
    Session *s = session(handleConnection);
    if (!s)
        return FAILURE_NOT_LOGGEDIN;
    s->used = 0;
    return SUCCESS;
}

static int isConfigOid(const char *key)
{
    for (int i = 0; configOids[i]; i++)
        if (strcmp(configOids[i], key) == 0)
            return 1;
    return 0;
}

/* Resolves "/ram/<file>" to the camera's folder that its FTP side serves. */
static int ramPath(const CameraState *cam, const char *path, char *out, size_t len)
{
    if (strncmp(path, "/ram/", 5) != 0 || strstr(path, "..") || !path[5])
        return 0;
    snprintf(out, len, "%s/%s/ram", stateDir(), cam->mac);
    mkdir(out, 0755);
    snprintf(out, len, "%s/%s%s", stateDir(), cam->mac, path);
    return 1;
}

static void writeConfig(CameraState *cam, const char *path, char *reply, size_t len)
{
    char file[700];
    FILE *f = ramPath(cam, path, file, sizeof file) ? fopen(file, "w") : NULL;
    if (!f) {
        snprintf(reply, len, "%%Error: cannot write %s", path);
        return;
    }
    fprintf(f, "# server name\n2.4=%s\n# IP address\n3.6.10=%s\n", get(cam, "2.4"), get(cam, "3.6.10"));
    for (int i = 2; configOids[i]; i++)
        fprintf(f, "%s=%s\n", configOids[i], get(cam, configOids[i]));
    fclose(f);
    snprintf(reply, len, "OK");
}

static void readConfig(CameraState *cam, const char *path, char *reply, size_t len)
{
    char file[700], line[LINE_LEN + 64];
    FILE *f = ramPath(cam, path, file, sizeof file) ? fopen(file, "r") : NULL;
    if (!f) {
        snprintf(reply, len, "%%Error: cannot read %s", path);
        return;
    }
    snprintf(reply, len, "OK");
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (line[0] == '#' || !eq)
            continue;
        *eq = 0;
        if (isConfigOid(line))
            set(cam, line, eq + 1);
        else
            snprintf(reply + strlen(reply), len - strlen(reply), "\r\n%%Error: %s not applicable", line);
    }
    fclose(f);
    save(cam);
}

/* The factory settings: the product name as the camera name, default values, no logging and no
   applications. The address, port and password stay so that the camera can still be reached. */
static void factoryDefault(CameraState *cam)
{
    set(cam, "2.4", get(cam, "2.8"));
    set(cam, "2.11", "1");
    set(cam, "apps", "");
    set(cam, "log.dest", "");
    set(cam, "log.level", "");
    set(cam, "logging", "off");
}

EXPORT int SendCommand(uint64_t handleConnection, const char *command)
{
    Session *s = session(handleConnection);
    CameraState cam;
    char cmd[LINE_LEN], reply[3000];
    if (!s)
        return FAILURE_NOT_LOGGEDIN;
    if (!command || !load(s->mac, &cam))
        return FAILURE_DEVICE_NOT_FOUND;
    size_t held = strlen(s->pending);
    snprintf(s->pending + held, sizeof s->pending - held, "%s", command);
    if (!strchr(s->pending, '\r')) {
        s->response[0] = 0;
        return SUCCESS;
    }
    snprintf(cmd, sizeof cmd, "%s", s->pending);
    s->pending[0] = 0;
    cmd[strcspn(cmd, "\r\n")] = 0;

    if (strncmp(cmd, "config write ", 13) == 0)
        writeConfig(&cam, cmd + 13, reply, sizeof reply);
    else if (strncmp(cmd, "config read ", 12) == 0)
        readConfig(&cam, cmd + 12, reply, sizeof reply);
    else if (strcmp(cmd, "config default") == 0) {
        factoryDefault(&cam);
        save(&cam);
        snprintf(reply, sizeof reply, "OK");
    } else if (strcmp(cmd, "init del 0") == 0) {
        reboot(&cam);
        save(&cam);
        snprintf(reply, sizeof reply, "Rebooting");
    } else if (strncmp(cmd, "set log dest ", 13) == 0 || strncmp(cmd, "set log level ", 14) == 0) {
        set(&cam, cmd[8] == 'd' ? "log.dest" : "log.level", cmd + (cmd[8] == 'd' ? 13 : 14));
        save(&cam);
        snprintf(reply, sizeof reply, "OK");
    } else if (strcmp(cmd, "monitor logging memory") == 0) {
        set(&cam, "logging", "memory");
        save(&cam);
        snprintf(reply, sizeof reply, "Logging to memory");
    } else
        snprintf(reply, sizeof reply, "%%Error: unknown command \"%s\"", cmd);

    snprintf(s->response, sizeof s->response, "%s\r\nLocal_%s> ", reply, get(&cam, "2.4"));
    return SUCCESS;
}

EXPORT int GetResponse(uint64_t handleConnection, const char *expected, char *outResponse, uint32_t *inOutMaxLenResponse, int timeout)
{
    Session *s = session(handleConnection);
    if (!s)
        return FAILURE_NOT_LOGGEDIN;
    int matched = !expected || strstr(s->response, expected) != NULL;
    if (outResponse && inOutMaxLenResponse && *inOutMaxLenResponse > 0) {
        size_t n = strlen(s->response);
        if (n > *inOutMaxLenResponse - 1)
            n = *inOutMaxLenResponse - 1;
        memcpy(outResponse, s->response, n);
        outResponse[n] = 0;
        *inOutMaxLenResponse = (uint32_t)n;
    }
    s->response[0] = 0;
    return matched ? SUCCESS : FAILURE;
}
