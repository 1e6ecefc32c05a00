using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// El cursor del viento del jugador: remolino del viento con fotogramas (gira en
/// bucle y se aviva al soplar), luz azul tenue propia en el cursor, remolino
/// de polen giratorio al hacer brisa y estela azul de partículas al moverse.
/// Vive como hijo del Gestor de Viento y se coloca cada fotograma en la posición del viento.
///
/// El remolino se pinta con los fotogramas de <see cref="fotogramas"/> (dado en
/// el Inspector), ciclados a <see cref="fotogramasPorSegundo"/>; sin fotogramas
/// cae a un anillo gray-box.
///
/// Pensado para una escena por nivel: no usa singleton. Requiere URP 2D.
/// </summary>
public class IndicadorViento : MonoBehaviour
{
    [Header("Remolino (arte)")]
    [Tooltip("Fotogramas del remolino de viento (giro en bucle). Vacío = anillo gray-box.")]
    public Sprite[] fotogramas;
    [Tooltip("Radio del anillo indicador, en unidades de mundo.")]
    public float radio = 0.55f;
    public Color color = new Color(0.7f, 1f, 0.95f, 1f);
    [Range(0f, 1f)] [Tooltip("Opacidad del anillo en reposo.")]
    public float alfaReposo = 0.22f;
    [Range(0f, 1f)] [Tooltip("Opacidad extra del anillo durante el sustain.")]
    public float alfaSustain = 0.4f;
    [Tooltip("Duración del destello del puff, en segundos.")]
    public float duracionDestello = 0.3f;
    [Tooltip("Fotogramas por segundo del remolino.")]
    public float fotogramasPorSegundo = 14f;

    [Header("Luz del cursor (verlo en la oscuridad)")]
    [Tooltip("Pequeña luz azul tenue SIEMPRE en el cursor del viento: para verlo aunque el nivel esté a oscuras (regla de Quararel).")]
    public Color colorLuz = new Color(0.45f, 0.7f, 1f);
    [Tooltip("Intensidad base de la luz del viento (tenue, siempre visible).")]
    public float intensidadLuz = 0.6f;
    [Tooltip("Radio (exterior) del foco de luz del viento, en u.")]
    public float radioLuz = 1.7f;

    [Header("Remolino de brisa (gatillo derecho)")]
    [Tooltip("Color de las motas de polen que giran al hacer brisa en el sitio.")]
    public Color colorRemolino = new Color(0.62f, 0.93f, 1f);
    [Tooltip("Número de motas de polen que giran en el remolino (estilo polen de la linterna, dando vueltas).")]
    public int motasRemolino = 50;
    [Range(0f, 1f)] [Tooltip("Alfa máximo de cada mota de polen del remolino.")]
    public float alfaMota = 0.85f;
    [Tooltip("Tamaño de las motas (mínimo y máximo, en unidades de mundo).")]
    public float motaMin = 0.11f;
    public float motaMax = 0.22f;

    [Header("Estela del viento (al moverse)")]
    [Tooltip("Color de las partículas de la estela (azul).")]
    public Color colorEstela = new Color(0.45f, 0.72f, 1f);
    [Tooltip("Número de partículas del pool de la estela.")]
    public int motasEstela = 64;
    [Tooltip("Vida de cada partícula de la estela, en segundos.")]
    public float vidaEstela = 0.7f;
    [Tooltip("Distancia que recorre el cursor entre cada partícula emitida (menor = estela más densa).")]
    public float pasoEstela = 0.05f;
    [Tooltip("Tamaño de las partículas de la estela (mínimo y máximo, en unidades).")]
    public float estelaMin = 0.06f;
    public float estelaMax = 0.14f;

    const int SEGMENTOS = 28;

    Material _matAnillo;
    Transform _anillo;
    SpriteRenderer _remolino;
    Light2D _luzViento;

    // --- Remolino de brisa: pool de motas SpriteRenderer ---------------------
    Transform _motasCont;
    SpriteRenderer[] _motas;
    float[] _angMota;
    float[] _radMota;      // radio actual (dentro del remolino) de cada mota
    float[] _vidaMota;     // tiempo de vida restante (las motas renacen nuevas)
    float[] _vidaMotaTotal;
    float[] _velAngMota;   // velocidad angular propia (cada mota gira distinto)
    static Sprite _spriteMota;

