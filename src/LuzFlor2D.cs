using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Luz 2D de la flor según el estado del nivel (Nivel 2):
///
///  - Antes de completar el puzzle: un brillo tenue de color frío.
///  - Al completarse: la flor se abre con un resplandor rosa cálido que pulsa lentamente.
///
/// Se añade en el MISMO objeto que la fuente Light2D.
/// </summary>
[RequireComponent(typeof(Light2D))]
public class LuzFlor2D : MonoBehaviour
{
    [Header("Intensidades")]
    [Tooltip("Brillo de la flor dormida (antes de completar el puzzle).")]
    public float intensidadTenue = 0.25f;

    [Tooltip("Brillo base del resplandor (pulsa alrededor de este valor).")]
    public float intensidadResplandor = 1.5f;

    [Tooltip("Color del resplandor (rosa cálido de la flor).")]
    public Color colorResplandor = new Color(1f, 0.75f, 0.9f);

    [Tooltip("Color tenue mientras duerme.")]
    public Color colorTenue = new Color(0.6f, 0.5f, 0.75f);

    private Light2D _luz;
    private bool _resplandece;

    private void Awake()
    {
        _luz = GetComponent<Light2D>();
    }

    private void LateUpdate()
    {
        ResolutorNivel resolutor = ResolutorNivel.Instancia;

        // Al completarse el puzzle la flor se "abre" (one-way, sin parpadeos).
        if (!_resplandece && (resolutor == null || resolutor.Completado))
        {
            _resplandece = true;
        }

        if (_resplandece)
        {
            // Pulso lento: "la flor sigue viva, sigue aquí".
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            _luz.color = colorResplandor;
            _luz.intensity = intensidadResplandor * pulso;
        }
        else
        {
            _luz.color = colorTenue;
            _luz.intensity = intensidadTenue;
        }
    }
}
