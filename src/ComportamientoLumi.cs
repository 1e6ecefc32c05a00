/*
 * Each frame either runs a bramble scare, steers toward the HazDeLuz focus, or drifts at rest,
 * then updates trapped feedback. A scare suspends everything else and pulls Lumi back toward the
 * last safe point. With the light on, seek plus arrival moves her toward the focus or a waypoint
 * of a RejillaNavegacion route, rebuilt periodically over the visible camera rectangle. With the
 * light off, Perlin noise moves her around an anchor. Chasing and retreating keep that anchor
 * updated, so rest drift starts wherever she stopped.
 */
using UnityEngine;

/// <summary>
/// Cerebro de Lumi: una criatura que VUELA y persigue la linterna.
/// Tres estados: persecución de la luz (Seek + Arrival, con ruta A* que rodea obstáculos),
/// reposo cuando se apaga la luz (drift Perlin cerca del ancla) y, por encima de cualquiera
/// de ellos, el susto por tocar una zarza: un parpadeo rojo y un retroceso al último punto
/// seguro (no muere). Persigue el foco de <c>HazDeLuz</c>.
/// </summary>
public class ComportamientoLumi : MonoBehaviour
{
    [Header("Seek y Arrival")]
    [Tooltip("Velocidad máxima. Más lenta en niveles tempranos para enseñar paciencia.")]
    public float velocidadMaxima = 3.5f;
    /// <summary>
    /// Rate of velocity change in u/s² via MoveTowards: at 8 and 60 fps each frame changes velocity
    /// by about 0.13, so reaching 3.5 from rest takes about 0.44 s.
    /// </summary>
    public float aceleracion = 8f;
    /// <summary>
    /// Speed scales with distance to the focus, not to the current waypoint: at 0.65 from the focus
    /// she moves at 3.5 × 0.5 = 1.75, but rounds distant obstacles at full speed.
    /// </summary>
    [Tooltip("Radio alrededor del foco donde Lumi empieza a decelerar.")]
    public float radioLlegada = 1.3f;

    [Header("Wander (reposo)")]
    public float amplitudReposo = 0.2f;
    /// <summary>
    /// Scales Time.time when sampling Perlin noise; amplitudReposo is roughly the largest offset
    /// from the anchor on each axis.
    /// </summary>
    public float frecuenciaReposo = 0.7f;

    [Header("Pulso de brillo")]
    public float escalaPulso = 0.12f;

    /// <summary>
    /// Angular frequency in rad/s, used both for the trapped scale pulse and for the brightness
    /// flicker.
    /// </summary>
    [Tooltip("Ritmo del parpadeo cuando está atrapada en niebla densa (pide ayuda sin texto).")]
    public float ritmoAtrapada = 10f;

    [Header("Susto (zarzas)")]
    [Tooltip("Duración del susto al tocar una zarza, en segundos.")]
    public float duracionSusto = 0.7f;
    [Tooltip("Velocidad del retroceso al último punto seguro.")]
    public float velocidadRetroceso = 7f;
    /// <summary>
    /// A position counts as safe only when no bramble lies within this distance, so the retreat
    /// always travels visibly away from the contact point.
    /// </summary>
    [Tooltip("Distancia mínima a cualquier zarza para memorizar un punto como seguro (hace visible el retroceso).")]
    public float margenPuntoSeguro = 0.9f;

