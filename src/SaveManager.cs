using GooglePlayGames;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Saves the [Save] fields of every ISaveable manager as JSON, keyed by the manager's type name and
/// the field name, to one local file and to the cloud save of the signed-in user. The save wakes
/// before the other managers, so they read the loaded values in their own OnInit.
/// </summary>
[DefaultExecutionOrder(-2)]
public class SaveManager : ManagerBase<SaveManager>
{
    public static event Action LoadStartEvent;
    public static event Action LoadEndEvent;
    public static event Action SaveStartEvent;
    public static event Action SaveEndEvent;
    public static event Action LocalSaveStartEvet;

    private const string SAVE_NAME = "save.json";
    private const string PREFS_SAVE_TIME = "PREFS_SAVE_TIME";
    private const float CLOUD_SAVE_INTERVAL_SEC = 5 * 60;

    /// <summary>
    /// When the data was saved, in UTC ticks. The newer of the local and the cloud save wins, and
    /// PlayerPrefs written after it are newer than the save.
    /// </summary>
    [Save]
    private long saveTime;

    /// <summary>
    /// The [Save] fields as they were before the first load; ClearSave puts them back.
    /// </summary>
    private JsonObject defaultData;

    /// <summary>
    /// Starts one interval back, so the first cloud save of a run is due at once.
    /// </summary>
    private float lastCloudSaveTime = -CLOUD_SAVE_INTERVAL_SEC;

    public bool IsLoading { get; private set; }
    public bool IsSaving { get; private set; }
    public bool IsDataLoaded { get; private set; }

    private string SavePath => Path.Combine(Application.persistentDataPath, SAVE_NAME);

    /// <summary>
    /// Applies the local save before the other managers' OnInit: AdsManager compares it with
    /// PlayerPrefs there, IAPManager and PlayerStatsManager publish the loaded values.
    /// </summary>
    protected override void OnInit()
    {
        defaultData = Collect();
        if (File.Exists(SavePath))
        {
            Apply(JsonNode.Parse(File.ReadAllText(SavePath)).AsObject());
        }
    }

    private void Start()
    {
        // A copy of the Managers object in a reloaded scene is destroyed; only the first instance
        // loads.
        if (Instance != this)
            return;

        // The local save was applied in OnInit; the load events run here, once every manager and
        // panel listens.
        Load(null);
    }

    /// <summary>
    /// Written at once, with no waiting overlay: only LocalSaveStartEvet is raised.
    /// </summary>
    public void SaveLocal()
    {
        LocalSaveStartEvet?.Invoke();
        WriteLocal();
    }

    /// <summary>
    /// Writes the data locally and to the cloud. Does nothing while no user is signed in.
    /// </summary>
    public void SaveToCloud()
    {
        if (!Social.localUser.authenticated)
            return;

        IsSaving = true;
        SaveStartEvent?.Invoke();
        CloudStore.Save(SAVE_NAME, WriteLocal());
        lastCloudSaveTime = Time.realtimeSinceStartup;
        IsSaving = false;
        SaveEndEvent?.Invoke();
    }

    /// <summary>
    /// A cloud save newer than the local data is loaded and kept locally; otherwise the local data
    /// is written to the cloud.
    /// </summary>
    public void CloudSync(Action endCallback = null)
    {
        string cloudText = CloudStore.Load(SAVE_NAME);
        var cloudData = cloudText != null ? JsonNode.Parse(cloudText).AsObject() : null;
        if (cloudData != null && (long?)cloudData[nameof(SaveManager)]?[nameof(saveTime)] > saveTime)
        {
            File.WriteAllText(SavePath, cloudText);
            lastCloudSaveTime = Time.realtimeSinceStartup;
            Load(cloudData);
        }
        else
        {
            SaveToCloud();
        }

        endCallback?.Invoke();
    }

    public bool IsTimeToCloudSave()
    {
        return Time.realtimeSinceStartup - lastCloudSaveTime >= CLOUD_SAVE_INTERVAL_SEC;
    }

    /// <summary>
    /// Deletes the local save and puts every [Save] field back to its value before the first load.
    /// The PlayerPrefs values then count as older than any save.
    /// </summary>
    public void ClearSave()
    {
        File.Delete(SavePath);
        PlayerPrefs.DeleteKey(PREFS_SAVE_TIME);
        Load(defaultData);
    }

