/*
 * Stores one object of type T per user as a binary file under a Saves folder in Unity's persistent
 * data path, and reads it back. Each public method builds the file name from either the shared
 * static user ID or a passed ID, then hands the path to the private Save or Load. Lookups go
 * through GetFilePaths, which also creates the folder. A missing file or a failed read yields a
 * fresh new T(), and write and read errors are logged, not thrown.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class BinarySaver<T>  where T : new()
{
    //needs to be static so that data can be saved from place it was loaded
    private static string userID;

    private const string folderName = "Saves";

    private const string fileExtension = ".dat";

    private const string fileName = "SaveData";

    public BinarySaver(string _userID)
    {
        userID =  _userID;
    }

    public void SaveData(T data, string newUserID)
    {
        // With ID "p1" this gives <persistentDataPath>/Saves/p1SaveData.dat; the ID is prefixed
        // directly, with no separator.
        string path = Path.Combine( Path.Combine (Application.persistentDataPath, folderName), newUserID +fileName+fileExtension);
        Save(data, path);
    }

    public void SaveData(T data)
    {
        string path = Path.Combine( Path.Combine(Application.persistentDataPath, folderName), userID + fileName + fileExtension);
        Save(data, path);
    }

    private static void Save(T data, string path)
    {
        var binaryFormatter = new BinaryFormatter();
   
        try
        {
            // Only GetFilePaths creates the Saves folder, so until a lookup has run, File.Open can
            // throw here and the catch logs it.
            using (FileStream saveFile = File.Open(path, FileMode.OpenOrCreate))
            {
                binaryFormatter.Serialize(saveFile, data);
            }

        }
        catch
        {
            Debug.LogError(">[" + System.DateTime.Now.ToLongTimeString() + "]Error: Unable to save on the local machine." );
        }
        
    }

    public  T LoadData()
    {
        var filePaths = GetFilePaths();

        // The search pattern is the exact file name, so at most one path comes back; with none,
        // the caller gets a default T.
        if (filePaths.Length != 0)
        {
            return Load(filePaths[0]);
        }

        return new T();
    }

    public T LoadData(string newUserID)
    {
        var filePaths = GetFilePaths(newUserID);

        if (filePaths.Length != 0)
        {
            return Load(filePaths[0]);
        }

        return new T();
    }

    public bool CheckSaveDataExists()
    {
        var filePaths = GetFilePaths();

        if (filePaths.Length != 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void  DeleteUserFile()
    {
        var filePaths = GetFilePaths();

        if (filePaths.Length != 0)
        {
            // Only the file for the shared static ID is removed, never one for a passed ID.
            File.Delete(filePaths[0]);
        }
    }

    private static T Load(string path)
    {
        // Reads back only the game's own types and arrays of primitives, as a save holds.
        var binaryFormatter = new BinaryFormatter { Binder = new SaveTypesBinder() };

        try
        {
            using (FileStream saveFile = File.Open(path, FileMode.Open))
            {
                
                // Deserialize asks the binder about each type named in the stream, so a refused
                // type throws into the catch and returns a default T.
                return (T)binaryFormatter.Deserialize(saveFile);
            }
        }
        catch
        {
            Debug.LogError(">[" + System.DateTime.Now.ToLongTimeString() + "]Error[G002]: Unable to load from the local machine.");
            return new T();
        }

    }

    private sealed class SaveTypesBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            // T's own assembly is searched first, and only if that fails does Type.GetType resolve
            // the name.
            System.Type type = typeof(T).Assembly.GetType(typeName) ?? System.Type.GetType(typeName);
            // "System.Int32[]" passes because its element type int is primitive; "System.String"
            // is refused, being neither primitive nor in T's assembly.
            if (type == null || (type.Assembly != typeof(T).Assembly && !(type.IsArray ? type.GetElementType() : type).IsPrimitive))
            {
                throw new SerializationException("Not a save type: " + typeName);
            }
            return type;
        }
    }

    private static string[] GetFilePaths()
    {
        string directoryPath = Path.Combine (Application.persistentDataPath, folderName);

        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        return Directory.GetFiles(directoryPath, userID + fileName + fileExtension);
    }


    private static string[] GetFilePaths(string newUserID)
    {
        string directoryPath = Path.Combine(Application.persistentDataPath, folderName);

        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        return Directory.GetFiles(directoryPath, newUserID + fileName + fileExtension);
    }
}
