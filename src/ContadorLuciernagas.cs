using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Indicador de progreso en la parte superior de la pantalla:
/// [icono luciérnaga] encontradas/total-de-la-zona     [icono flor] activadas/total
/// HUD discreto, en Screen Space Overlay escalado a 1920x1080, sin panel de fondo
/// (solo iconos y números). Los totales se calculan recorriendo la escena:
/// luciérnagas no recogidas + las ya registradas en el guardado con el prefijo
/// del nivel; flores con cuentaParaElNivel.
///
/// Los textos usan la fuente de TipografiaLumi con un borde suave azul-noche.
/// Tras cada pareja icono+número hay una placa: Glow.png teñido de carbón
/// (contraste sin comerse el mapa).
/// </summary>
public class ContadorLuciernagas : MonoBehaviour
{
    [Tooltip("Sprite del icono de luciérnaga (un fotograma de Lumi).")]
    public Sprite icono;
    [Tooltip("Sprite del icono de flor menor (un fotograma de la Flor).")]
    public Sprite iconoFlor;
    [Tooltip("Sprite de la placa de contraste tras los contadores (Glow.png teñido de oscuro).")]
    public Sprite spritePlaca;

    private Text _textoLuci;
    private Text _textoFlores;
    private Cristal[] _flores;
    private int _totalLuci;
    private string _prefijo;

    // ------------------------------------------------------------------ UI

