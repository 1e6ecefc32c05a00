using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Botones de imagen de la interfaz (ⓘ, ⓧ...) construidos por código y pulsados con el puntero
/// (ratón o tacto, ver EntradaPuntero).
/// </summary>
public static class UiBotonVolver
{
    /// <summary>Tamaño de los botones en unidades de referencia (1920x1080).</summary>
    private static readonly Vector2 Tamano = new Vector2(96f, 96f);

    /// <summary>
    /// Crea bajo <paramref name="padre"/> un botón con el sprite de Resources, anclado en
    /// <paramref name="ancla"/> y colocado en <paramref name="pos"/>. Si ya hay un hijo con ese nombre
    /// se reutiliza tal cual.
    /// </summary>
    public static RectTransform Construir(Transform padre, string nombre, string sprite, Vector2 ancla, Vector2 pos)
    {
        Transform existente = padre.Find(nombre);
        // A button already in the scene keeps its own look and place.
        if (existente != null) return existente.GetComponent<RectTransform>();

        GameObject go = new GameObject(nombre, typeof(Image));
        go.transform.SetParent(padre, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = pos;
        rt.sizeDelta = Tamano;
        Image imagen = go.GetComponent<Image>();
        imagen.sprite = Resources.Load<Sprite>(sprite);
        imagen.preserveAspect = true;
        return rt;
    }

    /// <summary>True en el frame en que el puntero pulsa dentro del botón, si está activo.</summary>
    public static bool Pulsado(RectTransform rt)
    {
        // Overlay canvases take a null camera.
        return rt != null && rt.gameObject.activeInHierarchy && EntradaPuntero.PulsadoEsteFrame
            && RectTransformUtility.RectangleContainsScreenPoint(rt, EntradaPuntero.Posicion, null);
    }
}