    [Header("Navegación (pathfinding A*)")]
    [Tooltip("Lumi calcula una ruta rodeando los obstáculos hacia la luz. Desmarcado = seek directo (sin evasión).")]
    public bool esquivarObstaculos = true;
    [Tooltip("Tamaño de celda de la rejilla de navegación (u). Más fino = rutas más precisas y más coste.")]
    public float tamanoCelda = 0.3f;
    [Tooltip("Segundos entre recálculos de la ruta (capta niebla despejada, obstáculos móviles, etc.).")]
    public float intervaloRecalculo = 0.15f;
    [Tooltip("Margen de seguridad alrededor de una zarza al planear la ruta (para no rozarla y no asustarse).")]
    public float margenEvasionZarza = 0.35f;
    [Tooltip("Margen de seguridad alrededor de un obstáculo al PLANIFICAR la ruta (rejilla + línea de visión): deja holgura para que Lumi rodee las esquinas de 90° con espacio de sobra.")]
    public float margenEvasionObstaculo = 0.45f;
    [Tooltip("Margen del CHEQUEO DE MOVIMIENTO por frame (red de seguridad: solo impide ENTRAR en el obstáculo real). Debe ser MUCHO menor que el de planificación; si fuera igual, la red congelaría a Lumi en la zona de holgura al rozar una esquina (la rejilla la veía libre y el chequeo continuo no → se quedaba trabada).")]
    public float margenSeguridadMovimiento = 0.1f;
    [Tooltip("Margen interior de la pantalla: Lumi NUNCA sale del encuadre de la cámara. El borde acota la rejilla.")]
    public float margenPantalla = 0.3f;

    /// <summary>
    /// Multiplied by the brightness factor each frame, and also the base color of the exclamation
    /// sprite.
    /// </summary>
    private static readonly Color ColorBase = new Color(1f, 0.96f, 0.75f);
    private static readonly Color ColorSusto = new Color(1f, 0.45f, 0.4f);

    /// <summary>
    /// Zeroed on a rejected move, during rest and at the start of a scare, so movement always
    /// re-accelerates from standstill.
    /// </summary>
    private Vector2 _velocidad;
    private Vector2 _anclaReposo;
    private Vector3 _escalaBase;
    /// <summary>
    /// Random per instance and used as the second Perlin coordinate, so separate instances drift
    /// differently.
    /// </summary>
    private float _semilla;
    private Material _material;

    private Vector2 _ultimoPuntoSeguro;
    /// <summary>
    /// Greater than zero while a scare is running; Update hands control to ActualizarSusto until it
    /// runs out.
    /// </summary>
    private float _sustoRestante;

    private RejillaNavegacion _rejilla;
    private System.Collections.Generic.List<Vector2> _ruta;
    /// <summary>
    /// Time.time at which the route may next be rebuilt.
    /// </summary>
    private float _proximoRecalculo;

    /// <summary>True mientras Lumi está atrapada (niebla densa u obstáculo en su posición).</summary>
    public bool Atrapada { get; private set; }

    [Tooltip("Segundos entre gritos de socorro mientras Lumi sigue atrapada en la niebla.")]
    public float intervaloSocorro = 2.5f;

    private Transform _aviso;             // «‼» sobre la cabeza mientras pide ayuda
    private SpriteRenderer _avisoSr;
    /// <summary>
    /// Fades at 4 per second, so the sprite takes 0.25 s to fully appear or vanish.
    /// </summary>
    private float _avisoAlfa;
    /// <summary>
    /// Reset to 0 when free, so a new trapping calls for help immediately.
    /// </summary>
    private float _proximoSocorro;

    /// <summary>
    /// The start position is both the rest anchor and the first safe point.
    /// </summary>
    private void Awake()
    {
        _anclaReposo = transform.position;
        _ultimoPuntoSeguro = transform.position;
        _escalaBase = transform.localScale;
        _semilla = Random.Range(0f, 100f);

        var rend = GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            _material = UtilGrayBox.CrearMaterial(ColorBase);
            rend.sharedMaterial = _material;
        }

