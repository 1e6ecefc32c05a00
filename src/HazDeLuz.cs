using UnityEngine;

/// <summary>
/// La linterna del Nivel 2.
/// Dibuja un círculo de luz cálida en el suelo cuyo tamaño e intensidad dependen de la
/// concentración del gatillo:
///  - <b>Haz amplio</b> (sin pulsar): luz suave de radio grande y poca intensidad.
///  - <b>Haz concentrado</b> (gatillo a fondo): un haz más estrecho e intenso, necesario para
///    cargar los objetos que exigen una intensidad mínima alta.
///
/// El círculo se genera por código (malla de abanico con borde suave), sin post-procesado.
///
/// COMPONENTES EN EL MISMO OBJETO:
///  - MeshFilter + MeshRenderer con el material gray-box, sin sombras y con orden de dibujo 10.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class HazDeLuz : MonoBehaviour
{
    [Tooltip("Parámetros de la linterna. Si se deja vacío se usan valores por defecto (gray-box).")]
    public ConfiguracionHaz configuracion;

    /// <summary>Instancia única del haz (solo hay una linterna en escena).</summary>
    public static HazDeLuz Instancia { get; private set; }

    /// <summary>Punto del mundo desde el que se ilumina: la posición del propio haz.</summary>
    public Vector2 PuntoFoco => transform.position;

    /// <summary>Si el haz está «vivo» (apuntando con luz encendida).</summary>
    public bool Encendido { get; private set; }

    /// <summary>Radio actual del haz en unidades de mundo (ya combinado con el gatillo).</summary>
    public float RadioActual { get; private set; }

    private Mesh _mesh;
    private int _segmentos = 32;
    private float _radioConstruido = -1f;
    private float _concentracionConstruida = -1f;

    // -------------------------------------------------------------------------
    // CICLO DE VIDA
    // -------------------------------------------------------------------------

    private void Awake()
    {
        Instancia = this;

        if (configuracion == null)
        {
            configuracion = ScriptableObject.CreateInstance<ConfiguracionHaz>();
        }

        _mesh = new Mesh { name = "CirculoLinterna" };
        GetComponent<MeshFilter>().sharedMesh = _mesh;

        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.sharedMaterial = UtilGrayBox.CrearMaterial(Color.white);
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.sortingOrder = 10;
    }

    private void OnDestroy()
    {
        if (Instancia == this) Instancia = null;
    }

    private void Start()
    {
        // El apuntado arranca en la posición inicial del haz.
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        if (entrada != null)
        {
            entrada.EstablecerApuntadoInicial(transform.position);
        }
    }

    private void Update()
    {
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        Camera camara = Camera.main;

        if (entrada == null || camara == null || !entrada.HazActivo)
        {
            Apagar();
            return;
        }

        // --- 1) Posición: cursor normalizado → mundo (orto 2D)
        Vector2 apuntado = entrada.ApuntadoNormalizado; // -1..1, centrado = (0,0)
        // Viewport maps 0..1 across the screen, so aim (-1,-1) lands at (0,0) and (1,1) at (1,1).
        // The z value is the camera's distance to the z=0 plane, so the result lies on the play
        // plane for a camera at, say, z=-10.
        Vector3 viewport = new Vector3((apuntado.x + 1f) * 0.5f, (apuntado.y + 1f) * 0.5f,
                                       -camara.transform.position.z);
        Vector3 mundo = camara.ViewportToWorldPoint(viewport);
        mundo.z = 0f;

        // The first lit frame snaps to the aim instead of lerping from wherever the beam sat while
        // off. A smoothing value of zero or less also disables the lag.
        if (!Encendido || configuracion.suavizadoMovimiento <= 0f)
        {
            transform.position = mundo;
        }
        else
        {
            // Suavizado exponencial independiente de FPS.
            float t = 1f - Mathf.Exp(-configuracion.suavizadoMovimiento * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, mundo, t);
        }

        // Set only after the position step, so the check above still sees the previous frame's
        // state.
        Encendido = true;

        // --- 2) Radio e intensidad a partir de la concentración del gatillo
        float concentracion = entrada.Concentracion; // 0..1
        // Concentration 0 gives radioCirculo and 1 gives radioConcentrado. The sensor loop divides
        // by this radius, so it must stay above zero.
        float radioObjetivo = Mathf.Lerp(configuracion.radioCirculo, configuracion.radioConcentrado, concentracion);
        float intensidad = Mathf.Lerp(configuracion.intensidadAmplia, configuracion.intensidadConcentrada, concentracion);

        RadioActual = radioObjetivo;

        // --- 3) Sensores: cualquier sensor dentro del radio con intensidad suficiente
        //        (la mayor entre la global y su intensidadMinima) recibe luz.
        Vector2 centro = transform.position;
        var sensores = LightSensitive.Instancias;
        for (int i = 0; i < sensores.Count; i++)
        {
            LightSensitive sensor = sensores[i];
            float distancia = Vector2.Distance(sensor.transform.position, centro);
            // Sensors are tested against the plain centre-to-centre distance, so an object's size
            // plays no part.
            if (distancia > radioObjetivo) continue;

            // The curve is sampled at 0 in the centre and 1 at the rim. A sensor at half radius,
            // with curve value 0.6 and intensity 0.8, receives 0.48.
            float intensidadEnPunto = configuracion.falloff.Evaluate(distancia / radioObjetivo) * intensidad;
            // The stricter of the global and per-object minimums decides, so a sensor can raise
            // the bar but never lower it.
            float intensidadNecesaria = Mathf.Max(configuracion.intensidadMinimaActivacion, sensor.intensidadMinima);

            if (intensidadEnPunto >= intensidadNecesaria)
            {
                sensor.RecibirLuz(intensidadEnPunto);
            }
        }

        // --- 4) Geometría del haz (se rehace solo cuando cambian radio o concentración).
        if (Mathf.Abs(radioObjetivo - _radioConstruido) > 0.01f || Mathf.Abs(concentracion - _concentracionConstruida) > 0.02f)
        {
            ConstruirCirculo(radioObjetivo, concentracion);
            _radioConstruido = radioObjetivo;
            _concentracionConstruida = concentracion;
        }
    }

    /// <summary>
    /// Clearing the mesh hides the circle. Resetting the sentinels guarantees a rebuild when the
    /// beam lights again.
    /// </summary>
    private void Apagar()
    {
        Encendido = false;
        _mesh.Clear();
        _radioConstruido = -1f;
        _concentracionConstruida = -1f;
    }

    // -------------------------------------------------------------------------
    // GEOMETRÍA: abanico radial (centro opaco + borde transparente)
    // -------------------------------------------------------------------------

    /// <summary>
    /// Construye una malla en abanico: un vértice central opaco, un anillo a media distancia
    /// y un anillo exterior transparente. El gradiente radial da el halo suave.
    /// </summary>
    private void ConstruirCirculo(float radio, float concentracion)
    {
        Color colorBase = configuracion.colorLuz;
        // El haz concentrado es más intenso: sube el alfa del centro levemente.
        colorBase.a = Mathf.Clamp01(colorBase.a * (1f + concentracion * 0.9f));

        // Layout is index 0 for the centre, 1..n for the inner ring and n+1..2n for the outer
        // ring. With 32 segments that is 65 vertices and 288 triangle indices.
        int cantidad = 1 + _segmentos * 2;
        Vector3[] vertices = new Vector3[cantidad];
        Color[] colores = new Color[cantidad];
        int[] triangulos = new int[_segmentos * 3 * 3]; // 3 triángulos por segmento

        // Vértice central (foco).
        vertices[0] = Vector3.zero;
        colores[0] = colorBase;

        // Gradiente: el alfa a mitad de radio sigue la curva de falloff y cae a cero en el filo.
        float alfaMitad = colorBase.a * Mathf.Clamp01(configuracion.falloff.Evaluate(0.5f));
        Color colorMitad = new Color(colorBase.r, colorBase.g, colorBase.b, alfaMitad);
        Color colorBorde = new Color(colorBase.r, colorBase.g, colorBase.b, 0f);

        // Anillo interior (mitad de radio).
        for (int i = 0; i < _segmentos; i++)
        {
            float angulo = (i / (float)_segmentos) * Mathf.PI * 2f;
            Vector3 direccion = new Vector3(Mathf.Cos(angulo), Mathf.Sin(angulo), 0f);
            vertices[1 + i] = direccion * (radio * 0.5f);
            colores[1 + i] = colorMitad;
        }

        // Anillo exterior.
        for (int i = 0; i < _segmentos; i++)
        {
            float angulo = (i / (float)_segmentos) * Mathf.PI * 2f;
            Vector3 direccion = new Vector3(Mathf.Cos(angulo), Mathf.Sin(angulo), 0f);
            vertices[1 + _segmentos + i] = direccion * radio;
            colores[1 + _segmentos + i] = colorBorde;
        }

        int idx = 0;
        for (int i = 0; i < _segmentos; i++)
        {
            int a0 = 1 + i;
            // The modulo wraps the last segment back to vertex 0 of its ring, closing the circle.
            int a1 = 1 + ((i + 1) % _segmentos);
            int b0 = 1 + _segmentos + i;
            int b1 = 1 + _segmentos + ((i + 1) % _segmentos);
            // Fondo: centro → anillo interior.
            triangulos[idx++] = 0; triangulos[idx++] = a0; triangulos[idx++] = a1;
            // Halo: anillo interior → anillo exterior (degradado hasta la transparencia).
            triangulos[idx++] = a0; triangulos[idx++] = b0; triangulos[idx++] = b1;
            triangulos[idx++] = a0; triangulos[idx++] = b1; triangulos[idx++] = a1;
        }

        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.colors = colores;
        _mesh.triangles = triangulos;
        // Needed so the renderer is not culled using the stale size of the previous circle.
        _mesh.RecalculateBounds();
    }
}
