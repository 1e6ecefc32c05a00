// Stand-in of the Unity engine (not the game's code): UnityEvent, and the UI (Canvas, CanvasScaler,
// CanvasGroup, Image, Text, Outline) with RectTransforms that compute real screen rects for overlay
// canvases, so RectTransformUtility answers true screen-point questions. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _oyentes = new List<UnityAction>();
        public void AddListener(UnityAction call) => _oyentes.Add(call);
        public void RemoveListener(UnityAction call) => _oyentes.Remove(call);
        public void Invoke() { foreach (UnityAction a in _oyentes.ToArray()) a(); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        /// <summary>Escala de pantalla del lienzo: la del CanvasScaler si lo hay.</summary>
        public float scaleFactor
        {
            get
            {
                var s = GetComponent<UI.CanvasScaler>();
                // Unity's ScaleWithScreenSize blends width and height by matchWidthOrHeight, while
                // this stub always divides by width, so a 1920-wide screen with an 800×600
                // reference gives 2.4 whatever the height. ConstantPhysicalSize also returns 1
                // here instead of depending on screen DPI.
                if (s == null || s.uiScaleMode != UI.CanvasScaler.ScaleMode.ScaleWithScreenSize) return 1f;
                // Con matchWidthOrHeight 0 (el de Unity por defecto) manda el ancho.
                return Screen.width / s.referenceResolution.x;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }

        /// <summary>Rectángulo local, relativo al pivote, en unidades del lienzo.</summary>
        public Rect rect
        {
            get
            {
                Rect r = RectPantalla(out float escala);
                return new Rect(-pivot.x * r.width / escala, -pivot.y * r.height / escala, r.width / escala, r.height / escala);
            }
        }

        // El lienzo raíz cubre la pantalla; cada hijo se ancla en el rectángulo de su padre.
        internal Rect RectPantalla(out float escala)
        {
            Canvas lienzo = GetComponent<Canvas>();
            // Any root RectTransform gets the full screen here, whatever the canvas's render mode.
            // Unity places world-space canvases by their own transform and camera canvases through
            // the camera. Rotation and scale of the transforms are also ignored.
            if (parent is RectTransform padre && (lienzo == null || lienzo.renderMode != RenderMode.ScreenSpaceOverlay))
            {
                Rect p = padre.RectPantalla(out escala);
                Vector2 aMin = p.min + Vector2.Scale(p.size, anchorMin), aMax = p.min + Vector2.Scale(p.size, anchorMax);
                Vector2 tam = aMax - aMin + sizeDelta * escala;
                Vector2 posPivote = aMin + Vector2.Scale(aMax - aMin, pivot) + anchoredPosition * escala;
                Vector2 min = posPivote - Vector2.Scale(tam, pivot);
                return new Rect(min.x, min.y, tam.x, tam.y);
            }
            escala = lienzo != null ? lienzo.scaleFactor : 1f;
            return new Rect(0f, 0f, Screen.width, Screen.height);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The cam argument is ignored in this stub, whereas Unity uses it for canvases that are
        /// not overlay.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => rect.RectPantalla(out _).Contains(screenPoint);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This always returns true and ignores cam, so the point is mapped as if the canvas
            // were an overlay.
            Rect r = rect.RectPantalla(out float escala);
            Vector2 pivote = r.min + Vector2.Scale(r.size, rect.pivot);
            localPoint = (screenPoint - pivote) / escala;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : Behaviour { }
}