    // --- Estela: pool de partículas SpriteRenderer -------------------------
    Transform _estelaCont;
    SpriteRenderer[] _estela;
    float[] _estelaVida;
    Vector2[] _estelaVel;
    int _estelaIdx;
    Vector3 _ultimaPos;
    float _distAcum;
    bool _posIniciada;

    float _destello;
    bool _suscrito;

    /// <summary>
    /// Builds every child in Awake so Update can use _anillo unchecked; _anillo points at either
    /// the frame sprite or the gray-box ring mesh, whichever was built.
    /// </summary>
    void Awake()
    {
        // Hijo: remolino con fotogramas o, sin ellos, anillo con material propio (color y alfa).
        if (fotogramas != null && fotogramas.Length > 0)
        {
            // The frames path never creates _matAnillo, which is why Update tests _remolino rather
            // than the material to choose how to tint.
            var go = new GameObject("Remolino");
            go.transform.SetParent(transform, false);
            _remolino = go.AddComponent<SpriteRenderer>();
            _remolino.sprite = fotogramas[0];
            _remolino.sortingOrder = 40;
            _anillo = go.transform;
        }
        else
        {
            _matAnillo = UtilGrayBox.CrearMaterial(color);
            _anillo = CrearHijo("Anillo", ConstruirAnillo(), _matAnillo);
        }

        var goLuz = new GameObject("LuzViento");
        goLuz.transform.SetParent(transform, false);
        _luzViento = goLuz.AddComponent<Light2D>();
        _luzViento.lightType = Light2D.LightType.Point;
        _luzViento.color = colorLuz;
        _luzViento.intensity = intensidadLuz;
        // Inner radius is 12% of the outer: with radioLuz 1.7 the full-intensity core is about 0.2
        // units and the falloff runs out to 1.7.
        _luzViento.pointLightInnerRadius = radioLuz * 0.12f;
        _luzViento.pointLightOuterRadius = radioLuz;

        ConstruirMotasBrisa();
        ConstruirEstela();
    }

    void OnDestroy()
    {
        // Only unsubscribes if Update actually subscribed; the flag stops a removal against a
        // handler that was never added.
        if (_suscrito && EntradaJoyCon.Instancia != null) EntradaJoyCon.Instancia.AlPuff -= AlPuff;
        // El pool de la estela vive bajo el padre: hay que destruirlo aparte.
        if (_estelaCont != null) Destroy(_estelaCont.gameObject);
    }

    void Update()
    {
        var sistema = SistemaViento.Instancia;
        var joy = EntradaJoyCon.Instancia;
        bool visible = sistema != null && joy != null;
        _anillo.gameObject.SetActive(visible);
        if (_luzViento != null) _luzViento.enabled = visible;
        if (!visible) return;

        // Subscription is deferred to the first frame both singletons exist, because EntradaJoyCon
        // may not be alive yet in Awake.
        if (!_suscrito)
        {
            joy.AlPuff += AlPuff;
            _suscrito = true;
        }

        // En pausa (timeScale 0) el cursor se queda quieto y el alpha constante.
        if (Time.timeScale == 0f) return;

        transform.position = new Vector3(sistema.PosicionViento.x, sistema.PosicionViento.y, 0f);

        // The flash drains linearly from 1 to 0 over duracionDestello; the 0.05 floor keeps a zero
        // or tiny duration from dividing by zero.
        _destello = Mathf.Max(0f, _destello - Time.deltaTime / Mathf.Max(0.05f, duracionDestello));
        float pulso = 1f + 0.06f * Mathf.Sin(Time.time * 4f) + 0.08f * joy.Brisa * Mathf.Sin(Time.time * 9f);
        // Alpha can exceed 1 (0.22 + 0.4 + 0.3 + 0.5 = 1.42 at full effect), so it is clamped
        // before use.
        float alfa = alfaReposo + (joy.SustainActivo ? alfaSustain : 0f) + joy.Brisa * 0.3f + _destello * 0.5f;

        var c = color;
        c.a = Mathf.Clamp01(alfa);
        if (_remolino != null)
        {
            // Remolino con fotogramas: ciclo en bucle del giro de viento.
            _remolino.color = c;
            // Frame index = floor(time × fps) mod count: at 14 fps and 8 frames, t = 1.0 s shows
            // frame 14 % 8 = 6.
            _remolino.sprite = fotogramas[(int)(Time.time * fotogramasPorSegundo) % fotogramas.Length];
        }
        else
            UtilGrayBox.CambiarColor(_matAnillo, c);
        _anillo.localScale = Vector3.one * (pulso + _destello * 0.9f);

        if (_luzViento != null)
            _luzViento.intensity = intensidadLuz + (joy.SustainActivo ? 0.5f : 0f) + joy.Brisa * 0.4f + _destello * 0.6f;

        // --- Remolino de brisa: pool de motas mientras dura el gatillo D ---
        float brisa = joy.Brisa;
        // A small dead zone so trigger noise near zero does not wake the pollen pool.
        bool remolino = brisa > 0.02f;
        if (_motasCont != null)
        {
            if (_motasCont.gameObject.activeSelf != remolino) _motasCont.gameObject.SetActive(remolino);
            if (remolino) AnimarMotas(brisa);
        }

        // --- Estela: emitir y animar las partículas que dejó el cursor ---------
        ActualizarEstela();
    }

