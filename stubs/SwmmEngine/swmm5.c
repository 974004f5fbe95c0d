/*
 * Stand-in for the stormwater engine library (swmm5.dll, here libswmm5.so): it computes no flows.
 * It reads the input file's objects (subcatchments, nodes, links, pollutants) and its simulated
 * period ([OPTIONS] START_DATE, START_TIME, REPORT_START_DATE, REPORT_START_TIME, END_DATE,
 * END_TIME, REPORT_STEP, FLOW_UNITS), steps from the start to the end of that period one report
 * step at a time, and writes a report file and a binary output file in the layout the program's
 * result readers read, with all results zero. Only the entry points the program calls.
 */
#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MAGIC 516114522
#define VERSION 52004
#define SUBCATCH_VARS 8
#define NODE_VARS 6
#define LINK_VARS 5
#define SYSTEM_VARS 15
#define ERR_INPUT 200
#define ERR_INP_FILE 303
#define ERR_RPT_FILE 305
#define ERR_OUT_FILE 309
#define ERR_NOT_OPEN 102

typedef struct
{
	char **ids;
	int *types;
	int count;
	int capacity;
} ObjectList;

static ObjectList subcatchments, nodes, links, pollutants;
static FILE *rptFile, *outFile;
static int isOpen, isStarted, saveResults, errorCode, periodCount, flowUnits;
static double startDate, reportStartDate, endDate, reportStep, elapsedSeconds;
static long idPosition, propertyPosition, outputPosition;
static time_t analysisStart;

/* Opens a file whose path may use the Windows separator, as the program builds its paths. */
static FILE *openFile(const char *path, const char *mode)
{
	char *copy = strdup(path);
	for (char *p = copy; *p; p++) if (*p == '\\') *p = '/';
	FILE *file = fopen(copy, mode);
	free(copy);
	return file;
}

static void addObject(ObjectList *list, const char *id, int type)
{
	if (list->count == list->capacity)
	{
		list->capacity = list->capacity ? 2 * list->capacity : 16;
		list->ids = realloc(list->ids, list->capacity * sizeof(char *));
		list->types = realloc(list->types, list->capacity * sizeof(int));
	}
	list->ids[list->count] = strdup(id);
	list->types[list->count] = type;
	list->count++;
}

