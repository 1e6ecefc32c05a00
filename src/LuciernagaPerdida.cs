using UnityEngine;

/// <summary>
/// Luciérnaga perdida del rescate del banco de vapor. Arranca DORMIDA entre la
/// niebla, apagada (tinte frío) y con un destello de socorro periódico; la luz
/// de Lumi la va tiñendo y haciendo visible según la exposición. Al activarse
/// el sensor despierta y vuela hacia la flor madre, y al llegar se queda
/// orbitándola.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class LuciernagaPerdida : MonoBehaviour
{
    public enum Estado { Dormida, Volando, Orbitando }

    [Tooltip("La flor madre: destino del vuelo (la asigna RescateLuciernagas).")]
    public Transform flor;
    public float velocidadVuelo = 2.4f;
    public float radioOrbita = 1.6f;
    public float velocidadOrbita = 1.4f;

    [Header("Apagada")]
    [Tooltip("Alfa en reposo, casi invisible entre el vapor.")]
    public float alfaDormida = 0.18f;
    [Tooltip("Cada cuántos segundos suelta un destello de socorro.")]
    public float intervaloDestello = 6f;
    public Color colorDormida = new Color(0.55f, 0.62f, 0.78f);
    public Color colorDespierta = new Color(1f, 0.88f, 0.55f);

    public Estado Fase { get; private set; }

    LightSensitive _sensor;
    SpriteRenderer[] _renders;
    float _faseDestello;
    float _angulo;
    float _bob;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        _sensor.alActivar.AddListener(Despertar);
        _renders = GetComponentsInChildren<SpriteRenderer>(true);
        // Fase de destello estable por posición (sin azar: misma escena, mismo
        // parpadeo), escalonando a las hermanas.
        _faseDestello = Mathf.Abs(transform.position.x * 7.3f +
                                  transform.position.y * 3.1f) % intervaloDestello;
    }

    void Update()
    {
        switch (Fase)
        {
            case Estado.Dormida:
            {
                // Bajo niebla densa no puede cargarse: mientras no esté
                // activado, el sensor se reinicia.
                if (!_sensor.Activado && CampoNiebla.PuntoBloqueado(transform.position))
                    _sensor.Reiniciar();
                // Destello breve (~0.9 s) cada intervaloDestello.
                float t = (Time.time + _faseDestello) % intervaloDestello;
                // A half sine lasting 0.9 s, peaking at 1 at 0.45 s. It is zero for the rest of
                // the interval.
                float destello = t < 0.9f ? Mathf.Sin(t / 0.9f * Mathf.PI) : 0f;
                float exposicion = _sensor.Exposicion01;
                // The flash alone tints at most 40%, while full exposure tints fully.
                float tinte01 = Mathf.Max(destello * 0.4f, exposicion);
                // La luz de Lumi sube el alfa además del tinte; el alfa cierra
                // a tope en la exposición plena.
                float alfa = Mathf.Max(alfaDormida + destello * 0.5f, Mathf.Lerp(alfaDormida, 1f, exposicion));
                Pintar(Color.Lerp(colorDormida, colorDespierta, tinte01), alfa);
                break;
            }
            case Estado.Volando:
            {
                // With no flower assigned it stays still, in the Volando state.
                if (flor == null) break;
                _bob += Time.deltaTime;
                Vector2 punto = (Vector2)flor.position +
                                new Vector2(0f, Mathf.Sin(_bob * 4f) * 0.15f);
                Vector2 pos = Vector2.MoveTowards(transform.position, punto,
                    velocidadVuelo * Time.deltaTime);
                transform.position = new Vector3(pos.x, pos.y, transform.position.z);
                // The 0.1 margin keeps a bobbing target from stopping the switch to orbit.
                if (Vector2.Distance(pos, flor.position) <= radioOrbita + 0.1f)
                {
                    Vector2 vector = pos - (Vector2)flor.position;
                    // The orbit starts at the angle where it arrived, so there is no jump.
                    _angulo = Mathf.Atan2(vector.y, vector.x);
                    Fase = Estado.Orbitando;
                }
                break;
            }
            case Estado.Orbitando:
            {
                if (flor == null) break;
                _angulo += velocidadOrbita * Time.deltaTime;
                _bob += Time.deltaTime;
                Vector2 en = (Vector2)flor.position +
                             new Vector2(Mathf.Cos(_angulo), Mathf.Sin(_angulo)) * radioOrbita +
                             new Vector2(0f, Mathf.Sin(_bob * 3.1f) * 0.08f);
                transform.position = new Vector3(en.x, en.y, transform.position.z);
                break;
            }
        }
    }

    void Despertar()
    {
        // Guards against alActivar being invoked more than once.
        if (Fase != Estado.Dormida) return;
        Fase = Estado.Volando;
        Pintar(colorDespierta, 1f);
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
    }

    void Pintar(Color tinte, float alfa)
    {
        for (int i = 0; i < _renders.Length; i++)
        {
            if (_renders[i] == null) continue;
            _renders[i].color = new Color(tinte.r, tinte.g, tinte.b, alfa);
        }
    }
}
