/*
 * MFCDivisNetH264.c - a stand-in for the recorder's SDK (MFCDivisNetH264.dll) for running on
 * Linux. It is not the SDK and talks to no recorder: it plays a small DVR of its own, written
 * from how SafeGuard.Server.Divis (DivisHighLevelAPI) calls it, and exports only the imports
 * that class calls (GetSecondsWithImages is imported, but only an uncalled private method
 * uses it, so it is left out like the relay and starting-minute imports).
 *
 * The pretend recorder:
 *  - has CAMERAS cameras (numbered from 0) that recorded every second up to now (local time);
 *  - up to MAX_SITES sites (AddSiteInformation; the same site key gives the same index) and
 *    MAX_CHANNELS live channels;
 *  - a login with an empty user or password fails (112), any other succeeds (114);
 *  - day, hour and minute tables hold 1 where the period has begun by now, 0 otherwise
 *    (and 0 for cameras it lacks);
 *  - playback sends one frame per StartPresetPlayback at the search position, then moves it
 *    skip seconds (at least one) forward (type 3) or back (type 2); past now it sends end of
 *    search (97) instead and stays put;
 *  - live channels send Connected (110), the login state, CameraNotInUse (99) for every camera
 *    index it lacks up to 32, then LIVE_FPS frames a second until DisconnectChannel;
 *  - frames are 24-bit (B,G,R bytes) FRAME_W x -FRAME_H (negative: rows top-down), drawn from
 *    the time and camera: a background colour per camera, the time and date written in digits
 *    at the top, the camera number at the top right, a white line across rows 66-67 and
 *    below it a bar whose x follows the second.
 *
 * Callbacks never come inside a call: each call queues them and they are delivered
 * CALLBACK_DELAY_MS later, in order, outside the lock, from short-lived threads (pthreads)
 * that a clock thread starts, so that a program can exit without UnInitializeSDK. For tests,
 * StandInLateReturns (not of the SDK) makes the search and colour requests return only after
 * their callbacks, as a recorder's reply may come before the caller is back from the call.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define CAMERAS 4
#define MAX_CAMERAS 32
#define MAX_SITES 8
#define MAX_CHANNELS 64
#define FRAME_W 352
#define FRAME_H 240
#define LIVE_FPS 4
#define CALLBACK_DELAY_MS 10

/* States, as the SDK numbers them. */
#define ST_FRAME 0
#define ST_DATETABLE 10
#define ST_TIMETABLE 11
#define ST_MINUTETABLE 12
#define ST_COLOR 20
#define ST_ENDOFSEARCH 97
#define ST_NOTUSE 99
#define ST_CONNECTED 110
#define ST_DISCONNECTED 111
#define ST_LOGINFAIL 112
#define ST_LOGINSUCCESS 114

typedef void (*general_cb_t)(void *owner, int site, int state, int channel, int camera, int width,
                             int height, void *data, unsigned int len, void *text_header,
                             void *text_data);
typedef void (*tools_cb_t)(void *owner, unsigned int site, int state, int channel, int camera,
                           void *header, unsigned int header_len);
typedef void (*search2_cb_t)(void *owner, int site, int state, int camera, void *header,
                             unsigned int header_len, int width, int height, void *data,
                             unsigned int len, void *text_header, void *text_data,
                             void *enc_data, unsigned int enc_len, int codec, int key);
typedef void (*any_cb_t)(void);

#pragma pack(push, 1)
typedef struct { short year, month, day, hour, minute, second, millisecond; } search_header_t;
typedef struct { int cameras; unsigned char hours[24][MAX_CAMERAS]; } hour_info_t;
#pragma pack(pop)

enum { TO_GENERAL, TO_TOOLS, TO_SEARCH2 };

typedef struct event
{
    int to, site, state, channel, camera, width, height;
    unsigned char *header, *data;
    unsigned int header_len, data_len;
    long long due_ms;
    struct event *next;
} event_t;

