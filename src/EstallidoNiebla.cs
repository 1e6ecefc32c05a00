using UnityEngine;

/// <summary>
/// Estallido de motas de niebla del Nivel 3: en vez de un blanco plano que se
/// disipa, un grupo de motas que suben, se dispersan radialmente, crecen y se
/// desvanecen.
///
/// Cada mota es un SpriteRenderer que parte dentro del círculo con una escala
/// base aleatoria, sube con una velocidad inicial que se amortigua, crece y se
/// desvanece con dureza. Todo vive en un GO autocontenido que se destruye al
/// terminar la última mota — sin coste residual tras el estallido.
/// </summary>
public class EstallidoNiebla : MonoBehaviour
{
    private SpriteRenderer[] _motas;
    private Vector2[] _velocidad;
    private float[] _vida;
    private float[] _vidaTotal;
    private float[] _escalaBase;
    private Color _color;

    /// <summary>Lanza un estallido de motas centrado en <paramref name="posicion"/>.
    /// <paramref name="radio"/> es el radio de salida esperado de cada mota.
    /// <paramref name="color"/> tinta el sprite (ej. color de la niebla del
    /// círculo que acaba de disiparse, así el estallido hereda la paleta).</summary>
    public static void Lanzar(Vector3 posicion, float radio, Color color, Sprite spriteMota, int cantidad = 9)
    {
        // Without a sprite nothing is created, so the call is a no-op.
        if (spriteMota == null)
        {
            return;
        }
        GameObject go = new GameObject("EstallidoNiebla");
        go.transform.position = posicion;
        go.AddComponent<EstallidoNiebla>().Inicializar(radio, color, spriteMota, cantidad);
    }

    private void Inicializar(float radio, Color color, Sprite spriteMota, int cantidad)
    {
        _color = color;
        // All per-mote arrays share one index; cantidad 0 leaves empty arrays and the object
        // destroys itself on its first Update.
        _motas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _vida = new float[cantidad];
        _vidaTotal = new float[cantidad];
        _escalaBase = new float[cantidad];

        for (int i = 0; i < cantidad; i++)
        {
            GameObject gm = new GameObject("Mota_" + i.ToString("00"));
            gm.transform.SetParent(transform, false);
            // Salen dentro del círculo y se dispersan radialmente. La escala
            // base se acota (variación ±) para q no salgan todas iguales
            // ni todas distintas (pierdan el conjunto).
            gm.transform.localPosition = Random.insideUnitCircle * radio * 0.55f;
            // Example: radius 1.6 gives base scales from 0.29 to 0.54.
            _escalaBase[i] = radio * Random.Range(0.18f, 0.34f);
            gm.transform.localScale = Vector3.one * _escalaBase[i];

            SpriteRenderer sr = gm.AddComponent<SpriteRenderer>();
            sr.sprite = spriteMota;
            sr.sortingOrder = 31; // por encima de la niebla (30)
            _motas[i] = sr;

            // Dirección radial + componente hacia arriba (la niebla sube al
            // disolverse): nube que flota, no explosión.
            _velocidad[i] = (Random.insideUnitCircle * 0.7f) + (Vector2.up * Random.Range(0.35f, 0.85f));

            // Lifetimes of 0.9 to 1.6 s stagger the fades; the object lives as long as the longest
            // mote.
            _vidaTotal[i] = Random.Range(0.9f, 1.6f);
            _vida[i] = _vidaTotal[i];
        }
    }

    private void Update()
    {
        if (_motas == null)
        {
            return;
        }
        bool algunaVivaAun = false;
        for (int i = 0; i < _motas.Length; i++)
        {
            // Dead motes are skipped; they stay in the arrays until the whole object is destroyed.
            if (_vida[i] <= 0f)
            {
                continue;
            }

            _vida[i] -= Time.deltaTime;
            Transform t = _motas[i].transform;

            // Subida + dispersión + deceleración (la inercia se pierde con el
            // tiempo).
            t.localPosition = t.localPosition + (Vector3)(_velocidad[i] * Time.deltaTime);
            // Frame-rate dependent damping: about 1.3% per frame at 60 fps.
            _velocidad[i] *= 1f - (0.8f * Time.deltaTime);

            // Crecimiento q acompaña al desvanecer (1.0 → 1.9 x escala base):
            // la niebla se expande y se va en vez de encogerse.
            float p = 1f - Mathf.Clamp01(_vida[i] / _vidaTotal[i]);
            t.localScale = Vector3.one * (_escalaBase[i] * (1f + (p * 0.9f)));

            // Desvanecimiento con dureza al final (alfa² respecto al
            // progreso).
            Color c = _color;
            // Example: halfway through its life (p = 0.5) alpha is a quarter of the base.
            c.a = _color.a * (1f - p) * (1f - p);
            _motas[i].color = c;

            if (_vida[i] > 0f)
            {
                algunaVivaAun = true;
            }
            else
            {
                // A mote that hits zero this frame is hidden here and then skipped from the next
                // frame.
                _motas[i].enabled = false;
            }
        }
        if (!algunaVivaAun)
        {
            Destroy(gameObject);
        }
    }
}
