/* Stand-in for WinCitDll.dll, the handwriting recognizer that MathSpeakWrite calls and that
   can't be had here. It exports only what the program calls. A sample is the points of one
   written symbol: it is resampled to a fixed count of points spaced evenly along the pen's path,
   moved to its centre and scaled to unit size; a written symbol is ranked against every loaded
   sample by the mean distance of their points, one choice per symbol code, best first.
   A training file holds one sample a line: the point count, then the x y pairs. Paths come with
   Windows separators, which are read as '/'. */
#include <ctype.h>
#include <dirent.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NPTS 32
#define MAXCHOICES 10
#define NAMELEN 64

typedef struct { char name[NAMELEN]; double p[NPTS][2]; } Sample;
typedef struct { int n; int *xs, *ys; } Points;

static Sample *samples;
static int nsamples;
static Points *training;
static int ntraining;
static char choices[MAXCHOICES][NAMELEN];
static int nchoices;

static void normalise(const int *xs, const int *ys, int n, double out[NPTS][2])
{
	double len = 0, step, done = 0, cx = 0, cy = 0, minx, maxx, miny, maxy, size;
	int i, k = 1;
	for (i = 1; i < n; i++)
		len += hypot(xs[i] - xs[i - 1], ys[i] - ys[i - 1]);
	step = len / (NPTS - 1);
	out[0][0] = xs[0];
	out[0][1] = ys[0];
	for (i = 1; i < n && k < NPTS; i++) {
		double seg = hypot(xs[i] - xs[i - 1], ys[i] - ys[i - 1]);
		while (seg > 0 && k < NPTS && done + seg >= step * k) {
			double t = (step * k - done) / seg;
			out[k][0] = xs[i - 1] + t * (xs[i] - xs[i - 1]);
			out[k][1] = ys[i - 1] + t * (ys[i] - ys[i - 1]);
			k++;
		}
		done += seg;
	}
	for (; k < NPTS; k++) {
		out[k][0] = xs[n - 1];
		out[k][1] = ys[n - 1];
	}
	minx = maxx = out[0][0];
	miny = maxy = out[0][1];
	for (k = 0; k < NPTS; k++) {
		cx += out[k][0] / NPTS;
		cy += out[k][1] / NPTS;
		minx = fmin(minx, out[k][0]);
		maxx = fmax(maxx, out[k][0]);
		miny = fmin(miny, out[k][1]);
		maxy = fmax(maxy, out[k][1]);
	}
	size = fmax(maxx - minx, maxy - miny);
	if (size == 0)
		size = 1;
	for (k = 0; k < NPTS; k++) {
		out[k][0] = (out[k][0] - cx) / size;
		out[k][1] = (out[k][1] - cy) / size;
	}
}

static void toUnixPath(const char *path, char *out, size_t size)
{
	size_t i;
	for (i = 0; path[i] && i + 1 < size; i++)
		out[i] = path[i] == '\\' ? '/' : path[i];
	out[i] = 0;
}

static void addSample(const char *name, const int *xs, const int *ys, int n)
{
	samples = realloc(samples, (nsamples + 1) * sizeof(Sample));
	snprintf(samples[nsamples].name, NAMELEN, "%s", name);
	normalise(xs, ys, n, samples[nsamples].p);
	nsamples++;
}

static void loadFile(const char *file, const char *name)
{
	FILE *f = fopen(file, "r");
	int n, i, *xs, *ys;
	if (!f)
		return;
	while (fscanf(f, "%d", &n) == 1 && n > 0) {
		xs = malloc(n * sizeof(int));
		ys = malloc(n * sizeof(int));
		for (i = 0; i < n && fscanf(f, "%d %d", &xs[i], &ys[i]) == 2; i++)
			;
		if (i == n)
			addSample(name, xs, ys, n);
		free(xs);
		free(ys);
	}
	fclose(f);
}

/* Loads every training file (a code + ".0", "_" before a lower-case code) in the folder. */
void LoadAsRecognizer(const char *path)
{
	char dir[1024], file[2048], name[NAMELEN];
	struct dirent *e;
	DIR *d;
	toUnixPath(path, dir, sizeof dir);
	nsamples = 0;
	d = opendir(dir);
	if (!d)
		return;
	while ((e = readdir(d)) != NULL) {
		size_t len = strlen(e->d_name);
		const char *code = e->d_name[0] == '_' ? e->d_name + 1 : e->d_name;
		if (len < 3 || strcmp(e->d_name + len - 2, ".0") != 0 || strlen(code) - 2 >= NAMELEN)
			continue;
		snprintf(name, NAMELEN, "%.*s", (int)(strlen(code) - 2), code);
		snprintf(file, sizeof file, "%s/%s", dir, e->d_name);
		loadFile(file, name);
	}
	closedir(d);
}

/* Ranks the given points against the loaded samples: one choice a code, best first. */
void LoadProfWithRec(const int *xs, const int *ys, int n)
{
	double p[NPTS][2], *dist;
	int s, k, c, pick;
	nchoices = 0;
	if (n < 1 || nsamples == 0)
		return;
	normalise(xs, ys, n, p);
	dist = calloc(nsamples, sizeof(double));
	for (s = 0; s < nsamples; s++)
		for (k = 0; k < NPTS; k++)
			dist[s] += hypot(p[k][0] - samples[s].p[k][0], p[k][1] - samples[s].p[k][1]) / NPTS;
	for (; nchoices < MAXCHOICES; nchoices++) {
		pick = -1;
		for (s = 0; s < nsamples; s++) {
			for (c = 0; c < nchoices && strcmp(choices[c], samples[s].name) != 0; c++)
				;
			if (c == nchoices && (pick < 0 || dist[s] < dist[pick]))
				pick = s;
		}
		if (pick < 0)
			break;
		strcpy(choices[nchoices], samples[pick].name);
	}
	free(dist);
}

/* Writes the code of the i-th choice into buf; nonzero where there is none. */
int ProfNameOfChoice(int i, char *buf)
{
	if (i < 0 || i >= nchoices)
		return 1;
	strcpy(buf, choices[i]);
	return 0;
}

void AddToTraining(const int *xs, const int *ys, int n)
{
	if (n < 1)
		return;
	training = realloc(training, (ntraining + 1) * sizeof(Points));
	training[ntraining].n = n;
	training[ntraining].xs = malloc(n * sizeof(int));
	training[ntraining].ys = malloc(n * sizeof(int));
	memcpy(training[ntraining].xs, xs, n * sizeof(int));
	memcpy(training[ntraining].ys, ys, n * sizeof(int));
	ntraining++;
}

void ClearTraining(void)
{
	int i;
	for (i = 0; i < ntraining; i++) {
		free(training[i].xs);
		free(training[i].ys);
	}
	ntraining = 0;
}

/* Writes the gathered samples as the training file of the code name in the folder path. */
int WriteTraining(const char *name, const char *path)
{
	char dir[1024], file[2048];
	FILE *f;
	int i, k;
	toUnixPath(path, dir, sizeof dir);
	snprintf(file, sizeof file, "%s/%s%s.0", dir, islower((unsigned char)name[0]) ? "_" : "", name);
	f = fopen(file, "w");
	if (!f)
		return 1;
	for (i = 0; i < ntraining; i++) {
		fprintf(f, "%d", training[i].n);
		for (k = 0; k < training[i].n; k++)
			fprintf(f, " %d %d", training[i].xs[k], training[i].ys[k]);
		fprintf(f, "\n");
	}
	return fclose(f) != 0;
}
