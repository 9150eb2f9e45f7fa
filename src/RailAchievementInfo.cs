/*
 * JsonUtility fills these fields by name from the rail achievement JSON; achieved is 1 when
 * unlocked, and is_process marks progress-based entries.
 */
using System;

[Serializable]
public class RailAchievementInfo
{
    public string name;
    public string description;
    public string display_name;
    public int achieved;
    public long achieved_time;
    public int icon_index;
    public string icon_url;
    public string unachieved_icon_url;
    public bool is_process;
    public uint cur_value;
    public uint unlock_value;
}
