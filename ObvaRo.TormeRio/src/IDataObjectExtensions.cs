/*
 * Generic helpers for Windows Forms data objects that key each format by the type parameter's full
 * name and cast the result.
 */
using System.Windows.Forms;

namespace ObvaRo.TormeRio {
  public static class IDataObjectExtensions {
    public static bool GetDataPresent<T>(this IDataObject obj) {
      return obj.GetDataPresent(typeof(T).FullName);
    }

    public static T GetData<T>(this IDataObject obj) {
      return (T)obj.GetData(typeof(T).FullName);
    }
  }
}
