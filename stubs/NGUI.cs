// Stand-in for the NGUI 2.x widgets (global namespace, as NGUI declares them), which can't be had here.
// Widgets keep what is set on them; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Transform cachedTransform { get { return transform; } }
}

public class UILabel : UIWidget
{
    public string text { get; set; } = "";
}

public class UISprite : UIWidget
{
}

public class UITexture : UIWidget
{
    public Material material { get; set; }
    public Texture mainTexture { get; set; }
}

public class UIPanel : MonoBehaviour
{
    public Transform cachedTransform { get { return transform; } }
}

public class UITable : MonoBehaviour
{
    public bool repositionNow;
}

public class UICamera : MonoBehaviour
{
    public static RaycastHit lastHit;
    public static int currentTouchID;
    public static Camera currentCamera;
}

public class UIRoot : MonoBehaviour
{
    public static float GetPixelSizeAdjustment(GameObject go) { return 1f; }
}

/// <summary>No animation: the end position is set at once.</summary>
public class TweenPosition : MonoBehaviour
{
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        go.transform.localPosition = pos;
        return go.GetComponent<TweenPosition>() ?? go.AddComponent<TweenPosition>();
    }
}

/// <summary>No animation: the end scale is set at once.</summary>
public class TweenScale : MonoBehaviour
{
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        go.transform.localScale = scale;
        return go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
    }
}

public class DragDropRoot : MonoBehaviour
{
    public static Transform root;
}

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (var t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            var c = t.gameObject.GetComponent<T>();
            if (c != null)
                return c;
        }
        return null;
    }

    public static void SetActive(GameObject go, bool state)
    {
        go.SetActive(state);
    }
}
