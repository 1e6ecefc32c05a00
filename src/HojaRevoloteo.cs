using UnityEngine;

/// <summary>
/// Hojita suelta que sale volando de un círculo de niebla mientras se dispersa
/// (ver HojasAlSoplar).
///
/// Cada hoja es un GameObject con SpriteRenderer que parte de la posición dada con
/// un impulso inicial y un giro aleatorio, cae con una gravedad débil, se balancea
/// de lado a lado y se desvanece en su último tramo de vida. La inercia cae por
/// simple amortiguación y el giro decae igual. No usa física 2D (Rigidbody2D):
/// 1 GameObject + 1 SpriteRenderer por hoja, que se destruye al terminar.
/// </summary>
public class HojaRevoloteo : MonoBehaviour
{
    /// <summary>Crea una hoja suelta en <paramref name="posicion"/> tomando el sprite de
    /// <paramref name="sprite"/>. <paramref name="tinte"/> pinta la hoja;
    /// <paramref name="escala"/> es la escala en unidades de mundo.
    /// <paramref name="impulso"/> es el arranque inicial.</summary>
    public static void Lanzar(Vector3 posicion, Sprite sprite, Color tinte, float escala, Vector2 impulso)
    {
        // Without a sprite no leaf is created.
        if (sprite == null)
        {
            return;
        }
        GameObject go = new GameObject("Hoja");
        go.transform.position = posicion;
        // The scale is set before the component is added and is not changed afterwards.
        go.transform.localScale = Vector3.one * escala;
        go.AddComponent<HojaRevoloteo>().Inicializar(sprite, tinte, impulso);
    }

    private SpriteRenderer _sr;
    private Vector2 _velocidad;
    private float _giro;
    private float _vida;
    private float _vidaTotal;
    private float _faseBalanceo;
    private float _frecBalanceo;
    private float _ampBalanceo;
    private Color _color;

    private void Inicializar(Sprite sprite, Color tinte, Vector2 impulso)
    {
        _sr = gameObject.AddComponent<SpriteRenderer>();
        _sr.sprite = sprite;
        _sr.sortingOrder = 32; // por encima de la niebla (30) y del estallido (31)
        _color = tinte;
        _sr.color = tinte;

        // Rota la hoja como un vilano (ángulo aleatorio).
        transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));

        // The impulse gets up to 0.4 units of random jitter in any direction.
        _velocidad = impulso + (Random.insideUnitCircle * 0.4f);
        _giro = Random.Range(-180f, 180f);

        // La hoja baja con suavidad como una hoja de árbol; en sus últimos
        // 0.6 s se desvanece.
        _vidaTotal = Random.Range(1.8f, 2.8f);
        _vida = _vidaTotal;

        // Desfase de balanceo único por hoja.
        _faseBalanceo = Random.Range(0f, Mathf.PI * 2f);
        _frecBalanceo = Random.Range(2f, 3.6f);
        _ampBalanceo = Random.Range(0.6f, 1.2f);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        _vida -= dt;
        if (_vida <= 0f)
        {
            Destroy(gameObject);
            return;
        }

        // Caída SUAVE de hoja: gravedad débil fija + amortiguación.
        _velocidad.y -= 1.2f * dt;

        // Damping is applied after gravity, so the fall speed settles at a terminal value instead
        // of growing.
        _velocidad *= (1f - (1.5f * dt));

        // Balanceo lateral suave (vaivén de hoja cayendo): oscila en X con su
        // propia fase y amplitud pequeña. NO afecta a Y, solo desplaza la X.
        float balanceoX = Mathf.Sin((Time.time * _frecBalanceo) + _faseBalanceo) * _ampBalanceo;

        // The sway adds an X offset each frame and is not stored in the velocity, so damping does
        // not affect it.
        transform.position += (Vector3)(_velocidad * dt) + new Vector3(balanceoX * dt, 0f, 0f);

        // Giro que decae poco a poco.
        transform.Rotate(0f, 0f, _giro * dt);
        _giro *= (1f - (0.6f * dt));

        // Alpha is full until the last 0.6 s of life, then falls linearly to 0.
        float t = Mathf.Clamp01(_vida / 0.6f);
        Color c = _color;
        c.a = _color.a * t;
        _sr.color = c;
    }
}
