// Stand-in for NGUI, the UI library the game's prefabs use (global namespace): only the members the
// project calls. A shown label whose text changes prints "[UI] <path>: <text>", the screen of this headless host.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width = 100;
    public int height = 100;
    public Color color = Color.white;
}

public class UILabel : UIWidget
{
    private string mShown;
    public bool TextSetOnce;
    public string text;

    // The label is drawn at the end of the frame: a text that changed there is printed.
    private void LateUpdate()
    {
        if (mShown != text)
        {
            mShown = text;
            Debug.Log("[UI] " + transform.Path() + ": " + text);
        }
    }
}

public class UISprite : UIWidget
{
    private float mFillAmount = 1;
    public string spriteName;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Lerp(0, 1, value); }
    }

    /// <summary>
    /// This stub does nothing here, while NGUI's MakePixelPerfect resizes the widget to its
    /// sprite's pixel size.
    /// </summary>
    public void MakePixelPerfect()
    {
    }
}

public class UITexture : UIWidget
{
    public Material material;
}

public class UISlider : MonoBehaviour
{
    private float mValue;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Lerp(0, 1, value); }
    }
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1;
    public int depth;
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public string defaultText;
}

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    public GameObject tweenTarget;
    public State state;

    /// <summary>
    /// This stub only stores the state. NGUI also changes the tween target's colour, and does so at
    /// once when instant is true.
    /// </summary>
    public void SetState(State state, bool instant)
    {
        this.state = state;
    }
}

public class UIButton : UIButtonColor
{
    public string normalSprite;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;

    private void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}

public static class NGUITools
{
    /// <summary>
    /// This stub only logs and returns null. NGUI plays the clip through an AudioSource and returns
    /// that source.
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        Debug.Log(string.Format("[Audio] play {0} at volume {1} pitch {2}", clip == null ? "nothing" : clip.name, volume, pitch));
        return null;
    }

    public static T FindInParents<T>(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return default(T);
    }
}
