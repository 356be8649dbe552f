// Where the save data goes (SaveStrategyFile: a local file; SaveStrategySteam: the cloud).
// Load and Save may finish later: SaveHelper polls GetComplete, then GetSuccess/GetLog.
public interface ISaveStrategy
{
    void RegisterCallbacks();
    void DeregisterCallbacks();

    void Save();
    void Load();
    bool GetComplete();
    bool GetSuccess();
    string GetLog();

    bool HasKey(string key);
    void DeleteAll();
    void DeleteKey(string key);
    int GetInt(string key);
    float GetFloat(string key);
    string GetString(string key);
    void SetInt(string key, int value);
    void SetFloat(string key, float value);
    void SetString(string key, string value);
}
