/// <summary>
/// Serializable data for one avatar slot and the pieces that can fill it; each piece names its FBX,
/// an extra mesh prefab, a material and three textures as strings. The copy constructor builds a
/// deep copy, so editing the copy's pieces leaves the source untouched.
/// </summary>
[System.Serializable]
public class ABAvatarPieceDef
{
	public string name;
	public string fbx;
	public string additionalMeshPrefab;
	public string material;
	public string diffuseTexture;
	public string specularTexture;
	public string normalTexture;
}

[System.Serializable]
public class ABAvatarSlotDef
{
	public string name;
	public ABAvatarPieceDef[] pieces;
	public ABAvatarSlotDef()
	{
	}

	/// <summary>
	/// Requires def and def.pieces to be non-null, and every entry in pieces as well, or the copy
	/// throws.
	/// </summary>
	public ABAvatarSlotDef(ABAvatarSlotDef def)
	{
		this.name = def.name;
		this.pieces = new ABAvatarPieceDef[def.pieces.Length];
		for (int i = 0; i < def.pieces.Length; i++)
		{
			this.pieces[i] = new ABAvatarPieceDef();
			this.pieces[i].name = def.pieces[i].name;
			this.pieces[i].fbx = def.pieces[i].fbx;
			this.pieces[i].additionalMeshPrefab = def.pieces[i].additionalMeshPrefab;
			this.pieces[i].material = def.pieces[i].material;
			this.pieces[i].diffuseTexture = def.pieces[i].diffuseTexture;
			this.pieces[i].specularTexture = def.pieces[i].specularTexture;
			this.pieces[i].normalTexture = def.pieces[i].normalTexture;
		}
	}
}
