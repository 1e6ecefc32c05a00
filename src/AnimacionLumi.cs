using UnityEngine;

/// <summary>
/// Animación de Lumi: aleteo con ritmo atado a la VELOCIDAD e inclinación al volar.
/// El SpriteRenderer es propiedad de este script mientras Lumi vive (intercambia fotogramas).
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionLumi : MonoBehaviour
{
    [Tooltip("Fotogramas del aleteo, en orden.")]
    public Sprite[] fotogramas;

    [Header("Aleteo según velocidad")]
    [Tooltip("Fotogramas/s del aleteo cuando Lumi está quieta en el sitio.")]
    public float aleteoQuieta = 5f;
    [Tooltip("Fotogramas/s del aleteo en pleno desplazamiento.")]
    public float aleteoVolando = 26f;
    [Tooltip("Velocidad (u/s) a la que el aleteo alcanza el máximo.")]
    public float velocidadAleteoMaximo = 3f;

    [Header("Inclinación al volar")]
    [Tooltip("Grados de inclinación por unidad/segundo de velocidad horizontal.")]
    public float gradosPorVelocidad = 5f;
    [Tooltip("Inclinación máxima en grados.")]
    public float inclinacionMaxima = 14f;
    [Tooltip("Suavizado de la inclinación (mayor = responde más rápido).")]
    public float suavizado = 6f;

    private SpriteRenderer _sr;
    private Vector3 _posAnterior;
    private float _anguloActual;
    private float _faseAleteo;
    private float _velocidadSuave;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        _posAnterior = transform.position;
    }

    private void Update()
    {
        // A paused or zero-length frame would divide by zero below; returning early also keeps
        // _posAnterior unchanged, so the next real frame measures the whole movement.
        if (Time.deltaTime <= 0f) return;
        Vector3 desplazamiento = transform.position - _posAnterior;
        float velocidadBruta = desplazamiento.magnitude / Time.deltaTime;
        // Suavizado básico de la velocidad: si no, el ritmo del aleteo daría saltos cuadrados.
        float factor = 1f - Mathf.Exp(-suavizado * Time.deltaTime);
        _velocidadSuave = Mathf.Lerp(_velocidadSuave, velocidadBruta, factor);

        // Ritmo del aleteo = función de la velocidad suavizada.
        if (fotogramas != null && fotogramas.Length > 0)
        {
            // Speed 1.5 with velocidadAleteoMaximo 3 gives halfway, 15.5 frames/s; a
            // velocidadAleteoMaximo of zero makes the ratio infinite or NaN.
            float t = Mathf.Lerp(aleteoQuieta, aleteoVolando, Mathf.Clamp01(_velocidadSuave / velocidadAleteoMaximo));
            _faseAleteo += t * Time.deltaTime;
            // The phase accumulates, so a change of rate never jumps the current frame; the modulo
            // cycles the sprites.
            int i = ((int)_faseAleteo) % fotogramas.Length;
            _sr.sprite = fotogramas[i];
        }

        // Inclinación: se gira según la velocidad horizontal, con tope; suavizada.
        float anguloObjetivo = Mathf.Clamp(-(desplazamiento.x / Time.deltaTime) * gradosPorVelocidad, -inclinacionMaxima, inclinacionMaxima);
        _anguloActual = Mathf.Lerp(_anguloActual, anguloObjetivo, factor);
        transform.localRotation = Quaternion.Euler(0f, 0f, _anguloActual);

        // Stored after this script moves nothing, so the next frame sees the displacement made by
        // other scripts.
        _posAnterior = transform.position;
    }
}
