/*
 * Holds fixed identifiers and the shared folder layout: a root under the machine-wide common
 * application data folder, with downloads, data and config.ini beneath it. Static initializers run
 * in textual order, so ASDURootPath must stay above the paths derived from it.
 */
using System;
using System.IO;

namespace sydavia.asdu.common
{
    public static class ASDUConstants
    {
        public const string KsmComponentId = "85b17352-82e5-46e9-9119-b0ffeb0c7df6";

        public static Guid ASDUEventGuid = new Guid("664BF457-B57C-4494-B84B-4C0F44485892");

        public static string SydaviaConnectProductId = "AABAA5FC-CF66-4A5A-AB0A-D2EAC23277FD";

        public static string ASDURootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SYDAVIA Imaging\Software Manager\");
        public static string ASDUDownloadPath = Path.Combine(ASDURootPath, @"downloads");
        public static string ASDUDataPath = Path.Combine(ASDURootPath, @"data");
        public static string ASDUConfigFile = Path.Combine(ASDURootPath, @"config.ini");
    }
}
