/*
 * Every Awake, Start and Update sets each direct child and this GameObject active, so a child
 * switched off elsewhere is switched back on by the next Update.
 */
using UnityEngine;

public class DisableInChina : MonoBehaviour
{
    void SetState()
    {
        bool enabled = true;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            child.gameObject.SetActive(enabled);
        }
        gameObject.SetActive(enabled);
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
