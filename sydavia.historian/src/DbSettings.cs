using sydavia.asdu.common;
using System.IO;

namespace sydavia.historian
{
  public static class DbSettings
  {
    public const string HistorianConnection = "name=HistorianConnection";

    /// <summary>
    /// Creates the data folder first so the database file can be created on first use.
    /// </summary>
    public static void ConnectionStringInit()
    {
      Directory.CreateDirectory(ASDUConstants.ASDUDataPath);
      // The DataDirectory value is what a "|DataDirectory|" token in the named connection string
      // resolves to, so it must be set before any context opens a connection.
      System.AppDomain.CurrentDomain.SetData("DataDirectory", ASDUConstants.ASDUDataPath);
    }
  }
}
