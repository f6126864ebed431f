/// <summary>
/// Holds shared numeric constants; here, a full turn in degrees.
/// </summary>
public static class M3Constants
{
	public const float k360RotationDegrees = 360.0f;
}
