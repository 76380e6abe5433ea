/*
 * Ensures the data folder exists and points the DataDirectory substitution at it before any
 * context opens, and names the configured connection string.
 */
using System;
using System.IO;
using sydavia.asdu.common;

namespace sydavia.asdu.dataservice
{
    internal static class DbSettings
    {
        internal const string ProductMatrixConnection = "name=ProductMatrixConnection";

        internal static void ConnectionStringInit()
        {
            Directory.CreateDirectory(ASDUConstants.ASDUDataPath);
            AppDomain.CurrentDomain.SetData("DataDirectory", ASDUConstants.ASDUDataPath);
        }
    }
}
