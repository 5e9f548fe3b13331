/*
 * Tags fields with a flag kept in a private property; QualitySettingInfo uses it to mark engine
 * settings.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class BuiltInUnityAttribute : Attribute
{
    public BuiltInUnityAttribute(bool state)
    {
        IsBuiltInUnitySettings = state;
    }
    private bool IsBuiltInUnitySettings { get; set; }
}
