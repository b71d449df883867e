/*
 * Windows Installer 的替身（stand-in for Windows Installer, Msi.dll）：Mono 通过 [DllImport("Msi.dll")]
 * 从 UnInstallMsi.dll 旁边加载 libMsi.so。只有代码声明的三个函数：
 *   MsiSetInternalUI       设置界面级别，返回原来的级别；
 *   MsiEnableLog           指定日志方式（INSTALLLOGMODE_*）、日志文件（Windows 路径，"\" 是分隔符）
 *                          和属性（INSTALLLOGATTRIBUTES_APPEND 时接着写），开始写日志；
 *   MsiConfigureProductEx  把对所给产品的卸载写进日志：命令行等 "MSI (s)" 行只在详细日志
 *                          （INSTALLLOGMODE_VERBOSE）里有，结果行要 INSTALLLOGMODE_INFO。成功时返回 0。
 * 设置 MSI_FILES_IN_USE 列出文件正在被使用的产品（用 ";" 分隔）：卸载它们时详细日志里还有
 * Windows Installer 此时写的那一行 "... ReplacedInUseFiles property. Its value is '1'."，返回 3010
 * （ERROR_SUCCESS_REBOOT_REQUIRED）。设置 MSI_REMOVAL_FAILS 列出卸载会失败的产品：返回 1603。
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define INSTALLLOGMODE_INFO 0x10
#define INSTALLLOGMODE_VERBOSE 0x1000
#define INSTALLLOGATTRIBUTES_APPEND 0x1

static int ui_level = 3; /* INSTALLUILEVEL_BASIC，安装程序默认的界面级别 */
static int log_mode_set = 0;
static char log_path[4096] = "";

/* 写一行日志，行首像 Windows Installer 那样带进程号和时间 */
static void write_log(FILE *f, const char *format, ...)
{
    va_list args;
    time_t now = time(NULL);
    char stamp[16];
    strftime(stamp, sizeof stamp, "%H:%M:%S", localtime(&now));
    fprintf(f, "MSI (s) (%02X:00) [%s:000]: ", (unsigned)getpid() & 0xFF, stamp);
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
}

/* 设置（MSI_FILES_IN_USE 或 MSI_REMOVAL_FAILS）是否列出了该产品 */
static int listed(const char *setting, const char *product)
{
    const char *list = getenv(setting);
    char *copy, *item, *rest;
    int found = 0;
    if (list == NULL || product == NULL)
        return 0;
    copy = strdup(list);
    for (item = strtok_r(copy, ";", &rest); item != NULL && !found; item = strtok_r(NULL, ";", &rest))
        found = strcasecmp(item, product) == 0;
    free(copy);
    return found;
}

int MsiSetInternalUI(int level, void *window)
{
    int previous = ui_level;
    ui_level = level;
    return previous;
}

int MsiEnableLog(int log_mode, const char *log_file, int attributes)
{
    FILE *f;
    char *p;
    time_t now = time(NULL);
    char stamp[32];
    if (log_mode == 0 || log_file == NULL) {
        log_path[0] = '\0';
        return 0;
    }
    snprintf(log_path, sizeof log_path, "%s", log_file);
    for (p = log_path; *p; p++)
        if (*p == '\\')
            *p = '/';
    log_mode_set = log_mode;
    f = fopen(log_path, attributes & INSTALLLOGATTRIBUTES_APPEND ? "a" : "w");
    if (f == NULL) {
        log_path[0] = '\0';
        return 87; /* ERROR_INVALID_PARAMETER */
    }
    strftime(stamp, sizeof stamp, "%Y/%m/%d  %H:%M:%S", localtime(&now));
    fprintf(f, "=== %s started: %s ===\n", log_mode & INSTALLLOGMODE_VERBOSE ? "Verbose logging" : "Logging", stamp);
    fclose(f);
    return 0;
}

int MsiConfigureProductEx(const char *product, int install_level, int install_state, const char *command_line)
{
    FILE *f;
    int result = listed("MSI_REMOVAL_FAILS", product) ? 1603 /* ERROR_INSTALL_FAILURE */
        : listed("MSI_FILES_IN_USE", product) ? 3010 /* ERROR_SUCCESS_REBOOT_REQUIRED */ : 0;
    if (log_path[0] == '\0' || (f = fopen(log_path, "a")) == NULL)
        return result;
    if (log_mode_set & INSTALLLOGMODE_VERBOSE) {
        write_log(f, "Command Line: %s", command_line ? command_line : "");
        write_log(f, "Removing product %s", product);
        if (result == 3010)
            write_log(f, "PROPERTY CHANGE: Adding ReplacedInUseFiles property. Its value is '1'.");
    }
    if (log_mode_set & INSTALLLOGMODE_INFO)
        fprintf(f, "Product: %s -- Removal %s.\n", product, result == 1603 ? "failed" : "completed successfully");
    fclose(f);
    return result;
}
