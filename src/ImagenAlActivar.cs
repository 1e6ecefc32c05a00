using UnityEngine;

/// <summary>
/// Imagen ligada a un cristal: aparece con un fundido hacia alfaVisible
/// cuando el cristal se activa (o se completa) y se desvanece si vuelve a
/// dormir. Invertido: visible mientras el cristal DUERME y se desvanece al
/// activarse (nudos de la telaraña gigante).
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class ImagenAlActivar : MonoBehaviour
{
    [Tooltip("Cristal que la revela. Si se deja vacío lo busca en el padre.")]
    public Cristal cristal;

    [Tooltip("Invertido: visible mientras el cristal DUERME y se desvanece al activarse (nudos de la telaraña gigante).")]
    public bool invertir;

    [Tooltip("Velocidad del fundido (alfa por segundo).")]
    public float velocidadFundido = 3f;

    [Tooltip("Alfa al quedar visible.")]
    public float alfaVisible = 1f;

    private SpriteRenderer _sr;
    private float _alfa;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        if (cristal == null) cristal = GetComponentInParent<Cristal>();
        // Starts at its resting value with no fade: visible if inverted, hidden otherwise.
        _alfa = invertir ? alfaVisible : 0f;
        Aplicar();
    }

    private void Update()
    {
        if (cristal == null) return;
        // Visible con el cristal despierto (o dormido, si está invertido).
        float objetivo = (cristal.Estado != EstadoCristal.Dormido) != invertir ? alfaVisible : 0f;
        // At 3 alpha per second, a full fade from 0 to 1 takes about 0.33 s.
        _alfa = Mathf.MoveTowards(_alfa, objetivo, velocidadFundido * Time.deltaTime);
        Aplicar();
    }

    private void Aplicar()
    {
        var c = _sr.color;
        c.a = _alfa;
        _sr.color = c;
        // Renderer apagado a alfa casi cero: no gasta dibujado.
        bool visible = _alfa > 0.01f;
        // Below 0.01 the renderer turns off; it turns on again once the fade goes back over that
        // value.
        if (_sr.enabled != visible) _sr.enabled = visible;
    }
}