typedef struct
{
    int used;
    char key[64];
    int search_login;      /* 0 none, else the login state */
    int search_camera;
    time_t search_position; /* 0 until set */
} site_t;

typedef struct
{
    int set, site, camera;
    int state;             /* ST_DISCONNECTED, ST_LOGINFAIL or ST_LOGINSUCCESS */
    long long next_frame_ms;
    unsigned char colours[4];
} channel_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t worker;
static int running, delivering;
static int late_return_ms;
static event_t *queue_head, *queue_tail;
static site_t sites[MAX_SITES];
static channel_t channels[MAX_CHANNELS];
static general_cb_t general_cb;
static tools_cb_t tools_cb;
static search2_cb_t search2_cb;

/* ---- helpers ---------------------------------------------------------------------------- */

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Local time of the given fields; -1 when they are out of range. */
static time_t local_time(int y, int mo, int d, int h, int mi, int s)
{
    struct tm tm;
    if (y < 1900 || mo < 1 || mo > 12 || d < 1 || d > 31 || h < 0 || h > 23 || mi < 0 || mi > 59 || s < 0 || s > 59)
        return (time_t)-1;
    memset(&tm, 0, sizeof tm);
    tm.tm_year = y - 1900; tm.tm_mon = mo - 1; tm.tm_mday = d;
    tm.tm_hour = h; tm.tm_min = mi; tm.tm_sec = s; tm.tm_isdst = -1;
    return mktime(&tm);
}

static int days_in_month(int y, int mo)
{
    static const int days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int leap = (y % 4 == 0 && y % 100 != 0) || y % 400 == 0;
    return days[mo - 1] + (mo == 2 && leap);
}

static int valid_site(int site) { return site >= 0 && site < MAX_SITES && sites[site].used; }
static int searching(int site) { return valid_site(site) && sites[site].search_login == ST_LOGINSUCCESS; }
static int valid_channel(int ch) { return ch >= 0 && ch < MAX_CHANNELS && channels[ch].set; }
static int live(int ch) { return valid_channel(ch) && channels[ch].state == ST_LOGINSUCCESS; }

static unsigned char *copy_of(const void *p, unsigned int len)
{
    unsigned char *c = malloc(len);
    memcpy(c, p, len);
    return c;
}

/* Queues a callback (takes the header and data buffers); the caller holds the lock. */
static void post(int to, int site, int state, int channel, int camera,
                 unsigned char *header, unsigned int header_len,
                 int width, int height, unsigned char *data, unsigned int data_len)
{
    event_t *e = calloc(1, sizeof *e);
    e->to = to; e->site = site; e->state = state; e->channel = channel; e->camera = camera;
    e->header = header; e->header_len = header_len;
    e->width = width; e->height = height; e->data = data; e->data_len = data_len;
    e->due_ms = now_ms() + CALLBACK_DELAY_MS;
    if (queue_tail) queue_tail->next = e; else queue_head = e;
    queue_tail = e;
}

/* ---- frame drawing ---------------------------------------------------------------------- */

/* 3x5 glyphs, one row of 3 bits an octal digit, top row first: 0-9, ':' and '-'. */
static const unsigned short glyphs[12] = {
    075557, 026227, 071747, 071717, 055711, 074717, 074757, 071111, 075757, 075717, 002020, 000700
};

static void fill(unsigned char *px, int x0, int y0, int w, int h, unsigned char r, unsigned char g, unsigned char b)
{
    for (int y = y0; y < y0 + h && y < FRAME_H; y++)
        for (int x = x0; x < x0 + w && x < FRAME_W; x++)
        {
            unsigned char *p = px + (y * FRAME_W + x) * 3;
            p[0] = b; p[1] = g; p[2] = r;
        }
}

