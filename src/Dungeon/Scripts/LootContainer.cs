/*
 * An item container that saves and restores its state. On load it can be replaced by a different
 * visual prefab that the dungeon director picks for its loot type. SaveState serializes the
 * active, opened, director and replacement flags, gold, type and loot name, and skips legacy data
 * in older file versions. ToSaveState saves nothing for a replaced node, and a replacement saves
 * its state from its original. FromSaveState spawns the replacement when a matching prefab exists,
 * applies the saved values to whichever container remains, and deactivates the original.
 */
using UnityEngine;
using BC;

namespace BCDungeon {
	public class LootContainer : ItemContainer, 
								 IDirectedNode, 
								 ISaveable
	{

		#region Classes
		
		public class SaveState : BaseSaveState
		{
			public string			lootName;
			public ELootType		lootType;
			public int				gold;
			public bool				isOpen;
			public bool				isDirectorAssigned;
			public bool				isActive;
			public bool				visualReplaced;

			public SaveState(MonoBehaviour beh)
					: base(beh)
			{
			}

			public SaveState(string id)
					: base(id)
			{
			}

			public override void Write(SaveFileWriter sfw)
			{
				// Inactive containers store only this flag. Read mirrors this exact field order.
				sfw.WriteBool(isActive);
				if(isActive)
				{
					sfw.WriteBool(isOpen);
					sfw.WriteBool(isDirectorAssigned);
					sfw.WriteBool(visualReplaced);
					sfw.WriteInt(gold);
					sfw.WriteEnum(lootType);

					// A presence flag precedes the name, so a blank name is stored as absent.
					bool hasLootName = !MyExtensionMethods.Blank(lootName);
					sfw.WriteBool(hasLootName);
					if(hasLootName)
						sfw.WriteString(lootName);
				}
			}

			public override void Read(SaveFileReader sfr)
			{
				isActive = sfr.ReadBool();
				if(isActive)
				{
					isOpen = sfr.ReadBool();
					isDirectorAssigned = sfr.ReadBool();
					visualReplaced = sfr.ReadBool();
					gold = sfr.ReadInt();
					lootType = sfr.ReadEnum<ELootType>();

					// Files up to version 92 hold an int list and a string list that are read and
					// dropped. Versions 68 through 92 hold a second such pair. For example,
					// version 70 with count 2 reads the count and then 8 values.
					if(sfr.version <= 92)
					{
						// srsly garbage data.
						int lootChoicesCount = sfr.ReadInt();
						for(int i = 0; i < lootChoicesCount; ++i)
							sfr.ReadInt();

						for(int i = 0; i < lootChoicesCount; ++i)
							sfr.ReadString();

						if(sfr.version >= 68)
						{
							// srsly garbage data.
							for(int i = 0; i < lootChoicesCount; ++i)
								sfr.ReadInt();

							for(int i = 0; i < lootChoicesCount; ++i)
								sfr.ReadString();
						}
					}

					// The name exists only from version 93. Older saves leave lootName unchanged.
					if(sfr.version >= 93)
					{
						bool hasLootName = sfr.ReadBool();
						if(hasLootName)
							lootName = sfr.ReadString();
					}
				}
			}

			public override void Reset()
			{
				lootName = null;
				gold = 0;
				isOpen = false;
				isDirectorAssigned = false;
				isActive = false;
				visualReplaced = false;
			}
		}

		#endregion



		#region Variables

		[SerializeField]
		private bool		m_canBeMimic			= false;
		[SerializeField]
		private bool		m_hasLocallyAssignedLoot;
		[SerializeField]
		private ESpawnPriority	m_priority			= ESpawnPriority.Normal;
		[SerializeField]
		private ELootType	m_type					= ELootType.Small;

		// if this loot container is in fact a copy, reference the original here.
		public LootContainer originalLootNode		{ get; set; }

		public ESpawnPriority priority
		{
			get { return m_priority; }
		}
		public ELootType type
		{
			get { return m_type; }
		}



		public bool canBeMimic
		{
			get { return m_canBeMimic; }
		}
		public bool hasLocallyAssignedLoot
		{
			get { return m_hasLocallyAssignedLoot; }
		}

		// if this was replaced by another lootcontainer at runtime in its entirety, true.
		public bool visualReplaced					{ get; set; }

		// true if this lootcontainer is the runtime replacement of another one.
		public bool isReplacementVisual				{ get; set; }
		#endregion
		
		#region Unity Methods

		protected override void Awake()
		{
			if(BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
				return;

			base.Awake();

			// Unless loot is set locally or by the director, the container starts with no loot.
			if(!m_hasLocallyAssignedLoot && !directorAssignedLoot)
				m_loot	= null;
		}
		#endregion



		#region Logic Functions

		public override void TakeAll(bool forceTakeEffects = false)
		{
			base.TakeAll(forceTakeEffects);

			// Only dungeon-data containers of a non-default, non-Minor type report a roomInfoEvent
			// carrying the type.
			if(useDungeonData && type != default(ELootType) && type != ELootType.Minor)
			{
				GenericContainer eventData		= new GenericContainer();
				eventData.Set< ELootType >("lootType", type);
				Singleton< SimpleEventSystem >.Instance.NotifyEvent("roomInfoEvent", eventData);

			}
		}

		public void SetLootType(ELootType lootType)
		{
			m_type					= lootType;
		}

		#endregion

		#region ISaveable
		public BaseSaveState ToSaveState()
		{
			SaveState ss			= null;

			// A node swapped out by FromSaveState saves nothing. Its replacement saves instead,
			// with the state built from originalLootNode rather than from itself.
			if(visualReplaced)
			{
				return null;
			}

			if(isReplacementVisual)
			{
				// take the save state of the node we replaced.
				// (designers might place a different loot container at runtime)
				ss					= new SaveState(originalLootNode);
			}
			else
			{
				ss					= new SaveState(this);
			}

			ss.isActive					= this.gameObject.activeSelf;
			ss.isDirectorAssigned		= this.directorAssignedLoot;
			ss.visualReplaced			= isReplacementVisual;
		
			ss.isOpen					= m_opened;
			ss.gold						= this.gold;
			ss.lootType					= this.type;

			// Loot is named only while unopened. Opened or empty containers store an empty name.
			ss.lootName					= (!opened && loot != null) ? loot.name : string.Empty;

			if(!MyExtensionMethods.Blank(ss.lootName))
			{
				// need to trim off the "(Clone)\0" stuff.
				int trimIndex = ss.lootName.IndexOf("(Clone)");
				if(trimIndex >= 0)
				{
					ss.lootName = ss.lootName.Substring(0, trimIndex);
				}

				var itemLoot = ItemLoot.FindItemLootByName(ss.lootName);
				if(itemLoot == null)
				{
					Debug.LogError("No loot prefab found for: " + ss.lootName);
				}
			}

			return ss;
		}

		public void FromSaveState(BaseSaveState bss)
		{
			SaveState ss			= bss as SaveState;
			if(ss != null)
			{
				// lets see if the director put something different here

				ELootType type		= ss.lootType;
				LootContainer lootNative	= this;
				LootTypeParams visualInfo	= null;

				// The first director loot entry whose type matches the saved type decides whether
				// a visual prefab replaces this node.
				foreach(LootTypeParams lp in Singleton< DungeonDirector >.Instance.directorParams.lootParams.lootList)
				{
					if(lp.type == type)
					{
						visualInfo		= lp;
						break;
					}
				}

				if(visualInfo != null && visualInfo.visualPrefab != null)
				{
					// Marking this node as replaced makes its later ToSaveState return null,
					// leaving saving to the replacement.
					visualReplaced								= true;
					var newVisual								= cachedTransform;

					// The replacement takes this node's position, rotation and parent. Its
					// LootContainer then receives the saved values.
					var go										= GameObject.Instantiate(visualInfo.visualPrefab, newVisual.position, newVisual.rotation, newVisual.parent) as GameObject;
					lootNative									= go.GetComponent< LootContainer >();
					lootNative.isReplacementVisual				= true;
					lootNative.originalLootNode					= this;
				}

				// All saved values go to lootNative, which is this node unless a replacement was
				// spawned.
				lootNative.gameObject.SetActive(ss.isActive);
				lootNative.directorAssignedLoot	= ss.isDirectorAssigned;

				lootNative.opened				= ss.isOpen;
				lootNative.gold					= ss.gold;
				lootNative.SetLootType(ss.lootType);

				bool foundLootNode				= false;

				if(!MyExtensionMethods.Blank(ss.lootName))
				{
					var il = ItemLoot.FindItemLootByName(ss.lootName);
					if(il != null)
					{
						foundLootNode = true;

						lootNative.SetLoot(il);
					}
				}

				// A blank or unknown name clears the loot rather than keeping whatever the
				// container already had.
				if(!foundLootNode)
				{
					lootNative.SetLoot(null);
				}

				// the lootNative is the replacement prefab
				// we need to move ourselves offstage and throw away (maybe not immediately) this node
				if(lootNative != this)
					gameObject.SetActive(false);
			}
		}
		#endregion
	}
}
