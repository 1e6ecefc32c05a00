/*
 * Draws a stretched sprite between each pair of neighbouring crystals in a constellation's array.
 * Each segment grows from the first crystal toward the second while both are awake, and shrinks
 * back when either one sleeps. Update sizes the per-segment progress and renderer arrays to the
 * crystal count minus one and advances each progress value. ActualizarSegmento then places,
 * rotates and scales that segment's child sprite, creating it the first time it is needed.
 */
using UnityEngine;

/// <summary>
/// Traza las líneas de conexión estáticas entre cristales consecutivos de
/// una constelación. Cada línea solo se traza cuando los DOS cristales que
/// une están activos (o completados), así no delata la solución por
/// adelantado.
///
/// Uso: añadir este script al mismo GameObject que ConstelacionCristales
/// y ya se auto-genera.
/// </summary>
public class LineasDeGrafo : MonoBehaviour
{
    [Tooltip("Resolutor del puzzle. Si se deja vacío usa el del propio GO.")]
    public ConstelacionCristales constelacion;

    [Tooltip("Color de las líneas del grafo.")]
    public Color color = new Color(1f, 0.9f, 0.6f, 0.55f);

    [Tooltip("Grosor del trazo en unidades de mundo.")]
    public float grosor = 0.35f;

    [Tooltip("Sprite del trazo (Glow.png estirado = haz suave).")]
    public Sprite spriteLinea;

    [Tooltip("Velocidad a la que se traza la línea (unidades por segundo).")]
    public float velocidadTrazo = 9f;

    [Tooltip("Sorting order: sobre los dibujos del fondo, bajo los cristales (0).")]
    public int ordenRender = -5;

    // Progreso de trazado por segmento (0 = no existe, 1 = completa)
    private float[] _progreso;
    private SpriteRenderer[] _lineas;

    private void Awake()
    {
        if (constelacion == null) constelacion = GetComponent<ConstelacionCristales>();
    }

    private void Update()
    {
        if (constelacion == null || constelacion.cristales == null || constelacion.cristales.Length < 2) return;

        // N+1 crystals give N segments; with fewer than two crystals, the check above returns
        // early.
        int n = constelacion.cristales.Length - 1;
        if (_progreso == null || _progreso.Length != n)
        {
            _progreso = new float[n];
            _lineas = new SpriteRenderer[n];
        }

        for (int i = 0; i < n; i++)
        {
            var a = constelacion.cristales[i];
            var b = constelacion.cristales[i + 1];
            if (a == null || b == null) continue;

            bool ambosActivos = a.Estado != EstadoCristal.Dormido && b.Estado != EstadoCristal.Dormido;
            float d = Vector2.Distance(a.transform.position, b.transform.position);
            // The step is divided by the length, so every line grows at velocidadTrazo world units
            // per second: at 9 u/s over d = 3, progress rises 3 per second and the line is traced
            // in about 0.33 s. At near-zero distance the line completes in one step.
            float avance = d > 0.01f ? (velocidadTrazo / d) * Time.deltaTime : 1f;
            _progreso[i] = Mathf.MoveTowards(_progreso[i], ambosActivos ? 1f : 0f, avance);

            ActualizarSegmento(i, a.transform.position, b.transform.position);
        }
    }

    private void ActualizarSegmento(int i, Vector3 pA, Vector3 pB)
    {
        float t = _progreso[i];
        // Below this the segment is only hidden, and its GameObject stays for reuse.
        if (t <= 0.001f)
        {
            if (_lineas[i] != null) _lineas[i].enabled = false;
            return;
        }

        if (_lineas[i] == null)
        {
            var go = new GameObject("Linea_" + (i + 1));
            go.transform.SetParent(transform, false);
            _lineas[i] = go.AddComponent<SpriteRenderer>();
        }

        var sr = _lineas[i];
        sr.enabled = true;
        sr.sprite = spriteLinea;
        sr.sortingOrder = ordenRender;
        sr.color = color;

        // fin is the tip of the partial line; the sprite is centred between pA and fin and its x
        // axis turned along delta.
        Vector3 fin = Vector3.Lerp(pA, pB, t);
        Vector3 delta = fin - pA;

        Transform tr = sr.transform;
        tr.position = (pA + fin) * 0.5f;
        tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);

        float sx = spriteLinea != null ? spriteLinea.bounds.size.x : 2f;
        float sy = spriteLinea != null ? spriteLinea.bounds.size.y : 2f;
        // The width spans exactly delta (with a 2-unit fallback when there is no sprite); the
        // drawn height works out to twice grosor. Max avoids a zero scale.
        tr.localScale = new Vector3(Mathf.Max(0.01f, delta.magnitude / sx), grosor / sy * 2f, 1f);
    }
}
