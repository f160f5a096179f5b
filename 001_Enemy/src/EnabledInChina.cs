/*
 * Every Awake, Start and Update deactivates each direct child and leaves this GameObject itself
 * alone, so a child switched on elsewhere goes off again at the next Update.
 */
using UnityEngine;

public class EnabledInChina : MonoBehaviour
{
    void SetState()
    {
        bool enabled = false;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            child.gameObject.SetActive(enabled);
        }
    }

    void Awake()
    {
        SetState();
    }

    void Start()
    {
        SetState();
    }

    void Update()
    {
        SetState();
    }
}
