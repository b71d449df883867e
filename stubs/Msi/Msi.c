/*
 * Windows Installer 的替身（stand-in for Windows Installer, Msi.dll）：Mono 通过 [DllImport("Msi.dll")]
 * 从 UnInstallMsi.dll 旁边加载 libMsi.so。只有代码声明的三个函数：
 *   MsiSetInternalUI       设置界面级别，返回原来的级别；
 *   MsiEnableLog           指定日志文件（Windows 路径，"\" 是分隔符）并开始写日志；
 *   MsiConfigureProductEx  把对所给产品的卸载和它的命令行写进日志，返回 0。
 * 设置 MSI_FILES_IN_USE 列出文件正在被使用的产品（用 ";" 分隔）：卸载它们时日志里还有
 * Windows Installer 此时写的那一行 "... ReplacedInUseFiles property. Its value is '1'."。
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

static int ui_level = 3; /* INSTALLUILEVEL_BASIC，安装程序默认的界面级别 */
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

/* 设置 MSI_FILES_IN_USE 是否列出了该产品 */
static int files_in_use(const char *product)
{
    const char *list = getenv("MSI_FILES_IN_USE");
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

int MsiEnableLog(int log_mode, const char *log_file, const char *attributes)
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
    f = fopen(log_path, "w");
    if (f == NULL) {
        log_path[0] = '\0';
        return 87; /* ERROR_INVALID_PARAMETER */
    }
    strftime(stamp, sizeof stamp, "%Y/%m/%d  %H:%M:%S", localtime(&now));
    fprintf(f, "=== Verbose logging started: %s ===\n", stamp);
    fclose(f);
    return 0;
}

int MsiConfigureProductEx(const char *product, int install_level, int install_state, const char *command_line)
{
    FILE *f;
    if (log_path[0] == '\0')
        return 0;
    f = fopen(log_path, "a");
    if (f == NULL)
        return 0;
    write_log(f, "Command Line: %s", command_line ? command_line : "");
    write_log(f, "Removing product %s", product);
    if (files_in_use(product))
        write_log(f, "PROPERTY CHANGE: Adding ReplacedInUseFiles property. Its value is '1'.");
    write_log(f, "Product: %s -- Removal completed successfully.", product);
    fclose(f);
    return 0;
}
