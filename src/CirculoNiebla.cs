using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Un círculo de niebla del Nivel 3. Es autocontenido y cuelga de un
/// CampoNiebla, del que toma color, densidad inicial, umbral y regeneración.
/// El viento (puff o sustain) baja su densidad. Mientras la densidad está en
/// el umbral o por encima, el círculo bloquea el paso (ver <see cref="Bloquea"/>).
///
/// La densidad es lo único que cuenta para el gameplay (viento, umbral,
/// retardo y regeneración). El fogaje es puramente una CAPA VISUAL: varios
/// fotogramas rotan en el sitio (los claros derivan, los lóbulos "respiran")
/// y todo el vellón oscila con un balanceo lento y desfasado. Se apoya en el
/// SpriteRenderer hijo del prefab; si el prefab no trae sprite, se usa un
/// disco mesheado con MaterialGrayBox. El alfa escala con la densidad, sin
/// influir en la decisión de bloqueo.
/// </summary>
public class CirculoNiebla : MonoBehaviour
{
    /// <summary>
    /// Registry of enabled circles, kept in step by OnEnable/OnDisable; a disabled circle drops out
    /// until it is enabled again.
    /// </summary>
    public static readonly List<CirculoNiebla> Instancias = new List<CirculoNiebla>();

    [Tooltip("Radio del círculo de niebla, en unidades de mundo.")]
    public float radio = 1.6f;

    [Tooltip("Fotogramas del vellón (claros que derivan + lóbulos que respiran).")]
    public Sprite[] fotogramas;
    [Tooltip("Fotogramas por segundo del vellón.")]
    public float fotogramasPorSegundo = 10f;
    [Tooltip("Amplitud del balanceo en el sitio, en unidades de mundo.")]
    public float amplitudOscilacion = 0.07f;
    [Tooltip("Ciclos por segundo del balanceo.")]
    public float frecuenciaOscilacion = 0.45f;
    [Tooltip("Suavizado del desvanecimiento al disiparse (mayor = más rápido). El gameplay no cambia: solo la transición visual.")]
    public float suavizadoDisipacion = 6f;

    private const int SEGMENTOS = 28;
    private CampoNiebla _campo;
    private Material _material;
    private SpriteRenderer _sprite;
    private float _fase;
    private float _alfaVisual;
    private Vector3 _posBaseVisual;

    /// <summary>Densidad visible de este círculo, de 0 (disipado) a 1 (lleno). Público para el HUD.</summary>
    public float Densidad { get; private set; } = 1f;

    private Color _color = new Color(0.75f, 0.85f, 1f, 0.6f);
    /// <summary>
    /// Starts far in the past so the regeneration delay counts as already elapsed at startup.
    /// </summary>
    private float _ultimoViento = -99f;

    private void OnEnable() => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    private void Start()
    {
        // Without a parent field the defaults apply: full density, no colour change, threshold
        // 0.45, regeneration 0.15/s after 1.5 s.
        _campo = GetComponentInParent<CampoNiebla>();
        if (_campo != null)
        {
            _color = _campo.colorNiebla;
            Densidad = _campo.densidadInicial;
        }

        _sprite = GetComponentInChildren<SpriteRenderer>();
        if (_sprite != null)
        {
            // Fase estable derivada de la posición: cada círculo gira y oscila a
            // su aire, sin necesidad de cablear un valor por prefab.
            Vector3 pos = transform.position;
            // Example: position (1, 2) gives |7.31 + 6.34| % 1 = 0.65. The phase is always in [0,
            // 1).
            _fase = Mathf.Abs((pos.x * 7.31f) + (pos.y * 3.17f)) % 1f;
            // The sway offsets from this captured local position, so prefab placement of the child
            // sprite is kept.
            _posBaseVisual = _sprite.transform.localPosition;
            _alfaVisual = _color.a * Densidad;
            // Order 30 is the fog layer; bursts use 31 and loose leaves 32 to draw above it.
            _sprite.sortingOrder = 30;
            return;
        }

        MeshFilter filtro = GetComponent<MeshFilter>();
        MeshRenderer render = GetComponent<MeshRenderer>();
        // With neither a sprite nor a mesh pair the circle is invisible but still blocks and takes
        // wind.
        if (filtro == null || render == null)
        {
            return;
        }

        filtro.sharedMesh = ConstruirDisco();
        _material = UtilGrayBox.CrearMaterial(_color);
        render.sharedMaterial = _material;
        render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        render.receiveShadows = false;
        render.sortingOrder = 30;
    }