static void text(unsigned char *px, int x, int y, int scale, const char *s)
{
    for (; *s; s++, x += 4 * scale)
    {
        int gi = (*s >= '0' && *s <= '9') ? *s - '0' : (*s == ':' ? 10 : (*s == '-' ? 11 : -1));
        if (gi < 0)
            continue;
        for (int row = 0; row < 5; row++)
            for (int col = 0; col < 3; col++)
                if ((glyphs[gi] >> ((4 - row) * 3 + (2 - col))) & 1)
                    fill(px, x + col * scale, y + row * scale, scale, scale, 255, 255, 255);
    }
}

/* A FRAME_W x FRAME_H picture, rows top-down, of the given camera at the given time. */
static unsigned char *draw_frame(time_t t, int camera)
{
    static const unsigned char bg[CAMERAS][3] = { { 20, 40, 120 }, { 20, 110, 40 }, { 130, 30, 30 }, { 100, 40, 110 } };
    unsigned char *px = malloc(FRAME_W * FRAME_H * 3);
    struct tm tm;
    char buf[32];

    localtime_r(&t, &tm);
    fill(px, 0, 0, FRAME_W, FRAME_H, bg[camera % CAMERAS][0], bg[camera % CAMERAS][1], bg[camera % CAMERAS][2]);
    snprintf(buf, sizeof buf, "%02d:%02d:%02d", tm.tm_hour, tm.tm_min, tm.tm_sec);
    text(px, 8, 8, 5, buf);
    snprintf(buf, sizeof buf, "%04d-%02d-%02d", tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday);
    text(px, 8, 40, 3, buf);
    snprintf(buf, sizeof buf, "%d", camera);
    text(px, FRAME_W - 24, 8, 5, buf);
    fill(px, 0, 66, FRAME_W, 2, 255, 255, 255);
    fill(px, tm.tm_sec * (FRAME_W - 6) / 59, 72, 6, FRAME_H - 72, 255, 220, 0);
    return px;
}

static search_header_t *header_of(time_t t)
{
    search_header_t *h = calloc(1, sizeof *h);
    struct tm tm;
    localtime_r(&t, &tm);
    h->year = tm.tm_year + 1900; h->month = tm.tm_mon + 1; h->day = tm.tm_mday;
    h->hour = tm.tm_hour; h->minute = tm.tm_min; h->second = tm.tm_sec;
    return h;
}

/* ---- threads ---------------------------------------------------------------------------- */

static void deliver(event_t *e)
{
    if (e->to == TO_GENERAL && general_cb)
        general_cb(NULL, e->site, e->state, e->channel, e->camera, e->width, e->height, e->data, e->data_len, NULL, NULL);
    else if (e->to == TO_TOOLS && tools_cb)
        tools_cb(NULL, (unsigned int)e->site, e->state, e->channel, e->camera, e->header, e->header_len);
    else if (e->to == TO_SEARCH2 && search2_cb)
        search2_cb(NULL, e->site, e->state, e->camera, e->header, e->header_len, e->width, e->height,
                   e->data, e->data_len, NULL, NULL, NULL, 0, 0, 1);
    free(e->header);
    free(e->data);
    free(e);
}

/* Takes the first queued event if it is due; the caller holds the lock. */
static event_t *take_due(void)
{
    event_t *e = queue_head;
    if (!e || e->due_ms > now_ms())
        return NULL;
    queue_head = e->next;
    if (!queue_head) queue_tail = NULL;
    return e;
}

/*
 * Delivers the due events in order, then ends. A thread that has called into Mono keeps the
 * process from exiting while it lives, so callbacks come from these short-lived threads (one
 * at a time) and never from the clock thread below.
 */
static void *deliver_due(void *arg)
{
    (void)arg;
    for (;;)
    {
        pthread_mutex_lock(&lock);
        event_t *e = take_due();
        if (!e)
            delivering = 0;
        pthread_mutex_unlock(&lock);
        if (!e)
            return NULL;
        deliver(e);
    }
}

