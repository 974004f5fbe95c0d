/*
 * Stand-in for the water distribution engine libraries (epanet2.dll and epanet2_2.dll, here
 * libepanet2.so and libepanet2_2.so, both built from this file): it computes no flows. It reads
 * the input file's network (junctions, reservoirs, tanks, pipes, pumps, valves), its [TIMES]
 * (DURATION, HYDRAULIC TIMESTEP, REPORT TIMESTEP, REPORT START, STATISTIC) and [OPTIONS] (UNITS,
 * QUALITY, PRESSURE), steps through that period and writes a report file and a binary output
 * file in the layout the program's result reader reads, with all results zero. Only the entry
 * points the program calls, with its argument types (times as 64-bit integers).
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MAGIC 516114521
#define VERSION 20012
#define ID_SIZE 32
#define ERR_NO_NETWORK 102
#define ERR_NO_HYDRAULICS 103
#define ERR_INPUT 200
#define ERR_INP_FILE 302
#define ERR_RPT_FILE 303
#define ERR_OUT_FILE 304

typedef struct
{
	char id[ID_SIZE];
	int isTank;
	float elevation;
	float area;
} Node;

typedef struct
{
	char id[ID_SIZE];
	char from[ID_SIZE];
	char to[ID_SIZE];
	int type;
	float length;
	float diameter;
} Link;

static Node *nodes;
static Link *links;
static int nodeCount, nodeCapacity, linkCount, linkCapacity;
static char title[3][80], chemicalName[ID_SIZE], chemicalUnits[ID_SIZE], traceNode[ID_SIZE];
static char inputPath[260], reportPath[260], outputPath[260];
static int flowUnits, pressureUnits, qualityOption, statistic;
static int64_t duration, hydraulicStep, reportStep, reportStart, hydraulicTime, qualityTime;
static int isOpen, hydraulicsOpen, qualityOpen, saveQuality, periodCount;
static FILE *rptFile, *outFile;

int ENclose(void);

/* Opens a file whose path may use the Windows separator, as the program builds its paths. */
static FILE *openFile(const char *path, const char *mode)
{
	char *copy = strdup(path);
	for (char *p = copy; *p; p++) if (*p == '\\') *p = '/';
	FILE *file = fopen(copy, mode);
	free(copy);
	return file;
}

static void copyId(char *target, const char *id)
{
	snprintf(target, ID_SIZE, "%s", id);
}

static Node *addNode(const char *id, int isTank)
{
	if (nodeCount == nodeCapacity)
	{
		nodeCapacity = nodeCapacity ? 2 * nodeCapacity : 16;
		nodes = realloc(nodes, nodeCapacity * sizeof(Node));
	}
	Node *node = &nodes[nodeCount++];
	memset(node, 0, sizeof(Node));
	copyId(node->id, id);
	node->isTank = isTank;
	return node;
}

static Link *addLink(char **tokens, int type)
{
	if (linkCount == linkCapacity)
	{
		linkCapacity = linkCapacity ? 2 * linkCapacity : 16;
		links = realloc(links, linkCapacity * sizeof(Link));
	}
	Link *link = &links[linkCount++];
	memset(link, 0, sizeof(Link));
	copyId(link->id, tokens[0]);
	copyId(link->from, tokens[1]);
	copyId(link->to, tokens[2]);
	link->type = type;
	return link;
}

/* 1-based index of a node, 0 when there is none. */
static int findNode(const char *id)
{
	for (int i = 0; i < nodeCount; i++)
		if (!strcasecmp(nodes[i].id, id)) return i + 1;
	return 0;
}

/* Splits a line into whitespace-separated tokens (a double-quoted token may hold spaces); text
   after ';' is a comment. Returns the token count. */
static int tokenize(char *line, char **tokens, int max)
{
	int n = 0;
	char *p = line;
	while (*p && n < max)
	{
		while (*p && isspace((unsigned char)*p)) p++;
		if (!*p || *p == ';') break;
		if (*p == '"')
		{
			tokens[n++] = ++p;
			while (*p && *p != '"') p++;
		}
		else
		{
			tokens[n++] = p;
			while (*p && !isspace((unsigned char)*p)) p++;
		}
		if (*p) *p++ = '\0';
	}
	return n;
}

/* A duration as HH:MM[:SS], or a number with optional units (SEC, MIN, HOURS, DAYS; hours by
   default), in seconds. */
static int64_t parseSeconds(char **tokens, int n)
{
	int h = 0, m = 0, s = 0;
	double value, factor = 3600.0;
	if (n < 1) return 0;
	if (strchr(tokens[0], ':'))
	{
		sscanf(tokens[0], "%d:%d:%d", &h, &m, &s);
		return (int64_t)h * 3600 + m * 60 + s;
	}
	value = atof(tokens[0]);
	if (n >= 2)
	{
		if (!strncasecmp(tokens[1], "SEC", 3)) factor = 1.0;
		else if (!strncasecmp(tokens[1], "MIN", 3)) factor = 60.0;
		else if (!strncasecmp(tokens[1], "DAY", 3)) factor = 86400.0;
	}
	return (int64_t)(value * factor + 0.5);
}

