/*
 * Stand-in for the native FirmwareLoader.dll that Talrelor/src/DALLENOR/FirmwareLoader.cs
 * imports (outside code that can't be had). Built with gcc into an ELF shared library named
 * FirmwareLoader.dll beside Talrelor.dll. It reads flash headers from files and from instruments,
 * and loads firmware files into instruments, speaking the same command frames over HTTP as
 * InstrumentCommunications.
 *
 * Strings cross as BSTRs: UTF-16 with their byte length in the 4 bytes before the pointer.
 */
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <unistd.h>

#define GET_INFO 0x06
#define BOOT_HEADER 0x0D
#define BOOT_RECORD 0x21
#define BOOT_FINISH 0x24
#define VISUAL_IDENTIFY_ON 0x28
#define START_BOOTLOADER 0xFE
#define HEADER_SIZE 284
#define STRING_SIZE 84
#define RECORD_SIZE 256

typedef struct {
    uint32_t img_check, file_check;
    char name[STRING_SIZE + 1], version[STRING_SIZE + 1], serial[STRING_SIZE + 1];
    uint32_t numbers[5]; /* productID, prodIDExt, LoadAddress, EndAddress, EntryAddress */
    int application;
} header_t;

typedef struct {
    char address[256];
    int error, completed, cycle_power;
    long sent, total;
} status_t;

static pthread_mutex_t status_lock = PTHREAD_MUTEX_INITIALIZER;
static status_t *statuses;
static int status_count;

/* ---- BSTR conversion ---- */

