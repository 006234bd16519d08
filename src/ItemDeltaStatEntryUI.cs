/*
 * Shows a single stat change as an arrow and a magnitude: an up arrow for a gain, a down arrow for
 * a loss, and "---" for no change. SetText shows free text with both arrows hidden. Awake finds
 * the child image and text objects by name, and both setters rely on those references.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemDeltaStatEntryUI : UIBehaviour
{
	private Image arrowUp { get; set; }
	private Image arrowDown { get; set; }
	private TMPro.TextMeshProUGUI statText { get; set; }

	private Color defaultTextColor { get; set; }

	protected override void Awake()
	{
		this.arrowUp = this.gameObject.FindChildByName("arrow_up", true).GetComponent<Image>();
		this.arrowDown = this.gameObject.FindChildByName("arrow_down", true).GetComponent<Image>();
		this.statText = this.gameObject.FindChildByName("StatText", true).GetComponent<TMPro.TextMeshProUGUI>();

		this.defaultTextColor = this.statText.color;
	}

	/// <summary>
	/// Example: a delta of -5 shows the down arrow with the text "5". The arrow colours come from
	/// the ColorManager on every nonzero call.
	/// </summary>
	public void SetDelta(int delta)
	{
		this.arrowUp.gameObject.SetActive(delta > 0);
		this.arrowDown.gameObject.SetActive(delta < 0);

		if (delta != 0)
		{
			this.statText.gameObject.SetActive(true);
			this.statText.text = System.Math.Abs(delta).ToString();
			this.statText.color = defaultTextColor;
			this.arrowUp.color = BehaviourSingleton<BC.ColorManager>.Instance.GetColor("increasecolor");
			this.arrowDown.color = BehaviourSingleton<BC.ColorManager>.Instance.GetColor("decreasecolor");
		}
		else
		{
			this.statText.text = "---";
			this.statText.color = defaultTextColor;
		}
	}

	public void SetText(string text)
	{
		this.arrowUp.gameObject.SetActive(false);
		this.arrowDown.gameObject.SetActive(false);
		this.statText.text = text;
	}
}
