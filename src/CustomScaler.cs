using UnityEngine;

using UnityEngine.UI;

//class is used to help scale Rect Transforms
//it scales based off of the size of the parent Rect Transform to it
//it's unique in the scale factors because it add max and min scale factors
//this object CANNOT be used on the top canvas because it needs the parent to be a RectTransform
[ExecuteInEditMode]
public class CustomScaler : MonoBehaviour
{
	//if a parent was changed during runtime or to restet the original parent size call this
	[HideInInspector]
	public bool m_reset = false;
	//if this is false then it wants to scale by how much it got smaller or bigger
	[SerializeField]
	public bool m_scaleToParentW = false;
	//if this is false then it wants to scale by how much it got smaller or bigger
	[SerializeField]
	public bool m_scaleToParentH = false;
	//for when the parent is smaller then the parent, set the min scale factor
	[SerializeField]
	float m_minScale = 0.5f;
	//for when the parent is bigger then the parent, set the max scale factor
	[SerializeField]
	float m_maxScale = 1.0f;
	
	//calculate scale factors based off parent and child rect transform
	RectTransform m_rTransform
	{
		get;set;
	}
	
	//calculate scale factors based off parent and child rect transform
	RectTransform m_parentTran
	{ 
		get;set;
	}
	
	//original parent with 
	[SerializeField]
	float m_parentW = 1;
	//original parent height
	[SerializeField]
	float m_parentH = 1;
	
	void Awake()
	{
		m_rTransform = GetComponent<RectTransform>();
		// Throws if there is no parent. A parent without a RectTransform leaves this null.
		m_parentTran = transform.parent.GetComponent<RectTransform>();
	}

	void LateUpdate()
	{
		//if we reset, then reset the parent sizes and scales
		if( m_reset )
		{
			//if there is a parent rect transform
			if( m_rTransform.parent != null )
			{
				m_parentTran = m_rTransform.parent.GetComponent<RectTransform>();
				//save the width of the parent
				m_parentW = m_parentTran.rect.width;
				//save the height of the parent
				m_parentH = m_parentTran.rect.height;
				
				//reset the size of the child to 1 -- they can adjust the scale outside of this script
				m_rTransform.localScale = new Vector3(1,1,1);
			}
			
			//reset boolean
			m_reset = false;
		}
		
		//if we want to scale to the parent
		if( m_scaleToParentW || m_scaleToParentH )
		{
			float scale = 1;
			//this is a catch in case they want to scale by width and height
			if( m_scaleToParentW && m_scaleToParentH) 
			{
				float wScale = m_parentTran.rect.width/m_parentW;
				float hScale = m_parentTran.rect.height/m_parentH;
				// Takes the smaller ratio so the object fits both ways: 1.2 and 0.8 give 0.8.
				scale = (wScale < hScale) ? wScale : hScale;
			}
			//calculate the scale factor by width or height
			else if( m_scaleToParentW )
			{
				scale = m_parentTran.rect.width/m_parentW;
			}
			else
			{
				scale = m_parentTran.rect.height/m_parentH;
			}
			//clamp the scale between the min and max for aspect ratio changes
			scale = Mathf.Clamp( scale, m_minScale, m_maxScale );
			
			//if scale factor for width changed
			if( m_rTransform.localScale.x != scale )
			{
				m_rTransform.localScale = new Vector3(scale,scale,scale);
			}
		}
	}
}
