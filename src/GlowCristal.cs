using UnityEngine;

/// <summary>
/// Brillo suave de color detrás del cristal que reacciona a su estado:
/// la opacidad sigue la carga del sensor mientras el cristal duerme, pulsa
/// con el cristal activo y queda serena al completarse. Se ancla como hijo
/// del propio cristal; LateUpdate garantiza que corre después del Update
/// que actualiza LightSensitive.Exposicion01.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GlowCristal : MonoBehaviour
{
    [Tooltip("Cristal al que pertenece. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;

    [Tooltip("Color del halo (dorado cálido).")]
    public Color color = new Color(1f, 0.85f, 0.45f);

    [Header("Opacidad por estado")]
    [Tooltip("Opacidad máxima mientras se carga el sensor (dormido).")]
    public float alfaCarga = 0.35f;
    [Tooltip("Opacidad base con el cristal activo (pulsa alrededor de este valor).")]
    public float alfaActivo = 0.7f;
    [Tooltip("Opacidad serena del cristal completado.")]
    public float alfaCompletado = 0.5f;

    [Tooltip("Opacidad mínima en reposo (dormido sin carga): un rescoldo para que se vea que ahí hay un cristal. 0 = invisible hasta iluminarlo (comportamiento clásico).")]
    public float alfaDormido;

    private SpriteRenderer _sr;
    private LightSensitive _sensor;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // With no sensor, a sleeping crystal only shows alfaDormido.
        if (cristal != null) _sensor = cristal.GetComponent<LightSensitive>();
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
                float carga = _sensor != null ? _sensor.Exposicion01 : 0f;
                // alfaDormido is the floor: charge only brightens the glow once carga·alfaCarga
                // goes past it.
                alfa = Mathf.Max(alfaDormido, carga * alfaCarga);
                break;
            case EstadoCristal.Activo:
                // Same pulse formula and frequency as Cristal, so glow and body pulse in sync.
                float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                alfa = alfaActivo * pulso;
                break;
            case EstadoCristal.Completado:
                alfa = alfaCompletado;
                break;
        }

        // Renderer apagado cuando es casi transparente: no gasta dibujado.
        bool visible = alfa > 0.01f;
        if (_sr.enabled != visible) _sr.enabled = visible;
        if (visible) _sr.color = new Color(color.r, color.g, color.b, alfa);
    }
}
