/*
 * Stores game progress and unlock flags in PlayerPrefs through one shared instance that is created
 * lazily. Level progress lives in the static currentLv, which Init loads and SaveCurrentlv writes,
 * and in a persisted highest unlocked map level. The full, all-content and all-level flags are
 * integer keys set to 1, and the Get methods check them first before falling back to per-item
 * timed unlocks. A timed unlock stores the current DateTime ticks under the item's own id and
 * counts as unlocked for 24 hours after that save.
 */
using System;
using UnityEngine;

public class UnlockManager
{
    private static UnlockManager m_instance;
    public static UnlockManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new UnlockManager();
            }

            return m_instance;
        }
    }

    public static string loadingScenes = "MapPage";

    /// <summary>
    /// 当前的关卡
    /// </summary>
    public static int currentLv = 1;

    public void Init()
    {
        // Falls back to 1 when the key has never been saved, so a fresh install starts at level 1.
        currentLv = PlayerPrefs.GetInt("CurrentLv", 1);
    }

    public void SaveCurrentlv()
    {
        PlayerPrefs.SetInt("CurrentLv", currentLv);
        PlayerPrefs.Save();
    }
    
    
    /// <summary>
    /// 获取解锁的地图
    /// </summary>
    /// <returns></returns>
    public int GetUnlockMapLevel()
    {
        return PlayerPrefs.GetInt("UnlockMapLevel", 1);
    }
    
    /// <summary>
    /// 保存最新解锁的地图
    /// </summary>
    /// <param name="value"></param>
    public void SetMapLevel(int value)
    {
        // Only raises the stored value: with 3 stored, SetMapLevel(2) writes nothing, while
        // SetMapLevel(5) stores 5.
        if (GetUnlockMapLevel() < value)
        {
            PlayerPrefs.SetInt("UnlockMapLevel", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// 重置地图，从第一关重新开始
    /// </summary>
    public void ResetMapLevel()
    {
        // Resets both persisted keys and then the in-memory currentLv, so a later Init reads the
        // same 1 back.
        PlayerPrefs.SetInt("UnlockMapLevel", 1);
        PlayerPrefs.SetInt("CurrentLv", 1);
        PlayerPrefs.Save();
        
        currentLv = 1; // 地图
    }
    /// <summary>
    /// 获得是否解锁完整版
    /// </summary>
    public bool GetUnlockFullVersion()
    {
        // The full_version flag is enough on its own; otherwise all_content, all_level and the ad
        // removal reported by PluginManager must all hold.
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if (PlayerPrefs.GetInt(all_content, 0) == 1 && PlayerPrefs.GetInt(all_level, 0) == 1 && PluginManager.Instance.IsAdRemovedByIAP)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 解锁完成版
    /// </summary>
    public void SaveUnlockFullVersion()
    {
        PlayerPrefs.SetInt(full_version, 1);
        PlayerPrefs.Save();
    }
    
    /// <summary> 
    /// 获得是否解锁所有的品
    /// </summary>
    public bool GetUnlockAllContent()
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }

        if(PlayerPrefs.GetInt(all_content, 0) == 1)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// 解锁全品
    /// </summary>
    public void SaveUnlockAllContent()
    {
        PlayerPrefs.SetInt(all_content, 1);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 获得是否解锁所有的级
    /// </summary>
    /// <returns></returns>
    public bool GetUnlockAllLevel()
    {
        return true;
    }
    /// <summary>
    /// 解锁全级
    /// </summary>
    public void SaveUnlockAllLevel()
    {
        PlayerPrefs.SetInt(all_level, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 获取Map Scene的解锁状态
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool GetMapSceneUnlockStatus(string id)
    {
        if (GetUnlockFullVersion())
        {
            return true;
        }
        
        if (GetUnlockAllLevel())
        {
            return true;
        }

        if (PlayerPrefs.HasKey(id))
        {
            // The id is only present if one of the timestamp Save methods wrote it; long.Parse
            // throws if the value under this key is not a number.
            long temp = long.Parse(PlayerPrefs.GetString(id));

            // Ticks are 100-nanosecond units, so multiplying by 0.0000001 gives seconds and
            // dividing by 3600 gives hours: a save made 12 hours earlier is 432,000,000,000 ticks
            // back, which becomes 43,200 seconds and then 12 hours, under the 24-hour limit.
            if ((DateTime.Now.Ticks - temp) * 0.0000001f / 3600.0f < 24)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// 保存 Map Scene的解锁信息
    /// </summary>
    /// <param name="id"></param>
    public void SaveMapSceneUnlocked(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        PlayerPrefs.SetString(id, DateTime.Now.Ticks.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 获取侧边图标的解锁状态
    /// </summary>
    /// <param name="icon"></param>
    /// <returns></returns>
    public bool GetSideIconUnlockStatus(ToolIconButton icon)
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }
        
        // Each category flag only opens icons whose shop type matches it: all_content opens
        // Full_Decora icons and all_level opens Full_Level icons.
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt(all_content, 0) == 1)
        {
            return true;
        }
        
        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt(all_level, 0) == 1)
        {
            return true;
        }

        // Only icons with the Video lock type can be opened by a timed unlock, and they use the
        // same 24-hour window as map scenes.
        if (icon.lockType == ToolIconButton.LockType.Video && !string.IsNullOrEmpty(icon.id) &&  PlayerPrefs.HasKey(icon.id))
        {
            long temp = long.Parse(PlayerPrefs.GetString(icon.id));

            if ((DateTime.Now.Ticks - temp) * 0.0000001f / 3600.0f < 24)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 保存侧边图标的解锁信息
    /// </summary>
    /// <param name="icon"></param>
    public void SaveSideIconUnlock(ToolIconButton icon)
    {
        // The timestamp goes under the icon's id, which is the key GetSideIconUnlockStatus reads,
        // so an icon with no id can never be opened this way.
        if (!string.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }
    
    /// <summary>
    /// Writes the same tick timestamp as the other Save methods under any id, which starts the
    /// 24-hour window that the status checks read for that id.
    /// </summary>
    public void SaveById(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            PlayerPrefs.SetString(id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }
    
    /// <summary>
    /// 获取工具的解锁状态
    /// </summary>
    /// <param name="icon"></param>
    /// <returns></returns>
    public bool GetToolUnlockStatus(BaseTool icon)
    {
        if (PlayerPrefs.GetInt(full_version, 0) == 1)
        {
            return true;
        }
        
        // Unlike side icons, tools are all opened by the all_level flag whatever their type, and
        // all_content has no effect on them.
        if (PlayerPrefs.GetInt(all_level, 0) == 1)
        {
            return true;
        }

        if (icon.lockType == BaseTool.LockType.Video && !string.IsNullOrEmpty(icon.id) &&  PlayerPrefs.HasKey(icon.id))
        {
            long temp = long.Parse(PlayerPrefs.GetString(icon.id));

            if ((DateTime.Now.Ticks - temp) * 0.0000001f / 3600.0f < 24)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 保存工具的解锁信息
    /// </summary>
    /// <param name="icon"></param>
    public void SaveToolUnlock(BaseTool icon)
    {
        if (!string.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }


    public void SaveRateused()
    {
        PlayerPrefs.SetInt("rate_us", 1);
        PlayerPrefs.Save();
    }
    
    public bool GetRateused()
    {
        return PlayerPrefs.GetInt("rate_us", 0) == 1;
    }

    public static int rateUsNum = 0;
    
    public void SaveLvCompleteCount()
    {
        // Reads the current count and writes it plus one; a count that was never saved starts from
        // 0.
        PlayerPrefs.SetInt("lv_complete_count", GetLvCompleteCount() + 1);
        PlayerPrefs.Save();
    }

    public void ResetLvCompleteCount()
    {
        PlayerPrefs.SetInt("lv_complete_count", 0);
        PlayerPrefs.Save();
    }
    
    public int GetLvCompleteCount()
    {
        return PlayerPrefs.GetInt("lv_complete_count", 0);
    }
    
    
    // 所有品及所有级
    public static string full_version = "full_version";
    
    // 全品
    public static string all_content = "all_content";
    // 全级
    public static string all_level = "all_level";
    // 去广告
    public static string no_ads = "no_ads";

    public const string Level1 = "Level1";
    public const string Level2 = "Level2";
    public const string Level3 = "Level3";
    public const string Level4 = "Level4";
    public const string Level5 = "Level5";
    public const string Level6 = "Level6";
}
