using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Entrada del jugador con dos mandos:
/// <br>LINTERNA (mando izquierdo): su giroscopio (guiñada/cabeceo) apunta la luz por la pantalla.
///     ZL = concentrar. 'Arriba' = recentrar el mando.</br>
/// <br>VIENTO (mando derecho): su giroscopio apunta el cursor del viento (suavizado); ZR = brisa;
///     girarlo deprisa = brisa; un manotazo = ráfaga (sustain) y PUFF al arrancar. 'X' = recentrar.
///     'B' = BotonBJoyCon.</br>
/// <br>GAMEPAD: palanca izquierda = luz, gatillo izquierdo = concentrar; palanca derecha = viento,
///     gatillo derecho = brisa; flick de la palanca derecha = puff.</br>
/// <br>TECLADO (fallback): flechas = viento, shift = sustain, ctrl = brisa, espacio = puff.</br>
/// Prioridad de entrada: par de mandos en el PC → gamepad de Unity → ratón+teclado.
/// </summary>
public class EntradaJoyCon : MonoBehaviour
{
    /// <summary>
    /// Magnitude of the right stick on the previous frame; the flick test compares against it, so
    /// it is written at the end of every gamepad read.
    /// </summary>
    private float _magnitudVientoPrevia;
    private JoyConPC.Boton _botonesPreviosIzq;
    private JoyConPC.Boton _botonesPreviosDer;
    // estado previo para la telemetría de deflexión
    private Vector2 _apuntadoPrevioPC;
    private Vector2 _vientoPrevioPC;
    private bool _rafagaPrevia;
    /// <summary>
    /// Starts far in the past so the first puff is never held back by the cooldown.
    /// </summary>
    private float _ultimoPuff = -99f;

    [Header("Luz — Linterna (mano izquierda)")]
    [Tooltip("PALANCA · Velocidad del círculo de luz: medias pantallas por segundo a deflexión total. Más bajo = más tacto.")]
    public float velocidadApuntado = 1.2f;
    [Range(1f, 3f), Tooltip("PALANCA · Curva de respuesta: 1 = lineal (validado en pruebas); mayor = más precisión con deflexiones pequeñas.")]
    public float curvaRespuesta = 1f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Grados de inclinación del mando que recorren todo el rango de la pantalla. Menos grados = más sensible.")]
    public float rangoInclinacionHaz = 18f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Zona muerta en grados para evitar jitter de la IMU.")]
    public float zonaMuertaGiro = 0.5f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Suavizado del apuntado (el modo cursor de la palanca no lo usa).")]
    public float suavizadoPalanca = 0.5f;
    [Tooltip("Velocidad de transición entre luz amplia y concentrada (mayor = más inmediato).")]
    public float suavizadoConcentracion = 10f;

    [Header("Viento (mano derecha)")]
    [Tooltip("PALANCA · Velocidad del cursor de viento: medias pantallas por segundo a deflexión total. Más bajo = más pausado que la linterna.")]
    public float velocidadApuntadoViento = 0.7f;   // el viento va más calmo que la linterna
    [Tooltip("PALANCA · Magnitud de deflexión que activa el sustain (viento mantenido).")]
    public float umbralSustainPalanca = 0.55f;
    [Tooltip("PALANCA · Velocidad de crecimiento de la deflexión (unidades/s) que dispara un puff (flick).")]
    public float umbralFlick = 5f;
    [Tooltip("Tiempo mínimo entre puffs, en segundos.")]
    public float enfriamientoPuff = 0.35f;

    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Magnitud de aceleración que dispara un puff.")]
    public float umbralPuff = 1.8f;
    [Tooltip("GIROSCOPIO (controladores reales: PC por Bluetooth o consola) · Inclinación en grados que activa el sustain.")]
    public float umbralSustain = 18f;
    [Tooltip("GIROSCOPIO · Velocidad de giro del mando de viento (°/s) donde EMPIEZA la brisa al moverlo suave.")]
    public float umbralBrisaGiro = 15f;
    [Tooltip("GIROSCOPIO · Velocidad de giro (°/s) donde la brisa llega a su máximo.")]
    public float brisaMaxGiro = 90f;
    [Tooltip("GIROSCOPIO · Velocidad de giro (°/s) del MANOTAZO: ráfaga fuerte (sustain) mientras se supere — cesa al parar la mano — y puff al arrancar el gesto.")]
    public float umbralRafagaGiro = 240f;

