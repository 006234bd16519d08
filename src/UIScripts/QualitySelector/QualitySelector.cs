namespace BC
{
	using UnityEngine;
	
	// You can add the QualitySelector componenet to objects that have more expensive
	// rendering features that are only appropriate for game play settings
	// in which you need the object in the hierarchy visible in the editor
	// You can globally set the quality level and call the 
	// static ProcessScenes() function
	// For a per scene setting, call the static ProcessScene() function passing in the scene
	// You can also call the static ProcessTree() function passing in a GameObject root
	// for all of these functions, you can optionally pass in an integer for the current quality level for changing only that object or scene

	
	[DisallowMultipleComponent]
	internal class QualitySelector : MonoBehaviour
	{
		/// <summary>
		/// ProcessTree maps level 1 to lowQuality, 2 to mediumQuality and 3 to highQuality.
		/// </summary>
		[Tooltip("Enabled in high quality mode?")]
        public bool highQuality = true;
        [Tooltip("Enabled in medium quality mode?")]
		public bool mediumQuality = true;
        [Tooltip("Enabled in low quality mode?")]
		public bool lowQuality = true;
	}
	
    /// <summary>
    /// Reapplies QualitySelector visibility across all loaded scenes whenever the global level
    /// changes.
    /// </summary>
    public class QualitySelectorManager : BehaviourSingleton<QualitySelectorManager>
	{
        private int lastQualityLevel { get; set; }

        private void Awake()
		{
			// -1 never equals a valid level, so the first Update processes every scene.
			lastQualityLevel = -1;
		}
		
		// This will process all scenes, looking to enable/disable objects
		// using the quality selector based on the current quality level setting
		// You can optionally pass an integer to not use the current global setting
		// and use a different quality level of your choice
    	public static void ProcessScenes(int currentQualityLevel = -1)
		{
			for(int i=0; i<UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			{
				var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
				
				ProcessScene(scene,currentQualityLevel);
			}
		}
		
		// \param scene: This will process a single scene
		// You can optionally pass an integer to not use the current global setting
		// and use a different quality level of your choice
		public static void ProcessScene(UnityEngine.SceneManagement.Scene scene, int currentQualityLevel = -1)
		{
			// Scenes still loading are skipped and are not revisited until the level changes
			// again.
			if (scene.isLoaded)
			{
				var rootObjects = scene.GetRootGameObjects();
				
				for(int i=0; i<rootObjects.Length; i++ )
				{
					var root = rootObjects[i];
					
					ProcessTree(root,currentQualityLevel);
				}
			}	
		}

        // \param root: This will process an individual root gameobject and its children
        // You can optionally pass an integer to not use the current global setting
        // and use a different quality level of your choice
		public static void ProcessTree(GameObject root, int currentQualityLevel = -1)
		{
            int qualityLevel = currentQualityLevel;

            // Any negative argument falls back to the global level.
            if (qualityLevel < 0)
            {
                qualityLevel = Singleton<GlobalVars>.Instance.qualitySelectorLevel;
            }

			// Inactive objects are included so that objects hidden by an earlier pass can be shown
			// again.
			var qualitySelectors =  root.GetComponentsInChildren<QualitySelector>(true);
			
			for (int selectorIndex = 0; selectorIndex < qualitySelectors.Length; selectorIndex++)
            {

                QualitySelector curQualitySelector = qualitySelectors[selectorIndex];
				// Levels outside 1 to 3 leave every object as it is.
				if(qualityLevel == 1)
				{
					curQualitySelector.gameObject.SetActive(curQualitySelector.lowQuality);
				}
				else if(qualityLevel == 2)
				{
					curQualitySelector.gameObject.SetActive(curQualitySelector.mediumQuality);
				}
				else if(qualityLevel == 3)
				{
					curQualitySelector.gameObject.SetActive(curQualitySelector.highQuality);
				}
			}
		}
		
		private void Update() 
		{
			if(lastQualityLevel != Singleton<GlobalVars>.Instance.qualitySelectorLevel)
			{
				lastQualityLevel = Singleton<GlobalVars>.Instance.qualitySelectorLevel;
				ProcessScenes ();
			}
		}
	}
}