static void readTimes(char **tokens, int n)
{
	if (!strcasecmp(tokens[0], "DURATION")) duration = parseSeconds(tokens + 1, n - 1);
	else if (!strcasecmp(tokens[0], "HYDRAULIC") && n >= 3) hydraulicStep = parseSeconds(tokens + 2, n - 2);
	else if (!strcasecmp(tokens[0], "REPORT") && n >= 3 && !strncasecmp(tokens[1], "STEP", 4)) reportStep = parseSeconds(tokens + 2, n - 2);
	else if (!strcasecmp(tokens[0], "REPORT") && n >= 3 && !strcasecmp(tokens[1], "TIMESTEP")) reportStep = parseSeconds(tokens + 2, n - 2);
	else if (!strcasecmp(tokens[0], "REPORT") && n >= 3 && !strcasecmp(tokens[1], "START")) reportStart = parseSeconds(tokens + 2, n - 2);
	else if (!strcasecmp(tokens[0], "STATISTIC") && n >= 2)
	{
		static const char *names[] = { "NO", "AVERAGE", "MINIMUM", "MAXIMUM", "RANGE" };
		for (int i = 0; i < 5; i++)
			if (!strncasecmp(tokens[1], names[i], 2)) statistic = i;
	}
}

static void readOptions(char **tokens, int n)
{
	if (n < 2) return;
	if (!strcasecmp(tokens[0], "UNITS"))
	{
		static const char *units[] = { "CFS", "GPM", "MGD", "IMGD", "AFD", "LPS", "LPM", "MLD", "CMH", "CMD" };
		for (int i = 0; i < 10; i++)
			if (!strcasecmp(tokens[1], units[i])) flowUnits = i;
	}
	else if (!strcasecmp(tokens[0], "PRESSURE"))
	{
		if (!strcasecmp(tokens[1], "PSI")) pressureUnits = 0;
		else if (!strcasecmp(tokens[1], "KPA")) pressureUnits = 1;
		else if (!strncasecmp(tokens[1], "METER", 5)) pressureUnits = 2;
	}
	else if (!strcasecmp(tokens[0], "QUALITY"))
	{
		if (!strcasecmp(tokens[1], "NONE")) qualityOption = 0;
		else if (!strcasecmp(tokens[1], "AGE")) qualityOption = 2;
		else if (!strcasecmp(tokens[1], "TRACE"))
		{
			qualityOption = 3;
			if (n >= 3) copyId(traceNode, tokens[2]);
		}
		else
		{
			qualityOption = 1;
			copyId(chemicalName, tokens[1]);
			copyId(chemicalUnits, n >= 3 ? tokens[2] : "mg/L");
		}
	}
}

