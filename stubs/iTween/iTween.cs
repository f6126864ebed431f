// Stand-in for iTween: a linear move along a path at a speed, then the oncomplete message.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Hashtable args;
	Vector3[] path;
	float length, time, elapsed;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween t = target.AddComponent<iTween>();
		t.args = args;
		t.path = (Vector3[])args["path"];
		for (int i = 1; i < t.path.Length; i++) t.length += Vector3.Distance(t.path[i - 1], t.path[i]);
		float speed = System.Convert.ToSingle(args["speed"]);
		t.time = speed > 0f ? t.length / speed : 1f;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float d = (time > 0f ? Mathf.Clamp01(elapsed / time) : 1f) * length;
		Vector3 at = path[path.Length - 1], dir = Vector3.zero;
		for (int i = 1; i < path.Length; i++)
		{
			float seg = Vector3.Distance(path[i - 1], path[i]);
			dir = path[i] - path[i - 1];
			// Moves in straight lines at one speed, whereas iTween itself curves through the
			// path's points and applies an easetype, which this stub ignores.
			if (d <= seg) { at = seg > 0f ? path[i - 1] + dir * (d / seg) : path[i]; break; }
			d -= seg;
		}
		transform.position = at;
		if (true.Equals(args["orienttopath"]) && dir.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(dir);
		if (time > 0f && elapsed < time) return;
		Destroy(this);
		if (args["oncomplete"] is string m) ((GameObject)args["oncompletetarget"]).SendMessage(m, null, SendMessageOptions.DontRequireReceiver);
	}
}
