// Stand-in for the maker's SDK: settings kept in the registry under HKCU\Software\ObvaRo\<section>
// (Mono keeps it in $HOME/.mono/registry).
using System;
using Microsoft.Win32;

namespace ObvaRo.Config {
  public static class Configuration {
    public static readonly ConfigProvider Provider = new ConfigProvider();
  }

  public class ConfigProvider {
    /// <summary>
    /// The stored value, or the default, which is then stored.
    /// </summary>
    public ConfigValue GetOrCreateValue(string section, string name, object defaultValue) {
      var configValue = new ConfigValue(@"Software\ObvaRo\" + section, name);
      if (configValue.Value == null) configValue.Value = defaultValue;
      return configValue;
    }
  }

  public class ConfigValue {
    private readonly string keyName;
    private readonly string name;

    internal ConfigValue(string keyName, string name) {
      this.keyName = keyName;
      this.name = name;
    }

    /// <summary>
    /// Read from and written to the registry on every use.
    /// </summary>
    public object Value {
      get {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName)) {
          return key == null ? null : key.GetValue(name);
        }
      }
      set {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName)) {
          key.SetValue(name, value.ToString());
        }
      }
    }

    /// <summary>
    /// A bool, or "True"/"False".
    /// </summary>
    public bool BooleanValue {
      get { return Convert.ToBoolean(Value); }
    }

    public string StringValue {
      get { return Convert.ToString(Value); }
    }
  }
}
