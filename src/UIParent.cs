/*
 * Keeps one UI root across scene loads. shared finds an instance lazily, and Awake destroys any
 * duplicate GameObject. The kept root is scaled uniformly by screen height over 1136; e.g. 1.0 at
 * 1136 pixels and 0.5 at 568.
 */
using UnityEngine;
using Baklava;
using Holoville.HOTween;
using TMPro;

public class UIParent : MonoBehaviour
{
    private static UIParent _shared = null;
    public static UIParent shared
    {
        get
        {
            if(_shared == null)
            {
                _shared = (UIParent)FindObjectOfType(typeof(UIParent));
            }
            
            return _shared;
        }
    }
    
    void Awake()
    {
        if(_shared != null && _shared != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _shared = shared;
            DontDestroyOnLoad(gameObject);

            float scale = Screen.height / 1136f;
            transform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
