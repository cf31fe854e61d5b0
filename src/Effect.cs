using UnityEngine;

namespace TZPPlus;

// one buff / debuff for the displays
internal struct Effect
{
    public string Key, Title, Description, Value;
    public Sprite Icon;
    public bool IsBuff;
    public Color Color;
    /// <summary>
    /// Alpha of the Value text, so a value can be faded out.
    /// </summary>
    public float ValueAlpha;
}

public enum EffectDisplay
{
    Icons,  // icons with a timer / value
    Text,   // small text lines in the bottom-right corner
    Off     // nothing
}
