// Tests of the first files in the build: MouseInput, AvatarConfig, AnimationCurveExtensions.
using UnityEngine;
using Xunit;

[Collection("engine")]
public class EngineTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts from a freshly reset engine.
	/// </summary>
	public EngineTests() { TestEngine.Reset(); }

	[Fact]
	public void MouseAxesRunFromMinusOneToOneAroundTheScreenCentre()
	{
		// The stub screen is 1280x720. x 320 is a quarter of the way across, giving 320/1280*2-1 =
		// -0.5, and y 540 gives 540/720*2-1 = 0.5.
		Input.mousePosition = new Vector3(320, 540, 0);
		Assert.Equal(new Vector2(-0.5f, 0.5f), MouseInput.GetMouseAxis());
		// Points beyond either edge clamp to the ends of the axis.
		Input.mousePosition = new Vector3(5000, -5, 0);
		Assert.Equal(new Vector2(1f, -1f), MouseInput.GetMouseAxis());
	}

	[Fact]
	public void OffScreenPointerGivesNaNWhenIgnored()
	{
		MouseInput.IgnoreOffScreenCoords = true;
		Input.mousePosition = new Vector3(-1, 100, 0);
		Assert.True(float.IsNaN(MouseInput.GetMouseAxisX()));
		Assert.True(float.IsNaN(MouseInput.GetMouseXPositionNormalized()));
		// The flag is static, so it is put back for later tests.
		MouseInput.IgnoreOffScreenCoords = false;
	}

	[Fact]
	public void AxisToPixelCountsYDownFromTheTop()
	{
		// Axis y 0.5 lies a quarter of the height above the centre, and pixels count down from the
		// top, so 720*0.25 = 180.
		Assert.Equal(new Vector2(320, 180), MouseInput.transformAxisToPixel(-0.5f, 0.5f));
		Assert.Equal(new Vector2(320, 180), MouseInput.transformNormalizedtoPosition(new Vector2(0.25f, 0.25f)));
	}

	[Fact]
	public void AvatarDefCopySharesNothingWithItsSource()
	{
		AvatarDefSO src = ScriptableObject.CreateInstance<AvatarDefSO>();
		src.avatar_name = "hero";
		src.meshGroups = new[] { new ABMeshGroupDef { name = "body", meshes = { "torso" } } };
		src.slots = new[] { new ABAvatarSlotDef { name = "head", pieces = new[] { new ABAvatarPieceDef { name = "hat" } } } };
		AvatarDefSO copy = AvatarDefSO.New(src);
		// Changing the source's nested mesh list and piece after the copy must not reach the copy.
		src.meshGroups[0].meshes.Add("legs");
		src.slots[0].pieces[0].name = "crown";
		Assert.Equal("hero", copy.avatar_name);
		Assert.Equal(new[] { "torso" }, copy.meshGroups[0].meshes);
		Assert.Equal("hat", copy.slots[0].pieces[0].name);
		Assert.Empty(copy.swaps);
	}

	[Fact]
	public void AvatarSlotsAreKeptLowerCaseOnePieceEach()
	{
		AvatarConfig config = new AvatarConfig();
		config.setSlot("Head", "Hat_A");
		config.setSlot("HEAD", "Crown");
		// Both keys fold to head, so the second call replaces the first and its piece is stored
		// lower-case.
		Assert.Equal("crown", Assert.Single(config._slotToPiece).Value);
	}

	[Fact]
	public void CurveIsPastItsLastKeyOnlyAfterIt()
	{
		AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(2f, 1f, 0f, 0f));
		Assert.False(curve.IsPastLastKey(2f));
		Assert.True(curve.IsPastLastKey(2.01f));
	}
}
