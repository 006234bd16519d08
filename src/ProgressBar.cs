using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProgressBar : UIBehaviour {

	//! This sets the minimum size of the Bar, so that when you drop to zero there
	//! are a few pixels left that can be used to show that there's a little bit left
	private const float MinBarPercentage = 0.02f;

	public bool vertical = false;
	public bool tiled = false;

	// cached components
	public Transform cachedTransform { get; private set; }
	public RectTransform rectTransform { get; private set; }
	private RawImage mRawImage;
	private Image m_image;
	private Text mText;

	// these are needed so that we can change the sizeDelta smoothly

	// This is the bar image's size before any padding from the BarTotal
	private Vector2 mStartSizeDelta;

	// This is the bar image's size bringing in the padding from the BarTotal
	private Rect mStartRect;

	// private values that keep track of our settings
	private float mValue;
	private float mMax = 1f;

	public virtual float value
	{
		get
		{
			return mValue;
		}
		set
		{
			// Positive values are raised to 2% of max so a nearly empty bar stays visible; zero
			// and negatives pass through. With max 50, a value of 0.3 becomes 1.
			if (value > 0)
			{
				value = Mathf.Max(MinBarPercentage * mMax, value);
			}
			mValue = value;
			UpdateSize();
		}
	}

	public virtual float max
	{
		get
		{
			return mMax;
		}
		set
		{
			// 1.0 / 0 will cause lot errors....
			mMax = value;
			// Keeps the absolute value, so percent changes. The 2% floor is not reapplied to the
			// new max.
			UpdateSize();
		}
	}

	//! This gets and sets the value in terms of percentage
	public virtual float percent { 
		get 
		{
			return mValue / mMax; 
		}
		set
		{
			// The same floor as a fraction: 0.005 becomes 0.02.
			if (value > 0)
			{
				value = Mathf.Max(MinBarPercentage, value);
			}
			mValue = value * mMax;
			UpdateSize();
		}
	}

	public string text
	{
		set
		{
			if (mText != null)
			{
				mText.text = value;
			}
		}
	}

	//! This gets and sets the color of the component
	public Color color
	{
		set
		{
			if (m_image != null)
				m_image.color = value;
			if (mRawImage != null)
				mRawImage.color = value;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// cache components
		cachedTransform = this.transform;
		rectTransform = GetComponent<RectTransform>();
		mRawImage = GetComponent<RawImage>();
		m_image = GetComponent<Image>();

		if (mRawImage == null && m_image == null)
		{
			BC.FatalError.Halt(string.Format("ProgressBar requires either a RawImage or Image component: {0}", this.gameObject.GetPath()));
		}
		
		GameObject textAsGameObject = this.gameObject.FindChildByName("Text", true);
		if (textAsGameObject != null)
		{
			mText = textAsGameObject.GetComponent<Text>();
		}
		
		// cache our start state for now, but complications come with the bar total being in the layout group
		// that, for now, can't be there
		if (rectTransform != null)
		{
			// Captured once, so later layout changes to the start size are not picked up.
			mStartSizeDelta = rectTransform.sizeDelta;
			mStartRect = rectTransform.rect;
		}
		
		// Draws the bar once with its starting value of 0.
		UpdateSize();
	}
	
	private void UpdateSize()
	{
		// there are two ways to deal with the progress bar getting bigger:
		// 1. set rect transform's sizeDelta
		// 2. set the Image component's fill amount
		
		if (m_image != null && m_image.type == Image.Type.Filled)
		{
			// Filled images only change fillAmount; sizeDelta and the uvRect stay as they are.
			m_image.fillAmount = percent;
		}
		else if (rectTransform != null)
		{
			Vector2 newSize = new Vector2(mStartSizeDelta.x, mStartSizeDelta.y);
			
			if (vertical)
			{
				// now, this math looks tricky, but it's made easier by setting the pivot of the parent to the bottom-left
				// if we were to set the pivot of the parent to the bottom-right, then all you'd have to do to have it go smoothly
				// left or right would be to set v2.x to Mathf.Lerp(mStartSizeDelta.x, m_max_x, percent)
				
				// I set the padding on the parent by shrinking it by the size of the progrssBarImage (so x = startSizeDelta.x - startRect.width)
				// I want the lerping to go from the start state (of the bar in the padded parent) to the start state (of the bar at it's full size) so
				// we add the appropriate terms to lerp to full, and then back togoa  0
				// and we add the difference in pivots, just in case you have a situation where the pivots aren't in the same place
				newSize.y = Mathf.Lerp(mStartSizeDelta.y - mStartRect.height, mStartSizeDelta.y, percent);            
			}
			else // horizontal
			{
				// Width runs from the start size minus the measured width up to the start size. A
				// stretched bar 200 wide with sizeDelta.x 0 gives -200 at 0%, -100 at 50% and 0 at
				// 100%. Lerp clamps percent to 0..1, so values above max don't grow it further.
				newSize.x = Mathf.Lerp(mStartSizeDelta.x - mStartRect.width, mStartSizeDelta.x, percent);
			}
			
			rectTransform.sizeDelta = newSize;

			// yeah, I don't anticipate using this, but it could be neat
			if (tiled && mRawImage != null)
			{
				Rect rect = mRawImage.uvRect;

				if (vertical)
				{
					// Uses the raw value, not percent, so the sampled texture span follows value.
					rect.height = this.value;
				}
				else
				{
					rect.width = this.value;
				}

				mRawImage.uvRect = rect;
			}
		}
	}
}
