/*
 * Exposes two SignalDBUtil configuration values as static properties: a flag for loading the last
 * file, and that file's path. The static constructor fetches both once, and every getter and
 * setter reads or writes through them.
 */
using ObvaRo.Config;


namespace ObvaRo.SignalDBUtil
{
  static class Settings
  {
    private static ConfigValue loadLastFile;
    private static ConfigValue lastFile;

    static Settings()
    {
      loadLastFile = Configuration.Provider.GetOrCreateValue("SignalDBUtil", "LoadLastFile", false);
      lastFile = Configuration.Provider.GetOrCreateValue("SignalDBUtil", "LastFile", "");
    }


    public static bool LoadLastFile
    {
      get
      {
        return loadLastFile.BooleanValue;
      }
      set
      {
        // Assigns the raw bool to Value; the getter reads it back through BooleanValue.
        loadLastFile.Value = value;
      }
    }

    public static string LastFile
    {
      get
      {
        return lastFile.StringValue;
      }
      set
      {
        lastFile.Value = value;
      }
    }

  }
}
