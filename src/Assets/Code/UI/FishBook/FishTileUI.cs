/*
 * Draws one fish in the fishiary grid: for a caught fish its portrait, name, description, catch
 * count and record weight, and for one not yet caught a darkened portrait with hidden text and a
 * count of zero. The owning page sets the four public properties, each of which marks the tile
 * dirty, and LateUpdate redraws once. A null record hides the tile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	public class FishTileUI : UIBehaviour
	{
		/// <summary>
		/// Loc strings are static, built once by the first tile's Awake and shared by all tiles.
		/// </summary>
		private static LocString hiddenValueLocStr
		{
			get;
			set;
		}

		private static LocString caughtNumLocStr
		{
			get;
			set;
		}

		private static LocString recordWeightLocStr
		{
			get;
			set;
		}

		private TextMeshProUGUI nameText
		{
			get;
			set;
		}

		private TextMeshProUGUI descText
		{
			get;
			set;
		}

		private TextMeshProUGUI caughtText
		{
			get;
			set;
		}

		private TextMeshProUGUI recordText
		{
			get;
			set;
		}

		private Image image
		{
			get;
			set;
		}

		private GameObject recordContainer
		{
			get;
			set;
		}

		private FishRecord m_record;

		private bool m_hasBeenCaught;

		private int m_numCaught;

		private float m_recordCatch;

		/// <summary>
		/// Starts true so a new tile draws on its first LateUpdate even before any property is set.
		/// </summary>
		private bool m_isDirty = true;

		public FishRecord record
		{
			get
			{
				return this.m_record;
			}
			set
			{
				this.m_record = value;
				this.m_isDirty = true;
			}
		}

		public bool hasBeenCaught
		{
			get
			{
				return this.m_hasBeenCaught;
			}
			set
			{
				this.m_hasBeenCaught = value;
				this.m_isDirty = true;
			}
		}

		public int numCaught
		{
			get
			{
				return this.m_numCaught;
			}
			set
			{
				this.m_numCaught = value;
				this.m_isDirty = true;
			}
		}

		public float recordCatch
		{
			get
			{
				return this.m_recordCatch;
			}
			set
			{
				this.m_recordCatch = value;
				this.m_isDirty = true;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (FishTileUI.caughtNumLocStr == null)
			{
				FishTileUI.caughtNumLocStr = new LocString("BookUI/Fishing/Caught");
			}
			if (FishTileUI.recordWeightLocStr == null)
			{
				FishTileUI.recordWeightLocStr = new LocString("BookUI/Fishing/Weight");
			}
			if (FishTileUI.hiddenValueLocStr == null)
			{
				FishTileUI.hiddenValueLocStr = new LocString("Global/hiddenValue");
			}
			// Each lookup may fail here, but UpdateVisual uses the image, all four texts and
			// recordContainer without null checks.
			GameObject gameObject = base.gameObject.FindChildByName("Icon", true);
			if (gameObject != null)
			{
				this.image = gameObject.GetComponent<Image>();
			}
			gameObject = base.gameObject.FindChildByName("NameText", true);
			if (gameObject != null)
			{
				this.nameText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("DescText", true);
			if (gameObject != null)
			{
				this.descText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("CaughtText", true);
			if (gameObject != null)
			{
				this.caughtText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("RecordText", true);
			if (gameObject != null)
			{
				this.recordText = gameObject.GetComponent<TextMeshProUGUI>();
			}
			this.recordContainer = base.gameObject.FindChildByName("RecordContainer", true);
		}

		private void LateUpdate()
		{
			if (this.m_isDirty)
			{
				this.UpdateVisual();
				this.m_isDirty = false;
			}
		}

		private void UpdateVisual()
		{
			if (this.record != null)
			{
				if (this.hasBeenCaught)
				{
					this.image.sprite = this.m_record.portrait;
					this.image.color = Color.white;
					this.nameText.text = this.m_record.displayName;
					this.descText.text = this.m_record.description;
					this.caughtText.text = FishTileUI.caughtNumLocStr.Format(new object[]
					{
						this.m_numCaught
					});
					// recordCatch is shown with one decimal, e.g. 12.3 stays 12.3 and 7 becomes
					// 7.0.
					this.recordText.text = FishTileUI.recordWeightLocStr.Format(new object[]
					{
						this.m_recordCatch.ToString("0.0")
					});
					this.recordContainer.SetActive(true);
				}
				else
				{
					// The same portrait is reused but tinted to 5% brightness, which turns it into
					// a near-black silhouette.
					this.image.sprite = this.m_record.portrait;
					this.image.color = new Color(0.05f, 0.05f, 0.05f);
					this.nameText.text = FishTileUI.hiddenValueLocStr;
					this.descText.text = FishTileUI.hiddenValueLocStr;
					// Shows zero rather than m_numCaught, so an uncaught tile always reads as
					// never caught.
					this.caughtText.text = FishTileUI.caughtNumLocStr.Format(new object[]
					{
						0
					});
					this.recordContainer.SetActive(false);
				}
			}
			else
			{
				// Once hidden, LateUpdate stops; FishBookUI activates tiles itself before
				// assigning a record.
				base.gameObject.SetActive(false);
			}
		}
	}
}
