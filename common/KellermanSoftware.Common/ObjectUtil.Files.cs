using System.IO;
using System.Xml.Serialization;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Saving objects to files: XML serialization of the public properties.
	/// </summary>
	public static partial class ObjectUtil
	{
		public static void SerializeToFile<T>(T value, string filePath)
		{
			using (var stream = File.Create(filePath))
				new XmlSerializer(typeof(T)).Serialize(stream, value);
		}

		public static T DeserializeFromFile<T>(string filePath)
		{
			using (var stream = File.OpenRead(filePath))
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}
	}
}
