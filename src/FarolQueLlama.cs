using UnityEngine;

/// <summary>
/// Halo que llama a la semilla hacia el cristal al que pertenece: mientras
/// duerme destella cada cierto tiempo invitando y arde de anticipación cuando
/// una semilla encendida está cerca; activo pulsa y completado queda sereno.
/// Mismo patrón LateUpdate/alfa que GlowCristal.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class FarolQueLlama : MonoBehaviour
{
    [Tooltip("Farol al que pertenece. Vacío = lo busca en el padre.")]
    public Cristal cristal;

    [Tooltip("Color del halo.")]
    public Color color = new Color(1f, 0.85f, 0.45f);

    [Header("Llamada (dormido)")]
    [Tooltip("Cada cuántos segundos destella invitando.")]
    public float intervaloLlamada = 4f;
    [Tooltip("Alfa pico del destello de invitación.")]
    public float alfaLlamada = 0.30f;

    [Header("Anticipación (semilla encendida cerca)")]
    [Tooltip("Distancia a la que empieza a arder de anticipación.")]
    public float radioAnticipo = 3.5f;
    [Tooltip("Alfa máximo de anticipación (semilla pegada).")]
    public float alfaAnticipo = 0.6f;

    [Header("Encendido")]
    public float alfaActivo = 0.7f;
    public float alfaCompletado = 0.5f;

    private SpriteRenderer _sr;
    private float _fase;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // Fase propia por halo: destellan a su ritmo, no al unísono.
        _fase = Mathf.Abs(transform.position.x * 7.3f + transform.position.y * 3.1f) % intervaloLlamada;
    }

    private void LateUpdate()
    {
        if (cristal == null)
        {
            _sr.enabled = false;
            return;
        }

        float alfa = 0f;
        switch (cristal.Estado)
        {
            case EstadoCristal.Dormido:
                // Destello de invitación cada intervaloLlamada
                // (pulso ~1.1 s con forma de seno; fase propia por halo).
                float t = (Time.time + _fase) % intervaloLlamada;
                if (t < 1.1f)
                    alfa = Mathf.Sin(t / 1.1f * Mathf.PI) * alfaLlamada;

                // Anticipación: el halo arde más cuanto más cerca está una
                // semilla encendida.
                float cerca = 0f;
                var semillas = SemillaDeLuz.Instancias;
                // All lit seeds are checked and the closest one counts: a seed at half the radius
                // gives 0.5 closeness.
                for (int i = 0; i < semillas.Count; i++)
                {
                    if (!semillas[i].Encendida) continue;
                    float d = Vector2.Distance(semillas[i].transform.position, cristal.transform.position);
                    cerca = Mathf.Max(cerca, 1f - Mathf.Clamp01(d / radioAnticipo));
                }
                float latido = 0.82f + 0.18f * Mathf.Sin(Time.time * 6f);
                // The flash and the anticipation do not add up; the higher of the two is used.
                alfa = Mathf.Max(alfa, cerca * alfaAnticipo * latido);   // el pico gobierna
                break;
            case EstadoCristal.Activo:
                alfa = alfaActivo * (0.75f + 0.25f * Mathf.Sin(Time.time * 5f));
                break;
            case EstadoCristal.Completado:
                alfa = alfaCompletado;
                break;
        }

        // Below 0.01 the renderer turns off to save drawing.
        bool visible = alfa > 0.01f;
        if (_sr.enabled != visible) _sr.enabled = visible;
        if (visible) _sr.color = new Color(color.r, color.g, color.b, alfa);
    }
}
