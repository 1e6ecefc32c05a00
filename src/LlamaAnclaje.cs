using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Llama de anclaje de un punto: mientras el sensor (LightSensitive) se carga
/// bajo la luz con Lumi cerca, arde una llama de lenguas animadas con una luz
/// 2D (Light2D) que crece con la exposición; al activarse el sensor suelta un
/// destello breve.
///
/// Sin prefab: la construye en código, o reutiliza los hijos "Llama",
/// "LenguaN" y "LuzLlama" si el punto ya los trae de la escena.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LlamaAnclaje : MonoBehaviour
{
    /// <summary>
    /// Every scale and offset below multiplies by this. The sprite is one world unit wide
    /// (pixelsPerUnit = N), so a scale of tamano gives tamano units.
    /// </summary>
    [Tooltip("Tamaño de la llama a quemado completo (unidades de mundo).")]
    public float tamano = 0.55f;
    [Tooltip("Color de la base de la llama (naranja).")]
    public Color colorBase = new Color(1f, 0.45f, 0.12f);
    [Tooltip("Color de la punta de la llama (amarillo cálido).")]
    public Color colorPunta = new Color(1f, 0.92f, 0.5f);

    /// <summary>
    /// Each tongue's position and base are indexed by this count. The centring in Construir uses
    /// integer division, so it assumes an odd count.
    /// </summary>
    const int NumLenguas = 3;

    LightSensitive _sensor;
    RequiereLumiCerca _anclaje;

    Transform _raiz;
    SpriteRenderer[] _lenguas;
    Vector3[] _baseLocal;
    Light2D _luz;

    float _intensidad;   // 0 = apagada, 1 = plena
    float _flare;        // resplandor breve al encenderse
    bool _eraActivado;

    static Sprite _spriteLlama;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // This can be null. Without RequiereLumiCerca, light alone drives the flame in Update.
        _anclaje = GetComponent<RequiereLumiCerca>();
        Construir();
    }

    void Construir()
    {
        // One texture shared by every flame in the scene, built the first time any flame needs it.
        if (_spriteLlama == null)
            _spriteLlama = CrearSpriteRadial();

        // Reutiliza la raíz si el punto ya la trae de la escena (estable y
        // visible en el Editor); si no, la crea en código.
        var existente = transform.Find("Llama");
        _raiz = existente != null ? existente :
            new GameObject("Llama").transform;
        // Only freshly created roots are reparented, so a root placed in the scene keeps its own
        // parent.
        if (existente == null) _raiz.SetParent(transform, false);
        _raiz.localPosition = Vector3.zero;

        // Lenguas
        _lenguas = new SpriteRenderer[NumLenguas];
        _baseLocal = new Vector3[NumLenguas];
        for (int i = 0; i < NumLenguas; i++)
        {
            string nombre = "Lengua" + i;
            var hijoExist = _raiz.Find(nombre);
            GameObject hijo = hijoExist != null ? hijoExist.gameObject :
                new GameObject(nombre, typeof(SpriteRenderer));
            if (hijoExist == null) hijo.transform.SetParent(_raiz, false);

            var sr = hijo.GetComponent<SpriteRenderer>();
            sr.sprite = _spriteLlama;
            sr.sortingOrder = 60;
            // Integer division: with 3 tongues, i - 1 gives -1, 0, 1. With tamano 0.55 that is
            // offsets of -0.055, 0, +0.055.
            hijo.transform.localPosition = new Vector3((i - (NumLenguas - 1) / 2) * 0.1f * tamano, 0f, 0f);
            // Animar adds the sway and lift to this stored rest position, so the offsets never
            // build up from frame to frame.
            _baseLocal[i] = hijo.transform.localPosition;
            _lenguas[i] = sr;
        }

        // Luz 2D suave: el resplandor propio de la llama.
        var luzExist = _raiz.Find("LuzLlama");
        GameObject luzGo = luzExist != null ? luzExist.gameObject :
            new GameObject("LuzLlama");
        if (luzExist == null) luzGo.transform.SetParent(_raiz, false);
        _luz = luzGo.GetComponent<Light2D>();
        if (_luz == null) _luz = luzGo.AddComponent<Light2D>();
        _luz.lightType = Light2D.LightType.Point;
        _luz.color = colorBase;
        _luz.pointLightInnerRadius = 0f;
        _luz.pointLightOuterRadius = tamano * 2f;
        _luz.intensity = 0f;

        // Animar turns it back on only once the intensity passes 0.01.
        _raiz.gameObject.SetActive(false);   // arranca apagada
    }

    void Update()
    {
        // Fires only on the frame the sensor goes from inactive to active.
        if (_sensor.Activado && !_eraActivado)
        {
            _flare = 1f;            // chispa de encendido
        }
        _eraActivado = _sensor.Activado;
        // Drops from 1 to 0 in 0.7 s.
        if (_flare > 0f) _flare = Mathf.MoveTowards(_flare, 0f, Time.deltaTime / 0.7f);

        // Mientras el sensor se carga bajo la luz, con Lumi cerca y sin el
        // guardián encima (sin RequiereLumiCerca basta la luz), la llama sigue
        // la Exposicion01.
        float porCarga = (!_sensor.Activado && _sensor.IluminadoAhora &&
            (_anclaje == null || (_anclaje.LumiCerca && !_anclaje.GuardianEncima)))
            ? Mathf.Lerp(0.35f, 1f, _sensor.Exposicion01)
            : 0f;
        // The flash can light the flame even after the sensor is active, when the charge term is
        // 0.
        float a = Mathf.Max(porCarga, _flare);
        // Changes at 6 per second, so a full 0-to-1 change takes about 0.17 s.
        _intensidad = Mathf.MoveTowards(_intensidad, a, Time.deltaTime * 6f);

        Animar(_intensidad);
    }

    void Animar(float t)
    {
        // Below this the whole root is switched off, so nothing is drawn or animated.
        bool visible = t > 0.01f;
        // SetActive is called only when the state changes.
        if (_raiz.gameObject.activeSelf != visible) _raiz.gameObject.SetActive(visible);
        if (!visible) return;

        float tiempo = Time.time;
        for (int i = 0; i < _lenguas.Length; i++)
        {
            var sr = _lenguas[i];
            // Parpadeo irregular por lengua: del todo a medio gas.
            float fase = i * 1.7f;
            float parpadeo = 0.7f + 0.3f * Mathf.Sin(tiempo * (11f + i * 3f) + fase);
            // La altura respira; el ancho oscila levemente con el parpadeo.
            float alto = tamano * (0.7f + 0.7f * t) * parpadeo;
            float ancho = tamano * (0.45f + 0.25f * t) * (0.9f + 0.1f * Mathf.Sin(tiempo * 14f + fase));
            sr.transform.localScale = new Vector3(ancho, alto * 1.7f, 1f);

            // Temblor horizontal sutil + la base sube con la intensidad.
            float temblor = Mathf.Sin(tiempo * 8f + fase) * 0.03f * tamano;
            sr.transform.localPosition = _baseLocal[i] + new Vector3(temblor, alto * 0.85f, 0f);

            // Color: la base naranja, la punta amarilla; vivo con la intensidad.
            Color c = Color.Lerp(colorBase, colorPunta, Mathf.Clamp01(0.25f + 0.6f * t));
            c.a = Mathf.Clamp01(t) * parpadeo;
            sr.color = c;
        }

        if (_luz != null)
        {
            float pulso = 0.8f + 0.2f * Mathf.Sin(tiempo * 19f);
            _luz.color = Color.Lerp(colorBase, colorPunta, 0.3f);
            // At t = 1 the base intensity is 2.1, and the pulse scales it between 0.8 and 1.
            _luz.intensity = (0.5f + 1.6f * t) * pulso;
            _luz.pointLightOuterRadius = tamano * (1.5f + 1.1f * t);
        }
    }

    /// <summary>Sprite radial blanco con caída suave: lengüeta cálida difusa,
    /// sin borde duro.</summary>
    static Sprite CrearSpriteRadial()
    {
        const int N = 64;
        var tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        var pixels = new Color[N * N];
        // With N = 64, cx = 31.5, so dist reaches 1 at the edge midpoints and the corners stay
        // transparent.
        float cx = (N - 1) / 2f;
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                float dx = (x - cx) / cx;
                float dy = (y - cx) / cx;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                float a = Mathf.Clamp01(1f - dist);
                // Squaring the alpha makes the falloff softer than a linear ramp.
                pixels[y * N + x] = new Color(1f, 1f, 1f, a * a);
            }
        tex.SetPixels(pixels);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f), N);
    }
}