        // «‼» que aparece sobre la cabeza cuando Lumi está atrapada y pide ayuda.
        // Si no carga, Lumi sigue avisando parpadeando.
        Sprite aviso = Resources.Load<Sprite>("Exclamacion");
        if (aviso != null)
        {
            // Created without a parent so it does not inherit Lumi's pulsing scale; that is why
            // OnDestroy removes it explicitly.
            var go = new GameObject("AvisoAtrapada");
            _avisoSr = go.AddComponent<SpriteRenderer>();
            _avisoSr.sprite = aviso;
            _avisoSr.sortingOrder = 25;
            var c = ColorBase; c.a = 0f;      // aparece con el pulso de atrapada
            _avisoSr.color = c;
            _aviso = go.transform;
            _aviso.localScale = Vector3.one * 0.5f;
            go.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (_aviso != null) Destroy(_aviso.gameObject);
    }

    private void Update()
    {
        // During a scare, navigation, bramble checks, trapped feedback and Atrapada are all
        // skipped.
        if (_sustoRestante > 0f)
        {
            ActualizarSusto();
            return;
        }

        HazDeLuz haz = HazDeLuz.Instancia;
        bool encendido = haz != null && haz.Encendido;

        if (encendido)
        {
            Vector2 pos = transform.position;
            Vector2 foco = haz.PuntoFoco;
            float distanciaFoco = Vector2.Distance(pos, foco);

            // A null route also forces a rebuild, which happens on the first chase frame after
            // rest clears it.
            if (esquivarObstaculos && (Time.time >= _proximoRecalculo || _ruta == null))
            {
                RecalcularRuta(pos, foco);
                _proximoRecalculo = Time.time + intervaloRecalculo;
            }

            Vector2 objetivo = foco;
            // Without avoidance the target stays the focus and is always considered present.
            bool hayObjetivo = !esquivarObstaculos || ObjetivoSeek(pos, foco, out objetivo);
            if (hayObjetivo)
            {
                Vector2 haciaObjetivo = objetivo - pos;
                float distanciaObjetivo = haciaObjetivo.magnitude;
                // Arrival: decelera dentro del radio de llegada del foco.
                float rapidez = distanciaFoco < radioLlegada ? velocidadMaxima * (distanciaFoco / radioLlegada) : velocidadMaxima;
                // Guards the division when she already sits on the target.
                Vector2 deseada = distanciaObjetivo > 0.001f ? haciaObjetivo / distanciaObjetivo * rapidez : Vector2.zero;
                _velocidad = Vector2.MoveTowards(_velocidad, deseada, aceleracion * Time.deltaTime);
                Vector2 siguiente = pos + _velocidad * Time.deltaTime;
                // The move is rejected whole rather than slid along the obstacle; zeroing the
                // velocity lets it build again next frame toward the newer waypoint. Already inside
                // the safety margin (a drift took her there), only real contact refuses the move,
                // so she can leave instead of freezing.
                float margen = EsBloqueoMovimiento(pos, margenSeguridadMovimiento) ? 0f : margenSeguridadMovimiento;
                // Without avoidance the step is taken unconditionally, ignoring obstacles and
                // screen edges.
                if (!esquivarObstaculos || (!EsBloqueoMovimiento(siguiente, margen) && EnPantalla(siguiente)))
                    transform.position = siguiente;
                else
                    _velocidad = Vector2.zero;
            }
            else
            {
                _velocidad = Vector2.zero;
            }
            _anclaReposo = transform.position;
        }
        else
        {
            // Reposo: deriva Perlin alrededor del ancla.
            _velocidad = Vector2.zero;
            // Clearing the route makes the next chase rebuild it at once instead of waiting for
            // the timer.
            _ruta = null;
            float derivaX = (Mathf.PerlinNoise(Time.time * frecuenciaReposo, _semilla) - 0.5f) * 2f;
            float derivaY = (Mathf.PerlinNoise(_semilla, Time.time * frecuenciaReposo) - 0.5f) * 2f;
            Vector2 puntoReposo = _anclaReposo + new Vector2(derivaX, derivaY) * amplitudReposo;
            // A blocked drift point is skipped for that frame; Lumi stays put.
            if (!PuntoBloqueado(puntoReposo)) transform.position = puntoReposo;
        }

        // Zero margin means actual contact; the early return leaves pulse, Atrapada and the help
        // call at their previous values.
        if (ZonaSusto.PuntoEnZarza(transform.position, 0f))
        {
            IniciarSusto();
            return;
        }
        if (!ZonaSusto.PuntoEnZarza(transform.position, margenPuntoSeguro))
            _ultimoPuntoSeguro = transform.position;

        bool atrapada = PuntoBloqueado(transform.position);

        // Pulso de brillo: más rápido y amplio cuando está atrapada.
        float ritmo = atrapada ? ritmoAtrapada : (encendido ? 3.5f : 1.6f);
        // Trapped amplitude is 0.12 × 1.8 = 0.216, so scale swings between 0.784 and 1.216 of the
        // base.
        float amplitud = atrapada ? escalaPulso * 1.8f : escalaPulso;
        float pulso = 1f + Mathf.Sin(Time.time * ritmo) * amplitud;
        transform.localScale = _escalaBase * pulso;

        if (_material != null)
        {
            // Brightness oscillates between 0.55 and 1.0 while trapped and is steady at 1
            // otherwise.
            float brillo = atrapada ? 0.55f + 0.45f * (0.5f + 0.5f * Mathf.Sin(Time.time * ritmoAtrapada)) : 1f;
            UtilGrayBox.CambiarColor(_material, ColorBase * brillo);
        }

        Atrapada = atrapada;
        if (atrapada)
        {
            if (Time.time >= _proximoSocorro)
            {
                // Repeats every intervaloSocorro seconds for as long as she stays trapped.
                GestorAudio.Socorro();
                _proximoSocorro = Time.time + intervaloSocorro;
            }
        }
        else
        {
            _proximoSocorro = 0f;
        }

        if (_aviso != null)
        {
            _avisoAlfa = Mathf.MoveTowards(_avisoAlfa, atrapada ? 1f : 0f, Time.deltaTime * 4f);
            bool visible = _avisoAlfa > 0.001f;
            // Deactivated only once fully faded, so fading out remains visible.
            if (_aviso.gameObject.activeSelf != visible) _aviso.gameObject.SetActive(visible);
            if (visible)
            {
                float bote = Mathf.Sin(Time.time * 3f) * 0.06f;
                _aviso.position = transform.position + Vector3.up * (0.85f + bote);
                float latido = 1f + 0.12f * Mathf.Sin(Time.time * 6f);
                // At full alpha the base size is 0.5 × latido; at alpha near 0 it shrinks to 0.35
                // × latido.
                _aviso.localScale = Vector3.one * (0.5f * latido) * (0.7f + 0.3f * _avisoAlfa);
                var c = ColorBase; c.a = _avisoAlfa;
                _avisoSr.color = c;
            }
        }
    }

