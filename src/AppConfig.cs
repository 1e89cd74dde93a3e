using System;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// 應用程式設定管理類別
/// </summary>
public static class AppConfig
{
    /// <summary>
    /// 設定檔目錄路徑
    /// </summary>
    public static readonly string ConfigDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "BralaNex"
    );

    /// <summary>
    /// 設定檔完整路徑
    /// </summary>
    private static readonly string ConfigFilePath = Path.Combine(ConfigDirectory, "appconfig.json");

    /// <summary>
    /// 設定資料（私有欄位）
    /// </summary>
    private static ConfigData _configData;

    /// <summary>
    /// 載入設定檔
    /// </summary>
    public static void Load()
    {
        _configData = File.Exists(ConfigFilePath)
            ? JsonConvert.DeserializeObject<ConfigData>(File.ReadAllText(ConfigFilePath)) ?? new ConfigData()
            : new ConfigData();
    }

    /// <summary>
    /// 儲存設定檔
    /// </summary>
    public static void Save()
    {
        Directory.CreateDirectory(ConfigDirectory);
        File.WriteAllText(ConfigFilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
    }

    /// <summary>
    /// 設定資料，首次使用時載入
    /// </summary>
    private static ConfigData Data
    {
        get
        {
            if (_configData == null)
                Load();
            return _configData;
        }
    }

    /// <summary>
    /// 線上模式設定
    /// </summary>
    public static bool OnlineMode
    {
        get { return Data.OnlineMode; }
        set { Data.OnlineMode = value; }
    }

    /// <summary>
    /// API 伺服器網址
    /// </summary>
    public static string ApiURL
    {
        get { return Data.ApiURL; }
        set { Data.ApiURL = value; }
    }

    /// <summary>
    /// 設定檔資料結構
    /// </summary>
    [System.Serializable]
    [JsonObject]
    public class ConfigData
    {
        /// <summary>
        /// 線上模式啟用狀態
        /// </summary>
        [JsonProperty]
        public bool OnlineMode { get; set; } = true;

        /// <summary>
        /// Ventsim API 位址
        /// </summary>
        [JsonProperty]
        public string ApiURL { get; set; }
    }
}