static void freeObjects(ObjectList *list)
{
	for (int i = 0; i < list->count; i++) free(list->ids[i]);
	free(list->ids);
	free(list->types);
	memset(list, 0, sizeof(*list));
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

/* Days since 30 Dec 1899 (the program's OLE dates) of a calendar date. */
static double dateValue(int year, int month, int day)
{
	int y = year - (month <= 2);
	int era = (y >= 0 ? y : y - 399) / 400;
	int yoe = y - era * 400;
	int doy = (153 * (month + (month > 2 ? -3 : 9)) + 2) / 5 + day - 1;
	int doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return (double)(era * 146097 + doe - 719468) + 25569.0;
}

/* A date as MM/DD/YYYY (or YYYY-MM-DD), in days; -1 when it can't be read. */
static double parseDate(const char *text)
{
	int a, b, c;
	if (sscanf(text, "%d%*[/-]%d%*[/-]%d", &a, &b, &c) != 3) return -1.0;
	if (a > 31) return dateValue(a, b, c);
	return dateValue(c, a, b);
}

/* A time of day or a duration as HH:MM[:SS] or decimal hours, in days. */
static double parseTime(const char *text)
{
	int h = 0, m = 0, s = 0;
	if (strchr(text, ':'))
	{
		sscanf(text, "%d:%d:%d", &h, &m, &s);
		return (h * 3600.0 + m * 60.0 + s) / 86400.0;
	}
	return atof(text) / 24.0;
}

static void writeInt(int value)
{
	fwrite(&value, sizeof(int), 1, outFile);
}

static void writeFloat(float value)
{
	fwrite(&value, sizeof(float), 1, outFile);
}

static void writeId(const char *id)
{
	writeInt((int)strlen(id));
	fwrite(id, 1, strlen(id), outFile);
}

static int readInput(const char *path)
{
	char line[4096], section[64] = "", *tokens[32];
	double startTime = 0.0, endTime = 0.0, reportStartTime = 0.0;
	double endDay = -1.0, reportStartDay = -1.0;
	int reportStartTimeSet = 0;
	FILE *file = openFile(path, "r");
	if (!file) return ERR_INP_FILE;
	startDate = dateValue(2004, 1, 1);
	reportStep = 900.0;
	flowUnits = 0;
	while (fgets(line, sizeof line, file))
	{
		int n = tokenize(line, tokens, 32);
		if (n == 0) continue;
		if (tokens[0][0] == '[')
		{
			snprintf(section, sizeof section, "%s", tokens[0]);
			for (char *p = section; *p; p++) *p = (char)toupper((unsigned char)*p);
			continue;
		}
		if (!strcmp(section, "[OPTIONS]") && n >= 2)
		{
			const char *key = tokens[0], *value = tokens[1];
			if (!strcasecmp(key, "START_DATE")) startDate = parseDate(value);
			else if (!strcasecmp(key, "START_TIME")) startTime = parseTime(value);
			else if (!strcasecmp(key, "END_DATE")) endDay = parseDate(value);
			else if (!strcasecmp(key, "END_TIME")) endTime = parseTime(value);
			else if (!strcasecmp(key, "REPORT_START_DATE")) reportStartDay = parseDate(value);
			else if (!strcasecmp(key, "REPORT_START_TIME")) { reportStartTime = parseTime(value); reportStartTimeSet = 1; }
			else if (!strcasecmp(key, "REPORT_STEP")) reportStep = floor(parseTime(value) * 86400.0 + 0.5);
			else if (!strcasecmp(key, "FLOW_UNITS"))
			{
				static const char *units[] = { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD" };
				for (int i = 0; i < 6; i++) if (!strcasecmp(value, units[i])) flowUnits = i;
			}
		}
		else if (!strcmp(section, "[SUBCATCHMENTS]")) addObject(&subcatchments, tokens[0], 0);
		else if (!strcmp(section, "[JUNCTIONS]")) addObject(&nodes, tokens[0], 0);
		else if (!strcmp(section, "[OUTFALLS]")) addObject(&nodes, tokens[0], 1);
		else if (!strcmp(section, "[STORAGE]")) addObject(&nodes, tokens[0], 2);
		else if (!strcmp(section, "[DIVIDERS]")) addObject(&nodes, tokens[0], 3);
		else if (!strcmp(section, "[CONDUITS]")) addObject(&links, tokens[0], 0);
		else if (!strcmp(section, "[PUMPS]")) addObject(&links, tokens[0], 1);
		else if (!strcmp(section, "[ORIFICES]")) addObject(&links, tokens[0], 2);
		else if (!strcmp(section, "[WEIRS]")) addObject(&links, tokens[0], 3);
		else if (!strcmp(section, "[OUTLETS]")) addObject(&links, tokens[0], 4);
		else if (!strcmp(section, "[POLLUTANTS]"))
		{
			int units = 0;
			if (n >= 2 && !strcasecmp(tokens[1], "UG/L")) units = 1;
			else if (n >= 2 && !strcasecmp(tokens[1], "#/L")) units = 2;
			addObject(&pollutants, tokens[0], units);
		}
	}
	fclose(file);
	if (startDate < 0.0) return ERR_INPUT;
	startDate += startTime;
	endDate = (endDay >= 0.0 ? endDay : floor(startDate)) + endTime;
	reportStartDate = reportStartDay >= 0.0 ? reportStartDay + reportStartTime : (reportStartTimeSet ? floor(startDate) + reportStartTime : startDate);
	if (reportStartDate < startDate) reportStartDate = startDate;
	if (endDate <= startDate || reportStep <= 0.0) return ERR_INPUT;
	return 0;
}

static void writeReportHeader(void)
{
	fprintf(rptFile, "\n  EPA STORM WATER MANAGEMENT MODEL - VERSION 5.2 (Build 5.2.4)\n");
	fprintf(rptFile, "  --------------------------------------------------------------\n\n");
	fprintf(rptFile, "  NOTE: stand-in engine: no flows are computed, all results are zero.\n\n");
}

static void writeOutputProlog(void)
{
	int polls = pollutants.count;
	writeInt(MAGIC);
	writeInt(VERSION);
	writeInt(flowUnits);
	writeInt(subcatchments.count);
	writeInt(nodes.count);
	writeInt(links.count);
	writeInt(polls);
	idPosition = ftell(outFile);
	for (int i = 0; i < subcatchments.count; i++) writeId(subcatchments.ids[i]);
	for (int i = 0; i < nodes.count; i++) writeId(nodes.ids[i]);
	for (int i = 0; i < links.count; i++) writeId(links.ids[i]);
	for (int i = 0; i < polls; i++) writeId(pollutants.ids[i]);
	for (int i = 0; i < polls; i++) writeInt(pollutants.types[i]);
	propertyPosition = ftell(outFile);
	/* Subcatchment area; node type, invert, full depth; link type, offsets, full depth, length. */
	writeInt(1);
	writeInt(1);
	for (int i = 0; i < subcatchments.count; i++) writeFloat(0.0f);
	writeInt(3);
	writeInt(0);
	writeInt(2);
	writeInt(3);
	for (int i = 0; i < nodes.count; i++)
	{
		writeFloat((float)nodes.types[i]);
		writeFloat(0.0f);
		writeFloat(0.0f);
	}
	writeInt(5);
	writeInt(0);
	writeInt(4);
	writeInt(4);
	writeInt(3);
	writeInt(5);
	for (int i = 0; i < links.count; i++)
	{
		writeFloat((float)links.types[i]);
		for (int j = 0; j < 4; j++) writeFloat(0.0f);
	}
	writeInt(SUBCATCH_VARS + polls);
	for (int i = 0; i < SUBCATCH_VARS + polls; i++) writeInt(i);
	writeInt(NODE_VARS + polls);
	for (int i = 0; i < NODE_VARS + polls; i++) writeInt(i);
	writeInt(LINK_VARS + polls);
	for (int i = 0; i < LINK_VARS + polls; i++) writeInt(i);
	writeInt(SYSTEM_VARS);
	for (int i = 0; i < SYSTEM_VARS; i++) writeInt(i);
	fwrite(&startDate, sizeof(double), 1, outFile);
	writeInt((int)reportStep);
	outputPosition = ftell(outFile);
}

static void writePeriod(double date)
{
	int polls = pollutants.count;
	long values = (long)subcatchments.count * (SUBCATCH_VARS + polls) + (long)nodes.count * (NODE_VARS + polls)
		+ (long)links.count * (LINK_VARS + polls) + SYSTEM_VARS;
	fwrite(&date, sizeof(double), 1, outFile);
	for (long i = 0; i < values; i++) writeFloat(0.0f);
	periodCount++;
}

static void closeFiles(void)
{
	if (rptFile) fclose(rptFile);
	if (outFile) fclose(outFile);
	rptFile = outFile = NULL;
	freeObjects(&subcatchments);
	freeObjects(&nodes);
	freeObjects(&links);
	freeObjects(&pollutants);
}

int swmm_open(char *inputFile, char *reportFile, char *outputFile)
{
	if (isOpen) closeFiles();
	isOpen = isStarted = periodCount = 0;
	errorCode = 0;
	time(&analysisStart);
	rptFile = openFile(reportFile, "w");
	if (!rptFile) return errorCode = ERR_RPT_FILE;
	writeReportHeader();
	errorCode = readInput(inputFile);
	if (errorCode == ERR_INP_FILE) fprintf(rptFile, "  ERROR %d: cannot open input file.\n", errorCode);
	else if (errorCode) fprintf(rptFile, "  ERROR %d: the simulation period or report step is not valid.\n", errorCode);
	if (!errorCode)
	{
		outFile = openFile(outputFile, "wb");
		if (!outFile)
		{
			errorCode = ERR_OUT_FILE;
			fprintf(rptFile, "  ERROR %d: cannot open output file.\n", errorCode);
		}
	}
	isOpen = 1;
	return errorCode;
}

int swmm_start(int saveFlag)
{
	if (!isOpen) return ERR_NOT_OPEN;
	if (errorCode) return errorCode;
	saveResults = saveFlag;
	elapsedSeconds = 0.0;
	periodCount = 0;
	writeOutputProlog();
	fprintf(rptFile, "  Analysis begun on:  %s", ctime(&analysisStart));
	isStarted = 1;
	return 0;
}

int swmm_step(double *elapsedTime)
{
	double total = (endDate - startDate) * 86400.0, date;
	if (!isStarted) return ERR_NOT_OPEN;
	if (errorCode) return errorCode;
	elapsedSeconds += reportStep;
	if (elapsedSeconds > total + 0.5)
	{
		*elapsedTime = 0.0;
		return 0;
	}
	date = startDate + elapsedSeconds / 86400.0;
	if (saveResults && date >= reportStartDate - 0.5 / 86400.0) writePeriod(date);
	*elapsedTime = elapsedSeconds / 86400.0;
	return 0;
}

int swmm_end(void)
{
	time_t now;
	if (!isStarted) return ERR_NOT_OPEN;
	/* Epilogue: where the IDs, properties and results start, the period count, the error code. */
	writeInt((int)idPosition);
	writeInt((int)propertyPosition);
	writeInt((int)outputPosition);
	writeInt(periodCount);
	writeInt(errorCode);
	writeInt(MAGIC);
	fprintf(rptFile, "\n  Runoff Quantity Continuity Error (%%) ..... 0.000\n");
	fprintf(rptFile, "  Flow Routing Continuity Error (%%) ........ 0.000\n\n");
	time(&now);
	fprintf(rptFile, "  Analysis ended on:  %s", ctime(&now));
	isStarted = 0;
	return errorCode;
}

int swmm_getMassBalErr(float *runoffError, float *flowError, float *qualityError)
{
	*runoffError = 0.0f;
	*flowError = 0.0f;
	*qualityError = 0.0f;
	return 0;
}

int swmm_close(void)
{
	closeFiles();
	isOpen = isStarted = 0;
	return 0;
}
