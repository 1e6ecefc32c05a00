using UnityEngine;

/// <summary>
/// Parámetros de la linterna (HazDeLuz). Los valores por defecto son los del gray-box: los usa el haz
/// cuando no tiene asset asignado (CreateInstance). Con ellos el haz amplio carga un sensor sin
/// intensidadMinima propia que esté cerca de su centro.
/// </summary>
[CreateAssetMenu(menuName = "Lumi/Configuracion Haz", fileName = "ConfiguracionHaz")]
public class ConfiguracionHaz : ScriptableObject
{
    [Header("Movimiento")]
    [Tooltip("Rapidez con que el círculo alcanza el punto apuntado (suavizado exponencial). 0 = sin retardo.")]
    public float suavizadoMovimiento = 12f;

    [Header("Haz amplio (sin gatillo)")]
    [Tooltip("Radio del círculo de luz amplio, en unidades de mundo.")]
    public float radioCirculo = 2.5f;
    [Tooltip("Intensidad en el centro del haz amplio.")]
    public float intensidadAmplia = 0.5f;

    [Header("Haz concentrado (gatillo a fondo)")]
    [Tooltip("Radio del haz concentrado: más estrecho que el amplio.")]
    public float radioConcentrado = 1.2f;
    [Tooltip("Intensidad en el centro del haz concentrado.")]
    public float intensidadConcentrada = 1f;

    [Header("Reparto de la luz")]
    [Tooltip("Caída de la intensidad: se muestrea en 0 en el centro y en 1 en el borde.")]
    public AnimationCurve falloff = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    [Tooltip("Intensidad mínima que el haz entrega a cualquier sensor. Baja: el haz amplio carga cerca de su centro.")]
    [Range(0f, 1f)]
    public float intensidadMinimaActivacion = 0.1f;

    [Header("Aspecto")]
    [Tooltip("Color del círculo de luz; el alfa es la opacidad del centro del haz amplio.")]
    public Color colorLuz = new Color(1f, 0.92f, 0.7f, 0.35f);
}
