/*
 * Keeps a single persistent player holder that survives scene loads. It instantiates the monster
 * prefab as a child once, then reuses it. Each LoadPlayer call resets the child's local transform,
 * applies the city's material to its first Renderer and calls Init.
 */
using UnityEngine;

public class PlayerLoader : MonoBehaviour
{
    private static PlayerLoader _inst;
    public static PlayerLoader Inst
    {
        get { return _inst; }
    }
    public PcControl pcControl
    {
        get;
        private set;
    }

    private void Awake()
    {
        DontDestroyOnLoad( this );
        // Each Awake overwrites the static instance, so the most recently awakened loader is the
        // one Inst returns.
        _inst = this;
    }

    public void LoadPlayer( Material cityMaterial )
    {
        gameObject.SetActive(true);

        // see if we have already loaded a player
        if (transform.childCount == 0)
        {
            pcControl = ((GameObject)Instantiate(Resources.Load("Prefabs/Monsters/monster_godzilla"))).GetComponent<PcControl>();
            pcControl.transform.parent = transform;
        }
        pcControl.transform.localPosition = Vector3.zero;
        pcControl.transform.localEulerAngles = Vector3.zero;
        pcControl.transform.localScale = Vector3.one;
        pcControl.GetComponentInChildren<Renderer>().material = cityMaterial;

        pcControl.Init();
    }
}
