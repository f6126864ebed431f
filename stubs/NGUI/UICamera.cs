// Stand-in for the UI kit's event camera, follow-target, bounds maths and floating text.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject fallThrough, hoveredObject;
	public static Camera mainCamera { get { UICamera c = FindObjectOfType<UICamera>(); return c ? c.camera : null; } }

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public Camera gameCamera, uiCamera;
	public bool manageChildObjectVisibility = true;

	// Puts this object where the target shows on screen, seen through the UI camera.
	void Update()
	{
		if (!target || !gameCamera || !uiCamera) return;
		Vector3 p = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(target.position));
		if (transform.parent) p = transform.parent.InverseTransformPoint(p);
		p.z = 0;
		transform.localPosition = p;
	}
}

public static class NGUIMath
{
	// The box around the active widgets under root, in root's space.
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		Bounds b = new Bounds();
		bool any = false;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
		{
			int col = (int)w.pivot % 3, row = (int)w.pivot / 3;
			Vector3 min = new Vector3(-w.width * col * 0.5f, -w.height * (2 - row) * 0.5f);
			foreach (Vector3 c in new[] { min, min + new Vector3(w.width, w.height) })
			{
				Vector3 p = root.InverseTransformPoint(w.transform.TransformPoint(c));
				if (any) b.Encapsulate(p); else { b = new Bounds(p, Vector3.zero); any = true; }
			}
		}
		return b;
	}
}

public class HUDText : MonoBehaviour
{
	readonly List<KeyValuePair<GameObject, float>> entries = new List<KeyValuePair<GameObject, float>>();

	// Each entry is a child label that stays for stayDuration plus a one-second fade.
	public void Add(object obj, Color c, float stayDuration)
	{
		GameObject g = new GameObject("HUDText");
		g.transform.parent = transform;
		UILabel l = g.AddComponent<UILabel>();
		l.text = obj.ToString();
		l.color = c;
		entries.Add(new KeyValuePair<GameObject, float>(g, Time.realtimeSinceStartup + stayDuration + 1f));
	}

	void Update()
	{
		foreach (KeyValuePair<GameObject, float> e in entries.ToArray())
			if (e.Value <= Time.realtimeSinceStartup) { Destroy(e.Key); entries.Remove(e); }
	}
}
