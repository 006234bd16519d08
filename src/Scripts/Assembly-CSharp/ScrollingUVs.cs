using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
	//Get the renderer
	private Renderer mRenderer;

	//Set the x and y scrolling speed
	public float uSpeed;
	public float vSpeed;

	//The current offset amount for the main texture
	public Vector2 mOffset = new Vector2(0, 0);

	// Use this for initialization
	void Start(){
		//Initialize the renderer
		mRenderer = gameObject.GetComponent<Renderer>();
	}

	// Update is called once per frame
	void Update(){

		//Change the current offset amount so that it scrolls over time
		mOffset.x += Time.deltaTime * uSpeed;
		mOffset.y += Time.deltaTime * vSpeed;

		//Match the texture offset of the current material
		//to the current offset amount
		mRenderer.material.mainTextureOffset = mOffset;
	}
}
