/*
 * A persistent singleton that other classes use to host coroutines on an object kept across scene
 * loads.
 */
using UnityEngine;

public class CoroutineMgr : MonoBehaviour
{
    private static CoroutineMgr _inst = null;
    public static CoroutineMgr Inst
    {
        get
        {
            return _inst;
        }
    }

    private CoroutineMgr()
    {
    }

    private void Awake()
    {
        _inst = this;
        DontDestroyOnLoad(this);
    }
}
