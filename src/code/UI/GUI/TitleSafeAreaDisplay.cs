/*
 * Draws an on-screen overlay of two nested bands using immediate-mode GUI, but only when the
 * global showSafeFrame flag is on and a main camera exists. Red covers the outer 5% of each screen
 * edge and yellow covers the next 5% inward.
 */
using UnityEngine;

namespace BC {
    public class TitleSafeAreaDisplay : BehaviourSingleton<TitleSafeAreaDisplay> {
        private void Awake() {
            RegisterSingletonInstance( this );
        }

        void OnDestroy() {
            // The texture is created with HideAndDontSave, so it is destroyed here explicitly.
            if ( blankTexture ) {
                DestroyImmediate( blankTexture );
                blankTexture = null;
            }
            DeregisterSingletonInstance( this );
        }

        void OnGUI() {
            if ( Camera.main == null || !Singleton<GlobalVars>.Instance.showSafeFrame ) {
                return;
            }

            if ( !blankTexture ) {
                blankTexture = new Texture2D( 1, 1 );
                blankTexture.SetPixel( 0, 0, Color.white );
                blankTexture.hideFlags = HideFlags.HideAndDontSave;
            }

            // At 1920x1080, safeWidth is 96 and safeHeight is 54. Red then covers rows 0–54 and
            // 1026–1080 and columns 0–96 and 1824–1920. Yellow covers the ring inside it: rows
            // 54–108 and 972–1026, and columns 96–192 and 1728–1824.
            float sw = Screen.width;
            float sh = Screen.height;
            float safeWidth = sw * 0.05f;
            float safeHeight = sh * 0.05f;

            GUI.color = new Color( 1, 0, 0, alpha );
            GUI.DrawTexture( new Rect( 0, 0, sw, safeHeight ), blankTexture );
            GUI.DrawTexture( new Rect( 0, ( sh - safeHeight ), sw, safeHeight ), blankTexture );
            GUI.DrawTexture( new Rect( 0, safeHeight, safeWidth, sh - safeHeight * 2 ), blankTexture );
            GUI.DrawTexture( new Rect( sw - safeWidth, safeHeight, safeWidth, sh - safeHeight * 2 ), blankTexture );

            GUI.color = new Color( 1, 1, 0, alpha );
            GUI.DrawTexture( new Rect( safeWidth, safeHeight, sw - safeWidth * 2, safeHeight ), blankTexture );
            GUI.DrawTexture( new Rect( safeWidth, sh - safeHeight * 2, sw - safeWidth * 2, safeHeight ),
                             blankTexture );
            GUI.DrawTexture( new Rect( safeWidth, safeHeight * 2, safeWidth, sh - safeHeight * 4 ), blankTexture );
            GUI.DrawTexture( new Rect( sw - safeWidth * 2, safeHeight * 2, safeWidth, sh - safeHeight * 4 ),
                             blankTexture );

        }

        private Texture2D blankTexture;
        public float alpha = 0.35f;
    }
}
