using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// La niebla del Nivel 7 sube despacio, sola. Si el viento sostenido sopla hacia
/// abajo contra ella, empuja los segmentos que le quedan cerca y los hunde
/// (beat 3 de viento).
///
/// Mueve sus círculos-hijos (`CirculoNiebla`) en su dirección de avance.
/// Cuando se completa el nivel (<see cref="ResolutorNivel"/>, evento `alCompletarTodas`),
/// la marea muere: cada segmento se disuelve soltando una bocanada de niebla,
/// en una ola que empieza en el centro y se abre hacia los lados; al acabar
/// la ola se apaga sola.
/// </summary>
public class NieblaOscilante : MonoBehaviour
{
    [Tooltip("Dirección del avance de la niebla (se normaliza).")]
    public Vector2 direccion = Vector2.up;
    [Tooltip("Recorrido total de la marea: distancia desde abajo del todo (posición en escena) hasta su tope arriba.")]
    public float amplitud = 8f;
    [Tooltip("Velocidad de subida de cada segmento cuando el viento no lo empuja (unidades/s).")]
    public float velocidadSubida = 0.9f;

    [Header("Interacción con el viento (Nivel 7, beat 3)")]
    [Tooltip("Si está marcado, el viento MANTENIDO soplando hacia abajo empuja los segmentos cercanos al cursor de viento.")]
    public bool elSustainLaRetiene = true;
    [Tooltip("Velocidad a la que baja un segmento empujado por el viento (unidades/s).")]
    public float velocidadRetirada = 3f;
    [Tooltip("Alcance horizontal del empuje: solo bajan los círculos cuyo centro está a esta distancia en X del cursor de viento.")]
    public float radioEmpuje = 2.2f;
    [Range(0f, 1f)] [Tooltip("Cuánto debe apuntar el viento sostenido contra la marea para empujar (0 = cualquier sustain vale, 1 = exactamente hacia abajo). También evita que la deriva del gatillo empuje sin querer.")]
    public float umbralEmpuje = 0.35f;

    [Header("Muerte de la marea (al completar los cristales)")]
    [Tooltip("Segundos que tarda cada círculo en disolverse cuando la marea muere.")]
    public float duracionDisolucion = 1.1f;
    [Tooltip("Retardo entre círculo y círculo de la onda de disolución (del centro a los lados).")]
    public float escalonOnda = 0.12f;
    [Tooltip("Velocidad a la que se hunden los segmentos, suavemente, mientras se disuelven.")]
    public float velocidadHundimiento = 0.6f;
    [Tooltip("Sprite de mota para la bocanada al disolverse cada círculo (el Glow compartido).")]
    public Sprite spriteEstallido;

    CirculoNiebla[] _circulos;
    Vector3[] _bases;
    float[] _avances;
    bool _muerta;

    void Start()
    {
        // Circles are collected once; ones added later are not moved, and destroyed ones are
        // skipped by the null checks.
        _circulos = GetComponentsInChildren<CirculoNiebla>();
        _bases = new Vector3[_circulos.Length];
        _avances = new float[_circulos.Length];
        for (int i = 0; i < _circulos.Length; i++)
            _bases[i] = _circulos[i].transform.localPosition;

        if (ResolutorNivel.Instancia != null)
            ResolutorNivel.Instancia.alCompletarTodas.AddListener(Morir);
    }

    void OnDestroy()
    {
        if (ResolutorNivel.Instancia != null)
            ResolutorNivel.Instancia.alCompletarTodas.RemoveListener(Morir);
    }