/* The clock: makes live frames and starts a delivery thread when events fall due. */
static void *work(void *arg)
{
    (void)arg;
    for (;;)
    {
        long long now = now_ms();

        pthread_mutex_lock(&lock);
        if (!running)
        {
            pthread_mutex_unlock(&lock);
            break;
        }
        for (int ch = 0; ch < MAX_CHANNELS; ch++)
        {
            channel_t *c = &channels[ch];
            if (live(ch) && c->camera < CAMERAS && now >= c->next_frame_ms)
            {
                c->next_frame_ms = now + 1000 / LIVE_FPS;
                post(TO_GENERAL, c->site, ST_FRAME, ch, c->camera, NULL, 0, FRAME_W, -FRAME_H,
                     draw_frame(time(NULL), c->camera), FRAME_W * FRAME_H * 3);
            }
        }
        if (!delivering && queue_head && queue_head->due_ms <= now)
        {
            pthread_t t;
            pthread_attr_t attr;
            pthread_attr_init(&attr);
            pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
            delivering = (pthread_create(&t, &attr, deliver_due, NULL) == 0);
            pthread_attr_destroy(&attr);
        }
        pthread_mutex_unlock(&lock);
        usleep(2000);
    }
    return NULL;
}

/* Returns ok late_return_ms later, the lock released, so that the call's callbacks come first. */
static int returned(int ok)
{
    if (late_return_ms > 0)
        usleep(late_return_ms * 1000);
    return ok;
}

/* ---- exports: set-up -------------------------------------------------------------------- */

void InitializeSDK(void)
{
    pthread_mutex_lock(&lock);
    if (!running)
    {
        running = 1;
        pthread_create(&worker, NULL, work, NULL);
    }
    pthread_mutex_unlock(&lock);
}

void UnInitializeSDK(void)
{
    pthread_mutex_lock(&lock);
    int was_running = running;
    running = 0;
    late_return_ms = 0;
    for (int ch = 0; ch < MAX_CHANNELS; ch++)
        channels[ch].state = ST_DISCONNECTED;
    for (int s = 0; s < MAX_SITES; s++)
        sites[s].search_login = 0;
    while (queue_head)
    {
        event_t *e = queue_head;
        queue_head = e->next;
        free(e->header); free(e->data); free(e);
    }
    queue_tail = NULL;
    pthread_mutex_unlock(&lock);
    if (was_running)
        pthread_join(worker, NULL);
}

/* Not of the SDK: until UnInitializeSDK the search and colour requests return ms late. */
void StandInLateReturns(int ms) { late_return_ms = ms; }

void SetGeneralCallback(general_cb_t cb) { general_cb = cb; }
void SetToolsCallback(tools_cb_t cb) { tools_cb = cb; }
void SetSearch2Callback(search2_cb_t cb) { search2_cb = cb; }
/* The pretend recorder has no sound and no events to report. */
void SetSoundCallback(any_cb_t cb) { (void)cb; }
void SetEventCallback(any_cb_t cb) { (void)cb; }

/* Returns the site index, the same for the same key, or -1 when all sites are taken. */
int AddSiteInformation(const char *key, const char *address, const char *user, const char *password,
                       int mode, int general_port, int tools_port, int sound_port, int setup_port)
{
    int index = -1;
    pthread_mutex_lock(&lock);
    for (int s = 0; s < MAX_SITES && index < 0; s++)
        if (sites[s].used && strncmp(sites[s].key, key ? key : "", sizeof sites[s].key - 1) == 0)
            index = s;
    for (int s = 0; s < MAX_SITES && index < 0; s++)
        if (!sites[s].used)
        {
            index = s;
            sites[s].used = 1;
            snprintf(sites[s].key, sizeof sites[s].key, "%s", key ? key : "");
        }
    pthread_mutex_unlock(&lock);
    return index;
}

static int login_state(const char *user, const char *password)
{
    return (user && *user && password && *password) ? ST_LOGINSUCCESS : ST_LOGINFAIL;
}

/* ---- exports: search -------------------------------------------------------------------- */

