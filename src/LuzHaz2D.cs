using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Luz 2D que acompaña al haz gray-box de la linterna.
///
/// Va en el MISMO objeto que la fuente Light2D (un Point Light 2D): este script le da su
/// radio, algo mayor que el del haz, y su intensidad, amplia o concentrada según la
/// concentración del gatillo. Se enciende y apaga junto con el haz.
/// </summary>
[RequireComponent(typeof(Light2D))]
public class LuzHaz2D : MonoBehaviour
{
    [Header("Relación con el haz")]
    [Tooltip("Haz al que sigue. Si se deja vacío usa HazDeLuz.Instancia.")]
    public HazDeLuz haz;

    [Tooltip("La luz 2D es algo mayor que el círculo del haz para que el halo abrace el borde.")]
    public float factorRadio = 1.15f;

    [Header("Intensidad")]
    [Tooltip("Intensidad con el haz amplio (sin concentrar).")]
    public float intensidadAmplia = 0.85f;

    [Tooltip("Intensidad con el haz concentrado (gatillo derecho a fondo).")]
    public float intensidadConcentrada = 1.6f;

    private Light2D _luz;

    private void Awake()
    {
        _luz = GetComponent<Light2D>();
    }

    private void LateUpdate()
    {
        if (haz == null) haz = HazDeLuz.Instancia;

        bool debeEncenderse = haz != null && haz.Encendido;
        if (_luz.enabled != debeEncenderse) _luz.enabled = debeEncenderse;
        if (!debeEncenderse) return;

        // With factor 1.15 and radius 2, the outer radius is 2.3. The inner radius is a quarter of
        // the beam radius.
        _luz.pointLightOuterRadius = haz.RadioActual * factorRadio;
        _luz.pointLightInnerRadius = haz.RadioActual * 0.25f;

        EntradaJoyCon entrada = EntradaJoyCon.Instancia;
        // The intensity is recomputed from the trigger here, separate from the beam's own
        // intensity values.
        float concentracion = entrada != null ? entrada.Concentracion : 0f;
        _luz.intensity = Mathf.Lerp(intensidadAmplia, intensidadConcentrada, concentracion);
    }
}
