/*
 * Shows one initiative buff as an icon plus border. SetBuff stores the buff and redraws at once.
 * Update redraws only while the dirty flag, which starts true, is still set. So a SetBuff call
 * made before Start has found the images gets drawn on the next frame instead.
 */
using BC;
using UnityEngine;
using UnityEngine.UI;

public class InitiativeBuffUI : MonoBehaviour
{
	#region Fields.
	private Image mBorderImage		= null;
	private Image mIconImage		= null;
	private InitiativeBuffInstance mBuff = null;
	private bool mIsDirty = true;
	#endregion

	#region Unity Functions.
	void Start()
	{
		mIconImage		= gameObject.FindChildByName( "Icon", true ).GetComponent<Image>();
		mBorderImage	= gameObject.FindChildByName( "Border", true ).GetComponent<Image>();
	}

	void Update()
	{
		if ( mIsDirty )
			UpdateVisual();
	}
	#endregion

	#region Functions.
	public void SetBuff( InitiativeBuffInstance buffInstance )
	{
		mBuff = buffInstance;
		UpdateVisual();
	}

	private void UpdateVisual()
	{
		if ( mIconImage != null )
		{
			mIsDirty = false;

			if ( mBuff == null || mBuff.info.type == InitiativeBuffInfo.Type.None )
			{
				// No buff, or a buff of type None, makes both images fully transparent rather than
				// deactivating their objects.
				mIconImage.color = new Color( 0f, 0f, 0f, 0f );
				mBorderImage.color = new Color( 0f, 0f, 0f, 0f );
			}
			else
			{
				mIconImage.color = Color.white;
				mBorderImage.color = Color.white;
				mIconImage.sprite = mBuff.info.icon;
			}
		}
	}
	#endregion
}