    [Header("Común (ambas palancas)")]
    [Range(0f, 0.5f)]
    [Tooltip("Zona muerta radial de las dos palancas.")]
    public float zonaMuertaPalanca = 0.18f;

    /// <summary>Dirección del soplo: +1 derecha, -1 izquierda.</summary>
    public float DireccionViento { get; private set; } = 1f;

    // --- API pública ---

    public static EntradaJoyCon Instancia { get; private set; }
    /// <summary>Punto "apuntado" normalizado [-1, 1] por axis (+x derecha, +y arriba).</summary>
    public Vector2 ApuntadoNormalizado { get; private set; }
    public bool HazActivo { get; private set; }
    public float Concentracion { get; private set; }
    public bool SustainActivo { get; private set; }
    public float Brisa { get; private set; }
    public Vector2 ApuntadoViento { get; private set; }
    public Vector2 DeflexionApuntado { get; private set; }
    public Vector2 DeflexionViento { get; private set; }
    public event System.Action<float> AlPuff;

    private void Awake()
    {
        // Only the first instance survives; a later duplicate destroys its own GameObject before
        // it can replace Instancia.
        if (Instancia != null && Instancia != this) { Destroy(gameObject); return; }
        Instancia = this;
    }

    private void OnDestroy()
    {
        // Clear the static only if it still points here, so a destroyed duplicate does not wipe
        // the live instance.
        if (Instancia == this) Instancia = null;
    }
    /// <summary>Botón B del mando derecho pulsado este frame (solo en el flanco de pulsación).</summary>
    public bool BotonBJoyCon { get; private set; }
    /// <summary>Con la entrada bloqueada se apagan la luz y el viento; los botones de los mandos se siguen leyendo.</summary>
    public static bool Bloqueada { get; set; }

    private void LanzarPuff()
    {
        // Cooldown gate: with enfriamientoPuff 0.35, a puff at t=1.0 blocks any other until
        // t=1.35, whichever input asked for it.
        if (Time.time - _ultimoPuff < enfriamientoPuff) return;
        _ultimoPuff = Time.time;
        AlPuff?.Invoke(DireccionViento);
    }

    /// <summary>La concentración transita suavemente entre la luz amplia y el haz concentrado.</summary>
    private void ActualizarConcentracion(float objetivo)
    {
        // Frame-rate independent smoothing: with suavizadoConcentracion 10 and deltaTime 0.016,
        // each frame covers about 15% of the remaining gap.
        Concentracion = Mathf.Lerp(Concentracion, Mathf.Clamp01(objetivo), 1f - Mathf.Exp(-suavizadoConcentracion * Time.deltaTime));
    }

    /// <summary>Recoloca el punto de apuntado de la luz en una posición del mundo.</summary>
    public void EstablecerApuntadoInicial(Vector2 posicionMundo)
    {
        ApuntadoNormalizado = MundoANormalizado(posicionMundo);
    }

    /// <summary>Igual para el punto del viento.</summary>
    public void EstablecerApuntadoVientoInicial(Vector2 posicionMundo)
    {
        ApuntadoViento = MundoANormalizado(posicionMundo);
    }

    private static Vector2 MundoANormalizado(Vector2 mundo)
    {
        Camera cam = Camera.main;
        if (cam == null) return Vector2.zero;
        // Viewport 0..1 maps linearly to -1..1: 0.75 becomes 0.5; points off screen are clamped to
        // the edge.
        Vector3 vp = cam.WorldToViewportPoint(mundo);   // 0..1 -> -1..1
        return new Vector2(Mathf.Clamp(vp.x * 2f - 1f, -1f, 1f), Mathf.Clamp(vp.y * 2f - 1f, -1f, 1f));
    }

