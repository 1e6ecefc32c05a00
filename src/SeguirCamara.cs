using UnityEngine;

/// <summary>
/// Travelling por bordes: el nivel es más ancho que la pantalla. Dirigiendo la luz
/// a los bordes de la pantalla se hace scroll hacia ese lado. Holgura acotada:
/// Lumi nunca sale de plano — para avanzar hay que esperarla.
/// El foco suavizado se toma de HazDeLuz: la cámara nunca lee el input directo.
/// </summary>
public class SeguirCamara : MonoBehaviour
{
    [Tooltip("Anchura de la franja de borde que dispara el scroll (fracción de pantalla).")]
    [Range(0.05f, 0.45f)]
    public float margenBorde = 0.18f;
    [Tooltip("Velocidad máxima de travelling (unidades/s) con la luz pegada al borde.")]
    public float velocidadScroll = 8f;
    [Tooltip("Suavizado de la velocidad (mayor = responde más rápido).")]
    public float suavizado = 5f;
    [Tooltip("Mitad del ancho del nivel en unidades. 0 = medirlo del sprite de FondoNivel automáticamente.")]
    public float mitadNivel = 0f;
    [Tooltip("Holgura máxima entre cámara y Lumi (media pantalla ≈ 8.9): Lumi NUNCA sale de plano — para avanzar hay que esperarla.")]
    public float holguraLumi = 7.4f;
    [Tooltip("La palanca del viento también hace travelling: su cursor en la franja de borde mueve la cámara — recentrar la vista sin mover a Lumi (la luz queda quieta).")]
    public bool vientoMueveCamara = true;
    [Tooltip("Deflexión mínima de la palanca para que su cursor haga scroll: SOLTAR la palanca = cámara quieta aunque el cursor duerma en el borde.")]
    public float deflexionMinimaScroll = 0.1f;

    private float _velocidad;
    private Camera _cam;
    private Transform _lumi;

    private void Awake()
    {
        _cam = GetComponent<Camera>();
        // Arrancar centrada en la luz y respetando el límite (nunca un frame de paisaje).
        var luz = FindFirstObjectByType<HazDeLuz>();
        float x = transform.position.x;
        if (luz != null) x = luz.transform.position.x;
        else
        {
            var lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (lumi != null) x = lumi.transform.position.x;
        }
        float limite = LimiteEfectivo();
        x = Mathf.Clamp(x, -limite, limite);
        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }

    /// <summary>Límite de la cámara: medio ancho del nivel menos la mitad visible.</summary>
    private float LimiteEfectivo()
    {
        if (mitadNivel <= 0f)
        {
            var fondo = GameObject.Find("FondoNivel");
            if (fondo != null)
            {
                var sr = fondo.GetComponent<SpriteRenderer>();
                if (sr != null) mitadNivel = sr.bounds.extents.x;
            }
            // With no FondoNivel and mitadNivel at 0, the fixed half-width is used.
            if (mitadNivel <= 0f) mitadNivel = 75.85f; // respaldo si no hay FondoNivel
        }
        // Max(0) keeps the limit non-negative when the view is wider than the level, which pins
        // the camera at x=0.
        return Mathf.Max(0f, mitadNivel - _cam.orthographicSize * _cam.aspect - 0.1f);
    }

    private void Start()
    {
        if (_lumi == null)
        {
            var c = FindFirstObjectByType<ComportamientoLumi>();
            if (c != null) _lumi = c.transform;
        }
    }

    private void LateUpdate()
    {
        var luz = HazDeLuz.Instancia;
        // A paused game (timeScale 0) freezes the travelling and keeps the smoothed speed.
        if (luz == null || _cam == null || Time.timeScale == 0f) return;

        var ctrl = EntradaJoyCon.Instancia;
        float objetivo = 0f;
        // El foco de la luz en la franja de borde hace travelling (si la palanca
        // de apuntado está desviada lo suficiente).
        if (ctrl == null || ctrl.DeflexionApuntado.magnitude > deflexionMinimaScroll)
        {
            Vector3 vpFoco = _cam.WorldToViewportPoint(luz.PuntoFoco);
            objetivo = ObjetivoDeBorde(vpFoco.x);
        }
        // También la palanca del viento desplaza la cámara: recentrar la vista a un
        // lado de la pantalla sin mover a Lumi. Gana el empuje más fuerte.
        var viento = SistemaViento.Instancia;
        if (vientoMueveCamara && viento != null &&
            (ctrl == null || ctrl.DeflexionViento.magnitude > deflexionMinimaScroll))
        {
            Vector3 vpViento = _cam.WorldToViewportPoint(viento.PosicionViento);
            float objViento = ObjetivoDeBorde(vpViento.x);
            // Strengths are compared by magnitude, so opposite pushes never cancel; the stronger
            // one wins.
            if (Mathf.Abs(objViento) > Mathf.Abs(objetivo)) objetivo = objViento;
        }
        _velocidad = Mathf.Lerp(_velocidad, objetivo,
            1f - Mathf.Exp(-suavizado * Time.deltaTime));

        float limite = LimiteEfectivo();
        float x = transform.position.x;
        float nueva = Mathf.Clamp(x + _velocidad * Time.deltaTime, -limite, limite);
        // Holgura: la cámara avanza como mucho hasta holguraLumi por delante de Lumi,
        // así Lumi nunca sale de plano.
        if (_lumi != null)
        {
            // Moving right, the camera is capped at Lumi.x + holgura. The inner Max(…, x) keeps
            // the cap from pulling the camera backwards when it is already past.
            if (nueva > x)      nueva = Mathf.Min(nueva, Mathf.Max(_lumi.position.x + holguraLumi, x));
            else if (nueva < x) nueva = Mathf.Max(nueva, Mathf.Min(_lumi.position.x - holguraLumi, x));
        }
        // A second clamp is needed because the holgura step can move the target beyond the level
        // limit.
        nueva = Mathf.Clamp(nueva, -limite, limite);
        transform.position = new Vector3(nueva, transform.position.y, transform.position.z);
    }

    /// <summary>Velocidad de scroll según la franja de borde donde esté el foco.</summary>
    private float ObjetivoDeBorde(float vx)
    {
        if (vx > 1f - margenBorde)
            return velocidadScroll * Mathf.Clamp01((vx - (1f - margenBorde)) / margenBorde);
        if (vx < margenBorde)
            return -velocidadScroll * Mathf.Clamp01((margenBorde - vx) / margenBorde);
        return 0f;
    }
}
