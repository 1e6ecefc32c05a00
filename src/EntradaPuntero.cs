/*
 * Reads the pointer from whichever device exists, mouse or touchscreen, with no per-instance
 * state: callers poll the press edge, the screen position, which text sits under it, or its world
 * point, each recomputed from the current devices.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Puntero común de ratón y tacto.
/// La pulsación se detecta por flanco: solo cuenta el frame en que empieza.
/// </summary>
public static class EntradaPuntero
{
    public static bool PulsadoEsteFrame
    {
        get
        {
            Mouse m = Mouse.current;
            if (m != null && m.leftButton.wasPressedThisFrame) return true;
            Touchscreen ts = Touchscreen.current;
            return ts != null && ts.primaryTouch.press.wasPressedThisFrame;
        }
    }

    /// <summary>Coordenada de pantalla del toque activo (tacto prioridad).</summary>
    public static Vector2 Posicion
    {
        get
        {
            Touchscreen ts = Touchscreen.current;
            // A touch wins only while it is held, so after lifting the finger the mouse position
            // is used again, or zero with no mouse.
            if (ts != null && ts.primaryTouch.press.isPressed)
                return ts.primaryTouch.position.ReadValue();
            Mouse m = Mouse.current;
            if (m != null) return m.position.ReadValue();
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Returns the first non-null text whose local box, measured from its pivot, contains the
    /// pointer; returns -1 otherwise. The null camera assumes screen-space overlay canvases.
    /// </summary>
    public static int TextoBajoPuntero(Text[] textos, float mitadAncho = 260f, float mitadAlto = 42f)
    {
        Vector2 p = Posicion;
        for (int i = 0; i < textos.Length; i++)
        {
            if (textos[i] == null) continue;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(textos[i].rectTransform, p, null, out Vector2 local)
                && Mathf.Abs(local.x) < mitadAncho && Mathf.Abs(local.y) < mitadAlto)
                return i;
        }
        return -1;
    }

    public static Vector2 PosicionMundo(Camera cam)
    {
        // The depth is the camera's distance to z = 0: a camera at z = -10 gets 10, which lands
        // the point on that plane.
        Vector3 pantalla = new Vector3(Posicion.x, Posicion.y, -cam.transform.position.z);
        return cam.ScreenToWorldPoint(pantalla);
    }
}
