using UnityEngine;
using ZenraVik;

/// <summary>
/// Demofilter.
/// DemoFilter is attached to the children of frontend canvas.
/// it will enable/disable its children GameObjects depends on Demo Mode state;
/// </summary>
public class DemoFilter : MonoBehaviour
{
    /// <summary>
    /// Children are shown or hidden once, on the first frame the track database is loaded, because
    /// demo mode is read from it; before that they keep their scene state.
    /// </summary>
    private bool hasProcessed;

    void Start()
    {
        hasProcessed = false;
    }
    void Update()
    {
        if(!hasProcessed && Platform.IsTrackDatabaseLoaded())
        {
            SetChildrenActive(Platform.IsDemoMode());
            hasProcessed = true;
        }
    }
    void SetChildrenActive(bool bActive)
    {
        int count = transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            Transform child = transform.GetChild(i);
            if(child != null)
            {
                child.gameObject.SetActive(bActive);
            }
        }

    }
}
