/* Stand-in for MelroRia Server's channel provider, MCConfigProvider.dll: the functions that MelroRiaMCEChannelCfg's
 * MCConfigProvider imports, serving the tuners and channels that a plain text file lists. The file is
 * named by the environment variable MELRORIA_CHANNELS and read again at each Update. One line each:
 *   tuner|<name>|<satellite>|<1 running, 0 stopped>
 *   channel|<tuner name>|<name>|<frequency>|<type: 0 TV, 1 radio>|<number>
 * Tuners count in the order of the file; the "alive" calls and the channel calls count running tuners
 * only. Names go into the caller's UTF-16 buffer of the given size. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ITEMS 1024
#define NAME_SIZE 256

struct tuner { char name[NAME_SIZE], satellite[NAME_SIZE]; int running; };
struct channel { char tuner[NAME_SIZE], name[NAME_SIZE]; int freq, type, number; };

static struct tuner tuners[MAX_ITEMS];
static struct channel channels[MAX_ITEMS];
static int tuner_count = -1, channel_count;

static void field(char **line, char *out)
{
    char *end = strpbrk(*line, "|\r\n");
    size_t n = end ? (size_t)(end - *line) : strlen(*line);
    if (n >= NAME_SIZE)
        n = NAME_SIZE - 1;
    memcpy(out, *line, n);
    out[n] = 0;
    *line += n + (end && *end == '|');
}

static int number(char **line)
{
    char text[NAME_SIZE];
    field(line, text);
    return atoi(text);
}

int getAliveTunerCount(void);

int Update(void)
{
    const char *path = getenv("MELRORIA_CHANNELS");
    FILE *f = path ? fopen(path, "r") : NULL;
    tuner_count = f ? 0 : -1;
    channel_count = 0;
    if (!f)
        return 0;
    char buf[4 * NAME_SIZE], kind[NAME_SIZE];
    while (fgets(buf, sizeof buf, f)) {
        char *line = buf;
        field(&line, kind);
        if (!strcmp(kind, "tuner") && tuner_count < MAX_ITEMS) {
            struct tuner *t = &tuners[tuner_count++];
            field(&line, t->name);
            field(&line, t->satellite);
            t->running = number(&line);
        } else if (!strcmp(kind, "channel") && channel_count < MAX_ITEMS) {
            struct channel *c = &channels[channel_count++];
            field(&line, c->tuner);
            field(&line, c->name);
            c->freq = number(&line);
            c->type = number(&line);
            c->number = number(&line);
        }
    }
    fclose(f);
    return getAliveTunerCount();
}

/* UTF-8 text into a UTF-16 buffer of buf_size units; answers the length written, -1 for no such item */
static int copy_name(const char *text, uint16_t *buf, int buf_size)
{
    if (!text)
        return -1;
    int n = 0;
    const unsigned char *s = (const unsigned char *)text;
    while (*s && n < buf_size - 1) {
        uint32_t c = *s++;
        if (c >= 0xF0) {
            c = ((c & 0x07) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F);
            s += 3;
        } else if (c >= 0xE0) {
            c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F);
            s += 2;
        } else if (c >= 0xC0) {
            c = ((c & 0x1F) << 6) | (s[0] & 0x3F);
            s += 1;
        }
        if (c >= 0x10000) {
            if (n + 2 > buf_size - 1)
                break;
            c -= 0x10000;
            buf[n++] = 0xD800 | (c >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        buf[n++] = c;
    }
    if (buf_size > 0)
        buf[n] = 0;
    return n;
}

static struct tuner *tuner_at(int n, int alive_only)
{
    for (int i = 0; i < tuner_count; i++)
        if (!alive_only || tuners[i].running)
            if (n-- == 0)
                return &tuners[i];
    return NULL;
}

static struct channel *channel_at(int n_tuner, int n_channel)
{
    struct tuner *t = tuner_at(n_tuner, 1);
    for (int i = 0; t && i < channel_count; i++)
        if (!strcmp(channels[i].tuner, t->name))
            if (n_channel-- == 0)
                return &channels[i];
    return NULL;
}

int getTunerCount(void)
{
    return tuner_count;
}

int getAliveTunerCount(void)
{
    int alive = tuner_count < 0 ? -1 : 0;
    for (int i = 0; i < tuner_count; i++)
        alive += tuners[i].running;
    return alive;
}

int getTunerName(int n, uint16_t *buf, int buf_size)
{
    struct tuner *t = tuner_at(n, 0);
    return copy_name(t ? t->name : NULL, buf, buf_size);
}

int getAliveTunerName(int n, uint16_t *buf, int buf_size)
{
    struct tuner *t = tuner_at(n, 1);
    return copy_name(t ? t->name : NULL, buf, buf_size);
}

int getSatelliteName(int n, uint16_t *buf, int buf_size)
{
    struct tuner *t = tuner_at(n, 0);
    return copy_name(t ? t->satellite : NULL, buf, buf_size);
}

int getAliveSatelliteName(int n, uint16_t *buf, int buf_size)
{
    struct tuner *t = tuner_at(n, 1);
    return copy_name(t ? t->satellite : NULL, buf, buf_size);
}

int getChannelCount(int n_tuner)
{
    int count = 0;
    while (channel_at(n_tuner, count))
        count++;
    return count;
}

int getChannelName(int n_tuner, int n_channel, uint16_t *buf, int buf_size)
{
    struct channel *c = channel_at(n_tuner, n_channel);
    return copy_name(c ? c->name : NULL, buf, buf_size);
}

int getChannelFreq(int n_tuner, int n_channel)
{
    struct channel *c = channel_at(n_tuner, n_channel);
    return c ? c->freq : 0;
}

int getChannelType(int n_tuner, int n_channel)
{
    struct channel *c = channel_at(n_tuner, n_channel);
    return c ? c->type : 0;
}

int getChannelNumber(int n_tuner, int n_channel)
{
    struct channel *c = channel_at(n_tuner, n_channel);
    return c ? c->number : -1;
}