static int readInput(const char *path)
{
	char line[4096], section[64] = "", *tokens[32];
	int titleLines = 0, pass;
	FILE *file = openFile(path, "r");
	if (!file) return ERR_INP_FILE;
	duration = 0;
	hydraulicStep = reportStep = 3600;
	reportStart = 0;
	flowUnits = 1;
	pressureUnits = -1;
	qualityOption = statistic = 0;
	memset(title, 0, sizeof title);
	chemicalName[0] = chemicalUnits[0] = traceNode[0] = '\0';
	/* Junctions are numbered first, then reservoirs and tanks, each in the order of the file. */
	for (pass = 0; pass < 2; pass++)
	{
		rewind(file);
		section[0] = '\0';
		while (fgets(line, sizeof line, file))
		{
			if (pass == 0 && !strcmp(section, "[TITLE]") && line[0] != '[' && titleLines < 3)
			{
				line[strcspn(line, "\r\n")] = '\0';
				if (line[0]) snprintf(title[titleLines++], sizeof title[0], "%.79s", line);
				continue;
			}
			int n = tokenize(line, tokens, 32);
			if (n == 0) continue;
			if (tokens[0][0] == '[')
			{
				snprintf(section, sizeof section, "%s", tokens[0]);
				for (char *p = section; *p; p++) *p = (char)toupper((unsigned char)*p);
				continue;
			}
			if (pass == 0)
			{
				if (!strcmp(section, "[JUNCTIONS]"))
					addNode(tokens[0], 0)->elevation = n >= 2 ? (float)atof(tokens[1]) : 0.0f;
				else if (!strcmp(section, "[TIMES]")) readTimes(tokens, n);
				else if (!strcmp(section, "[OPTIONS]")) readOptions(tokens, n);
				continue;
			}
			if (!strcmp(section, "[RESERVOIRS]"))
				addNode(tokens[0], 1)->elevation = n >= 2 ? (float)atof(tokens[1]) : 0.0f;
			else if (!strcmp(section, "[TANKS]"))
			{
				Node *node = addNode(tokens[0], 1);
				float diameter = n >= 6 ? (float)atof(tokens[5]) : 0.0f;
				node->elevation = n >= 2 ? (float)atof(tokens[1]) : 0.0f;
				node->area = 3.14159265f * diameter * diameter / 4.0f;
			}
			else if (n >= 3 && !strcmp(section, "[PIPES]"))
			{
				Link *link = addLink(tokens, n >= 8 && !strcasecmp(tokens[7], "CV") ? 0 : 1);
				link->length = n >= 4 ? (float)atof(tokens[3]) : 0.0f;
				link->diameter = n >= 5 ? (float)atof(tokens[4]) : 0.0f;
			}
			else if (n >= 3 && !strcmp(section, "[PUMPS]")) addLink(tokens, 2);
			else if (n >= 3 && !strcmp(section, "[VALVES]"))
			{
				static const char *types[] = { "PRV", "PSV", "PBV", "FCV", "TCV", "GPV" };
				int type = 3;
				for (int i = 0; i < 6; i++)
					if (n >= 5 && !strcasecmp(tokens[4], types[i])) type = 3 + i;
				addLink(tokens, type)->diameter = n >= 4 ? (float)atof(tokens[3]) : 0.0f;
			}
		}
	}
	fclose(file);
	if (pressureUnits < 0) pressureUnits = flowUnits >= 5 ? 2 : 0;
	if (reportStep <= 0) reportStep = 3600;
	if (hydraulicStep <= 0 || hydraulicStep > reportStep) hydraulicStep = reportStep;
	for (int i = 0; i < linkCount; i++)
		if (!findNode(links[i].from) || !findNode(links[i].to)) return ERR_INPUT;
	if (nodeCount == 0 || duration < 0) return ERR_INPUT;
	return 0;
}

static void writeInt(int value)
{
	fwrite(&value, sizeof(int), 1, outFile);
}

static void writeFloat(float value)
{
	fwrite(&value, sizeof(float), 1, outFile);
}

static void writeText(const char *text, int size)
{
	char buffer[260];
	memset(buffer, 0, sizeof buffer);
	strncpy(buffer, text, size - 1);
	fwrite(buffer, 1, size, outFile);
}

static int countOf(int tanks, int pumps, int valves)
{
	int count = 0;
	for (int i = 0; i < nodeCount && tanks; i++) count += nodes[i].isTank;
	for (int i = 0; i < linkCount && pumps; i++) count += links[i].type == 2;
	for (int i = 0; i < linkCount && valves; i++) count += links[i].type >= 3;
	return count;
}

static void writeProlog(void)
{
	writeInt(MAGIC);
	writeInt(VERSION);
	writeInt(nodeCount);
	writeInt(countOf(1, 0, 0));
	writeInt(linkCount);
	writeInt(countOf(0, 1, 0));
	writeInt(countOf(0, 0, 1));
	writeInt(qualityOption);
	writeInt(qualityOption == 3 ? findNode(traceNode) : 0);
	writeInt(flowUnits);
	writeInt(pressureUnits);
	writeInt(statistic);
	writeInt((int)reportStart);
	writeInt((int)reportStep);
	writeInt((int)duration);
	for (int i = 0; i < 3; i++) writeText(title[i], 80);
	writeText(inputPath, 260);
	writeText(reportPath, 260);
	writeText(chemicalName, ID_SIZE);
	writeText(chemicalUnits, ID_SIZE);
	for (int i = 0; i < nodeCount; i++) writeText(nodes[i].id, ID_SIZE);
	for (int i = 0; i < linkCount; i++) writeText(links[i].id, ID_SIZE);
	for (int i = 0; i < linkCount; i++) writeInt(findNode(links[i].from));
	for (int i = 0; i < linkCount; i++) writeInt(findNode(links[i].to));
	for (int i = 0; i < linkCount; i++) writeInt(links[i].type);
	for (int i = 0; i < nodeCount; i++) if (nodes[i].isTank) writeInt(i + 1);
	for (int i = 0; i < nodeCount; i++) if (nodes[i].isTank) writeFloat(nodes[i].area);
	for (int i = 0; i < nodeCount; i++) writeFloat(nodes[i].elevation);
	for (int i = 0; i < linkCount; i++) writeFloat(links[i].length);
	for (int i = 0; i < linkCount; i++) writeFloat(links[i].diameter);
	/* Energy use: each pump's link index and six values, then the demand charge. */
	for (int i = 0; i < linkCount; i++)
	{
		if (links[i].type != 2) continue;
		writeInt(i + 1);
		for (int j = 0; j < 6; j++) writeFloat(0.0f);
	}
	writeFloat(0.0f);
}

