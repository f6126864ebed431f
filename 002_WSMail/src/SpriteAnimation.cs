using UnityEngine;

/// <summary>
/// Marks a sprite that FixedTile animates by moving it (the dropped-off advanced tile).
/// </summary>
public class SpriteAnimation : MonoBehaviour
{
}