    /// <summary>
    /// Estela del cursor: cada vez que el viento se ha movido una distancia
    /// acumulada de `pasoEstela` emite una partícula con interpolación dentro
    /// del recorrido. Las ya emitidas se desvanecen con deriva propia.
    /// </summary>
    void ActualizarEstela()
    {
        if (_estela == null || _estela.Length == 0) return;
        Vector3 ahora = transform.position;
        // The first call seeds the last position so the trail does not streak from the origin to
        // the cursor's starting point.
        if (!_posIniciada) { _ultimaPos = ahora; _posIniciada = true; }

        float dist = Vector2.Distance(ahora, _ultimaPos);
        if (dist > 0.0001f)
        {
            _distAcum += dist;
            // tope defensivo por si el cursor da un salto gigante (recolocado por script)
            int guard = 0;
            // At most 24 particles per frame; after a large jump the leftover distance stays in
            // _distAcum and drains on later frames.
            while (_distAcum >= pasoEstela && guard++ < 24)
            {
                _distAcum -= pasoEstela;
                // Places each particle along this frame's segment: with dist 0.2, step 0.05 and
                // nothing carried over, the emits land at t = 0.25, 0.5, 0.75 and 1.
                float t = Mathf.Clamp01(1f - (_distAcum / dist));
                EmitirEstela(Vector3.Lerp(_ultimaPos, ahora, t));
            }
        }
        _ultimaPos = ahora;

        for (int i = 0; i < _estela.Length; i++)
        {
            if (_estelaVida[i] <= 0f) continue;
            _estelaVida[i] -= Time.deltaTime;
            _estela[i].transform.position += (Vector3)(_estelaVel[i] * Time.deltaTime);
            // Squared remaining-life ratio, so the fade is quick at first and soft at the end;
            // vidaEstela must be non-zero.
            float cv = Mathf.Clamp01(_estelaVida[i] / vidaEstela);
            var c = colorEstela;
            c.a = cv * cv * 0.85f;          // intensidad proporcional a la vida restante
            _estela[i].color = c;
        }
    }

    void EmitirEstela(Vector3 punto)
    {
        int i = _estelaIdx;
        // The ring index wraps around, so once all particles are in use the oldest still-live one
        // is overwritten.
        _estelaIdx = (_estelaIdx + 1) % _estela.Length;   // tope: la partícula más antigua se recicla
        var sr = _estela[i];
        // The spawn point is jittered within estelaMax so the trail reads as a loose spray rather
        // than a line.
        sr.transform.position = punto + (Vector3)(Random.insideUnitCircle * estelaMax);
        sr.transform.localScale = Vector3.one * Random.Range(estelaMin, estelaMax);
        _estelaVida[i] = vidaEstela * Random.Range(0.7f, 1f);
        _estelaVel[i] = Random.insideUnitCircle * 0.15f;            // deriva leve en dirección aleatoria
        var c = colorEstela;
        c.a = 0.85f;
        sr.color = c;
    }

