/*
 * Recycles a fixed pool of particle-system decals round-robin. At Start every decal is parked at
 * the Purgatory object's position; each PlaceDecal call then moves the next slot to the given
 * point at height 1.0 and replays it.
 */
using UnityEngine;

public class DecalSystem : MonoBehaviour
{
	static DecalSystem _inst;
    public static DecalSystem Inst { get { return _inst; } }

	[SerializeField]
    private ParticleSystem[] _decals;
	
	int _curDecal;
	
	void Awake()
	{
		_inst = this;
	}
	
	void Start()
	{
		foreach(ParticleSystem ps in _decals)
			ps.transform.position = GameSystem.Inst.Purgatory.transform.position;
	}
	
	public void PlaceDecal( Vector3 position )
	{
        // A null slot still advances the index, so that call places nothing.
        if(_decals[_curDecal] == null)
        {
            _curDecal = (_curDecal + 1) % _decals.Length;
            return;
        }

		position.y = 1.0f;
		_decals[_curDecal].transform.position = position;
        if(_decals[_curDecal].isPlaying)
		    _decals[_curDecal].Clear(); // reset so we can fire it again 

		_decals[_curDecal].Play();

        _curDecal++;
        if(_curDecal >= _decals.Length)
            _curDecal = 0;
	}
}
