using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Object = UnityEngine.Object;

/// <summary>
/// Builds one skinned avatar from several pieces. Each load finishes in its own callback, and
/// Update polls until everything has arrived.
/// </summary>
public class AvatarGenerator : MonoBehaviour
{
	private static AvatarGenerator _instance;
	
	public delegate void AvatarGenerated(GameObject avatar);
	
	public static string BaseAssetSuffix = "_avatar_base";
	public static string AssetListSuffix = "_config";
	public static string MaterialsAssetSuffix = "_materials";
	public static string BonesAssetSuffix = "_bones";
	
	private bool _isloading = false;
	private AvatarConfig _config = null;
	private GameObject _avatarGO = null;
	private AvatarDefSO _def = null;
	private AvatarGenerated _onAvatarGenerated;
	
	private class PieceAsset
	{
		public Object bones_so = null;
		
		public string material_ref = null;
		public Material material = null;
		
		public string diffuse_ref = null;
		public string normal_ref = null;
		public string specular_ref = null;
		
		public Dictionary<string, Object> meshes = new Dictionary<string, Object>();
	};
	private Dictionary<string, PieceAsset> _pieceAssets = new Dictionary<string, PieceAsset>();
	
	public static AvatarGenerator Inst
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject { name = "AvatarGenerator" };
				_instance = go.AddComponent<AvatarGenerator>();
			}
			return _instance;
		}
	}
	
	public bool IsLoading
	{
		get { return _isloading; }
		private set { _isloading = value; }
	}
	
	private bool IsError { get; set; }
	
	/// <summary>
	/// Update calls this every frame. It is true only when the base, the def, and every requested
	/// mesh, bone list, material and texture of every piece have arrived.
	/// </summary>
	private bool  avatarAssetsLoaded()
	{
		var res = true;
		
		// Are the base meshes loaded yet?  Null means they're still loading.
		if (_def == null || _avatarGO == null)
		{
			res = false;
		}
		else 
		{
			foreach (var pair in _pieceAssets)
			{
				// Asset hasn't yet been loaded if it's null
				// ... or that it was loaded and now has been destroyed
				if (pair.Value.bones_so == null)
				{
					res = false;
				}
				
				foreach (var mesh in pair.Value.meshes)
				{
					// loadMesh adds each entry as null before the request, so a null value means
					// that mesh is still outstanding.
					if (mesh.Value == null)
					{
						res = false;
					}
				}  
				
				// Pieces whose material_ref is "dummy_material" do not wait for a material.
				if (pair.Value.material_ref != "dummy_material" &&
					pair.Value.material == null) 
				{
					res = false;
				}
				else if (pair.Value.material != null)
				{
					if (pair.Value.diffuse_ref != null && 
						pair.Value.material.GetTexture("_MainTex") == null) 
					{
						res = false;
					}
					
					if (pair.Value.specular_ref != null && 
						pair.Value.material.GetTexture("_SpecMap") == null)
					{
						res = false;
					}
					
					if (pair.Value.normal_ref != null && 
						pair.Value.material.GetTexture("_BumpMap") == null)
					{
						res = false;
					}
				}
			}   
		}
				
		return res;
	}
	
	private void onBaseLoaded(string asset, Object obj)
	{
		if (obj == null)
		{
			IsError = true;
			return;
		}
		
		_avatarGO = obj as GameObject;
		
		AssetManager.Inst.LoadAsset(_config.baseName.ToLower() + AssetListSuffix, onDefLoaded);
	}
	  
	private void onMeshLoaded(string asset, Object obj)
	{
		if (obj == null) 
		{
			IsError = true;
			return;
		}
		
		// LODs?
		if (_def.useLod) 
		{
			// Not doing this for Gone Home, don't want to maintain two pipelines
		}
		else 
		{
			// This is sort of lame, but we're not going to know the asset key at this point, 
			//  so we have to figure it out as we load the object
			var piece_key = string.Empty;
			foreach(var pair in _pieceAssets)
			{
				foreach(var mesh in pair.Value.meshes)
				{
					if (mesh.Key == asset) 
					{
						piece_key = pair.Key;
					}
				}
			}
			
			// Replace the piece asset reference with the object
			if (piece_key != string.Empty)
			{
				 _pieceAssets[piece_key].meshes[asset] = obj;
			}
		}
	}
	
	private void onMeshBonesLoaded(string asset, Object obj)
	{
		if (obj == null) 
		{
			IsError = true;
			return;
		}
		
		// Bone asset names are the fbx name plus "_bones", so splitting off the part after the
		// last underscore gives the piece key. For example, "hair_long_bones" gives "hair_long".
		var parts = asset.RightSplit("_", 1);
		_pieceAssets[parts[0]].bones_so = obj;
	}
	
	private void onMaterialLoaded(string asset, Object obj)
	{
		if (obj == null)
		{
			IsError = true;
			return;
		}
		
		foreach (var pair in _pieceAssets)
		{
			if (pair.Value.material_ref == asset && pair.Value.material == null)
			{
				// Each piece gets its own copy of the material, so SetTexture in onTextureLoaded
				// never changes the shared asset or another piece that uses the same material
				// name. A second delivery of the same name keeps the copies already made.
				pair.Value.material = Instantiate(obj) as Material;
				// Textures that arrived before this copy are asked for again, to be set on it.
				foreach (var texture_ref in new[] { pair.Value.diffuse_ref, pair.Value.specular_ref, pair.Value.normal_ref })
				{
					if (texture_ref != null) AssetManager.Inst.LoadAsset(texture_ref, onTextureLoaded);
				}
			}
		}
	}
	
	private void onTextureLoaded(string asset, Object obj)
	{
		if (obj == null)
		{
			IsError = true;
			return;
		}
		
		var t = obj as Texture;
		
		foreach (var pair in _pieceAssets)
		{
			// One texture asset can serve several pieces, and each piece whose ref matches gets it
			// on its own material copy. A piece whose material has not arrived gets it again then.
			if (pair.Value.material == null)
			{
				continue;
			}
			if (pair.Value.diffuse_ref == asset) 
			{
				pair.Value.material.SetTexture("_MainTex", t);  
			}
			else if (pair.Value.specular_ref == asset)
			{
				pair.Value.material.SetTexture("_SpecMap", t);  
			}
			else if (pair.Value.normal_ref == asset) 
			{
				pair.Value.material.SetTexture("_BumpMap", t);   
			}
		}
	}
	
	private bool meshEquipped(AvatarConfig config, AvatarDefSO def, string mesh)
	{
		foreach (var slot in def.slots)
		{
			foreach (var piece in slot.pieces)
			{
				// Any slot holding that piece name counts as equipped. The slot it sits in is not
				// checked.
				var equipped = config._slotToPiece.ContainsValue(piece.name);
				// triggerMesh is compared with the bare file name, while swapFromMesh is compared
				// with the fbx string exactly as written in the def.
				var same_mesh = Path.GetFileNameWithoutExtension(piece.fbx) == mesh;
				
				if (equipped && same_mesh)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	private void onDefLoaded(string asset, Object obj)
	{
		if (obj == null)
		{
			IsError = true;
			return;
		}
		
		_def = obj as AvatarDefSO;
		var def_instance = AvatarDefSO.New(_def);
		
		// Replace any meshes with their counterparts based on props equipped
		foreach (var slot in def_instance.slots)
		{
			foreach (var piece in slot.pieces)
			{
				foreach (var swap in _def.swaps)
				{
					if (piece.fbx == swap.swapFromMesh && meshEquipped(_config, _def, swap.triggerMesh))
					{
						piece.fbx = swap.swapToMesh;
					}
				}
			}
		}
			
		// Gather slot>piece name mappings from item>slot>def
		var usedMeshGroups = from m in def_instance.meshGroups select m.name;
		
		foreach (var slot in _config._slotToPiece)
		{
			// Slots named like a mesh group load nothing themselves. Their mesh arrives as another
			// piece's additionalMeshPrefab, with a material taken from groupMaterials.
			if (usedMeshGroups.Contains(slot.Key))
			{
				// No mesh or material for this
				continue;
			}
			
			// Find piece by name 
			ABAvatarSlotDef def_slot = null;
			foreach (var s in def_instance.slots)
			{ 
				// Config keys and values must be lowercase, because the def names are lowercased
				// in place before comparing. If several names match, the last one wins.
				s.name = s.name.ToLower();
				if (s.name == slot.Key) 
				{
					def_slot = s;
				}
			}
			
			if (def_slot == null) 
			{
				// A missing slot or piece ends the loop, so later slots are never requested.
				// Update then hands back the avatar without building it.
				IsError = true;
				return;
			}
			
			ABAvatarPieceDef def_piece = null;
			foreach (var p in def_slot.pieces)
			{ 
				p.name = p.name.ToLower();
				if (p.name == slot.Value) 
				{
					def_piece = p;
				}
			}
			
			if (def_piece == null) 
			{
				IsError = true;
				return;
			}
			
			if (def_instance.useLod)
			{
				// LOD meshes are not loaded, so the build ends as with a missing piece.
				IsError = true;
				return;
			}
			
			// Load the mesh and/or its LODs
			var base_fbx_name = Path.GetFileNameWithoutExtension(def_piece.fbx);
			// This must run first: it creates the _pieceAssets entry that is indexed below.
			loadMesh(base_fbx_name, def_instance.useLod);
			
			// Load the ScriptableObject for the bone map
			var bones_asset_name = base_fbx_name + BonesAssetSuffix;
			AssetManager.Inst.LoadAsset(bones_asset_name, onMeshBonesLoaded);
			
			// Add the asset for the material shader
			 _pieceAssets[base_fbx_name].material_ref = def_piece.material;
			AssetManager.Inst.LoadAsset(def_piece.material, onMaterialLoaded);
			
			// What if this mesh also has an additional mesh?
			if (def_piece.additionalMeshPrefab != string.Empty)
			{
				// Get the bare file name
				var addit_fbx_name = Path.GetFileNameWithoutExtension(def_piece.additionalMeshPrefab);
				// load it
				loadMesh(addit_fbx_name, def_instance.useLod);
				
				// Load the ScriptableObject for the bone map
				AssetManager.Inst.LoadAsset(addit_fbx_name + BonesAssetSuffix, onMeshBonesLoaded);
				
				// Find the mesh_group it corresponds to			
				string group_name = string.Empty; 
				foreach(var g in def_instance.meshGroups)
				{
					foreach(var m in g.meshes) 
					{
						if (m == addit_fbx_name)
						{
							group_name = g.name;

						}
					}
				}
				if (group_name == string.Empty) 
				{
					IsError = true;
					return;
				}
				
				// What piece is in that slot?
				var piece_name = _config._slotToPiece[group_name];
				
				// Find the given piece in the def's GroupMaterials
				foreach (var mat in def_instance.groupMaterials)
				{  
					if (piece_name == mat.name)
					{
						// Load material 
						_pieceAssets[addit_fbx_name].material_ref = mat.material;
						AssetManager.Inst.LoadAsset(mat.material, onMaterialLoaded);
						
						// Load textures
						if (mat.diffuseTexture != string.Empty)
						{
							_pieceAssets[addit_fbx_name].diffuse_ref = mat.diffuseTexture;
							AssetManager.Inst.LoadAsset(mat.diffuseTexture, onTextureLoaded);
						}
						
						if (mat.normalTexture != string.Empty)
						{
							_pieceAssets[addit_fbx_name].normal_ref = mat.normalTexture;
							AssetManager.Inst.LoadAsset(mat.normalTexture, onTextureLoaded);
						}
						
						if (mat.specularTexture != string.Empty)
						{
							_pieceAssets[addit_fbx_name].specular_ref = mat.specularTexture;
							AssetManager.Inst.LoadAsset(mat.specularTexture, onTextureLoaded);
						}
					}
				}
			}

			// What about the base mesh's materials?
			if (def_piece.diffuseTexture != string.Empty)
			{
				_pieceAssets[base_fbx_name].diffuse_ref= def_piece.diffuseTexture;
				AssetManager.Inst.LoadAsset(def_piece.diffuseTexture, onTextureLoaded);
			}
			
			if (def_piece.normalTexture != string.Empty)
			{
				_pieceAssets[base_fbx_name].normal_ref= def_piece.normalTexture;
				AssetManager.Inst.LoadAsset(def_piece.normalTexture, onTextureLoaded);
			}
			
			if (def_piece.specularTexture != string.Empty)
			{
				_pieceAssets[base_fbx_name].specular_ref = def_piece.specularTexture;
				AssetManager.Inst.LoadAsset(def_piece.specularTexture, onTextureLoaded);
			}
		}
		
	}
	
	// Start loading an asset for this mesh, and any lods it may have
	private void loadMesh(string fbx_name, bool lod)
	{
		// LODs?
		if (lod) 
		{
			// Not doing this for Gone Home, don't want to maintain two pipelines
			return;
		}
	   
		// When no asset has the bare name, the first LOD is requested instead, e.g. "boots"
		// becomes "boots_lod0". The meshes key is the name actually requested, which is what
		// onMeshLoaded matches against.
		var path_key = fbx_name;
		if (!AssetManager.Inst.AssetExists(fbx_name))
		{
			path_key = fbx_name + "_lod0";
		}
				
		if(!_pieceAssets.ContainsKey(fbx_name))
		{
			_pieceAssets.Add(fbx_name, new PieceAsset());
		}
		
		if(!_pieceAssets[fbx_name].meshes.ContainsKey(path_key))
		{
			_pieceAssets[fbx_name].meshes.Add(path_key, null);
		}
		
		AssetManager.Inst.LoadAsset(path_key, onMeshLoaded);
	}
	
	private void notifyAvatarGenerated()
	{
		IsLoading = false;
		IsError = false;
		// The avatar is cleared and IsLoading reset before the callback, so the callback can call
		// Generate again without reusing this avatar.
		var avatar = _generatedAvatar;
		_generatedAvatar = null;
		_onAvatarGenerated(avatar);
	}
	
	private void Update()
	{ 		
		if (IsLoading)
		{
			// On error the callback gets the object that was passed to Generate, or null, and
			// makeAvatar never runs.
			if (IsError)
			{
				notifyAvatarGenerated();
			}
			else if (avatarAssetsLoaded()) // Check if assets are loaded
			{ 
				makeAvatar();
				notifyAvatarGenerated();
			}
		}
	}
	
	public bool Generate(GameObject existing, AvatarGenerated finished_cb)
	{
		// Returns false while a build is running or before SetConfig, and no callback follows.
		if (IsLoading) return false;
		if (_config == null) return false;
		
		_generatedAvatar = existing;
		_onAvatarGenerated = finished_cb;
		
		IsLoading = true;
		// State is reset before the first request, because the load callbacks and
		// avatarAssetsLoaded read it.
		_def = null;
		_avatarGO = null;
		_pieceAssets.Clear();
		AssetManager.Inst.LoadAsset(_config.baseName.ToLower() + BaseAssetSuffix, onBaseLoaded);
		
		return true;
	}
	
	public bool Generate(AvatarGenerated finished_cb)
	{
		return Generate(null, finished_cb);
	}
	
	public void SetConfig(AvatarConfig config_in)
	{
		_config = config_in;
	}
	
	private GameObject _generatedAvatar = null;
	private void makeAvatar()
	{    
		// New GameObject if we didn"t pass one in
		if (_generatedAvatar == null)
		{
			_generatedAvatar = Instantiate(_avatarGO) as GameObject;
		}
		
		// You can combine any mesh in Unity
		var combine = new List<CombineInstance>();
		var bone_order = new List<Transform>();
		var materials = new List<Material>();
		
		var bones = _generatedAvatar.GetComponentsInChildren<Transform>();
		
		foreach(var asset in _pieceAssets)
		{
			// This could be one of many meshes, and may be a prefab, etc.
			var go = Instantiate(asset.Value.meshes.Values.First()) as GameObject;
			var r = go.GetComponent<SkinnedMeshRenderer>();
			
			// Every submesh becomes its own CombineInstance. With mergeSubMeshes false they stay
			// separate submeshes, in _pieceAssets order, and each gets the piece's material, so the
			// materials line up with them.
			for (int sub = 0; sub < r.sharedMesh.subMeshCount; sub++)
			{
				CombineInstance ci = new CombineInstance();
				ci.mesh = r.sharedMesh;
				ci.subMeshIndex = sub;
				combine.Add(ci);
				materials.Add(asset.Value.material);
			}
			
			// Add bones
			var asset_bones = Instantiate(asset.Value.bones_so) as StringHolder;
					
			// Bones are appended in the order the bone asset lists them, matched by transform
			// name. The first transform with that name is taken, and names with no match are left
			// out.
			foreach (var bone in asset_bones.content)
			{
				foreach (var transform in bones)
				{
					if (transform.name != bone) 
					{
						continue;
					}
					
					bone_order.Add(transform);
					break;
				}
			}
			
			// Removes the temporary instance that was made only to read its mesh.
			DestroyImmediate(r.gameObject);
		}
		
		// Build the SkinnedMeshRender component
		var renderer = _generatedAvatar.GetComponent<SkinnedMeshRenderer>();
		if (renderer == null)
		{
			renderer = _generatedAvatar.AddComponent<SkinnedMeshRenderer>();
		}
		
		// Replace the mesh
		renderer.sharedMesh = new Mesh();
		// With useMatrices false, vertices are taken as they are in each mesh and transforms are
		// ignored.
		renderer.sharedMesh.CombineMeshes(combine.ToArray(), false, false);
		renderer.bones = bone_order.ToArray(); 
		renderer.materials = materials.ToArray();
		
		// No LODGroup
		var lodGroup = _generatedAvatar.GetComponent<LODGroup>();
		Destroy(lodGroup);
	}  
}