    void Update()
    {
        // Normalized every frame so amplitudes and speeds are in world units whatever magnitude is
        // set in the Inspector.
        var dir = direccion.normalized;

        if (_muerta)
        {
            // Muerta: cada círculo se hunde suavemente hacia su base.
            for (int i = 0; i < _circulos.Length; i++)
            {
                if (_circulos[i] == null) continue;
                _avances[i] = Mathf.MoveTowards(_avances[i], 0f, velocidadHundimiento * Time.deltaTime);
                _circulos[i].transform.localPosition = _bases[i] + (Vector3)(dir * _avances[i]);
            }
            return;
        }

        // ¿El viento sostenido empuja hacia abajo, contra la marea, a estos segmentos?
        bool empujando = false;
        float xCursor = 0f;
        if (elSustainLaRetiene
            && SistemaViento.Instancia != null && SistemaViento.Instancia.SustainActivo
            && EntradaJoyCon.Instancia != null)
        {
            var defl = EntradaJoyCon.Instancia.DeflexionViento;
            // Needs a deflection above 0.2 in length (0.04 squared) and a dot product with the
            // downward direction of at least umbralEmpuje; a stick held 45° off down gives about
            // 0.71.
            empujando = defl.sqrMagnitude > 0.04f && Vector2.Dot(defl.normalized, -dir) >= umbralEmpuje;
            xCursor = SistemaViento.Instancia.PosicionViento.x;
        }

        for (int i = 0; i < _circulos.Length; i++)
        {
            if (_circulos[i] == null) continue;

            // Círculo ya disuelto: vuelve a su base.
            if (_circulos[i].Densidad <= 0f && _avances[i] > 0f)
            {
                _avances[i] = 0f;
                _circulos[i].transform.localPosition = _bases[i];
                continue;
            }

            // Only the horizontal distance in world space counts; the cursor's height is ignored.
            bool retirar = empujando && Mathf.Abs(_circulos[i].transform.position.x - xCursor) <= radioEmpuje;
            float objetivo = retirar ? 0f : amplitud;          // 0 = el segmento baja hasta su base
            float vel = retirar ? velocidadRetirada : velocidadSubida;
            _avances[i] = Mathf.MoveTowards(_avances[i], objetivo, vel * Time.deltaTime);
            _circulos[i].transform.localPosition = _bases[i] + (Vector3)(dir * _avances[i]);
        }
    }

    /// <summary>
    /// La marea muere (todos los cristales de los puzles del nivel, captados):
    /// vibración, acorde de resolución y ola de disolución. Suscrito al
    /// evento `alCompletarTodas` de <see cref="ResolutorNivel"/>.
    /// </summary>
    public void Morir()
    {
        // Guards against repeated completion events, which would replay the effects and start a
        // second coroutine.
        if (_muerta) return;
        _muerta = true;
        GestorVibracion.Vibracion(0.18f, 0.45f, 0.5f);
        GestorAudio.AcordeResolucion();
        StartCoroutine(OndaDeDisolucion());
    }

    /// <summary>
    /// El centro se disuelve el primero y la onda se abre a los lados: los
    /// círculos se ordenan por su distancia en X al origen y cada uno empieza
    /// con un retardo de <see cref="escalonOnda"/>. Cada círculo se drena con
    /// <see cref="CirculoNiebla.RecibirSustain"/>. Cuando no queda niebla, la
    /// marea se apaga.
    /// </summary>
    IEnumerator OndaDeDisolucion()
    {
        var circulos = new List<CirculoNiebla>(_circulos);
        circulos.RemoveAll(c => c == null); // destroyed before the wave: no fog left to drain
        // Sorted by the absolute world X, so the wave starts at the world's x = 0, not at the
        // centre of the fog.
        circulos.Sort((a, b) => Mathf.Abs(a.transform.position.x).CompareTo(Mathf.Abs(b.transform.position.x)));
        // Drains one full density per duracionDisolucion seconds, assuming a density of 1; the 0.1
        // floor avoids dividing by zero.
        float ritmoDrenaje = 1f / Mathf.Max(0.1f, duracionDisolucion);

        var campo = GetComponent<CampoNiebla>();
        Color colorBocanada = campo != null ? campo.colorNiebla : new Color(0.75f, 0.85f, 1f, 0.6f);
        var conBocanada = new HashSet<int>();

        float t = 0f;
        bool quedaNiebla = true;
        while (quedaNiebla)
        {
            t += Time.deltaTime;
            quedaNiebla = false;
            for (int i = 0; i < circulos.Count; i++)
            {
                // A circle destroyed during the wave holds no fog; one whose delay i × escalonOnda
                // has not yet elapsed keeps the loop alive.
                if (circulos[i] == null) continue;
                if (t < i * escalonOnda) { quedaNiebla = true; continue; }
                if (circulos[i].Densidad <= 0f)
                {
                    // Already-empty circles still get a zero sustain call each frame.
                    circulos[i].RecibirSustain(0f);
                    continue;
                }
                // HashSet.Add returns false for a repeated index, so each circle bursts exactly
                // once.
                if (conBocanada.Add(i)) // estalla UNA vez, al iniciar su disolución
                    EstallidoNiebla.Lanzar(circulos[i].transform.position, circulos[i].radio, colorBocanada, spriteEstallido, 9);
                circulos[i].RecibirSustain(ritmoDrenaje * Time.deltaTime);
                quedaNiebla = true;
            }
            yield return null;
        }
        gameObject.SetActive(false); // marea de niebla apagada
    }
}