    /// <summary>
    /// Construye (o reutiliza) el HUD: PlacaLuci + Icono + Texto a la izquierda,
    /// PlacaFlores + IconoFlor + TextoFlores a la derecha. Se ejecutan en orden
    /// y cada pieza comprueba si ya existe: así funciona también sobre el
    /// Canvas del prefab.
    /// </summary>
    public void ConstruirUI()
    {
        GameObject canvasGO;
        // When this object is itself a Canvas (the prefab case), the HUD is built directly on it
        // and no child canvas is created.
        if (GetComponent<Canvas>() != null)
        {
            canvasGO = gameObject;
        }
        else
        {
            // Looking the child up by name means a second call reuses the canvas instead of
            // stacking a duplicate.
            Transform existente = transform.Find("CanvasContador");
            if (existente != null)
            {
                canvasGO = existente.gameObject;
            }
            else
            {
                canvasGO = new GameObject("CanvasContador",
                    typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
                canvasGO.transform.SetParent(transform, false);
                Canvas canvas = canvasGO.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                CanvasScaler scaler = canvasGO.GetComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Positions below are in 1920x1080 reference units, so the layout scales with the
                // screen instead of the pixel count.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
            }
        }

        // Placas de contraste (se crean primero para quedar por detrás).
        ObtenerPlaca(canvasGO.transform, "PlacaLuci",   new Vector2(0f, 1f), new Vector2(160f, -64f));
        // The plates must be created before the icons and texts: SetAsFirstSibling only puts them
        // behind siblings that already exist at that point.
        ObtenerPlaca(canvasGO.transform, "PlacaFlores", new Vector2(1f, 1f), new Vector2(-160f, -64f));

        // Lado izquierdo: icono de luciérnaga + contador.
        ObtenerImagen(canvasGO.transform, "Icono",
            new Vector2(0f, 1f), new Vector2(70f, -64f), icono,
            new Color(1.00f, 0.92f, 0.60f, 1f));
        // The texts are kept because Refrescar writes to them every frame; icons and plates are
        // never touched again.
        _textoLuci = ObtenerTexto(canvasGO.transform, "Texto",
            new Vector2(0f, 1f), new Vector2(222f, -64f), TextAnchor.MiddleLeft);

        // Lado derecho: icono de flor + contador.
        ObtenerImagen(canvasGO.transform, "IconoFlor",
            new Vector2(1f, 1f), new Vector2(-70f, -64f), iconoFlor,
            new Color(1.00f, 0.82f, 0.45f, 1f));
        // The flower counter is anchored top-right at x -222 but still left-aligned, so the number
        // grows toward the icon at -70.
        _textoFlores = ObtenerTexto(canvasGO.transform, "TextoFlores",
            new Vector2(1f, 1f), new Vector2(-222f, -64f), TextAnchor.MiddleLeft);
    }

    /// <summary>Placa de contraste (Glow.png teñido de carbón): crea o reutiliza un GO "Placa*" atrás de la pareja icono+número.</summary>
    private Image ObtenerPlaca(Transform padre, string nombre, Vector2 ancla, Vector2 pos)
    {
        Transform existente = padre.Find(nombre);
        GameObject go;
        // A reused plate keeps its own sprite, size and color; only newly created ones take
        // spritePlaca and these values.
        if (existente != null)
        {
            go = existente.gameObject;
        }
        else
        {
            go = new GameObject(nombre, typeof(Image));
            go.transform.SetParent(padre, false);
            // Drawn first among the siblings, so the plate sits behind the icon and text that are
            // created after it.
            go.transform.SetAsFirstSibling();
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = ancla;
            rt.anchorMax = ancla;
            rt.anchoredPosition = pos;
            rt.sizeDelta = new Vector2(380f, 135f);
            Image placa = go.GetComponent<Image>();
            placa.sprite = spritePlaca;
            // Opacidad de la placa: 0.55.
            placa.color = new Color(0.010f, 0.015f, 0.050f, 0.55f);
        }
        return go.GetComponent<Image>();
    }

    /// <summary>Imagen de icono (crea o reutiliza un GO hijo).</summary>
    private Image ObtenerImagen(Transform padre, string nombre, Vector2 ancla, Vector2 pos,
                                Sprite sprite, Color color)
    {
        Transform existente = padre.Find(nombre);
        // A reused child is returned as it is, so the sprite and color passed in are ignored for
        // it.
        if (existente != null)
        {
            return existente.GetComponent<Image>();
        }
        GameObject go = new GameObject(nombre, typeof(Image));
        go.transform.SetParent(padre, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(56f, 56f);
        Image img = go.GetComponent<Image>();
        img.sprite = sprite;
        img.color = color;
        img.preserveAspect = true;
        return img;
    }

    /// <summary>Texto del contador (crea o reutiliza un GO hijo).</summary>
    private Text ObtenerTexto(Transform padre, string nombre, Vector2 ancla, Vector2 pos,
                              TextAnchor alineacion)
    {
        Transform existente = padre.Find(nombre);
        if (existente != null)
        {
            // A reused text keeps its existing font, size and outline; only a new one gets the
            // styling below.
            return existente.GetComponent<Text>();
        }
        GameObject go = new GameObject(nombre, typeof(Text));
        go.transform.SetParent(padre, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = ancla;
        rt.anchorMax = ancla;
        rt.anchoredPosition = pos;
        rt.sizeDelta = new Vector2(220f, 70f);
        Text t = go.GetComponent<Text>();
        TipografiaLumi.Aplicar(t);
        t.fontSize = 46;
        t.fontStyle = FontStyle.Bold;
        t.color = new Color(0.96f, 0.95f, 1f, 1f);
        t.alignment = alineacion;
        // Placeholder shown until the first Refrescar, which Start calls right after building the
        // UI.
        t.text = "0/0";
        // Legibilidad sobre el mapa: borde suave azul-noche.
        Outline outline = go.AddComponent<Outline>();
        outline.effectColor = new Color(0.000f, 0.010f, 0.060f, 0.9f);
        outline.effectDistance = new Vector2(2f, -2f);
        return t;
    }

    // ------------------------------------------------------------- Ciclo de vida

    private void Start()
    {
        // The scene name is the save-key prefix, so fireflies are counted per level.
        _prefijo = gameObject.scene.name;

        // Luciérnagas de la escena que aún no están recogidas (las ya recogidas
        // se cuentan vía el guardado, sin contarlas dos veces).
        int pendientesEnNivel = 0;
        foreach (LuciernagaEscondida luci in FindObjectsByType<LuciernagaEscondida>(FindObjectsSortMode.None))
        {
            // Fireflies already collected are left out here because LuciernagasConPrefijo counts
            // them; adding them again would count them twice.
            if (!SistemaGuardado.LuciernagaRecogida(luci.ClaveGuardado))
            {
                pendientesEnNivel++;
            }
        }
        // Example: 3 saved with this prefix and 4 still in the scene give a total of 7. The total
        // is fixed at Start; fireflies spawned later never enter it.
        _totalLuci = SistemaGuardado.LuciernagasConPrefijo(_prefijo) + pendientesEnNivel;

        List<Cristal> listaFlores = new List<Cristal>();
        foreach (Cristal cristal in FindObjectsByType<Cristal>(FindObjectsSortMode.None))
        {
            // Only crystals with cuentaParaElNivel count, both as lit and in the total.
            if (cristal.cuentaParaElNivel)
            {
                listaFlores.Add(cristal);
            }
        }
        // The list is captured once; crystals created after Start are never counted.
        _flores = listaFlores.ToArray();

        ConstruirUI();
        Refrescar();
    }

    private void Update()
    {
        // Refresco por frame: barato (2 textos) y evita eventos por cada recogida.
        Refrescar();
    }

    private void Refrescar()
    {
        if (_textoLuci != null)
        {
            _textoLuci.text = SistemaGuardado.LuciernagasConPrefijo(_prefijo) + "/" + _totalLuci;
        }
        if (_textoFlores != null && _flores != null)
        {
            int activadas = 0;
            for (int i = 0; i < _flores.Length; i++)
            {
                // Destroyed crystals are skipped as lit, but the total below still uses the array
                // length, which includes them.
                if (_flores[i] != null && _flores[i].Estado != EstadoCristal.Dormido)
                {
                    activadas++;
                }
            }
            // Any state other than Dormido counts as lit.
            _textoFlores.text = activadas + "/" + _flores.Length;
        }
    }
}
