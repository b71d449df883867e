using System;
using UnInstallMsi;

namespace DeleteMsiPatch {
    class Program {
        static void Main(string[] args) {
            UnInstallMsi.UnInstallMsi unInstall = new UnInstallMsi.UnInstallMsi();

            string winDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Keeps the drive prefix of the system folder path and appends WINDOWS, so
            // "C:\Windows\System32" gives "C:" + "\WINDOWS" = "C:\WINDOWS".
            string directory = winDirectory.Substring(0, winDirectory.IndexOf("\\")) + "\\WINDOWS";
            bool flag = unInstall.UnInstallPatchMsiS(directory);
        }
    }
}