    /// <summary>
    /// Without an orthographic main camera the route is null; if no grid was ever built,
    /// ObjetivoSeek then fails and Lumi stops.
    /// </summary>
    private void RecalcularRuta(Vector2 pos, Vector2 destino)
    {
        Camera cam = Camera.main;
        if (cam == null || !cam.orthographic)
        {
            _ruta = null;
            return;
        }
        if (_rejilla == null) _rejilla = new RejillaNavegacion();
        // Same rectangle as EnPantalla, so grid cells and route points stay inside the allowed
        // screen area.
        float semialto = cam.orthographicSize - margenPantalla;
        float semiancho = cam.orthographicSize * cam.aspect - margenPantalla;
        // Rebuilt on every recalculation using the larger planning margins, so cleared fog or
        // moved obstacles are picked up.
        _rejilla.Construir(cam.transform.position, semiancho, semialto, tamanoCelda, EsBloqueoNav);
        _ruta = _rejilla.Ruta(pos, destino);
    }

    // Punto hacia el que hacer seek: el destino si hay línea libre; si no, el punto más
    // avanzado de la ruta que se vea directamente. False si no hay ruta.
    private bool ObjetivoSeek(Vector2 pos, Vector2 destino, out Vector2 objetivo)
    {
        // Line of sight is tested against the grid from the last rebuild, which includes planning
        // margins.
        if (_rejilla != null && _rejilla.LineaLibre(pos, destino))
        {
            objetivo = destino;
            return true;
        }
        if (_ruta != null && _ruta.Count > 0 && _rejilla != null)
        {
            // Fallback when no waypoint is visible: the first point, the centre of the start cell.
            objetivo = _ruta[0];
            // Scanning from the end picks the furthest visible waypoint, skipping intermediate
            // ones for a straighter path.
            for (int i = _ruta.Count - 1; i >= 0; i--)
            {
                if (_rejilla.LineaLibre(pos, _ruta[i]))
                {
                    objetivo = _ruta[i];
                    break;
                }
            }
            return true;
        }
        objetivo = pos;
        return false;
    }

