/*
 * Keeps a light reserve in _luz that Update fills under light, up to duracionLuz, and drains by
 * one per second without it. The seed counts as lit above 0.05. While lit, FixedUpdate pulls its
 * rigidbody toward every Dormido cristal of constelacion within radioAtraccion. Update fades the
 * brillo to match the reserve and calls constelacion.IntentarActivar on any Dormido cristal within
 * radioEntrega. Instances join Instancias while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Semilla de luz con Rigidbody2D: se carga con cualquier luz y se va apagando
/// sin ella. Encendida, los faroles dormidos (Cristal en Dormido) de su
/// constelación la atraen, y al llegar a radioEntrega de uno le entrega la luz.
/// El brillo hijo sigue a la luz restante.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class SemillaDeLuz : MonoBehaviour
{
    [Tooltip("Segundos de luz que aguanta encendida sin re-iluminarla.")]
    public float duracionLuz = 7f;
    [Tooltip("Velocidad de recarga bajo el haz (segundos de luz por segundo).")]
    public float velocidadRecarga = 3f;

    [Tooltip("Distancia a un farol para entregarle la luz.")]
    public float radioEntrega = 0.95f;
    [Tooltip("Distancia a la que un farol dormido ATRAE a la semilla encendida (acople magnético: enseña que es de tocar).")]
    public float radioAtraccion = 2.2f;
    [Tooltip("Fuerza de la atracción del farol.")]
    public float fuerzaAtraccion = 2.5f;

    [Tooltip("SpriteRenderer del brillo (hijo) — su alfa sigue a la luz restante.")]
    public SpriteRenderer brillo;
    [Tooltip("Color del brillo encendida.")]
    public Color colorBrillo = new Color(1f, 0.88f, 0.55f, 0.85f);

    /// <summary>
    /// A reserve at or below 0.05 counts as off, even though it is not yet zero.
    /// </summary>
    public bool Encendida => _luz > 0.05f;

    float _luz;
    LightSensitive _sensor;
    Rigidbody2D _rb;

    // Registro de las semillas activas.
    public static readonly List<SemillaDeLuz> Instancias = new List<SemillaDeLuz>();

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        _rb = GetComponent<Rigidbody2D>();
    }

    void OnEnable() => Instancias.Add(this);

    void OnDisable() => Instancias.Remove(this);

    void FixedUpdate()
    {
        if (!Encendida || _rb == null || constelacion == null || constelacion.cristales == null) return;

        foreach (var cristal in constelacion.cristales)
        {
            if (cristal == null || cristal.Estado != EstadoCristal.Dormido) continue;
            Vector2 hacia = (Vector2)cristal.transform.position - _rb.position;
            float dist = hacia.magnitude;
            // Skipping distances under 0.01 keeps the division by dist below from blowing up.
            if (dist > radioAtraccion || dist < 0.01f) continue;

            _rb.WakeUp();
            // The force falls off linearly to half at the edge: with the defaults it is 2.5 at
            // contact, 1.875 at 1.1 and 1.25 at 2.2.
            _rb.AddForce(hacia / dist * fuerzaAtraccion * (1f - (dist / radioAtraccion) * 0.5f));
        }
    }

    [Tooltip("Resolutor del puzzle (sus cristales son los faroles).")]
    public ConstelacionCristales constelacion;

    void Update()
    {
        if (_sensor.IluminadoAhora)
            _luz = Mathf.Min(duracionLuz, _luz + velocidadRecarga * Time.deltaTime);
        else
            _luz = Mathf.Max(0f, _luz - Time.deltaTime);

        if (brillo != null)
        {
            // The Max guards against dividing by a zero duracionLuz.
            float t = _luz / Mathf.Max(0.01f, duracionLuz);
            var c = colorBrillo;
            // The square root keeps the glow strong until nearly empty (t = 0.25 gives 0.5). The
            // sine flicker scales the alpha between 0.7 and 1.0.
            c.a *= Mathf.Sqrt(t) * (0.85f + 0.15f * Mathf.Sin(Time.time * 6f));
            brillo.color = c;
            // Con la semilla apagada el brillo no se pinta.
            if (brillo.enabled != (t > 0.02f)) brillo.enabled = t > 0.02f;
        }

        if (!Encendida || constelacion == null || constelacion.cristales == null) return;
        foreach (var cristal in constelacion.cristales)
        {
            if (cristal == null || cristal.Estado != EstadoCristal.Dormido) continue;
            if (Vector2.Distance(cristal.transform.position, transform.position) <= radioEntrega)
            {
                // Delivery leaves _luz unchanged. Velocity drops to a fifth so the seed settles
                // near the lantern.
                constelacion.IntentarActivar(cristal);
                if (_rb != null) _rb.linearVelocity *= 0.2f;
            }
        }
    }
}
