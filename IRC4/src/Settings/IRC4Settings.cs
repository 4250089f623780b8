/*
 * Holds program-wide settings as static fields: empty default directories, serial port 1 and
 * advanced mode off.
 */
using System;

namespace IRC4.Settings
{
    public class IRC4Settings
    {
        public IRC4Settings() { }

        public static string DefaultMPSDirectory = "";
        public static string DefaultVM600Directory = "";

        public static byte SerialPort = 1;
        public static Boolean AdvancedMode = false;
    }
}
