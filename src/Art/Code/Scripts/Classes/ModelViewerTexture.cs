/*
 * Copies the ModelViewer's texture into the RawImage on the same object every frame, in the editor
 * too, and sizes the image to it. The image is tinted white while it has a texture and transparent
 * when it has none. Disabling the component empties the image.
 */
namespace BC
{
    using UnityEngine;
    using UnityEngine.UI;

    [ExecuteInEditMode]
    [RequireComponent(typeof(RawImage))]
    public class ModelViewerTexture : MonoBehaviour
    {
        [SerializeField] private ModelViewer m_modelViewer;

        private RawImage rawImage { get; set; }

        private void Awake()
        {
            rawImage = GetComponent<RawImage>();
        }

        private void OnDisable()
        {
            rawImage.texture = null;
            rawImage.color = Color.clear;
        }

        private void Update()
        {
            if (m_modelViewer.gameObject.activeInHierarchy)
            {
                rawImage.texture = m_modelViewer.texture;
                rawImage.SetNativeSize();
            }
            else
            {
                rawImage.texture = null;
            }

            rawImage.color = rawImage.texture != null ? Color.white : Color.clear;
        }
    }
}
