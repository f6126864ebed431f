/*
 * Keeps this object alive across scene loads unless destroyOnLoad is ticked.
 */
using UnityEngine;

public class AdeptUI : MonoBehaviour
{
	public bool destroyOnLoad;
	
	void Awake()
	{
		if(!destroyOnLoad) DontDestroyOnLoad(gameObject);
	}
}
