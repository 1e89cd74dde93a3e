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
    private static readonly string ConfigDirectory = Path.Combine(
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
    }

    /// <summary>
    /// 儲存設定檔
    /// </summary>
    public static void Save()
    {
    }

    /// <summary>
    /// 線上模式設定
    /// </summary>
    public static bool OnlineMode
    {
        // Always reports online mode as on; the setter discards the assigned value, so a later
        // read never reflects a write.
        get { return true; }
        set { }
    }

    /// <summary>
    /// API 伺服器網址
    /// </summary>
    public static string ApiURL
    {
        // Always returns null, whatever was assigned, so callers must handle a null address.
        get { return null; }
        set { }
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
        public bool OnlineMode
        {
            // Serialization always writes true here, and a value read from the file is discarded.
            get { return true; }
            set { }
        }

        /// <summary>
        /// Ventsim API 位址
        /// </summary>
        [JsonProperty]
        public string ApiURL
        {
            // Serialization always writes null here, and an address read from the file is
            // discarded.
            get { return null; }
            set { }
        }
    }
}