    private void Update()
    {
        // B is a one-frame edge, so it is cleared first and only LeerBotonesJoyCon can set it
        // again this frame.
        BotonBJoyCon = false;
        if (Bloqueada)
        {
            HazActivo = false;
            SustainActivo = false;
            Brisa = 0f;
            ActualizarConcentracion(0f);   // el bloqueo no apaga de golpe la transición
            DeflexionApuntado = Vector2.zero;
            DeflexionViento = Vector2.zero;
            _rafagaPrevia = false;
            // Sync the previous positions with the current ones so the first telemetry frame after
            // unlocking does not register a jump.
            _apuntadoPrevioPC = ApuntadoNormalizado;
            _vientoPrevioPC = ApuntadoViento;
            // Los botones de los mandos se siguen leyendo durante el bloqueo.
            JoyConPC.Actualizar();
            if (JoyConPC.ParListo) LeerBotonesJoyCon(JoyConPC.Izquierdo, JoyConPC.Derecho);
            return;
        }
        // Only one source is read per frame; controllers win over the gamepad, and the gamepad
        // wins over mouse and keyboard.
        if (LeerJoyConsPC()) return;   // par de mandos conectado al PC
        if (LeerGamepad()) return;
        LeerRatonYTeclado();
    }

    // ---------- Par de mandos en el PC ----------

    /// <summary>
    /// MODELO DE CONTROL:
    /// MANDO IZQUIERDO (linterna) -> su giroscopio apunta la luz; ZL = concentrar.
    /// MANDO DERECHO (viento) -> su giroscopio apunta el viento (suavizado); ZR o girarlo = brisa;
    ///     manotazo = ráfaga (sustain) y puff al arrancar el gesto.
    /// Sin el par listo devuelve false y se usa otra entrada.
    /// </summary>
    private bool LeerJoyConsPC()
    {
        JoyConPC.Actualizar();
        // Without both controllers ready nothing is written, so the gamepad or the mouse takes
        // over in the same frame.
        if (!JoyConPC.ParListo) return false;

        JoyConPC.Mando izq = JoyConPC.Izquierdo;
        JoyConPC.Mando der = JoyConPC.Derecho;
        // Buttons go first, so a recentre pressed this frame already affects the orientation read
        // below.
        LeerBotonesJoyCon(izq, der);

        // --- Apuntado de la linterna por GIROSCOPIO (grados, cabeceo negado) ---
        float guinadaIzq = izq.Guinada, cabeceoIzq = izq.Cabeceo;
        if (Mathf.Abs(guinadaIzq) < zonaMuertaGiro) guinadaIzq = 0f;
        if (Mathf.Abs(cabeceoIzq) < zonaMuertaGiro) cabeceoIzq = 0f;
        // Pitch is negated so tilting up moves the light up; with rangoInclinacionHaz 18, 9° of
        // yaw gives x = 0.5 and anything past 18° saturates at ±1.
        ApuntadoNormalizado = new Vector2(Mathf.Clamp(guinadaIzq / rangoInclinacionHaz, -1f, 1f), Mathf.Clamp(-cabeceoIzq / rangoInclinacionHaz, -1f, 1f));
        HazActivo = true;
        ActualizarConcentracion(izq.Pulsado(JoyConPC.Boton.ZL) ? 1f : 0f);

        // --- Apuntado del viento por el GIROSCOPIO del mando derecho ---
        float guinadaDer = der.Guinada, cabeceoDer = der.Cabeceo;
        if (Mathf.Abs(guinadaDer) < zonaMuertaGiro) guinadaDer = 0f;
        if (Mathf.Abs(cabeceoDer) < zonaMuertaGiro) cabeceoDer = 0f;
        Vector2 objetivoViento = new Vector2(Mathf.Clamp(guinadaDer / rangoInclinacionHaz, -1f, 1f), Mathf.Clamp(-cabeceoDer / rangoInclinacionHaz, -1f, 1f));
        ApuntadoViento = SuavizarApuntado(ApuntadoViento, objetivoViento);

        // --- Brisa / sustain por movimiento del mando derecho (manotazo) ---
        float veloc = der.Giro.magnitude;   // °/s
        // Turning speed mapped to 0..1 between 15 and 90 °/s: 52.5 °/s gives 0.5 breeze.
        float brisaGiro = Mathf.InverseLerp(umbralBrisaGiro, brisaMaxGiro, veloc);
        // ZR forces full breeze; otherwise the gyro value wins.
        Brisa = Mathf.Max(der.Pulsado(JoyConPC.Boton.ZR) ? 1f : 0f, brisaGiro);
        // _vientoPrevioPC still holds last frame's value here; it is only updated at the end of
        // the method.
        float deltaViento = ApuntadoViento.x - _vientoPrevioPC.x;
        // Direction changes only past 0.1 normalized units per second, so gyro noise does not flip
        // it.
        if (Time.deltaTime > 0f && Mathf.Abs(deltaViento) > 0.1f * Time.deltaTime)
            DireccionViento = Mathf.Sign(deltaViento);
        // manotazo: ráfaga fuerte mientras se manotea y puff al arrancar el gesto
        bool rafaga = veloc > umbralRafagaGiro;
        SustainActivo = rafaga;
        // The puff fires only on the rising edge of the swipe; the sustain lasts as long as the
        // speed stays above the threshold.
        if (rafaga && !_rafagaPrevia) LanzarPuff();
        _rafagaPrevia = rafaga;

        // Telemetría: deflexión 0..1 (distancia recorrida este frame por tiempo).
        if (Time.deltaTime > 0f)
        {
            // Movement this frame divided by the maximum stick movement, so 1 means moving as fast
            // as the stick at full deflection.
            DeflexionApuntado = Vector2.ClampMagnitude((ApuntadoNormalizado - _apuntadoPrevioPC) / (velocidadApuntado * Time.deltaTime), 1f);
            DeflexionViento = Vector2.ClampMagnitude((ApuntadoViento - _vientoPrevioPC) / (velocidadApuntadoViento * Time.deltaTime), 1f);
        }
        _apuntadoPrevioPC = ApuntadoNormalizado;
        _vientoPrevioPC = ApuntadoViento;
        return true;
    }