    private void Update()
    {
        // Field values are read every frame, so tuning the field at runtime takes effect at once.
        float densidadInicial = _campo != null ? _campo.densidadInicial : 1f;
        float velocidad = _campo != null ? _campo.velocidadRegeneracion : 0.15f;
        float retardo = _campo != null ? _campo.retardoRegeneracion : 1.5f;

        // Regeneración con retardo: solo empieza cuando el viento lleva un rato
        // sin tocar el círculo, y avanza despacio hasta la densidad inicial.
        if ((_campo == null || _campo.regenera)
            && Densidad < densidadInicial
            && Time.time - _ultimoViento > retardo)
        {
            // Clamped so regeneration never overshoots the field's initial density.
            Densidad = Mathf.Min(densidadInicial, Densidad + (velocidad * Time.deltaTime));
        }

        if (_sprite != null)
        {
            float objetivo = _color.a * Densidad;
            // Only the fall is smoothed; rising density shows at once. Example: rate 6 at 60 fps
            // closes about 10% of the gap per frame.
            if (objetivo < _alfaVisual)
            {
                // Al disiparse, desvanecer suavizado (sin pop). El bloqueo va
                // por el umbral, no por esta curva visual.
                _alfaVisual = Mathf.Lerp(_alfaVisual, objetivo,
                    1f - Mathf.Exp(-suavizadoDisipacion * Time.deltaTime));
            }
            else
            {
                _alfaVisual = objetivo;
            }

            Color colorSprite = _color;
            colorSprite.a = _alfaVisual;
            _sprite.color = colorSprite;

            // Fogaje: fotograma del ciclo para los claros que derivan y los
            // lóbulos que respiran.
            float t = Time.time + (_fase * 10f);
            if (fotogramas != null && fotogramas.Length > 0)
            {
                // t is never negative (time plus phase times 10), so the modulo index stays in
                // range.
                _sprite.sprite = fotogramas[(int)(t * fotogramasPorSegundo) % fotogramas.Length];
            }

            // Balanceo lento y desfasado en el sitio.
            float pulsacion = frecuenciaOscilacion * 2f * Mathf.PI;
            // X runs at 0.8 of the frequency and 0.6 of the amplitude, so the path is a slow loop
            // rather than a line.
            _sprite.transform.localPosition = _posBaseVisual + new Vector3(
                Mathf.Sin(t * pulsacion * 0.8f) * amplitudOscilacion * 0.6f,
                Mathf.Sin((t * pulsacion) + (_fase * 6.28f)) * amplitudOscilacion,
                0f);
        }
        else if (_material != null)
        {
            Color color = _color;
            color.a = _color.a * Densidad;
            UtilGrayBox.CambiarColor(_material, color);
        }
    }

    /// <summary>Un puff baja la densidad en <paramref name="fuerza"/> y reinicia
    /// el retardo de regeneración.</summary>
    public void RecibirPuff(float fuerza)
    {
        // Density never goes below 0; further wind at zero only restarts the regeneration delay.
        Densidad = Mathf.Max(0f, Densidad - fuerza);
        _ultimoViento = Time.time;
    }

    /// <summary>
    /// Same as a puff, with the caller passing the drain amount for its own time step.
    /// </summary>
    public void RecibirSustain(float drenaje)
    {
        Densidad = Mathf.Max(0f, Densidad - drenaje);
        _ultimoViento = Time.time;
    }

    /// <summary>Si un punto cae dentro del radio de este círculo.</summary>
    public bool Contiene(Vector2 punto)
    {
        // Uses the world position only, ignoring transform scale, so radio is in world units.
        return Vector2.Distance(punto, transform.position) <= radio;
    }

    /// <summary>Si el punto queda bloqueado por este círculo: densidad en el
    /// umbral o por encima y el punto dentro del radio. Solo lectura.</summary>
    public bool Bloquea(Vector2 punto)
    {
        // The threshold is inclusive: density exactly at it still blocks.
        float umbral = _campo != null ? _campo.umbralBloqueo : 0.45f;
        return Densidad >= umbral && Contiene(punto);
    }

    private Mesh ConstruirDisco()
    {
        const int puntosAnillo = SEGMENTOS;
        // One centre vertex plus an inner and an outer ring of SEGMENTOS points each; with 28 that
        // is 57 vertices.
        Vector3[] vertices = new Vector3[1 + (2 * puntosAnillo)];
        Color[] colores = new Color[vertices.Length];
        // Per segment: one centre triangle plus two for the quad between rings, 9 indices each; 28
        // gives 252.
        int[] triangulos = new int[puntosAnillo * 3 * 3];

        // Vértice central: opaco. Anillo interior nítido y anillo exterior
        // totalmente transparente: el alfa cae hacia el borde.
        vertices[0] = Vector3.zero;
        colores[0] = Color.white;
        Color interior = new Color(1f, 1f, 1f, 0.85f);
        Color exterior = new Color(1f, 1f, 1f, 0f);

        for (int i = 0; i < puntosAnillo; i++)
        {
            float angulo = (i / (float)puntosAnillo) * Mathf.PI * 2f;
            Vector3 dir = new Vector3(Mathf.Cos(angulo), Mathf.Sin(angulo), 0f);

            // The inner ring sits at 65% of the radius, so the fade band covers the outer 35%.
            vertices[1 + i] = dir * (radio * 0.65f);
            colores[1 + i] = interior;
            vertices[1 + puntosAnillo + i] = dir * radio;
            colores[1 + puntosAnillo + i] = exterior;
        }

        int t = 0;
        for (int i = 0; i < puntosAnillo; i++)
        {
            int interiorA = 1 + i;
            // The modulo closes the ring by joining the last segment back to the first.
            int interiorB = 1 + ((i + 1) % puntosAnillo);
            int exteriorA = 1 + puntosAnillo + i;
            int exteriorB = 1 + puntosAnillo + ((i + 1) % puntosAnillo);

            triangulos[t++] = 0;
            triangulos[t++] = interiorA;
            triangulos[t++] = interiorB;

            triangulos[t++] = interiorA;
            triangulos[t++] = exteriorA;
            triangulos[t++] = exteriorB;
            triangulos[t++] = interiorA;
            triangulos[t++] = exteriorB;
            triangulos[t++] = interiorB;
        }

        Mesh mesh = new Mesh
        {
            name = "CirculoNiebla",
            vertices = vertices,
            colors = colores,
            triangles = triangulos
        };
        mesh.RecalculateBounds();
        return mesh;
    }

    private void OnDrawGizmos()
    {
        // Radio en escena: ayuda a calibrarlo.
        Gizmos.color = new Color(0.6f, 0.8f, 1f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, radio);
    }
}
