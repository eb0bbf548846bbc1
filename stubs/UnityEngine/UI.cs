// Stand-in for Unity's UI (Unity does not run here): texts and the input field keep what is set on them.
using System;

namespace UnityEngine.UI;

public class Text : MonoBehaviour
{
    public string text = "";
    public float alpha = 1;
    public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => this.alpha = alpha;
}

public class InputField : MonoBehaviour
{
    public bool isFocused;
    public Text textComponent;
    public Action<string> onValueChanged;

    public string text
    {
        get => textComponent.text;
        set => onValueChanged?.Invoke(textComponent.text = value);
    }
}