    /// <summary>Botones de los mandos: 'Arriba' (izquierdo) y 'X' (derecho) recentran su mando; 'B' (derecho) se registra en el flanco de pulsación.</summary>
    private void LeerBotonesJoyCon(JoyConPC.Mando izq, JoyConPC.Mando der)
    {
        // Edge detection against the previous frame's bitmask: holding the button recentres only
        // once.
        if (izq.Pulsado(JoyConPC.Boton.Arriba) && (_botonesPreviosIzq & JoyConPC.Boton.Arriba) == 0) izq.Recentrar();
        if (der.Pulsado(JoyConPC.Boton.X) && (_botonesPreviosDer & JoyConPC.Boton.X) == 0) der.Recentrar();
        BotonBJoyCon = der.Pulsado(JoyConPC.Boton.B) && (_botonesPreviosDer & JoyConPC.Boton.B) == 0;

        // Saved after the comparisons; moving this earlier would break the edge detection.
        _botonesPreviosIzq = izq.Botones;
        _botonesPreviosDer = der.Botones;
    }

    private Vector2 SuavizarApuntado(Vector2 actual, Vector2 objetivo)
    {
        if (suavizadoPalanca <= 0f) return objetivo;
        // The time constant is suavizadoPalanca/10 with a 0.02 s floor: at 0.5 it is 0.05 s, about
        // 28% per frame at 60 fps.
        float t = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(0.02f, suavizadoPalanca * 0.1f));
        return Vector2.Lerp(actual, objetivo, t);
    }

    // ---------- Gamepad genérico de Unity ----------

    private bool LeerGamepad()
    {
        Gamepad gp = Gamepad.current;
        if (gp == null) return false;

        // Joystick izq: mueve la luz; gatillo izq: concentración
        Vector2 deflexion = AplicarZonaMuerta(gp.leftStick.ReadValue());
        DeflexionApuntado = deflexion;
        float mag = deflexion.magnitude;
        // Keeps the direction and raises only the magnitude to curvaRespuesta: with 2, a
        // deflection of 0.5 moves at 0.25.
        Vector2 delta = mag > 0.001f ? deflexion / mag * Mathf.Pow(mag, curvaRespuesta) : Vector2.zero;
        // Stick in cursor mode: it moves the point at a speed, it does not set the position.
        Vector2 nuevo = ApuntadoNormalizado + delta * velocidadApuntado * SistemaGuardado.Ajustes.sensibilidadLuz * Time.deltaTime;
        ApuntadoNormalizado = new Vector2(Mathf.Clamp(nuevo.x, -1f, 1f), Mathf.Clamp(nuevo.y, -1f, 1f));
        HazActivo = true;   // el haz se proyecta siempre; el gatillo modula la concentración
        ActualizarConcentracion(gp.leftTrigger.ReadValue());

        // Joystick der: viento. Gatillo derecho: brisa continua.
        Brisa = gp.rightTrigger.ReadValue();
        Vector2 vientoDeflexion = AplicarZonaMuerta(gp.rightStick.ReadValue());
        DeflexionViento = vientoDeflexion;
        float magViento = vientoDeflexion.magnitude;
        Vector2 nuevoViento = ApuntadoViento + vientoDeflexion * velocidadApuntadoViento * SistemaGuardado.Ajustes.sensibilidadViento * Time.deltaTime;
        ApuntadoViento = new Vector2(Mathf.Clamp(nuevoViento.x, -1f, 1f), Mathf.Clamp(nuevoViento.y, -1f, 1f));
        SustainActivo = magViento > umbralSustainPalanca;

        // The 0.2 margin prevents a mostly vertical push from flipping the wind direction.
        if (Mathf.Abs(vientoDeflexion.x) > 0.2f) DireccionViento = Mathf.Sign(vientoDeflexion.x);

        // Flick con el joystick derecho: puff
        if (Time.deltaTime > 0f && (magViento - _magnitudVientoPrevia) / Time.deltaTime > umbralFlick && magViento > 0.7f)
            LanzarPuff();
        _magnitudVientoPrevia = magViento;
        return true;
    }

    // ---------- Ratón + teclado (prototipo / fallback) ----------

    private void LeerRatonYTeclado()
    {
        Mouse mouse = Mouse.current;
        Keyboard kb = Keyboard.current;
        Camera cam = Camera.main;

        // La luz siempre apunta al cursor
        if (cam != null && mouse != null)
        {
            Vector2 vp = cam.ScreenToViewportPoint(mouse.position.ReadValue());
            ApuntadoNormalizado = new Vector2(Mathf.Clamp(vp.x * 2f - 1f, -1f, 1f), Mathf.Clamp(vp.y * 2f - 1f, -1f, 1f));
            HazActivo = true;
            Vector2 d = mouse.delta.ReadValue();
            // Only the direction of movement is recorded, unit length or zero, not the speed.
            DeflexionApuntado = d.sqrMagnitude > 0.01f ? d.normalized : Vector2.zero;
            ActualizarConcentracion(mouse.rightButton.isPressed ? 1f : 0f);
        }
        else HazActivo = false;   // sin ninguna entrada la linterna se apaga

        // With no keyboard the wind keeps its previous values; it does not reset.
        if (kb == null) return;

        // Flechas -> viento
        Vector2 vientoDeflexion = Vector2.zero;
        if (kb.leftArrowKey.isPressed) vientoDeflexion.x -= 1f;
        if (kb.rightArrowKey.isPressed) vientoDeflexion.x += 1f;
        if (kb.downArrowKey.isPressed) vientoDeflexion.y -= 1f;
        if (kb.upArrowKey.isPressed) vientoDeflexion.y += 1f;
        DeflexionViento = vientoDeflexion;
        // Diagonals are not normalized: two arrows together move about 1.41 times faster.
        Vector2 nuevoViento = ApuntadoViento + vientoDeflexion * velocidadApuntadoViento * Time.deltaTime;
        ApuntadoViento = new Vector2(Mathf.Clamp(nuevoViento.x, -1f, 1f), Mathf.Clamp(nuevoViento.y, -1f, 1f));
        SustainActivo = kb.leftShiftKey.isPressed; // mantener para que el viento aguante
        Brisa = kb.leftCtrlKey.isPressed ? 1f : 0f;   // mantener = brisa

        if (vientoDeflexion.x != 0f) DireccionViento = Mathf.Sign(vientoDeflexion.x);

        // Puffs: espacio
        if (kb.spaceKey.wasPressedThisFrame)
            LanzarPuff();
    }

    private Vector2 AplicarZonaMuerta(Vector2 palanca)
    {
        float mag = palanca.magnitude;
        if (mag < zonaMuertaPalanca) return Vector2.zero;
        // Rescales the live range to 0..1: with a dead zone of 0.18, a magnitude of 0.59 gives
        // 0.5.
        float reescalado = Mathf.Clamp01((mag - zonaMuertaPalanca) / (1f - zonaMuertaPalanca));
        return palanca / mag * reescalado;
    }
}
