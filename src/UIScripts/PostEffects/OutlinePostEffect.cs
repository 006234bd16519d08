/*
 * Draws outlines around objects on a dedicated layer as a camera post effect. Start clones the
 * attached camera into two hidden cameras, one seeing only the outline layer and one seeing the
 * clear layers. Each frame OnPreCull renders both with a flat shader into temporary textures, and
 * OnRenderImage copies the scene through, then blends the outline texture over it with the
 * clear-layer texture as _ClearTex. Those textures are released at the end of every OnRenderImage
 * and reacquired in OnPreCull; LateUpdate enables the work only while outlined objects exist and
 * the global setting allows it.
 */
using UnityEngine;

public class OutlinePostEffect : MonoBehaviour 
{
	private Camera AttachedCamera;

	public Shader OutlineShader;
	public Shader DrawSimpleShader;

	public bool useDefaultSimpleShader = true;

	// should be a layer that only has outline drawables assigned to it
	// two cameras in the scene is why we need this
	public string m_outlineLayerName = "Outline";
	public string[] m_clearLayerNames = new string[]{"Player","UI"};
	
	private Camera OutlineCam;
	private Camera CutCam;
	
	private Material Post_Mat;

	private RenderTexture TempOutlineRT;
	private RenderTexture TempPlayerRT;

	private bool m_initialized = false;
	private bool m_camerasEnabled = true;
    private DungeonCamera dungeonCamera { get; set; }

    void Start () 
	{
		// just grab a camera above us, in case of clone
		AttachedCamera = GetComponentInParent<Camera>();
        dungeonCamera = GetComponentInParent<DungeonCamera>();

		GameObject objectCamObj = new GameObject( "OutlineObjectCamera" );
		objectCamObj.transform.SetParent( transform, false );
		OutlineCam = objectCamObj.AddComponent<Camera>();

		// Both helper cameras stay disabled and inactive so they draw only through
		// RenderWithShader in OnPreCull.
		OutlineCam.enabled = false;
		OutlineCam.gameObject.SetActive( false );

		GameObject cutCamObj = new GameObject( "OutlineCutCamera" );
		cutCamObj.transform.SetParent( transform, false );
		CutCam = cutCamObj.AddComponent<Camera>();

		CutCam.enabled = false;
		CutCam.gameObject.SetActive( false );

		OutlineCam.CopyFrom( AttachedCamera );
		OutlineCam.renderingPath = RenderingPath.VertexLit;
		OutlineCam.clearFlags = CameraClearFlags.SolidColor;
		OutlineCam.backgroundColor = Color.clear;
		OutlineCam.cullingMask = 1 << LayerMask.NameToLayer( m_outlineLayerName );
		OutlineCam.renderingPath = RenderingPath.VertexLit;
		OutlineCam.hdr = false;
		OutlineCam.useOcclusionCulling = false;
		OutlineCam.depth = 2.0f;

		CutCam.CopyFrom( AttachedCamera );
		CutCam.renderingPath = RenderingPath.VertexLit;
		CutCam.clearFlags = CameraClearFlags.SolidColor;
		CutCam.backgroundColor = Color.clear;

		// The mask is the union of every clear layer's bit; e.g. layers 8 and 5 give 0x120.
		int cullingMask = 0;
		foreach( var clearLayerName in m_clearLayerNames )
		{
			cullingMask |= 1 << LayerMask.NameToLayer( clearLayerName );
		}

		CutCam.cullingMask = cullingMask;
		CutCam.renderingPath = RenderingPath.VertexLit;
		CutCam.hdr = false;
		CutCam.useOcclusionCulling = false;
		CutCam.depth = 2.0f;

		if( useDefaultSimpleShader )
		{
			// When the flag is set, any inspector shader is replaced by one looked up by name.
			DrawSimpleShader = Shader.Find( "Airship/PostFlatRenderShader" );
		}
		Post_Mat = new Material( OutlineShader );
		m_initialized = true;
	}

	void OnDisable()
	{
		SetCamerasEnabled( false );
	}

	void OnEnable()
	{
		CleanResources();
	}

	void SetCamerasEnabled( bool enable )
	{
		// Only a change of state does anything; switching off also releases the temporary
		// textures.
		if( m_camerasEnabled != enable )
		{
			m_camerasEnabled = enable;

			if( !m_camerasEnabled )
			{
				CleanResources();
			}
		}
	}
	void LateUpdate()
	{
		SetCamerasEnabled( AttachedCamera.enabled && BC.AirshipRenderMaterialsManager.OutlinedObjects.Count > 0 && Singleton<BC.GlobalVars>.Instance.useOutlinePostEffect );
	}

	void OnPreCull()
	{
		if( m_initialized && m_camerasEnabled )
		{
			if( TempOutlineRT == null )
			{
				TempOutlineRT = RenderTexture.GetTemporary( Screen.width, Screen.height, 4 );
				OutlineCam.targetTexture = TempOutlineRT;
			}

			if( TempPlayerRT == null )
			{
				TempPlayerRT = RenderTexture.GetTemporary( Screen.width, Screen.height, 4 );
				CutCam.targetTexture = TempPlayerRT;
			}

			OutlineCam.RenderWithShader( DrawSimpleShader, string.Empty );
			CutCam.RenderWithShader( DrawSimpleShader, string.Empty );
		}
	}

	void OnRenderImage( RenderTexture source, RenderTexture destination )
	{
        // In dungeon render-to-texture mode the scene goes to the dungeon camera's render target
        // instead of destination, and the outline pass below uses the same target.
        if (Singleton<BC.GlobalVars>.Instance.dungeonCameraRenderToTexture && dungeonCamera != null)
        {
            Graphics.Blit(source, dungeonCamera.currentFullRenderTarget);
        }
        else
        {
            Graphics.Blit(source, destination);
        }

		if( m_initialized && m_camerasEnabled )
		{
            if (Singleton<BC.GlobalVars>.Instance.dungeonCameraRenderToTexture && dungeonCamera != null)
            {
                // flip UVs for render to texture
                Post_Mat.SetFloat("_CameraVerticalScale", -1);
                // Outline width scales with screen width from 3 at 0 to 8 at 3840; e.g. 1920 gives
                // 5.5, cast down to 5.
                Post_Mat.SetInt("_OutlineSize", (int)Mathf.Lerp(3.0f, 8.0f, (float)Screen.width / 3840));
            }
            else
            {
                Post_Mat.SetFloat("_CameraVerticalScale", 1);
                Post_Mat.SetInt("_OutlineSize", (int)Mathf.Lerp(3.0f, 8.0f, (float)Screen.width / 3840));
            }

			Post_Mat.SetTexture( "_ClearTex", TempPlayerRT );

            if (Singleton<BC.GlobalVars>.Instance.dungeonCameraRenderToTexture && dungeonCamera != null)
            {
                Graphics.Blit(TempOutlineRT, dungeonCamera.currentFullRenderTarget, Post_Mat);
            }
            else
            {
                Graphics.Blit(TempOutlineRT, destination, Post_Mat);
            }
		}

		// Runs every frame, even with outlines off, so the temporary textures never outlive one
		// frame.
		CleanResources();
	}

	void CleanResources()
	{
		if( TempPlayerRT != null )
		{
			RenderTexture.ReleaseTemporary( TempPlayerRT );
			TempPlayerRT = null;
		}

		if( TempOutlineRT != null )
		{
			RenderTexture.ReleaseTemporary( TempOutlineRT );
			TempOutlineRT = null;
		}
	}
}