static void writePeriod(void)
{
	long values = 4L * nodeCount + 8L * linkCount;
	for (long i = 0; i < values; i++) writeFloat(0.0f);
	periodCount++;
}

/* Seconds from a time to the next reporting time or the end, at most one hydraulic step. */
static int64_t nextStep(int64_t time)
{
	int64_t step = hydraulicStep, toReport;
	if (time >= duration) return 0;
	toReport = time < reportStart ? reportStart - time : reportStep - (time - reportStart) % reportStep;
	if (toReport < step) step = toReport;
	if (duration - time < step) step = duration - time;
	return step;
}

int ENopen(char *inputFile, char *reportFile, char *outputFile)
{
	int error;
	if (isOpen) ENclose();
	snprintf(inputPath, sizeof inputPath, "%s", inputFile);
	snprintf(reportPath, sizeof reportPath, "%s", reportFile ? reportFile : "");
	snprintf(outputPath, sizeof outputPath, "%s", outputFile ? outputFile : "");
	if (reportPath[0])
	{
		rptFile = openFile(reportPath, "w");
		if (!rptFile) return ERR_RPT_FILE;
		fprintf(rptFile, "\n  EPANET water distribution network engine (stand-in)\n");
		fprintf(rptFile, "  NOTE: no flows are computed, all results are zero.\n\n");
	}
	error = readInput(inputFile);
	if (error)
	{
		if (rptFile) fprintf(rptFile, "  Error %d: the input file %s could not be read.\n", error, inputFile);
		ENclose();
		return error;
	}
	isOpen = 1;
	return 0;
}

int ENopenH(void)
{
	if (!isOpen) return ERR_NO_NETWORK;
	hydraulicsOpen = 1;
	return 0;
}

int ENinitH(int saveFlag)
{
	(void)saveFlag;
	if (!hydraulicsOpen) return ERR_NO_HYDRAULICS;
	hydraulicTime = 0;
	return 0;
}

int ENrunH(int64_t *time)
{
	if (!hydraulicsOpen) return ERR_NO_HYDRAULICS;
	*time = hydraulicTime;
	return 0;
}

int ENnextH(int64_t *timeStep)
{
	if (!hydraulicsOpen) return ERR_NO_HYDRAULICS;
	*timeStep = nextStep(hydraulicTime);
	hydraulicTime += *timeStep;
	return 0;
}

int ENcloseH(void)
{
	hydraulicsOpen = 0;
	return 0;
}

int ENopenQ(void)
{
	if (!isOpen) return ERR_NO_NETWORK;
	qualityOpen = 1;
	return 0;
}

int ENinitQ(int saveFlag)
{
	if (!qualityOpen) return ERR_NO_HYDRAULICS;
	qualityTime = 0;
	periodCount = 0;
	saveQuality = saveFlag && outputPath[0];
	if (outFile) fclose(outFile);
	outFile = NULL;
	if (saveQuality)
	{
		outFile = openFile(outputPath, "wb");
		if (!outFile) return ERR_OUT_FILE;
		writeProlog();
	}
	return 0;
}

int ENrunQ(int64_t *time)
{
	if (!qualityOpen) return ERR_NO_HYDRAULICS;
	*time = qualityTime;
	if (outFile && qualityTime >= reportStart && (qualityTime - reportStart) % reportStep == 0) writePeriod();
	return 0;
}

int ENnextQ(int64_t *timeStep)
{
	if (!qualityOpen) return ERR_NO_HYDRAULICS;
	*timeStep = nextStep(qualityTime);
	qualityTime += *timeStep;
	return 0;
}

int ENcloseQ(void)
{
	if (outFile)
	{
		/* Epilogue: the four average reaction rates, the period count, the warning flag. */
		for (int i = 0; i < 4; i++) writeFloat(0.0f);
		writeInt(periodCount);
		writeInt(0);
		writeInt(MAGIC);
		fclose(outFile);
		outFile = NULL;
	}
	qualityOpen = 0;
	return 0;
}

int ENreport(void)
{
	time_t now;
	if (!isOpen) return ERR_NO_NETWORK;
	if (rptFile)
	{
		time(&now);
		fprintf(rptFile, "  %d nodes, %d links, %d reporting periods.\n", nodeCount, linkCount, periodCount);
		fprintf(rptFile, "  Analysis ended %s", ctime(&now));
	}
	return 0;
}

int ENclose(void)
{
	if (outFile) fclose(outFile);
	if (rptFile) fclose(rptFile);
	outFile = rptFile = NULL;
	free(nodes);
	free(links);
	nodes = NULL;
	links = NULL;
	nodeCount = nodeCapacity = linkCount = linkCapacity = 0;
	isOpen = hydraulicsOpen = qualityOpen = 0;
	return 0;
}