    /// <summary>
    /// Any puff restarts the flash at full strength whatever its direction, and the parameter goes
    /// unused.
    /// </summary>
    void AlPuff(float direccion) => _destello = 1f;

    // ---------------------------------------------------------------- malla

    Transform CrearHijo(string nombre, Mesh malla, Material material)
    {
        var go = new GameObject(nombre, typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.SetParent(transform, false);
        go.GetComponent<MeshFilter>().sharedMesh = malla;
        var mr = go.GetComponent<MeshRenderer>();
        mr.sharedMaterial = material;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        mr.sortingOrder = 40;
        return go.transform;
    }

    Mesh ConstruirAnillo()
    {
        // The ring band runs from 82% to 100% of radio: with 0.55, from about 0.45 to 0.55 units.
        float rInt = radio * 0.82f;
        // The first SEGMENTOS vertices are the inner circle and the next SEGMENTOS the outer, same
        // angle at the same offset.
        var v = new Vector3[SEGMENTOS * 2];
        var col = new Color[SEGMENTOS * 2];
        var tris = new int[SEGMENTOS * 6];

        for (int i = 0; i < SEGMENTOS; i++)
        {
            float ang = i * Mathf.PI * 2f / SEGMENTOS;
            var dir = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
            v[i] = dir * rInt;
            v[SEGMENTOS + i] = dir * radio;
            col[i] = Color.white;
            col[SEGMENTOS + i] = Color.white;
        }

        int t = 0;
        for (int i = 0; i < SEGMENTOS; i++)
        {
            // Wrapping j back to 0 closes the last quad onto the first vertices, so the ring has
            // no gap.
            int j = (i + 1) % SEGMENTOS;
            tris[t++] = i;
            tris[t++] = SEGMENTOS + i;
            tris[t++] = SEGMENTOS + j;
            tris[t++] = i;
            tris[t++] = SEGMENTOS + j;
            tris[t++] = j;
        }

        var malla = new Mesh { name = "AnilloViento", vertices = v, colors = col, triangles = tris };
        malla.RecalculateBounds();
        return malla;
    }

    /// <summary>
    /// Pool del remolino de brisa: un contenedor hijo con `motasRemolino` `SpriteRenderer` con un
    /// `SpriteMota` común; el gatillo de brisa las activa y las hace girar
    /// en espiral dentro del remolino, renaciendo cuando se desvanecen. Arranca desactivado.
    /// </summary>
    void ConstruirMotasBrisa()
    {
        var cont = new GameObject("MotasBrisa");
        cont.transform.SetParent(transform, false);
        _motasCont = cont.transform;

        // A negative Inspector count is treated as zero so the array allocation cannot throw.
        int n = Mathf.Max(0, motasRemolino);
        _motas = new SpriteRenderer[n];
        _angMota = new float[n];
        _radMota = new float[n];
        _vidaMota = new float[n];
        _vidaMotaTotal = new float[n];
        _velAngMota = new float[n];

        var spr = SpriteMota();
        for (int i = 0; i < n; i++)
        {
            var go = new GameObject($"MotaBrisa_{i:00}");
            go.transform.SetParent(cont.transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spr;
            sr.sortingOrder = 42;     // sobre el remolino
            _motas[i] = sr;
            // The initial birth gives each mote a random age so they do not all fade in together
            // when the pool first appears.
            RenacerMota(i, inicial: true);
        }
        // Starts hidden; Update shows and hides the container only when the breeze changes state.
        cont.SetActive(false);
    }

    /// <summary>
    /// Pool de partículas de la estela: `motasEstela` `SpriteRenderer` bajo el
    /// PADRE del indicador (así la estela queda donde está y no se mueve con él).
    /// </summary>
    void ConstruirEstela()
    {
        var cont = new GameObject("EstelaViento");
        // worldPositionStays keeps the container where it is; if the indicator has no parent it
        // ends up at the scene root.
        cont.transform.SetParent(transform.parent, true);
        _estelaCont = cont.transform;

        int n = Mathf.Max(0, motasEstela);
        _estela = new SpriteRenderer[n];
        _estelaVida = new float[n];
        _estelaVel = new Vector2[n];

        var spr = SpriteMota();
        for (int i = 0; i < n; i++)
        {
            var go = new GameObject($"Estela_{i:00}");
            go.transform.SetParent(cont.transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spr;
            sr.sortingOrder = 39;     // por debajo del cursor y del remolino
            var c = colorEstela; c.a = 0f; sr.color = c;
            _estela[i] = sr;
            _estelaVida[i] = 0f;      // todas dormidas
        }
    }

    /// <summary>
    /// Anima el remolino de brisa: cada mota gira en espiral hacia el centro y
    /// su alpha se enciende y se apaga a lo largo de su vida. Cuando se le acaba la vida o
    /// llega cerca del centro, renace en el borde exterior con parámetros nuevos.
    /// </summary>
    void AnimarMotas(float brisa)
    {
        // Motes closer than 12% of radio to the centre are reborn, so none collapse into the
        // middle.
        float cierreR = radio * 0.12f;
        for (int i = 0; i < _motas.Length; i++)
        {
            _vidaMota[i] -= Time.deltaTime;
            _angMota[i] += _velAngMota[i] * Time.deltaTime;                   // gira en sentido remolino
            // The inward speed grows with the breeze: at full breeze 0.43 × radio per second,
            // about 0.24 u/s with radio 0.55.
            _radMota[i] -= radio * (0.18f + 0.25f * brisa) * Time.deltaTime;  // cierra hacia el centro
            if (_vidaMota[i] <= 0f || _radMota[i] < cierreR) RenacerMota(i, inicial: false);

            float r = _radMota[i];
            _motas[i].transform.localPosition = new Vector3(Mathf.Cos(_angMota[i]) * r, Mathf.Sin(_angMota[i]) * r, 0f);

            // t goes from 0 at birth to 1 at death, and sin(t·π) gives an alpha that rises and
            // falls back to zero at both ends.
            float t = 1f - Mathf.Clamp01(_vidaMota[i] / _vidaMotaTotal[i]);
            var c = colorRemolino;
            c.a = Mathf.Sin(t * Mathf.PI) * alfaMota * Mathf.Clamp01(brisa + 0.1f); // se enciende y se apaga en su vida
            _motas[i].color = c;
        }
    }

    /// <summary>Reengancha una mota en el borde exterior del remolino con parámetros nuevos.</summary>
    void RenacerMota(int i, bool inicial)
    {
        // Rebirth happens outside the cursor ring, between 65% and 100% of 1.25 × radio.
        float rMax = radio * 1.25f;
        _angMota[i] = Random.Range(0f, Mathf.PI * 2f);
        _radMota[i] = Random.Range(rMax * 0.65f, rMax);
        _velAngMota[i] = Random.Range(2.2f, 4.2f);
        _vidaMotaTotal[i] = Random.Range(1.1f, 2.4f);
        // Only the first birth starts partway through a life; later rebirths always start with the
        // full life.
        _vidaMota[i] = inicial ? Random.Range(0f, _vidaMotaTotal[i]) : _vidaMotaTotal[i];
        _motas[i].transform.localScale = Vector3.one * Random.Range(motaMin, motaMax);
    }

    /// <summary>
    /// Sprite de mota circular suave (blanco con el alpha decayendo hacia el
    /// borde), generado una sola vez por ejecución y compartido por todo el pool.
    /// </summary>
    static Sprite SpriteMota()
    {
        // Built lazily on first use and cached statically, so both pools and every instance share
        // one texture.
        if (_spriteMota != null) return _spriteMota;
        const int N = 32;
        var tex = new Texture2D(N, N, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        var px = new Color[N * N];
        float c = (N - 1) / 2f;
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                float nx = (x - c) / c, ny = (y - c) / c;
                // Radial alpha, 1 at the centre and 0 at the inscribed circle's edge; squaring it
                // softens the fall-off.
                float a = Mathf.Clamp01(1f - Mathf.Sqrt(nx * nx + ny * ny));
                px[y * N + x] = new Color(1f, 1f, 1f, a * a); // caída suave hacia el borde
            }
        tex.SetPixels(px);
        tex.Apply();
        // pixelsPerUnit equals the texture size, so the sprite measures 1 unit and localScale is
        // its size in world units.
        _spriteMota = Sprite.Create(tex, new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f), N);
        return _spriteMota;
    }
}
