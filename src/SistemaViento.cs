using System.Collections.Generic;
using UnityEngine;

// ============================================================================
//  SistemaViento — el poder de fondo del juego
// ----------------------------------------------------------------------------
//  El viento sigue al cursor de apuntado y actúa sobre lo que tiene cerca:
//    • Puff (evento AlPuff): reduce la densidad de la niebla cercana y empuja
//      destructibles y hojas, una sola vez.
//    • Sustain (mientras se mantiene): drena la niebla cercana por segundo y
//      daña destructibles y hojas de forma continua.
//    • Brisa (gatillo analógico): drena suavemente la niebla dentro de un
//      radio menor alrededor del cursor.
// ============================================================================

public class SistemaViento : MonoBehaviour
{
    [Tooltip("Reducción de densidad que aplica cada puff a los campos de niebla cercanos.")]
    public float fuerzaPuff = 0.7f;
    [Tooltip("Densidad drenada por segundo en los campos cercanos durante el sustain.")]
    public float drenajeSustain = 1.6f;
    [Tooltip("Radio de acción del viento alrededor de su cursor, en unidades de mundo.")]
    public float radioAccion = 2.5f;

    [Header("Brisa suave (gatillo derecho; Ctrl izq. con teclado; o gesto suave con giroscopio)")]
    [Tooltip("Densidad drenada por segundo a la niebla que toca el cursor mientras se mantiene el botón de brisa.")]
    public float drenajeBrisa = 1.0f;
    [Tooltip("Radio de la brisa (menor que el radio de acción del puff/sustain).")]
    public float radioBrisa = 1.0f;

    public static SistemaViento Instancia { get; private set; }

    public bool SustainActivo { get; private set; }
    public Vector2 PosicionViento { get; private set; }
    public float Direccion { get; private set; } = 1f;

    bool _suscrito;

    void Awake()
    {
        // The last SistemaViento to wake becomes the shared instance.
        Instancia = this;
    }

    void Start()
    {
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        if (entrada != null)
            entrada.EstablecerApuntadoVientoInicial(transform.position);
    }

    void OnDestroy()
    {
        if (Instancia == this) Instancia = null;
        // Only unsubscribes if Update subscribed, and only while the input instance still exists.
        if (_suscrito && EntradaJoyCon.Instancia != null)
            EntradaJoyCon.Instancia.AlPuff -= AlPuff;
    }

    void Update()
    {
        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        if (entrada == null) return;
        // Nothing is applied while the game is paused, and the subscription waits until time runs
        // again.
        if (Time.timeScale == 0f) return;

        // Subscribes here rather than in Start because the input instance may not exist yet then.
        // The flag keeps the handler from being added twice.
        if (!_suscrito)
        {
            entrada.AlPuff += AlPuff;
            _suscrito = true;
        }

        // El puntero de viento sigue al apuntado de la entrada, convertido de
        // coordenadas de viewport a coordenadas de mundo.
        Camera camaraApunto = Camera.main;
        if (camaraApunto != null)
        {
            Vector2 ap = entrada.ApuntadoViento; // (-1,-1)-(1,1)
            // Maps aim from the -1..1 range to the 0..1 viewport range, e.g. x = -1 gives 0, x = 0
            // gives 0.5 and x = 1 gives 1. The depth is the camera's distance to the z = 0 plane,
            // so the point lands on that plane.
            Vector3 mundo = camaraApunto.ViewportToWorldPoint(new Vector3(
                (ap.x + 1f) * 0.5f, (ap.y + 1f) * 0.5f, -camaraApunto.transform.position.z));
            PosicionViento = new Vector2(mundo.x, mundo.y);
        }

        // Botón de brisa suave (el gatillo derecho se puede mantener apretado):
        // drena despacio la niebla que está dentro del radio de brisa del cursor.
        if (entrada.Brisa > 0.01f)
        {
            // Brisa scales the drain, so half the trigger drains half as much, e.g. 1.0 * 0.5 *
            // 0.02 = 0.01 density in one frame.
            float drenajeEste = drenajeBrisa * entrada.Brisa * Time.deltaTime;
            List<CirculoNiebla> circulos = CirculoNiebla.Instancias;
            for (int i = 0; i < circulos.Count; i++)
            {
                if (Vector2.Distance(PosicionViento, circulos[i].transform.position) <= radioBrisa)
                    circulos[i].RecibirSustain(drenajeEste);
            }
            // Rumble strength wobbles between 0.6 and 1.0 of its base, seven radians per second.
            float vibrar = 0.8f + 0.2f * Mathf.Sin(Time.time * 7f);
            GestorVibracion.VibracionContinua(0.14f * entrada.Brisa * vibrar, 0f);
            GestorAudio.VientoContinuo(0.45f * entrada.Brisa);
        }

        SustainActivo = entrada.SustainActivo;
        if (SustainActivo)
        {
            Direccion = entrada.DireccionViento;
            float drenaje = drenajeSustain * Time.deltaTime;
            AplicarVientoCercano(circulo => circulo.RecibirSustain(drenaje));
            // Damage is per second in each destructible and is scaled by the frame time here.
            AplicarVientoADestructibles(d => d.RecibirSustain(d.danoSustainPorSegundo * Time.deltaTime));
            AplicarVientoAHojas(h => h.RecibirSustain(PosicionViento));
            GestorVibracion.VibracionContinua(0.22f, 0.025f);
            GestorAudio.VientoContinuo(1f);
        }

    }

    void AlPuff(float direccion)
    {
        Direccion = direccion;
        AplicarVientoCercano(circulo => circulo.RecibirPuff(fuerzaPuff));
        AplicarVientoADestructibles(d => d.RecibirPuff());
        AplicarVientoAHojas(h => h.RecibirPuff(PosicionViento));
        GestorVibracion.Puff();
        GestorAudio.Puff();
    }

    void AplicarVientoAHojas(System.Action<HojaViento> efecto)
    {
        List<HojaViento> hojas = HojaViento.Instancias;
        // Walks backwards so that a leaf whose effect removes it from Instancias does not make the
        // loop skip the next one.
        for (int i = hojas.Count - 1; i >= 0; i--)
        {
            if (Vector2.Distance(PosicionViento, hojas[i].transform.position)
                <= radioAccion + hojas[i].radioViento)
                efecto.Invoke(hojas[i]);
        }
    }

    void AplicarVientoADestructibles(System.Action<Destructible> efecto)
    {
        List<Destructible> destructibles = Destructible.Instancias;
        // Walks backwards because a destructible hit by the effect may leave the list while it is
        // being iterated.
        for (int i = destructibles.Count - 1; i >= 0; i--)
        {
            if (Vector2.Distance(PosicionViento, destructibles[i].transform.position)
                <= radioAccion + destructibles[i].radioBloqueo * 0.5f)
                efecto.Invoke(destructibles[i]);
        }
    }

    void AplicarVientoCercano(System.Action<CirculoNiebla> efecto)
    {
        List<CirculoNiebla> circulos = CirculoNiebla.Instancias;
        for (int i = 0; i < circulos.Count; i++)
        {
            if (Vector2.Distance(PosicionViento, circulos[i].transform.position) <= radioAccion)
                efecto.Invoke(circulos[i]);
        }
    }
}
