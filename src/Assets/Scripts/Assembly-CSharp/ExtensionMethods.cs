/*
 * Stateless extension helpers for strings, animators, GameObject hierarchies, renderers, vectors
 * and colors. The hierarchy helpers walk up through transform.parent or down through
 * GetComponentsInChildren. Every renderer helper applies the same change to each Renderer under an
 * object, inactive ones included. Colors are read from text by ParseColor or ToColor and written
 * by ToRGBHex, which uses ToByte to produce "#RRGGBB" that ToColor can read back.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections;
using UnityEngine.UI;


// Contains useful functions

public static class MyExtensionMethods {

    /// <summary>
    /// A whitespace-only string such as " " does not count as blank.
    /// </summary>
    public static bool Blank(this string s){
		return s == null || s == string.Empty;
	}

    public static bool IsValid(this Animator animator) {
        return animator != null && animator.isInitialized;
    }

	/// <summary>
	/// Builds the path root-first by prepending each ancestor's name. For example, "Hand" under
	/// "Arm" under root "Body" gives "/Body/Arm/Hand".
	/// </summary>
	public static string GetPath(this GameObject obj) {
		string path = "/" + obj.name;
		while (obj.transform.parent != null) {
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}
	
	/// <summary>
	/// Stops below parentObj, so its name is left out: with parentObj "Arm", "Hand" gives "/Hand".
	/// If parentObj is not an ancestor, the result equals GetPath.
	/// </summary>
	public static string GetPathFromParent(this GameObject obj, GameObject parentObj) {
		string path = "/" + obj.name;
		while (obj.transform.parent != null && obj.transform.parent.gameObject != parentObj) {
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}
	
	/// <summary>
	/// GetComponentsInChildren includes the object itself, so it can match its own name. The first
	/// match in traversal order wins, and the comparison is case-sensitive.
	/// </summary>
	public static GameObject FindChildByName(this GameObject gameObject, string name, bool includeInactive = true) {
		foreach(Transform trans in gameObject.GetComponentsInChildren<Transform>(includeInactive)) {
			if(trans.name.Equals(name)) {
				return trans.gameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Lazily yields every descendant at any depth, inactive ones included, but not the object
	/// itself.
	/// </summary>
	public static IEnumerable GetChildren(this GameObject gameObject) {
		foreach(Transform trans in gameObject.GetComponentsInChildren<Transform>(true)) {
			if(trans.gameObject != gameObject) {
				yield return trans.gameObject;
			}
		}
	}
	
	/// <summary>
	/// The self check comes first, so the loop can only return true when gameObject2 is a strict
	/// ancestor.
	/// </summary>
	public static bool HasParent(this GameObject gameObject, GameObject gameObject2) {
		if(gameObject == gameObject2 || gameObject == null || gameObject2 == null) {
			return false;
		}
		
		while(gameObject) {
			if(gameObject == gameObject2) {
				return true;
			}
			if(gameObject.transform.parent == null) {
				break;
			}
			gameObject = gameObject.transform.parent.gameObject;			
		}
		return false;
	}

    /// <summary>
    /// GUI.Box draws only when called from OnGUI. GUI y runs downward while screen y runs upward,
    /// hence Screen.height minus y. The box is centered horizontally with its bottom edge at the
    /// object's screen point.
    /// </summary>
    public static void RenderGUIDebugTextBox(this GameObject gameObject, string text) {
        // reposition the box according to the gameobject's position on screen
        Vector3 gameObjectScreenPosition = Camera.main.WorldToScreenPoint(gameObject.transform.position);

        //render a box around the name
        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(text));
        // Adds 3 pixels of padding on each side around the measured label size.
        size.x += 6;
        size.y += 6;
        Rect boxRect = new Rect(gameObjectScreenPosition.x - 0.5f * size.x, Screen.height - gameObjectScreenPosition.y - size.y, size.x, size.y);
        GUI.Box(boxRect, text);
    }

    /// <summary>
    /// renderer.material gives each renderer its own material instance and covers only its first
    /// material. SetMaterialColor covers all of them.
    /// </summary>
    public static void SetMaterialAlpha(this GameObject gameObject, float alpha) {
        foreach(Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true)) {
            Color color = renderer.material.color;
            color.a = alpha;
            renderer.material.color = color;
        }
    }

    public static void SetMaterialColor(this GameObject gameObject, Color color, bool keepAlpha = false) {
        foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true)) {
            Material[] materials = renderer.materials;
            foreach (Material material in materials) {
                // Skips materials whose shader has no _Color property. With keepAlpha, color.a is
                // reloaded from each material, so each one keeps its own alpha.
                if (material.HasProperty("_Color")) {
                    if (keepAlpha) {
                        color.a = material.color.a;
                    }
                    material.color = color;
                }
            }
        }
    }

    public static void SetMaterialShader(this GameObject gameObject, Shader shader) {
        foreach(Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true)) {
            renderer.material.shader = shader;
        }
    }

    public static void SetRendererEnabled(this GameObject gameObject, bool enabled) {
        foreach(Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true)) {
            renderer.enabled = enabled;
        }
        // Called without true, so only active CanvasRenderers are reached. UI is hidden by setting
        // alpha to 0, not by disabling it.
        foreach (CanvasRenderer canvasRenderer in gameObject.GetComponentsInChildren<CanvasRenderer>()) {
            canvasRenderer.SetAlpha(enabled ? 1 : 0);
        }
    }
	
	/// <summary>
	/// Unclamped: v1 (0,0,0), v2 (10,0,0) and value 1.5 give (15,0,0).
	/// </summary>
	public static Vector3 Lerp(this Vector3 v1, Vector3 v2, float value) {
		return new Vector3(v1.x + (v2.x-v1.x)*value, v1.y + (v2.y-v1.y)*value, v1.z + (v2.z-v1.z)*value);
	}

    /// <summary>
    /// Reads "#RRGGBB" or "#RRGGBBAA". Each pair is divided by 255, so "#FF8000" gives (1, 0.502,
    /// 0, 1). Any error in the hex branch, including a string too short for Substring, returns
    /// white.
    /// </summary>
    public static Color ParseColor(this string s) {
        Color c = Color.white;
        // first check if it is a hex value
        if(s.StartsWith("#")) {
            try {
                c.r = (float)byte.Parse(s.Substring(1, 2), NumberStyles.HexNumber) / (float)byte.MaxValue;
                c.g = (float)byte.Parse(s.Substring(3, 2), NumberStyles.HexNumber) / (float)byte.MaxValue;
                c.b = (float)byte.Parse(s.Substring(5, 2), NumberStyles.HexNumber) / (float)byte.MaxValue;
                if(s.Length > 7) {
                    c.a = (float)byte.Parse(s.Substring(7, 2), NumberStyles.HexNumber) / (float)byte.MaxValue;
                }
                return c;
            } catch(Exception) {
                return Color.white;
            }
        }

        // then check if it is in RGBA(#,#,#,#) notation
        if(s.StartsWith("RGBA(") && s.EndsWith(")")) {
            // Drops the 5-character prefix and the closing ')', so "RGBA(1,0.5,0,1)" becomes
            // "1,0.5,0,1".
            s = s.Substring(5, s.Length - 6);
        }

        // Invariant culture means '.' is always the decimal point. Fewer than 3 parts leaves
        // white, and alpha is read only when there are exactly 4 parts. float.Parse errors here
        // are not caught.
        string[] split = s.Split(',');
        if(split.Length >= 3) {
            c.r = float.Parse(split[0], CultureInfo.InvariantCulture);
            c.g = float.Parse(split[1], CultureInfo.InvariantCulture);
            c.b = float.Parse(split[2], CultureInfo.InvariantCulture);
            if(split.Length == 4) {
                c.a = float.Parse(split[3], CultureInfo.InvariantCulture);
            }
        }
        return c;
    }

    public static Vector3 ParseVector3(this string s) {
        Vector3 v = Vector3.zero;
        // first check if it is a vector in V(#,#,#) notation
        if(s.StartsWith("V(") && s.EndsWith(")")) {
            // Strips "V(" and ")", so "V(1,2,3)" and "1,2,3" parse the same way. Any count of
            // parts other than 3 returns zero.
            s = s.Substring(2, s.Length - 3);
        }

        string[] split = s.Split(',');
        if (split.Length == 3) {
            v.x = float.Parse(split[0], CultureInfo.InvariantCulture);
            v.y = float.Parse(split[1], CultureInfo.InvariantCulture);
            v.z = float.Parse(split[2], CultureInfo.InvariantCulture);
        }
        return v;
    }

    public static void AddListenerUnique(this UnityEngine.Events.UnityEvent evt, UnityEngine.Events.UnityAction call) {
        // Clears every listener added from script, not just an earlier copy of call, before adding
        // call.
        evt.RemoveAllListeners();
        evt.AddListener(call);
    }

    public static Color ToColor(this string hex) {
        // Both prefixes are removed wherever they occur. With 8 digits the last pair is alpha;
        // otherwise alpha stays 255. "0xFF000080" gives (1, 0, 0, 0.502) once Color32 converts to
        // Color.
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if(hex.Length == 8) {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }

    public static byte ToByte(this float f) {
        f = Mathf.Clamp(f, 0f, 1f);
        // Multiplies by 256 and floors, with 1 special-cased to 255 because 256 does not fit a
        // byte. 0.5 gives 128 and 0.999 gives 255.
        return (byte)Mathf.Floor( (f == 1) ? 255 : f * 256);
    }

    public static string ToRGBHex(this Color c) {
        // Alpha is dropped. (1, 0.5, 0) gives "#FF8000", and ToColor reads that back as 128/255
        // for green, which maps to 0x80 again.
        return "#" + ToByte(c.r).ToString("X2") + ToByte(c.g).ToString("X2") + ToByte(c.b).ToString("X2");
    }

    public static bool HasParameter(this Animator anim, string name) {
        // Linear scan for an exact, case-sensitive match on the name.
        foreach(AnimatorControllerParameter param in anim.parameters) {
            if(param.name == name) return true;
        }
        return false;
    }
}
