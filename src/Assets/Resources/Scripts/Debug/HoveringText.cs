/*
 * Builds a text label that floats above the object this component is on and keeps it turned toward
 * the main camera. Awake creates a child canvas object and, under it, a child text object. SetText
 * only stores a string; Update copies it into the Text each frame and reapplies the saved camera
 * rotation. Enable and Disable show or hide the canvas child, so they do nothing before Awake has
 * created it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tilde;

namespace BC
{
	//////////////////////////////////////
	public class HoveringText : MonoBehaviour
	{
		public Transform cachedTransform { get; private set; }
		public Transform textTransform { get; private set; }
		private GameObject uiGameObject { get; set; }
		private Quaternion textRotation { get; set; }
		private Text textUI { get; set; }
		private string text { get; set; }
		
		private void Awake()
		{
			this.cachedTransform = base.transform;

			// Setup base game object
			uiGameObject = new GameObject("Hovering Text Display");
			Transform cachedUiTransform = uiGameObject.transform;
			cachedUiTransform.position = cachedTransform.position;
			cachedUiTransform.rotation = cachedTransform.rotation;
			cachedUiTransform.parent = cachedTransform;

			// Setup UI elements
			Canvas rootCanvas = uiGameObject.AddComponent<Canvas>();
			CanvasScaler scaler = uiGameObject.AddComponent<CanvasScaler>();
			rootCanvas.overrideSorting = true;
			rootCanvas.sortingOrder = 800;
			scaler.dynamicPixelsPerUnit = 1000;
			uiGameObject.AddComponent<GraphicRaycaster>();

			// Create text
			GameObject textObj = new GameObject("Hovering Text");
			textTransform = textObj.transform;
			// Adding the Canvas makes Unity replace the plain Transform with a RectTransform, so
			// the reference is fetched again before the text object is parented to it.
			cachedUiTransform = uiGameObject.GetComponent<RectTransform>();
			textTransform.position = cachedUiTransform.position;
			textTransform.rotation = cachedUiTransform.rotation;
			textTransform.parent = cachedUiTransform;
			
			// Create UI text element 
			textUI = textObj.AddComponent<Text>();
			textTransform = textObj.GetComponent<RectTransform>();
			textTransform.Rotate(Vector3.up, 180);
			// The label is lifted 2.5 units along its own up axis and halved in scale; the 180
			// degree turn around Y does not change which way is up.
			textTransform.Translate(new Vector3(0, 2.5f, 0));
			textTransform.localScale = new Vector3(.5f, .5f, .5f);
			textUI.font = Font.CreateDynamicFontFromOSFont("Console", 8);
			textUI.alignment = TextAnchor.MiddleCenter;
			textUI.color = Color.magenta;
			
			// Get camera rotation to face
			textRotation = Camera.main.transform.rotation;
		}
		
		private void Update()
		{
			// Update text
			if (textUI != null && !text.Blank())
			{
				textUI.text = text;
			}

			// Face the camera
			this.textTransform.rotation = textRotation;
		}

		public void SetText(string textToDisplay)
		{
			this.text = textToDisplay;
		}

		public void Enable()
		{
		    if (this.uiGameObject != null)
			{
				this.uiGameObject.SetActive(true);
			}
		}

		public void Disable()
		{
		    if (this.uiGameObject != null)
			{
				this.uiGameObject.SetActive(false);
			}
		}
	}
}
