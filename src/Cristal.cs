using UnityEngine;

/// <summary>
/// Cristal que "nace" cuando la luz de la Semilla lo carga hasta el
/// umbral; se ilumina y brilla.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class Cristal : MonoBehaviour
{
    [Tooltip("Nota MIDI del tono de este cristal (60 = Do central). El audio llegará con el sistema adaptativo.")]
    public int notaMidi = 60;

    [Tooltip("Grado pentatónico FIJO de la nota (0=Do 1=Re 2=Mi 3=Sol 4=La). -1 = automático (indiceOrden o hash de posición). Lo usa el pentagrama del N8: la altura en la partitura es el tono real.")]
    public int gradoNota = -1;

    [Tooltip("Si está marcado, la niebla densa que lo cubra lo desactiva / impide cargarlo (Nivel 7).")]
    public bool laNieblaLoDesactiva = true;

    [Tooltip("Desmarcado: pertenece a un puzzle local (p. ej. la constelación del N8) — no cuenta para la flor madre ni para el HUD de flores.")]
    public bool cuentaParaElNivel = true;

    [Tooltip("Posición en la secuencia (solo relevante si el nivel requiere orden).")]
    public int indiceOrden;

    [Header("Glow (HDR + bloom)")]
    [Tooltip("Multiplicador HDR del color al estar activo: >1 dispara el bloom. El glow exterior lo ponen GlowCristal y LuzCristal2D.")]
    public float brilloActivo = 1.15f;

    [Tooltip("Multiplicador HDR del color al completarse (glow sereno).")]
    public float brilloCompletado = 1.05f;

    [Tooltip("Multiplicador del color dormido (1 = silueta clásica). Subirlo deja el cristal visible en reposo, como las estrellas de la constelación.")]
    public float brilloDormido = 1f;

    /// <summary>
    /// Shared by every crystal; each one's own material is tinted from these colors.
    /// </summary>
    private static readonly Color ColorDormido = new Color(0.25f, 0.27f, 0.33f);
    private static readonly Color ColorActivo = new Color(1f, 0.8f, 0.3f);
    private static readonly Color ColorCompletado = new Color(1f, 0.9f, 0.55f);

    public EstadoCristal Estado { get; private set; }

    private LightSensitive _sensor;
    private Material _material;
    private float _pulsoPista;
    private ConstelacionCristales _puzzleLocal;

    /// <summary>
    /// Busca su puzzle local, se suscribe a la carga del sensor y crea su
    /// material propio.
    /// </summary>
    private void Awake()
    {
        _puzzleLocal = GetComponentInParent<ConstelacionCristales>();
        _sensor = GetComponent<LightSensitive>();
        // The sensor charge only reaches the crystal through this listener, added once per Awake.
        _sensor.alActivar.AddListener(AlCargarseElSensor);
        var rend = GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            // Each crystal gets its own material so the tint of one does not leak into others
            // sharing the renderer's material.
            _material = UtilGrayBox.CrearMaterial(ColorDormido);
            rend.sharedMaterial = _material;
        }
    }

    private void Update()
    {
        // Niebla densa (Nivel 7): apaga un cristal ya formado y no deja
        // cargar uno dormido.
        if (laNieblaLoDesactiva && CampoNiebla.PuntoBloqueadoQueApaga(transform.position))
        {
            // Fog sleeps an active crystal but leaves a completed one alone.
            if (Estado == EstadoCristal.Activo)
                Desactivar();
            else if (Estado == EstadoCristal.Dormido)
                _sensor.Reiniciar();
        }

        ActualizarVisual();
    }

    /// <summary>
    /// Brilla desde el propio color/estado — sin tocar la luz (la luz del
    /// glow vive en GlowCristal). HDR: los multiplicadores superan el 1 que
    /// dispara el bloom.
    /// </summary>
    private void ActualizarVisual()
    {
        if (_material == null) return;
        // Tip pulse decays at 1.6 per second: from 1 it fades to 0 in about 0.63 s.
        _pulsoPista = Mathf.Max(0f, _pulsoPista - Time.deltaTime * 1.6f);

        switch (Estado)
        {
            case EstadoCristal.Dormido:
                // Las estrellas se encienden progresivamente al cargar el sensor.
                float lum = Mathf.Max(_sensor.Exposicion01 * 0.6f, _pulsoPista);
                UtilGrayBox.CambiarColor(_material, Color.Lerp(
                    ColorDormido * brilloDormido, ColorActivo, lum));
                break;
            case EstadoCristal.Activo:
                // Pulse runs between 0.5 and 1.0 about 0.8 times per second.
                float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                UtilGrayBox.CambiarColor(_material, ColorActivo * pulso * brilloActivo);
                break;
            case EstadoCristal.Completado:
                // The finale's cascade (CoreografiaFinal) pulses completed crystals too.
                UtilGrayBox.CambiarColor(_material, Color.Lerp(ColorCompletado * brilloCompletado, ColorActivo, _pulsoPista));
                break;
        }
    }

    // ------------------------------------------------------------------

    private void AlCargarseElSensor()
    {
        // Cristal de un puzzle local: lo valida su puzzle; sin él se forma libre.
        if (!cuentaParaElNivel)
        {
            // Local puzzles decide through the parent constellation; crystals outside one activate
            // directly.
            if (_puzzleLocal != null) _puzzleLocal.IntentarActivar(this);
            else MarcarActivo();
            return;
        }

        // Cristal del nivel: decide el ResolutorNivel; sin él (escenas
        // sueltas) se forma directamente.
        var nivel = ResolutorNivel.Instancia;
        if (nivel == null)
        {
            MarcarActivo();
            return;
        }
        nivel.IntentarActivar(this);
    }

    public void MarcarActivo()
    {
        Estado = EstadoCristal.Activo;
        GestorVibracion.Cristal();
        // Order index 0 falls to the position hash too. Example: at (1, 2), 7.3 + 6.2 = 13.5
        // rounds to 14, and 14 % 5 gives degree 4.
        GestorAudio.NotaCristal(gradoNota >= 0 ? gradoNota : indiceOrden > 0 ? indiceOrden : Mathf.Abs(Mathf.RoundToInt(transform.position.x * 7.3f + transform.position.y * 3.1f)) % 5); // tono estable y variado según la posición
    }

    /// <summary>
    /// Vuelve a estado dormido. Lo usa el puzzle de cristales cuando falla
    /// la secuencia de orden.
    /// </summary>
    public void Desactivar()
    {
        // Completed crystals are final; a sequence failure or fog cannot sleep them again.
        if (Estado == EstadoCristal.Completado) return;
        Estado = EstadoCristal.Dormido;
        _sensor.Reiniciar();
    }

    public void Completar()
    {
        Estado = EstadoCristal.Completado;
    }

    /// <summary>
    /// Marca visualmente este cristal (pulso dorado breve) como parte
    /// de una pista.
    /// </summary>
    public void MostrarPista()
    {
        _pulsoPista = 1f;
    }
}
