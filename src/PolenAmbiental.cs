/*
 * Creates a fixed pool of tiny sprite motes under this object that drift and twinkle inside a
 * rectangle. Awake builds the pool and gives each mote a random position, scale, drift velocity,
 * flicker phase and flicker rate in parallel arrays indexed by mote. Update moves every mote by
 * the shared breeze plus its own drift. It wraps the mote to the opposite edge of the area and
 * sets its alpha from a sine pulse.
 */
using UnityEngine;

/// <summary>
/// Motas de polen: un pool de SpriteRenderer (Glow radial compartido, escala
/// diminuta) derivando al alimón con una brisa común y parpadeando a su ritmo.
/// Sin sprite asignado, el componente se desactiva.
/// </summary>
public class PolenAmbiental : MonoBehaviour
{
    [Tooltip("Número de motas del pool.")]
    public int cantidad = 40;
    [Tooltip("Sprite de la mota (el Glow radial compartido, a escala diminuta).")]
    public Sprite spriteMota;
    [Tooltip("Color del polen.")]
    public Color color = new Color(1f, 0.93f, 0.7f);
    [Tooltip("Alfa de una mota en su parpadeo más alto (sutil: es ambiente).")]
    public float alfaMaximo = 0.5f;
    [Tooltip("Tamaño del área (ancho, alto) centrada en este GO. El polen hace wrap en sus bordes.")]
    public Vector2 area = new Vector2(18f, 11f);
    [Tooltip("Brisa común que arrastra todo el polen (u/s). El sendero respira hacia la flor.")]
    public Vector2 brisa = new Vector2(0.22f, 0.05f);
    [Tooltip("Deriva aleatoria por mota, además de la brisa (u/s).")]
    public float derivaAleatoria = 0.08f;
    [Tooltip("Escala de la mota (Glow 2u nativo): mín y máx.")]
    public float escalaMin = 0.05f;
    public float escalaMax = 0.14f;
    [Tooltip("Orden de capa: sobre el fondo, debajo de personajes/cristales.")]
    public int ordenCapa = 2;

    private SpriteRenderer[] _motas;
    private Vector2[] _velocidad;
    private float[] _fase;
    private float[] _ritmoParpadeo;

    private void Awake()
    {
        // Disabling here leaves every array null, and Update also returns early on a null pool.
        if (spriteMota == null) { enabled = false; return; }
        _motas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _fase = new float[cantidad];
        _ritmoParpadeo = new float[cantidad];
        float hx = area.x * 0.5f;
        float hy = area.y * 0.5f;
        for (int i = 0; i < cantidad; i++)
        {
            var go = new GameObject("Polen_" + i.ToString("00"));
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(
                Random.Range(-hx, hx), Random.Range(-hy, hy), 0f);
            go.transform.localScale = Vector3.one * Random.Range(escalaMin, escalaMax);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.sortingOrder = ordenCapa;
            _motas[i] = sr;
            // Each mote gets a drift of random direction whose speed is at most derivaAleatoria,
            // added to the breeze.
            _velocidad[i] = Random.insideUnitCircle * derivaAleatoria;
            _fase[i] = Random.Range(0f, Mathf.PI * 2f);
            // Rates between 0.6 and 1.4 keep the motes from twinkling in unison.
            _ritmoParpadeo[i] = Random.Range(0.6f, 1.4f);
        }
    }

    private void Update()
    {
        if (_motas == null) return;
        float dt = Time.deltaTime;
        float hx = area.x * 0.5f;
        float hy = area.y * 0.5f;
        for (int i = 0; i < cantidad; i++)
        {
            Transform t = _motas[i].transform;
            Vector3 p = t.localPosition +
                        (Vector3)((brisa + _velocidad[i]) * dt);
            // Wrapping subtracts or adds one full width. For example, with an area width of 18 (hx
            // = 9), x = 9.02 becomes −8.98. One wrap per frame is enough while the per-frame step
            // is smaller than the area.
            if (p.x > hx)       p.x -= area.x;
            else if (p.x < -hx) p.x += area.x;
            if (p.y > hy)       p.y -= area.y;
            else if (p.y < -hy) p.y += area.y;
            t.localPosition = p;

            // The pulse swings from −0.1 to 1.0. The negative part is clamped to zero below, so
            // each mote briefly vanishes. At the default alfaMaximo of 0.5, the peak alpha is 0.5.
            float pulso = 0.45f + 0.55f * Mathf.Sin(
                Time.time * _ritmoParpadeo[i] + _fase[i]);
            Color c = color;
            c.a = Mathf.Max(0f, alfaMaximo * pulso);
            _motas[i].color = c;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.93f, 0.7f, 0.5f);
        // The gizmo shows the wrap rectangle in world units around this object's position.
        Gizmos.DrawWireCube(transform.position, new Vector3(area.x, area.y, 0f));
    }
}
