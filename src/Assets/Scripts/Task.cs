/*
 * Serializable progress records: achievements keyed by string and tasks keyed by int, both with
 * count and flag fields.
 */
using System;

[System.Serializable]
public class AchievementInfo
{
    public string key;
    public int flag;
    public int count;
}

[System.Serializable]
public class TaskInfo
{
    public int key;
    public int task;
    public int random;
    public int count;
    public int flag;
}
