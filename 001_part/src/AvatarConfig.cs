/*
 * Serializable definitions of an avatar: named mesh groups, per-group materials and textures,
 * slots, and mesh swaps that name a trigger mesh, gathered in a ScriptableObject. AvatarDefSO.New
 * deep-copies another definition through each type's copy constructor, so the copy shares no
 * arrays, lists or piece objects with its source. AvatarConfig separately records which piece name
 * fills each slot, keyed by slot name.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

	[System.Serializable]
	public class ABMeshGroupDef
	{
		public string name;
		public List<string> meshes = new List<string>();

		public ABMeshGroupDef()
		{
		}

		public ABMeshGroupDef(ABMeshGroupDef other)
		{
			this.name = other.name;
			// Copies the list, so adding or removing meshes on one group leaves the other
			// unchanged; the strings themselves are immutable and can be shared.
			this.meshes = new List<string>(other.meshes);
		}
	}

	[System.Serializable]
	public class GroupMaterialDef
	{
		public string name;
		public string material;
		public string diffuseTexture;
		public string specularTexture;
		public string normalTexture;

		public GroupMaterialDef()
		{
		}

		public GroupMaterialDef(GroupMaterialDef other)
		{
			this.name = other.name;
			this.material = other.material;
			this.diffuseTexture = other.diffuseTexture;
			this.specularTexture = other.specularTexture;
			this.normalTexture = other.normalTexture;
		}
	}

	[System.Serializable]
	public class ABMeshSwapDef
	{
		public string swapFromMesh;
		public string swapToMesh;
		public string triggerMesh;

		public ABMeshSwapDef()
		{
		}

		public ABMeshSwapDef(ABMeshSwapDef other)
		{
			this.swapFromMesh = other.swapFromMesh;
			this.swapToMesh = other.swapToMesh;
			this.triggerMesh = other.triggerMesh;
		}
	}

	//======================================
	// Avatar definition
	//======================================
	public class AvatarDefSO : ScriptableObject
	{
		public string avatar_name;
		public string baseFbx;
		public bool useLod;
		public ABMeshGroupDef[] meshGroups;
		public GroupMaterialDef[] groupMaterials;
		public ABAvatarSlotDef[] slots;
		public ABMeshSwapDef[] swaps;

		/// <summary>
		/// Other and all four of its arrays must be non-null, because each foreach throws on a null
		/// array; an empty array in the source gives an empty array in the copy.
		/// </summary>
		public static AvatarDefSO New(AvatarDefSO other)
		{
			// ScriptableObjects are made through CreateInstance rather than new, so the copy is a
			// fresh Unity object.
			var avatar = ScriptableObject.CreateInstance<AvatarDefSO>();
			avatar.avatar_name = other.avatar_name;
			avatar.baseFbx = other.baseFbx;
			avatar.useLod = other.useLod;
			List<ABMeshGroupDef> meshGroups = new List<ABMeshGroupDef>();
			List<GroupMaterialDef> groupMaterials = new List<GroupMaterialDef>();
			List<ABAvatarSlotDef> slots = new List<ABAvatarSlotDef>();
			List<ABMeshSwapDef> swaps = new List<ABMeshSwapDef>();
			foreach (var meshGroup in other.meshGroups)
			{
				meshGroups.Add(new ABMeshGroupDef(meshGroup));
			}
			avatar.meshGroups = meshGroups.ToArray();
			foreach (var groupMaterial in other.groupMaterials)
			{
				groupMaterials.Add(new GroupMaterialDef(groupMaterial));
			}
			avatar.groupMaterials = groupMaterials.ToArray();
			foreach (var slot in other.slots)
			{
				slots.Add(new ABAvatarSlotDef(slot));
			}
			avatar.slots = slots.ToArray();
			foreach (var swap in other.swaps)
			{
				swaps.Add(new ABMeshSwapDef(swap));
			}
			avatar.swaps = swaps.ToArray();
			return avatar;
		}
	}
	//======================================
	// Avatar config
	//======================================
	public class AvatarConfig
	{
		public string baseName;
		//slot name to item name
		public Dictionary<string, string> _slotToPiece = new Dictionary<string, string>();

		public AvatarConfig()
		{
		}

		//names are put in as all lower case
		public void setSlot(string slot, string piece_name)
		{
			// Lowercasing both names first means setSlot("Hat", "Cap") and setSlot("hat", "cap")
			// write the same entry, and a later call for a slot replaces its piece; a null
			// argument throws here.
			slot = slot.ToLower();
			piece_name = piece_name.ToLower();

			if (_slotToPiece.ContainsKey(slot))
			{
				_slotToPiece[slot] = piece_name;
			}
			else
			{
				_slotToPiece.Add(slot, piece_name);
			}
		}
	}
