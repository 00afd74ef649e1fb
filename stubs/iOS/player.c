/* Stand-in for the native iOS video player, which needs a device: the nine p_* functions that
 * src/iPlayer.cs binds from "__Internal". It plays YUV4MPEG2 (.y4m) files, one at a time, with a
 * clock that counts frames, draws nothing, and writes a line to stderr for each call it takes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *path;
static int opened, playing, width, height, frames, frame;
static float fps, volume = 1.0f;

static int open_video(const char *name)
{
    char header[256];
    int num = 0, den = 0;
    long size;
    FILE *f = name ? fopen(name, "rb") : NULL;
    if (!f || !fgets(header, sizeof header, f) || strncmp(header, "YUV4MPEG2 ", 10) != 0)
    {
        if (f) fclose(f);
        return 0;
    }
    size = -ftell(f);
    fseek(f, 0, SEEK_END);
    size += ftell(f);
    fclose(f);
    width = height = 0;
    for (char *tag = strtok(header + 10, " \n"); tag; tag = strtok(NULL, " \n"))
    {
        if (tag[0] == 'W') width = atoi(tag + 1);
        else if (tag[0] == 'H') height = atoi(tag + 1);
        else if (tag[0] == 'F') sscanf(tag + 1, "%d:%d", &num, &den);
    }
    if (width <= 0 || height <= 0 || num <= 0 || den <= 0)
    {
        return 0;
    }
    /* 4:2:0 colour: each frame is "FRAME\n" and width*height*3/2 bytes. */
    frames = (int)(size / (6 + (long)width * height * 3 / 2));
    fps = (float)num / den;
    return 1;
}

void p_playVideo(const char *videoPath)
{
    if (opened && !playing && videoPath && strcmp(videoPath, path) == 0)
    {
        playing = 1;
        fprintf(stderr, "player: resume %s at frame %d\n", path, frame);
        return;
    }
    free(path);
    path = videoPath ? strdup(videoPath) : NULL;
    opened = open_video(path);
    playing = opened;
    frame = 0;
    fprintf(stderr, opened ? "player: play %s from frame 0\n" : "player: cannot open %s\n",
            path ? path : "(null)");
}

int p_ready(int *w, int *h, float *duration, float *rate)
{
    if (opened)
    {
        *w = width;
        *h = height;
        *duration = frames / fps;
        *rate = fps;
    }
    fprintf(stderr, "player: ready %d\n", opened);
    return opened;
}

void p_pause(void)
{
    playing = 0;
    fprintf(stderr, "player: pause at frame %d\n", frame);
}

void p_stop(void)
{
    opened = playing = 0;
    fprintf(stderr, "player: stop\n");
}

void p_seek(float time)
{
    frame = (int)(time * fps + 0.5f);
    if (frame > frames - 1) frame = frames - 1;
    if (frame < 0) frame = 0;
    fprintf(stderr, "player: seek to frame %d\n", frame);
}

void p_update(int tid)
{
    if (playing && frame < frames - 1)
    {
        frame++;
    }
    fprintf(stderr, "player: frame %d for texture %d\n", frame, tid);
}

void p_volume(float v)
{
    volume = v;
    fprintf(stderr, "player: volume %g\n", volume);
}

float p_currentTime(void)
{
    float time = opened ? frame / fps : 0.0f;
    fprintf(stderr, "player: time %g\n", time);
    return time;
}

int p_isfinished(void)
{
    int finished = opened && frame >= frames - 1;
    fprintf(stderr, "player: finished %d\n", finished);
    return finished;
}
