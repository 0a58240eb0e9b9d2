// Stand-in for the maker's SDK: XML files through XmlSerializer.
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ObvaRo.Util {
  public static class GenericXmlSerializer<T> {
    public static void ToFile(T obj, string fileName) {
      using (var writer = new StreamWriter(fileName)) {
        new XmlSerializer(typeof(T)).Serialize(writer, obj);
      }
    }

    /// <summary>
    /// A file holding another type is not read; EncounteredType then names its root element.
    /// </summary>
    public static DeserializationResult<T> FromFile(string fileName) {
      var serializer = new XmlSerializer(typeof(T));
      using (XmlReader reader = XmlReader.Create(fileName)) {
        reader.MoveToContent();
        var result = new DeserializationResult<T> { EncounteredType = reader.LocalName };
        if (serializer.CanDeserialize(reader)) {
          result.Object = (T)serializer.Deserialize(reader);
          result.Successful = true;
        }
        return result;
      }
    }
  }

  public class DeserializationResult<T> {
    public bool Successful { get; set; }
    public T Object { get; set; }
    public string EncounteredType { get; set; }
  }
}
