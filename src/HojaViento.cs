using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hoja o vilano del nivel 2 que vuela impulsado por el viento. No es magia:
/// tiene masa, arrastre y muelle de retorno, así que va a su aire cuando sopla
/// fuerte y vuelve sola a su sitio cuando el viento cesa.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class HojaViento : MonoBehaviour
{
    public static readonly List<HojaViento> Instancias = new List<HojaViento>();

    [Header("Respuesta al viento")]
    [Tooltip("Impulso que recibe con cada puff (radial desde el cursor de viento).")]
    public float impulsoPuff = 4.5f;

    [Tooltip("Fuerza continua durante el sustain (radial desde el cursor).")]
    public float fuerzaSustain = 9f;

    [Tooltip("Alcance extra del viento además del radioAccion (≈ radio de la hoja).")]
    public float radioViento = 1f;

    [Header("Caída")]
    [Tooltip("Gravedad del cuerpo (0 = flota como las hojas gigantes; ~0.05 = desciende despacio como un vilano).")]
    public float gravedad = 0f;

    [Header("Muelle de retorno")]
    [Tooltip("Fuerza por unidad de distancia con la que vuelve a su posición de casa.")]
    public float fuerzaMuelle = 1.8f;

    [Tooltip("Distancia a partir de la cual el muelle deja de crecer.")]
    public float distanciaMuelleMax = 3f;

    private Rigidbody2D _rb;
    private Vector2 _casa;
    private Vector2 _sustainOrigen;
    private float _sustainHasta;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Gravity is read once here; later changes in the inspector have no effect.
        _rb.gravityScale = gravedad;
        // Home is the position at Awake, so moving the object afterwards does not move home.
        _casa = transform.position;
    }

    private void OnEnable() => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    private void FixedUpdate()
    {
        // Muelle: vuelve a su sitio, pero la fuerza deja de crecer más allá
        // de distanciaMuelleMax (satura en vez de crecer sin fin).
        Vector2 haciaCasa = _casa - _rb.position;
        float distancia = haciaCasa.magnitude;
        // The dead zone of 0.03 avoids dividing by a near-zero distance and jittering around home.
        if (distancia > 0.03f)
        {
            // Example: strength 1.8 with a 3-unit cap gives at most 5.4 force at any distance.
            float fuerza = fuerzaMuelle * Mathf.Min(distancia, distanciaMuelleMax);
            _rb.AddForce((haciaCasa / distancia) * fuerza);
        }

        // Sustain pushes only while calls keep arriving; it ends 0.1 s after the last call.
        if (Time.time < _sustainHasta)
        {
            Vector2 dir = DireccionDesde(_sustainOrigen);
            _rb.AddForce(dir * fuerzaSustain);
        }
    }

    public void RecibirPuff(Vector2 origen)
    {
        _rb.WakeUp();
        _rb.AddForce(DireccionDesde(origen) * impulsoPuff, ForceMode2D.Impulse);
        _rb.AddTorque(Random.Range(-1.2f, 1.2f), ForceMode2D.Impulse);
    }

    public void RecibirSustain(Vector2 origen)
    {
        _rb.WakeUp();
        _sustainOrigen = origen;
        _sustainHasta = Time.time + 0.1f;
    }

    private Vector2 DireccionDesde(Vector2 origen)
    {
        Vector2 dir = _rb.position - origen;
        float magnitud = dir.magnitude;
        // The negated check also sends NaN to the fallback; a point almost on the origin is pushed
        // up.
        if (!(magnitud > 0.01f))
        {
            return Vector2.up;
        }
        return dir / magnitud;
    }
}