    /// <summary>
    /// Planning predicate with wide margins around obstacles and brambles; fog and destructibles
    /// are tested without margin.
    /// </summary>
    private bool EsBloqueoNav(Vector2 p)
    {
        return Obstaculo.PuntoBloqueado(p, margenEvasionObstaculo) || ZonaSusto.PuntoEnZarza(p, margenEvasionZarza)
            || CampoNiebla.PuntoBloqueado(p) || Destructible.PuntoBloqueado(p);
    }

    /// <summary>
    /// Per-frame contact check; one margin applies to both obstacles and brambles.
    /// </summary>
    private bool EsBloqueoMovimiento(Vector2 p, float margen)
    {
        return Obstaculo.PuntoBloqueado(p, margen) || ZonaSusto.PuntoEnZarza(p, margen)
            || CampoNiebla.PuntoBloqueado(p) || Destructible.PuntoBloqueado(p);
    }

    private bool EnPantalla(Vector2 punto)
    {
        Camera cam = Camera.main;
        // Without an orthographic camera no screen limit applies.
        if (cam == null || !cam.orthographic) return true;
        Vector2 centro = cam.transform.position;
        float semialto = cam.orthographicSize - margenPantalla;
        float semiancho = cam.orthographicSize * cam.aspect - margenPantalla;
        return punto.x >= centro.x - semiancho && punto.x <= centro.x + semiancho
            && punto.y >= centro.y - semialto && punto.y <= centro.y + semialto;
    }

    private void IniciarSusto()
    {
        _sustoRestante = duracionSusto;
        _velocidad = Vector2.zero;
        GestorVibracion.Pinchazo();
        GestorAudio.Pinchazo();
    }

    private void ActualizarSusto()
    {
        _sustoRestante -= Time.deltaTime;
        // At 7 u/s over a 0.7 s scare she covers at most 4.9 units; a farther safe point is not
        // reached, and normal control resumes wherever she stopped.
        transform.position = Vector2.MoveTowards(transform.position, _ultimoPuntoSeguro, velocidadRetroceso * Time.deltaTime);
        _anclaReposo = transform.position;
        // Flicker value runs 0 to 1 at 24 rad/s; the color moves between ColorSusto and halfway
        // toward ColorBase.
        float parpadeo = 0.5f + 0.5f * Mathf.Sin(Time.time * 24f);
        transform.localScale = _escalaBase * (1f + 0.18f * parpadeo);
        if (_material != null)
            UtilGrayBox.CambiarColor(_material, Color.Lerp(ColorSusto, ColorBase, parpadeo * 0.5f));
    }

    /// <summary>
    /// Bramble-free and margin-free check used for the trapped state and for rest drift.
    /// </summary>
    private static bool PuntoBloqueado(Vector2 punto)
    {
        return CampoNiebla.PuntoBloqueado(punto) || Destructible.PuntoBloqueado(punto) || Obstaculo.PuntoBloqueado(punto);
    }
}