int ConnectSearch(int site, const char *user, const char *password)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (valid_site(site))
    {
        sites[site].search_login = login_state(user, password);
        sites[site].search_position = 0;
        post(TO_SEARCH2, site, sites[site].search_login, -1, -1, NULL, 0, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

void DisconnectSearch(int site)
{
    pthread_mutex_lock(&lock);
    if (valid_site(site))
        sites[site].search_login = 0;
    pthread_mutex_unlock(&lock);
}

int GetDaysWithImages(int site, int year, int month)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (searching(site) && local_time(year, month, 1, 0, 0, 0) != (time_t)-1)
    {
        int n = days_in_month(year, month);
        unsigned char *days = calloc(n, 1);
        time_t now = time(NULL);
        for (int d = 0; d < n; d++)
            days[d] = local_time(year, month, d + 1, 0, 0, 0) <= now;
        post(TO_SEARCH2, site, ST_DATETABLE, -1, -1, days, n, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

int GetHoursWithImages(int site, int year, int month, int day)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (searching(site) && local_time(year, month, day, 0, 0, 0) != (time_t)-1)
    {
        hour_info_t *info = calloc(1, sizeof *info);
        time_t now = time(NULL);
        info->cameras = CAMERAS;
        for (int h = 0; h < 24; h++)
            for (int c = 0; c < CAMERAS; c++)
                info->hours[h][c] = local_time(year, month, day, h, 0, 0) <= now;
        post(TO_SEARCH2, site, ST_TIMETABLE, -1, -1, (unsigned char *)info, sizeof *info, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

int GetMinuteswithImages(int site, int year, int month, int day, int hour, int camera)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (searching(site) && local_time(year, month, day, hour, 0, 0) != (time_t)-1)
    {
        unsigned char *minutes = calloc(60, 1);
        time_t now = time(NULL);
        for (int m = 0; m < 60; m++)
            minutes[m] = camera >= 0 && camera < CAMERAS && local_time(year, month, day, hour, m, 0) <= now;
        post(TO_SEARCH2, site, ST_MINUTETABLE, -1, camera, minutes, 60, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

static int set_position(int site, int y, int mo, int d, int h, int mi, int s, int camera)
{
    time_t t = local_time(y, mo, d, h, mi, s);
    if (!searching(site) || t == (time_t)-1 || camera < 0 || camera >= CAMERAS)
        return 0;
    sites[site].search_position = t;
    sites[site].search_camera = camera;
    return 1;
}

int SetSearchStartingSecond(int site, int year, int month, int day, int hour, int minute, int second, int camera)
{
    pthread_mutex_lock(&lock);
    int ok = set_position(site, year, month, day, hour, minute, second, camera);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Sets the position to the first camera flagged in cameras; the other arguments are not used. */
int StartPlayback(int site, int year, int month, int day, int hour, int minute, int second,
                  int *cameras, int *audios, int delay, int skip, int sync, int move_type, int need_key)
{
    int camera = -1;
    for (int c = 0; c < MAX_CAMERAS && camera < 0; c++)
        if (cameras && cameras[c])
            camera = c;
    pthread_mutex_lock(&lock);
    int ok = set_position(site, year, month, day, hour, minute, second, camera);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Sends the frame at the position, then moves skip seconds (at least one): type 3 forward, 2 back. */
int StartPresetPlayback(int site, int type, int skip)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (searching(site) && sites[site].search_position != 0 && (type == 2 || type == 3))
    {
        site_t *s = &sites[site];
        int step = skip > 1 ? skip : 1;
        if (s->search_position > time(NULL))
        {
            post(TO_SEARCH2, site, ST_ENDOFSEARCH, -1, s->search_camera, NULL, 0, 0, 0, NULL, 0);
        }
        else
        {
            post(TO_SEARCH2, site, ST_FRAME, -1, s->search_camera,
                 (unsigned char *)header_of(s->search_position), sizeof(search_header_t),
                 FRAME_W, -FRAME_H, draw_frame(s->search_position, s->search_camera), FRAME_W * FRAME_H * 3);
            s->search_position += (type == 3 ? step : -step);
        }
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

/* ---- exports: live ---------------------------------------------------------------------- */

int SetChannelInformation(int channel, int site, int camera)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (channel >= 0 && channel < MAX_CHANNELS && valid_site(site) && camera >= 0 && camera < MAX_CAMERAS)
    {
        channel_t *c = &channels[channel];
        if (!c->set)
            memset(c->colours, 128, sizeof c->colours);
        c->set = 1; c->site = site; c->camera = camera; c->state = ST_DISCONNECTED;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int ConnectChannel(int channel, const char *user, const char *password, int rs_mode)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (valid_channel(channel))
    {
        channel_t *c = &channels[channel];
        c->state = login_state(user, password);
        c->next_frame_ms = now_ms() + 1000 / LIVE_FPS;
        post(TO_GENERAL, c->site, ST_CONNECTED, channel, c->camera, NULL, 0, 0, 0, NULL, 0);
        post(TO_GENERAL, c->site, c->state, channel, c->camera, NULL, 0, 0, 0, NULL, 0);
        if (c->state == ST_LOGINSUCCESS)
            for (int cam = CAMERAS; cam < MAX_CAMERAS; cam++)
                post(TO_GENERAL, c->site, ST_NOTUSE, channel, cam, NULL, 0, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int DisconnectChannel(int channel)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (valid_channel(channel))
    {
        if (channels[channel].state != ST_DISCONNECTED)
            post(TO_GENERAL, channels[channel].site, ST_DISCONNECTED, channel, channels[channel].camera, NULL, 0, 0, 0, NULL, 0);
        channels[channel].state = ST_DISCONNECTED;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int GetChannelConnectionState(int channel)
{
    pthread_mutex_lock(&lock);
    int state = valid_channel(channel) ? channels[channel].state : ST_DISCONNECTED;
    pthread_mutex_unlock(&lock);
    return state;
}

/* Stores the 4 colour bytes (brightness, contrast, saturation, hue) of a logged-in channel. */
int SetImageProperties(int channel, const unsigned char *colours)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (live(channel) && colours)
    {
        memcpy(channels[channel].colours, colours, 4);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Answers the stored colours through the tools callback (state 20). */
int GetImageProperties(int channel)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (live(channel))
    {
        channel_t *c = &channels[channel];
        post(TO_TOOLS, c->site, ST_COLOR, channel, c->camera, copy_of(c->colours, 4), 4, 0, 0, NULL, 0);
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return returned(ok);
}

/* Names the cameras the recorder has ("Camera 1" for camera 0); fails for others. */
int GetCameraCaption(int camera, char *name, int length)
{
    if (camera < 0 || camera >= CAMERAS || !name || length <= 0)
        return 0;
    snprintf(name, (size_t)length, "Camera %d", camera + 1);
    return 1;
}

/* Accepts commands 1 to 18 on a logged-in channel. */
int SendPTZCommand(int channel, int command, int stop, int preset)
{
    pthread_mutex_lock(&lock);
    int ok = live(channel) && command >= 1 && command <= 18;
    pthread_mutex_unlock(&lock);
    return ok;
}

/* 1 when the site has a successful search or live login, -1 (no login) otherwise. */
int IsUserAuthorized(int site, int mode)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    if (searching(site))
        ok = 1;
    for (int ch = 0; ch < MAX_CHANNELS && !ok; ch++)
        if (live(ch) && channels[ch].site == site)
            ok = 1;
    pthread_mutex_unlock(&lock);
    return ok ? 1 : -1;
}

/* Accepts restart (1) and shut down (2) for a site with a login, and does nothing. */
int ShutDownCommandTest(int site, int command)
{
    int ok = (command == 1 || command == 2) && IsUserAuthorized(site, 0) == 1;
    return ok;
}
