using System;

/// <summary>
/// One key and value of an older property list save, which stored its table as a list of these.
/// </summary>
[Serializable]
public class BehaviorProperty
{
    public string key;
    public string value;
}