    public void SaveToPrefs(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
        StampPrefs();
    }

    public void SaveToPrefs(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        StampPrefs();
    }

    /// <summary>
    /// True when PlayerPrefs were written after the loaded save.
    /// </summary>
    public bool NeedToLoadPrefs()
    {
        return long.TryParse(PlayerPrefs.GetString(PREFS_SAVE_TIME), out long prefsTime) && prefsTime > saveTime;
    }

    private void StampPrefs()
    {
        PlayerPrefs.SetString(PREFS_SAVE_TIME, DateTime.UtcNow.Ticks.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Applies the data, if any, between LoadStartEvent and LoadEndEvent.
    /// </summary>
    private void Load(JsonObject data)
    {
        IsLoading = true;
        LoadStartEvent?.Invoke();
        if (data != null)
        {
            Apply(data);
        }
        IsLoading = false;
        IsDataLoaded = true;
        LoadEndEvent?.Invoke();
    }

    private string WriteLocal()
    {
        saveTime = DateTime.UtcNow.Ticks;
        string text = Collect().ToJsonString();
        File.WriteAllText(SavePath, text);
        return text;
    }

    private static ISaveable[] Saveables()
    {
        return FindObjectsOfType<MonoBehaviour>().OfType<ISaveable>().ToArray();
    }

    private static FieldInfo[] SaveFields(Type type)
    {
        return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(field => field.IsDefined(typeof(SaveAttribute), false)).ToArray();
    }

    private static JsonObject Collect()
    {
        var data = new JsonObject();
        foreach (var saveable in Saveables())
        {
            var fields = new JsonObject();
            foreach (var field in SaveFields(saveable.GetType()))
            {
                fields[field.Name] = ToJson(field.GetValue(saveable));
            }
            data[saveable.GetType().Name] = fields;
        }
        return data;
    }

    /// <summary>
    /// A field that is missing in the data keeps its current value.
    /// </summary>
    private static void Apply(JsonObject data)
    {
        foreach (var saveable in Saveables())
        {
            if (!(data[saveable.GetType().Name] is JsonObject fields))
                continue;

            foreach (var field in SaveFields(saveable.GetType()))
            {
                if (fields.TryGetPropertyValue(field.Name, out JsonNode node))
                {
                    field.SetValue(saveable, FromJson(node, field.FieldType));
                }
            }
        }
    }

    /// <summary>
    /// The fields of a [Serializable] class that Unity would serialize.
    /// </summary>
    private static FieldInfo[] SerializedFields(Type type)
    {
        return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(field => (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false)).ToArray();
    }

    private static JsonNode ToJson(object value)
    {
        if (value == null)
            return null;

        if (value is Enum)
            return JsonValue.Create(value.ToString());

        if (value is string || value.GetType().IsPrimitive)
            return JsonSerializer.SerializeToNode(value, value.GetType());

        if (value is IList list)
        {
            var array = new JsonArray();
            foreach (var item in list)
            {
                array.Add(ToJson(item));
            }
            return array;
        }

        var obj = new JsonObject();
        foreach (var field in SerializedFields(value.GetType()))
        {
            obj[field.Name] = ToJson(field.GetValue(value));
        }
        return obj;
    }

    private static object FromJson(JsonNode node, Type type)
    {
        if (node == null)
            return null;

        if (type.IsEnum)
            return Enum.Parse(type, node.GetValue<string>());

        if (type == typeof(string) || type.IsPrimitive)
            return node.Deserialize(type);

        if (typeof(IList).IsAssignableFrom(type))
        {
            var list = (IList)Activator.CreateInstance(type);
            var itemType = type.GetGenericArguments()[0];
            foreach (var item in node.AsArray())
            {
                list.Add(FromJson(item, itemType));
            }
            return list;
        }

        // Saved classes such as LevelPassState have no parameterless constructor; the object is
        // made without one and every saved field is filled.
        var obj = RuntimeHelpers.GetUninitializedObject(type);
        var fields = node.AsObject();
        foreach (var field in SerializedFields(type))
        {
            if (fields.TryGetPropertyValue(field.Name, out JsonNode fieldNode))
            {
                field.SetValue(obj, FromJson(fieldNode, field.FieldType));
            }
        }
        return obj;
    }
}
