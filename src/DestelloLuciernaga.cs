using UnityEngine;

/// <summary>
/// Estallido de recogida de luciérnaga: flash breve + chispas (SpriteRenderer de
/// escala 0.18-0.32) que se dispersan con ease-out y se desvanecen en ~0.45-0.8s, en el
/// color del tipo recogido. Un GameObject efímero por estallido que se autodestruye al
/// terminar.
/// </summary>
public class DestelloLuciernaga : MonoBehaviour
{
    private SpriteRenderer _fogonazo;
    private float _fogonazoEscala;
    private float _fogonazoVida;
    private float _fogonazoTotal;

    private SpriteRenderer[] _chispas;
    private Vector2[] _velocidad;
    private float[] _vida;
    private float[] _vidaTotal;
    private float[] _escalaBase;
    private Color _color;

    /// <summary>Crea y lanza un estallido en un punto. Sin sprite de glow no hace nada.</summary>
    public static void Lanzar(Vector3 posicion, Color color, Sprite spriteGlow, int chispas = 7)
    {
        // With no sprite no GameObject is created, so a pickup never fails because of a missing
        // effect.
        if (spriteGlow == null)
        {
            return; // sin sprite el estallido se omite (la recogida no se rompe)
        }
        GameObject go = new GameObject("DestelloLuciernaga");
        go.transform.position = posicion;
        go.AddComponent<DestelloLuciernaga>().Inicializar(color, spriteGlow, chispas);
    }

    private void Inicializar(Color color, Sprite spriteGlow, int cantidad)
    {
        _color = color;

        // Flash puntual bajo las chispas.
        GameObject fog = new GameObject("Fogonazo");
        fog.transform.SetParent(transform, false);
        fog.transform.localScale = Vector3.one * 0.6f;
        _fogonazo = fog.AddComponent<SpriteRenderer>();
        _fogonazo.sprite = spriteGlow;
        _fogonazo.color = _color;
        _fogonazo.sortingOrder = 40;
        _fogonazoEscala = 0.6f;
        _fogonazoTotal = 0.45f;
        _fogonazoVida = _fogonazoTotal;

        _chispas = new SpriteRenderer[cantidad];
        _velocidad = new Vector2[cantidad];
        _vida = new float[cantidad];
        _vidaTotal = new float[cantidad];
        _escalaBase = new float[cantidad];

        for (int i = 0; i < cantidad; i++)
        {
            GameObject go = new GameObject("Chispa_" + i.ToString("00"));
            go.transform.SetParent(transform, false);
            _escalaBase[i] = Random.Range(0.18f, 0.32f);
            go.transform.localScale = Vector3.one * _escalaBase[i];
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = spriteGlow;
            sr.color = _color;
            sr.sortingOrder = 41;
            _chispas[i] = sr;

            // Angles are spread evenly around the circle, plus a jitter of ±0.4 rad. With 7
            // sparks, about 0.9 rad apart.
            float angulo = (i / (float)cantidad) * Mathf.PI * 2f + Random.Range(-0.4f, 0.4f);
            float velocidad = Random.Range(1.1f, 1.9f);
            _velocidad[i] = new Vector2(Mathf.Cos(angulo), Mathf.Sin(angulo)) * velocidad
                          + Vector2.up * Random.Range(0.2f, 0.6f);
            _vidaTotal[i] = Random.Range(0.45f, 0.8f);
            _vida[i] = _vidaTotal[i];
        }
    }

    private void Update()
    {
        bool quedaVivo = false;
        float dt = Time.deltaTime;

        // Flash: crece un pelín y se desvanece rápido.
        if (_fogonazoVida > 0f)
        {
            _fogonazoVida -= dt;
            // p goes from 0 to 1 over the life; the flash grows to 3.6 times 0.6, that is 2.16,
            // while it fades out.
            float p = 1f - Mathf.Clamp01(_fogonazoVida / _fogonazoTotal);
            _fogonazo.transform.localScale = Vector3.one * (_fogonazoEscala * (1f + p * 2.6f));
            Color c = _color;
            c.a = _color.a * (1f - p);
            _fogonazo.color = c;
            if (_fogonazoVida > 0f)
            {
                quedaVivo = true;
            }
            else
            {
                _fogonazo.enabled = false;
            }
        }

        // Chispas: se dispersan frenando (ease-out) y se desvanecen.
        if (_chispas != null)
        {
            // Each spark carries its own random life, so they go out one by one.
            for (int i = 0; i < _chispas.Length; i++)
            {
                if (_vida[i] <= 0f)
                {
                    continue;
                }
                _vida[i] -= dt;
                Transform t = _chispas[i].transform;
                t.localPosition += (Vector3)(_velocidad[i] * dt);
                // Damping that depends on the frame: with dt above about 0.31 the factor would
                // turn negative and reverse the spark.
                _velocidad[i] *= (1f - 3.2f * dt); // ease-out de la expansión

                float p = 1f - Mathf.Clamp01(_vida[i] / _vidaTotal[i]);
                t.localScale = Vector3.one * (_escalaBase[i] * (1f - 0.4f * p));
                Color c = _color;
                // A squared fade keeps the spark bright early on and drops it quickly at the end.
                c.a = _color.a * (1f - p) * (1f - p);
                _chispas[i].color = c;
                if (_vida[i] > 0f)
                {
                    quedaVivo = true;
                }
                else
                {
                    _chispas[i].enabled = false;
                }
            }
        }

        // The object destroys itself only once the flash and every spark have run out.
        if (!quedaVivo)
        {
            Destroy(gameObject);
        }
    }
}
