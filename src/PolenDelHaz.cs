using UnityEngine;

/// <summary>
/// Motas de polen doradas que flotan y brillan dentro del círculo del haz.
/// Cada mota es un sprite con orden de dibujo 11, justo por encima del haz (10).
/// Van hijas del HAZ ⇒ siguen su posición, se ajustan a su radio y se desvanecen al apagarse.
/// Sprite: el Glow radial compartido, escalado a microscópico (un punto de luz).
/// Pool fijo: cada mota renace dentro del haz al acabar su vida o al salirse del radio.
/// </summary>
public class PolenDelHaz : MonoBehaviour
{
    [Tooltip("Número de motas del pool.")]
    public int cantidad = 16;

    [Tooltip("Color del polen.")]
    public Color color = new Color(1f, 0.94f, 0.72f);

    [Tooltip("Alfa de una mota en la cumbre de su vida.")]
    public float alfaMaximo = 0.55f;

    [Tooltip("Velocidad máxima de deriva (u/s).")]
    public float velocidadMaxima = 0.3f;

    [Tooltip("Vida de cada mota, en segundos (mínimo y máximo).")]
    public float vidaMinima = 1.4f;

    public float vidaMaxima = 3f;

    [Tooltip("Sprite de la mota (el Glow radial compartido, a escala diminuta).")]
    public Sprite spriteMota;

    private HazDeLuz _haz;
    private SpriteRenderer[] _motas;
    private Vector2[] _velocidad;
    private float[] _vida, _vidaTotal;
    private float _alfaHaz = 1f;

    private void Awake()
    {
        // Found in a parent; without one the pool uses radius 1.5 and always stays visible.
        _haz = GetComponentInParent<HazDeLuz>();
        // The pool size is fixed at Awake, so later changes to cantidad would index past the
        // arrays.
        _motas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _vida = new float[cantidad];
        _vidaTotal = new float[cantidad];
        for (int i = 0; i < cantidad; i++)
        {
            GameObject mota = new GameObject("Mota_" + i.ToString("00"));
            mota.transform.SetParent(transform, false);
            // The sprite is tiny, so each mote is scaled to 2.2%..5.5% of its size.
            mota.transform.localScale = Vector3.one * Random.Range(0.022f, 0.055f);
            SpriteRenderer sr = mota.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.sortingOrder = 11; // justo por encima del haz
            _motas[i] = sr;
            Renacer(i, true);
        }
    }

    private void Renacer(int i, bool inicial)
    {
        // Nace en cualquier punto dentro del 80 % del radio actual del haz.
        float R = _haz != null ? _haz.RadioActual : 1.5f;
        float radioNacimiento = R * 0.8f;
        // Uniform over the disc of 80% of the radius, leaving room before the 92% cull.
        _motas[i].transform.localPosition = Random.insideUnitCircle * radioNacimiento;
        // The added upward term of 40% of the speed makes motes drift upward on average.
        _velocidad[i] = Random.insideUnitCircle * velocidadMaxima + Vector2.up * (velocidadMaxima * 0.4f);
        _vidaTotal[i] = Random.Range(vidaMinima, vidaMaxima);
        // The first spawn starts at a random age so the motes do not all pulse in step.
        _vida[i] = inicial ? Random.Range(0f, _vidaTotal[i]) : _vidaTotal[i];
    }

    private void Update()
    {
        if (_motas == null) return;
        float R = _haz != null ? _haz.RadioActual : 1.5f;
        bool encendido = _haz == null || _haz.Encendido;
        // The fade takes 0.25 s when the beam switches, rather than popping.
        _alfaHaz = Mathf.MoveTowards(_alfaHaz, encendido ? 1f : 0f, Time.deltaTime * 4f);
        for (int i = 0; i < cantidad; i++)
        {
            _vida[i] -= Time.deltaTime;
            Transform t = _motas[i].transform;
            t.localPosition += (Vector3)(_velocidad[i] * Time.deltaTime);
            // Shrinking the beam culls motes outside 92% of the new radius and respawns them
            // inside.
            if (_vida[i] <= 0f || t.localPosition.magnitude > R * 0.92f)
                Renacer(i, false);
            // latido: 0 → máx → 0 a lo largo de su vida
            float k = 1f - Mathf.Clamp01(_vida[i] / _vidaTotal[i]);
            Color c = color;
            c.a = Mathf.Sin(k * Mathf.PI) * alfaMaximo * _alfaHaz;
            _motas[i].color = c;
        }
    }
}
