/*
 * Binary round-trip of any serializable value to a named file under
 * Application.persistentDataPath; Load gives default(T) when the file is absent.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class Serializer{
	public static T Load<T>(string filename)
	{
		string path = Application.persistentDataPath + "/" + filename;
		if(File.Exists(path))
		{
			using (Stream stream = File.OpenRead(path)){
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				// Throws InvalidCastException if the file holds a type other than T.
				return (T)binaryFormatter.Deserialize(stream);
			}
		}

		return default(T);
	}

	
	public static void Save<T>(string filename, T data)
	{
		string path = Application.persistentDataPath + "/" + filename;
		using (Stream stream = File.OpenWrite (path)) {
			BinaryFormatter binaryFormatter = new BinaryFormatter ();

			binaryFormatter.Serialize (stream, data);

			stream.Close();
		}
	}
}
