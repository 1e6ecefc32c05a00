using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Luz 2D del cristal según su estado (Nivel 2):
///
///  - DORMIDO: un rescoldo mínimo (intensidadDormido); mientras el haz lo carga la luz
///    crece siguiendo la exposición de su LightSensitive.
///  - ACTIVO: pulsa alrededor de intensidadActivo.
///  - COMPLETADO: queda encendido con una luz serena.
///
/// Va en el MISMO objeto que la fuente Light2D: la enciende/apaga y le da intensidad
/// según el estado del cristal.
/// </summary>
[RequireComponent(typeof(Light2D))]
public class LuzCristal2D : MonoBehaviour
{
    [Tooltip("Cristal al que pertenece. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;

    [Header("Intensidades por estado")]
    [Tooltip("Brillo máximo extra mientras se carga el sensor (dormido).")]
    public float intensidadCarga = 0.5f;

    [Tooltip("Brillo base con el cristal activo (pulsa alrededor de este valor).")]
    public float intensidadActivo = 1.1f;

    [Tooltip("Brillo sereno del cristal completado.")]
    public float intensidadCompletado = 0.9f;

    [Tooltip("Brillo mínimo en reposo (dormido sin carga): rescoldo visible. 0 = apagado hasta iluminarlo (comportamiento clásico).")]
    public float intensidadDormido = 0f;

    private Light2D _luz;
    private LightSensitive _sensor;

    private void Awake()
    {
        _luz = GetComponent<Light2D>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // Exposure is read from the crystal's own sensor. Without one, a sleeping crystal shows
        // only intensidadDormido.
        if (cristal != null) _sensor = cristal.GetComponent<LightSensitive>();
    }

    private void LateUpdate()
    {
        if (cristal == null)
        {
            _luz.enabled = false;
            return;
        }

        float intensidad = 0f;
        switch (cristal.Estado)
        {
            case EstadoCristal.Dormido:
                // El rescoldo base no depende de recibir luz; además crece mientras se carga.
                float exposicion = _sensor != null ? _sensor.Exposicion01 : 0f;
                // Max, not sum: the ember stays until charge×intensidadCarga passes it. With 0.3
                // and 0.5, that happens past 60% exposure.
                intensidad = Mathf.Max(intensidadDormido, exposicion * intensidadCarga);
                break;

            case EstadoCristal.Activo:
                // Pulso para que se note que "funciona".
                float pulso = 0.75f + 0.25f * Mathf.Sin(Time.time * 5f);
                intensidad = intensidadActivo * pulso;
                break;

            case EstadoCristal.Completado:
                intensidad = intensidadCompletado;
                break;
        }

        // Values at 0.01 or below switch the light off rather than leaving a nearly dark one.
        bool visible = intensidad > 0.01f;
        // enabled is only written when it actually changes.
        if (_luz.enabled != visible) _luz.enabled = visible;
        if (visible) _luz.intensity = intensidad;
    }
}
