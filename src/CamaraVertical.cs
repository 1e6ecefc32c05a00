using UnityEngine;

/// <summary>
/// Travelling vertical (docs/Niveles/Nivel4.md). Cuando el cursor del haz de luz (o, si se quiere, el del
/// viento) se acerca al borde superior o inferior del encuadre, la cámara se desplaza en esa dirección. El
/// desplazamiento queda acotado al alto del nivel y no se aleja de Lumi más de una holgura, para no perderla
/// de plano. La X de la cámara queda fija en el centro del nivel.
/// </summary>
public class CamaraVertical : MonoBehaviour
{
    [Tooltip("Mitad del ALTO del nivel en u. 0 = medirlo del sprite de FondoNivel.")]
    public float mitadAltoNivel = 0f;
    [Range(0.05f, 0.45f)]
    [Tooltip("Anchura de la franja de borde (arriba/abajo) que dispara el scroll (fracción de pantalla).")]
    public float margenBorde = 0.18f;
    [Tooltip("Velocidad máxima de travelling (u/s) con el cursor pegado al borde.")]
    public float velocidadScroll = 8f;
    [Tooltip("Suavizado de la velocidad (mayor = responde más rápido).")]
    public float suavizado = 5f;
    [Tooltip("Holgura máxima entre cámara y Lumi en Y (≈ media pantalla 4.7): Lumi NUNCA sale de plano.")]
    public float holguraLumi = 4f;
    [Tooltip("La palanca del viento también hace travelling (recentrar sin mover a Lumi).")]
    public bool vientoMueveCamara = true;
    [Tooltip("Deflexión mínima de la palanca para que su cursor haga scroll (soltar = cámara quieta).")]
    public float deflexionMinimaScroll = 0.1f;

    float _centroY;
    float _centroX;
    float _velocidad;
    Camera _cam;
    Transform _lumi;

    void Awake()
    {
        _cam = GetComponent<Camera>();
        MedirNivel();
        ComportamientoLumi lumi = FindFirstObjectByType<ComportamientoLumi>();
        // Arrancar ENCUADRADO sobre Lumi (dentro de los límites del nivel).
        float yInicial = lumi != null ? lumi.transform.position.y : transform.position.y;
        // X is fixed to the level centre, and the starting Y is clamped just like every later one.
        transform.position = new Vector3(_centroX, AcotarY(yInicial), transform.position.z);
    }

    // Centro vertical +/- mitad del ALTO del nivel (u). Si se conoce el sprite de fondo, se mide así.
    void MedirNivel()
    {
        GameObject go = GameObject.Find("FondoNivel");
        SpriteRenderer sr = go != null ? go.GetComponent<SpriteRenderer>() : null;
        if (sr != null)
        {
            // A half-height set in the inspector (greater than 0) takes priority over the
            // sprite's; the sprite still gives the centre.
            if (mitadAltoNivel <= 0f) mitadAltoNivel = sr.bounds.extents.y;
            _centroY = sr.bounds.center.y;
            _centroX = sr.bounds.center.x;   // cámara fija en la X del nivel
        }
        else if (mitadAltoNivel <= 0f)
        {
            mitadAltoNivel = 9.5f; // respaldo sin sprite de fondo
            _centroY = transform.position.y;
            _centroX = transform.position.x;
        }
        else
        {
            _centroY = transform.position.y; // mitad fija conocida + sin sprite: se toma el centro de la cámara
            _centroX = transform.position.x;
        }
    }

    // Acota la Y de la cámara para que el encuadre no salga del nivel.
    float AcotarY(float y)
    {
        float alturaCam = _cam.orthographicSize;
        // For example, centre 0, half-height 9.5 and orthographic size 5 give a range of -4.5 to
        // 4.5.
        float limiteBajo = _centroY - mitadAltoNivel + alturaCam;
        float limiteAlto = _centroY + mitadAltoNivel - alturaCam;
        if (limiteBajo > limiteAlto) return _centroY; // nivel más corto que el encuadre: sin scroll
        return Mathf.Clamp(y, limiteBajo, limiteAlto);
    }

    void Start()
    {
        if (_lumi == null)
        {
            ComportamientoLumi lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (lumi != null) _lumi = lumi.transform;
        }
    }

    void LateUpdate()
    {
        HazDeLuz hdl = HazDeLuz.Instancia;
        // While paused (timeScale 0) the camera does not move, and the velocity is held for when
        // play resumes.
        if (hdl == null || _cam == null || Time.timeScale == 0f) return;
        if (_lumi == null)
        {
            ComportamientoLumi lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (lumi != null) _lumi = lumi.transform;
        }

        EntradaJoyCon jc = EntradaJoyCon.Instancia;

        // Scroll por apuntado de la linterna: cursor del haz en el borde superior/inferior (v.viewport).
        float objetivo = 0f;
        // Without EntradaJoyCon, the beam cursor always drives the scroll. With it, a stick at
        // rest leaves the cursor ignored.
        if (jc == null || jc.DeflexionApuntado.magnitude > deflexionMinimaScroll)
        {
            float vy = _cam.WorldToViewportPoint(hdl.PuntoFoco).y;
            objetivo = ObjetivoDeBorde(vy);
        }

        // Scroll por la palanca del viento (si está disponible): recentra sin apuntar.
        SistemaViento viento = SistemaViento.Instancia;
        if (vientoMueveCamara && viento != null)
        {
            if (jc == null || jc.DeflexionViento.magnitude > deflexionMinimaScroll)
            {
                float vy = _cam.WorldToViewportPoint(viento.PosicionViento).y;
                float objV = ObjetivoDeBorde(vy);
                // The two targets are not added together: whichever has the larger magnitude wins,
                // so they cannot double the speed.
                if (Mathf.Abs(objV) > Mathf.Abs(objetivo)) objetivo = objV; // manda el más fuerte
            }
        }

        // Exponential smoothing gives the same response whatever the frame rate.
        _velocidad = Mathf.Lerp(_velocidad, objetivo, 1f - Mathf.Exp(-suavizado * Time.deltaTime));
        float y = transform.position.y;
        float nuevaY = AcotarY(y + _velocidad * Time.deltaTime);
        if (_lumi != null)
        {
            // holgura máxima: la cámara no se aleja de Lumi más de 'holguraLumi'
            if (nuevaY > y) nuevaY = Mathf.Min(nuevaY, Mathf.Max(_lumi.position.y + holguraLumi, y));
            else if (nuevaY < y) nuevaY = Mathf.Max(nuevaY, Mathf.Min(_lumi.position.y - holguraLumi, y));
        }
        // The level limits are applied last, so they override the slack limit.
        nuevaY = AcotarY(nuevaY); // los límites del nivel mandan sobre la holgura
        transform.position = new Vector3(_centroX, nuevaY,
            transform.position.z);
    }

    float ObjetivoDeBorde(float vy)
    {
        // Speed grows in proportion within the band. With a margin of 0.18 and a speed of 8, vy
        // 0.91 gives (0.91-0.82)/0.18 = 0.5, which is 4 u/s.
        if (vy > 1f - margenBorde)
            return velocidadScroll * Mathf.Clamp01((vy - (1f - margenBorde)) / margenBorde);
        if (vy < margenBorde)
            return -velocidadScroll * Mathf.Clamp01((margenBorde - vy) / margenBorde);
        return 0f;
    }
}
