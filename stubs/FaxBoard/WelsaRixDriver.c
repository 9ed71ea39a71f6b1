/*
 * Stand-in for the native fax-board driver module (WelsaRixDriver) that 027's FaxDriver loads for
 * the board driver types (Boston, FaxBack, Monopond, WORLDOX). Fax boards can't be had here: this
 * module loads, exports the entry points FaxDriver calls and reports that no board is present, so
 * FaxServer.Start fails as it does on a machine without one. Built beside 026's FaxConnector.exe
 * (not on Windows) as libWelsaRixDriver.so.
 */
#include <stddef.h>

typedef void (*LogCallback)(const char *level, const char *msg);

static LogCallback log_callback;

void SetLogCallback(LogCallback callback) { log_callback = callback; }
void SetSendCallback(void *callback) { (void)callback; }
void SetReceiveCallback(void *callback) { (void)callback; }
void SetValidateCallback(void *callback) { (void)callback; }

/* 1 starts the driver: without a board it does not. */
int Start(const char *configPath, const char *servicePath)
{
    (void)configPath;
    (void)servicePath;
    if (log_callback != NULL)
        log_callback("ERROR", "no fax board present (board driver stand-in)");
    return 0;
}

int Stop(void) { return 1; }
int Suspend(void) { return 1; }
int Resume(void) { return 1; }

/* 12: no channel available (the drivers' FaxResult numbers). */
int SendFax(int channel, void *faxJob, int wait) { (void)channel; (void)faxJob; (void)wait; return 12; }
/* 10: invalid channel. */
int CancelFax(int channel) { (void)channel; return 10; }

int GetChannelCount(void) { return 0; }
int GetModuleCount(void) { return 0; }
int GetActiveChannelCount(void) { return 0; }
int GetDriverUtilization(void) { return 0; }
const char *GetServiceDependencies(void) { return NULL; }

int GetModuleInfo(int module, void *info) { (void)module; (void)info; return 0; }
int GetChannelInfo(int channel, void *info) { (void)channel; (void)info; return 0; }
int SetChannelInfo(int channel, void *info, void *statusCallback) { (void)channel; (void)info; (void)statusCallback; return 0; }