static char *from_bstr(const uint16_t *s)
{
    uint32_t n = s ? ((const uint32_t *)s)[-1] / 2 : 0;
    char *out = malloc(n * 3 + 1), *p = out;
    for (uint32_t i = 0; i < n; ++i) {
        uint16_t c = s[i];
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Each byte of text becomes one UTF-16 unit, as FlashHeader maps bytes to chars. */
static uint16_t *to_bstr(const char *text)
{
    uint32_t n = (uint32_t)strlen(text);
    char *block = malloc(4 + n * 2 + 2);
    uint16_t *s = (uint16_t *)(block + 4);
    memcpy(block, &(uint32_t){n * 2}, 4);
    for (uint32_t i = 0; i <= n; ++i)
        s[i] = (unsigned char)text[i];
    return s;
}

/* ---- header layouts ---- */

static uint32_t u32(const unsigned char *b) { return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24; }
static void put16(unsigned char *b, unsigned v) { b[0] = v & 0xFF; b[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *b, uint32_t v) { put16(b, v & 0xFFFF); put16(b + 2, v >> 16); }

static void read_fixed(const unsigned char *b, header_t *h)
{
    memset(h, 0, sizeof *h);
    h->img_check = u32(b);
    h->file_check = u32(b + 4);
    memcpy(h->name, b + 8, STRING_SIZE);
    memcpy(h->version, b + 92, STRING_SIZE);
    memcpy(h->serial, b + 176, STRING_SIZE);
    for (int i = 0; i < 5; ++i)
        h->numbers[i] = u32(b + 260 + 4 * i);
    h->application = b[280] != 0;
}

static int read_compact(const unsigned char *b, size_t n, header_t *h)
{
    char *texts[3] = {h->name, h->version, h->serial};
    size_t index = 8;
    memset(h, 0, sizeof *h);
    if (n < 38) return 0;
    h->img_check = u32(b);
    h->file_check = u32(b + 4);
    for (int i = 0; i < 3; ++i) {
        size_t length = b[index] | b[index + 1] << 8;
        index += 2;
        if (index + length + 21 > n) return 0;
        memcpy(texts[i], b + index, length < STRING_SIZE ? length : STRING_SIZE);
        index += length;
    }
    for (int i = 0; i < 5; ++i, index += 4)
        h->numbers[i] = u32(b + index);
    h->application = b[index] != 0;
    return 1;
}

static size_t write_compact(const header_t *h, unsigned char *b)
{
    const char *texts[3] = {h->name, h->version, h->serial};
    size_t index = 8;
    put32(b, h->img_check);
    put32(b + 4, h->file_check);
    for (int i = 0; i < 3; ++i) {
        size_t length = strlen(texts[i]) + 1;
        put16(b + index, (unsigned)length);
        memcpy(b + index + 2, texts[i], length);
        index += 2 + length;
    }
    for (int i = 0; i < 5; ++i, index += 4)
        put32(b + index, h->numbers[i]);
    put32(b + index, h->application ? 1 : 0);
    return index + 4;
}

/* ---- the HTTP exchange of InstrumentCommunications ---- */

static int connect_to(const char *address)
{
    char host[256], *port;
    struct addrinfo hints = {0}, *found;
    struct timeval timeout = {5, 0};
    int fd;
    if (!*address || strlen(address) >= sizeof host || strchr(address, '/') || strchr(address, '\\'))
        return -1;
    strcpy(host, address);
    port = strchr(host, ':');
    if (port) *port++ = 0;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port ? port : "80", &hints, &found) != 0)
        return -1;
    fd = socket(found->ai_family, found->ai_socktype, 0);
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
    if (connect(fd, found->ai_addr, found->ai_addrlen) != 0) {
        close(fd);
        fd = -1;
    }
    freeaddrinfo(found);
    return fd;
}

/* Sends one request; returns the body length of a 200 answer (copied to body), or -1. */
static long http(const char *address, const char *request, size_t request_size, unsigned char *body, size_t body_size)
{
    char reply[4096];
    size_t got = 0;
    ssize_t n;
    char *start;
    long length;
    int fd = connect_to(address);
    if (fd < 0) return -1;
    if (send(fd, request, request_size, MSG_NOSIGNAL) != (ssize_t)request_size) {
        close(fd);
        return -1;
    }
    while (got < sizeof reply - 1 && (n = recv(fd, reply + got, sizeof reply - 1 - got, 0)) > 0)
        got += (size_t)n;
    close(fd);
    reply[got] = 0;
    if (strncmp(reply, "HTTP/1.", 7) != 0 || strncmp(reply + 9, "200", 3) != 0 || !(start = strstr(reply, "\r\n\r\n")))
        return -1;
    start += 4;
    length = (long)(reply + got - start);
    if ((size_t)length > body_size) length = (long)body_size;
    if (body) memcpy(body, start, (size_t)length);
    return length;
}

/* Sends one command frame; with response set, fetches the answer's data. Returns 1 on success. */
static int send_command(const char *address, int command, const unsigned char *data, size_t size,
                        unsigned char *response, size_t *response_size)
{
    size_t length = size + 6, head;
    char *request = malloc(length + 512);
    unsigned char *frame;
    unsigned sum = 0;
    long got;
    head = (size_t)sprintf(request,
        "PUT /Upload HTTP/1.1\r\nHost: %s\r\nContent-Type: application/x-DoCommand\r\n"
        "Content-Disposition: attachment; filename=\"%d\"\r\nContent-Length: %zu\r\nConnection: close\r\n\r\n",
        address, command, length);
    frame = (unsigned char *)request + head;
    put16(frame, (unsigned)command);
    put16(frame + 2, (unsigned)length);
    memcpy(frame + 4, data, size);
    for (size_t i = 0; i < length - 2; ++i)
        sum += frame[i];
    put16(frame + length - 2, sum & 0xFFFF);
    got = http(address, request, head + length, NULL, 0);
    free(request);
    if (got < 0) return 0;
    /* InstrumentCommunications waits a second after every command but a boot record. */
    if (command != BOOT_RECORD) sleep(1);
    if (response) {
        char get[512];
        unsigned char answer[HEADER_SIZE];
        int n = snprintf(get, sizeof get, "GET /Respond HTTP/1.1\r\nHost: %s\r\nConnection: close\r\n\r\n", address);
        got = http(address, get, (size_t)n, answer, sizeof answer);
        if (got < 6) return 0;
        *response_size = (size_t)got - 6;
        memcpy(response, answer + 4, *response_size);
    }
    return 1;
}

static int instrument_header(const char *address, header_t *h)
{
    unsigned char data[HEADER_SIZE];
    size_t size;
    return send_command(address, GET_INFO, NULL, 0, data, &size) && read_compact(data, size, h);
}

static int send_header(const char *address, const header_t *h)
{
    unsigned char data[HEADER_SIZE];
    return send_command(address, BOOT_HEADER, data, write_compact(h, data), NULL, NULL);
}

/* ---- exports ---- */

static void append_escaped(char *out, const char *text)
{
    out += strlen(out);
    for (; *text; ++text) {
        unsigned char c = (unsigned char)*text;
        if (c == '&') out += sprintf(out, "&amp;");
        else if (c == '<') out += sprintf(out, "&lt;");
        else if (c == '>') out += sprintf(out, "&gt;");
        else if (c >= 0x20 || c == '\t') *out++ = (char)c;
    }
    *out = 0;
}

uint16_t *GetHeaderXML(const uint16_t *location)
{
    char *where = from_bstr(location), xml[2048] = "<?xml version='1.0'?>";
    header_t h;
    int found = 0;
    struct stat info;
    if (stat(where, &info) == 0 && S_ISREG(info.st_mode)) {
        unsigned char b[HEADER_SIZE] = {0};
        FILE *f = fopen(where, "rb");
        if (f) {
            fread(b, 1, sizeof b, f);
            fclose(f);
            read_fixed(b, &h);
            found = 1;
        }
    } else {
        found = instrument_header(where, &h);
    }
    free(where);
    if (!found) {
        strcat(xml, "<FlashHeader/>");
        return to_bstr(xml);
    }
    sprintf(xml + strlen(xml), "<FlashHeader><IMGcheckField>%X</IMGcheckField><FILEcheckField>%X</FILEcheckField><ProductName>",
            h.img_check, h.file_check);
    append_escaped(xml, h.name);
    strcat(xml, "</ProductName><Version>");
    append_escaped(xml, h.version);
    strcat(xml, "</Version><SerialNumber>");
    append_escaped(xml, h.serial);
    sprintf(xml + strlen(xml), "</SerialNumber><ProductID>%u</ProductID><CPUID>%u</CPUID><PersonalityID>%u</PersonalityID></FlashHeader>",
            h.numbers[1] & 0xFF, h.numbers[0] & 0xFF, (h.numbers[0] >> 8) & 0xFF);
    return to_bstr(xml);
}

uint16_t *GetStatusXML(void)
{
    size_t size = 64 + (size_t)status_count * 512;
    char *xml = malloc(size);
    uint16_t *result;
    strcpy(xml, "<?xml version='1.0'?><LoadingStatus>");
    pthread_mutex_lock(&status_lock);
    for (int i = 0; i < status_count; ++i)
        sprintf(xml + strlen(xml),
                "<Load><IPAddress>%s</IPAddress><Error>%d</Error><Completed>%d</Completed><CyclePower>%d</CyclePower>"
                "<BytesSent>%ld</BytesSent><TotalBytes>%ld</TotalBytes></Load>",
                statuses[i].address, statuses[i].error, statuses[i].completed, statuses[i].cycle_power, statuses[i].sent, statuses[i].total);
    pthread_mutex_unlock(&status_lock);
    strcat(xml, "</LoadingStatus>");
    result = to_bstr(xml);
    free(xml);
    return result;
}

typedef struct {
    char *file, *address;
    int slot;
} load_t;

static void set_status(int slot, int error, int completed, int cycle_power, long sent)
{
    pthread_mutex_lock(&status_lock);
    statuses[slot].error = error;
    statuses[slot].completed = completed;
    statuses[slot].cycle_power = cycle_power;
    statuses[slot].sent = sent;
    pthread_mutex_unlock(&status_lock);
}

static void *load_thread(void *arg)
{
    load_t *load = arg;
    unsigned char fixed[HEADER_SIZE] = {0}, record[RECORD_SIZE];
    header_t file_header, instrument;
    long sent = 0;
    size_t n;
    int ok = 0, tries = 0;
    FILE *f = fopen(load->file, "rb");
    if (f && fread(fixed, 1, sizeof fixed, f) == sizeof fixed && instrument_header(load->address, &instrument)) {
        read_fixed(fixed, &file_header);
        strcpy(file_header.serial, instrument.serial);
        ok = send_command(load->address, START_BOOTLOADER, NULL, 0, NULL, NULL) && send_header(load->address, &file_header);
        while (ok && (n = fread(record, 1, sizeof record, f)) > 0) {
            ok = send_command(load->address, BOOT_RECORD, record, n, NULL, NULL);
            set_status(load->slot, 0, 0, 0, sent += ok ? (long)n : 0);
        }
        ok = ok && send_command(load->address, BOOT_FINISH, NULL, 0, NULL, NULL);
        /* A unit that answers nothing after the load waits for its power to be cycled, for a minute at most. */
        while (ok && !instrument_header(load->address, &instrument) && (ok = ++tries < 60)) {
            set_status(load->slot, 0, 0, 1, sent);
            sleep(1);
        }
    }
    if (f) fclose(f);
    set_status(load->slot, !ok, ok, 0, sent);
    free(load->file);
    free(load->address);
    free(load);
    return NULL;
}

int LoadFirmware(const uint16_t *file, const uint16_t *address)
{
    load_t *load = malloc(sizeof *load);
    struct stat info;
    pthread_t thread;
    int slot;
    load->file = from_bstr(file);
    load->address = from_bstr(address);
    pthread_mutex_lock(&status_lock);
    /* One status entry per address; a new load replaces the last one's. */
    for (slot = 0; slot < status_count && strcmp(statuses[slot].address, load->address) != 0; ++slot)
        ;
    if (slot == status_count)
        statuses = realloc(statuses, sizeof *statuses * (size_t)++status_count);
    memset(&statuses[slot], 0, sizeof *statuses);
    snprintf(statuses[slot].address, sizeof statuses[slot].address, "%s", load->address);
    statuses[slot].total = stat(load->file, &info) == 0 && info.st_size > HEADER_SIZE ? (long)info.st_size - HEADER_SIZE : 0;
    pthread_mutex_unlock(&status_lock);
    load->slot = slot;
    pthread_create(&thread, NULL, load_thread, load);
    pthread_detach(thread);
    return 1;
}

void VisualIdentify(const uint16_t *address, int32_t secs)
{
    char *where = from_bstr(address);
    unsigned char data[4];
    put32(data, (uint32_t)secs);
    send_command(where, VISUAL_IDENTIFY_ON, data, sizeof data, NULL, NULL);
    free(where);
}

void SetSerialNumber(const uint16_t *address, const uint16_t *serial)
{
    char *where = from_bstr(address), *text = from_bstr(serial);
    header_t h;
    if (instrument_header(where, &h)) {
        snprintf(h.serial, sizeof h.serial, "%s", text);
        if (send_header(where, &h))
            send_command(where, BOOT_FINISH, NULL, 0, NULL, NULL);
    }
    free(where);
    free(text);
}
