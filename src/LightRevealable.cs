using UnityEngine;

/// <summary>
/// Fragmento que la luz revela con un fundido suave.
///
/// Empieza casi invisible y, mientras el haz lo ilumina, se funde hacia su opacidad revelada;
/// al dejar de recibir luz vuelve poco a poco a ocultarse. Es puramente visual: usa
/// LightSensitive solo para saber si le llega luz (con un tiempo de activación enorme y sin
/// permanencia, así nunca llega a activarse).
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LightRevealable : MonoBehaviour
{
    [Range(0f, 1f)]
    [Tooltip("Opacidad cuando no le da la luz (casi invisible).")]
    public float alfaOculto = 0.04f;

    [Range(0f, 1f)]
    [Tooltip("Opacidad cuando el haz lo está tocando.")]
    public float alfaRevelado = 0.7f;

    [Tooltip("Velocidad del fundido entre oculto y revelado.")]
    public float velocidadRevelado = 6f;

    [Tooltip("Color al revelarse (púrpura sutil para las telarañas, según el plan).")]
    public Color colorRevelado = new Color(0.75f, 0.55f, 0.95f);

    private LightSensitive _sensor;
    private Material _material;
    private SpriteRenderer _sprite;
    private float _alfa;

    private void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // El sensor solo informa de si le llega luz: nunca se activa.
        _sensor.tiempoActivacion = 99999f;
        _sensor.permanente = false;
        // Alpha starts hidden, so there is no fade-in on the first frame.
        _alfa = alfaOculto;

        _sprite = GetComponentInChildren<SpriteRenderer>();
        if (_sprite != null)
        {
            Color c = colorRevelado;
            c.a = _alfa;
            _sprite.color = c;
            // Drawn above the beam (10) and the pollen (11) so the revealed fragment stays visible
            // inside the light.
            _sprite.sortingOrder = 15;
            return;
        }

        // Fallback: un renderizador simple (por ejemplo el círculo gray-box).
        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null)
        {
            Color c = colorRevelado;
            c.a = _alfa;
            // A material of its own per fragment lets each one change alpha independently.
            _material = UtilGrayBox.CrearMaterial(c);
            renderer.sharedMaterial = _material;
            renderer.sortingOrder = 15;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }
    }

    private void OnDestroy()
    {
        // The fallback material is this fragment's own: it goes with it.
        if (_material != null) Destroy(_material);
    }

    private void Update()
    {
        // Funde hacia la opacidad revelada mientras llega luz y hacia la oculta si no.
        float objetivo = _sensor.IluminadoAhora ? alfaRevelado : alfaOculto;
        // Frame-rate-independent easing: at speed 6 each second closes about 99.75% of the gap.
        _alfa = Mathf.Lerp(_alfa, objetivo, 1f - Mathf.Exp(-velocidadRevelado * Time.deltaTime));

        if (_sprite != null)
        {
            Color c = colorRevelado;
            c.a = _alfa;
            _sprite.color = c;
        }
        else if (_material != null)
        {
            Color c = colorRevelado;
            c.a = _alfa;
            UtilGrayBox.CambiarColor(_material, c);
        }
    }
}
