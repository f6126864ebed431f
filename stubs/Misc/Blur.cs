// Stand-in for the camera blur image effect: only its enabled flag (nothing is drawn).
using UnityEngine;

public class Blur : MonoBehaviour { }
