using UnityEngine;

/// <summary>
/// Puzzle de notas del Nivel 8 (reutiliza ConstelacionCristales como
/// contenedor de huecos). En vez de orden de cristales, cada hueco recibe
/// su NOTA SUELTA; al colocarlas todas, arranca la pista melódica.
/// </summary>
[RequireComponent(typeof(ConstelacionCristales))]
public class ColocadorDeNotas : MonoBehaviour
{
    [Tooltip("Notas sueltas repartidas por la pantalla (en sus telarañas).")]
    public NotaSuelta[] notas;

    [Tooltip("Pista melódica del grupo: empieza desactivada y arranca al colocar las 5.")]
    public PistaMelodica pista;

    [Tooltip("Distancia a un hueco libre para que la nota se fije.")]
    public float radioColocacion = 0.8f;

    [Tooltip("Alfa del hueco en fantasma (aún sin su nota).")]
    public float alfaFantasma = 0.22f;

    public bool TodoColocado { get; private set; }

    /// <summary>
    /// Slots come from the sibling ConstelacionCristales; the arrays below are sized to its
    /// cristales in Awake, so that list must not change length afterwards.
    /// </summary>
    private ConstelacionCristales _puzzle;
    private SpriteRenderer[] _visuales;
    private bool[] _lleno;

    private void Awake()
    {
        _puzzle = GetComponent<ConstelacionCristales>();
        int n = _puzzle.cristales.Length;
        _visuales = new SpriteRenderer[n];
        _lleno = new bool[n];
        // Cada hueco tiene su AnimacionCristal: su SpriteRenderer es la
        // imagen visible del hueco.
        for (int i = 0; i < n; i++)
        {
            var anim = _puzzle.cristales[i].GetComponentInChildren<AnimacionCristal>();
            // A slot without an AnimacionCristal keeps a null visual; the alpha loop skips it, but
            // placing a note there would touch a null renderer.
            if (anim != null) _visuales[i] = anim.GetComponent<SpriteRenderer>();
        }
    }

    private void Update()
    {
        if (!TodoColocado)
        {
            // Los huecos vacíos no se quedan cargados mientras no estén activados.
            for (int i = 0; i < _lleno.Length; i++)
            {
                if (_lleno[i]) continue;
                // Empty slots have their sensor reset every frame unless already activated, so
                // light alone cannot fill a slot; only a placed note does.
                var sensor = _puzzle.cristales[i].GetComponent<LightSensitive>();
                if (sensor != null && !sensor.Activado) sensor.Reiniciar();
            }

            if (notas != null)
            {
                // Cada nota va a su propio hueco (mismo índice).
                for (int i = 0; i < notas.Length && i < _lleno.Length; i++)
                {
                    var nota = notas[i];
                    // Note i only fits slot i; a note already placed, not yet free, or aimed at a
                    // filled slot is skipped.
                    if (nota == null || !nota.Libre || nota.Colocada || _lleno[i]) continue;
                    var hueco = _puzzle.cristales[i].transform;
                    if (Vector2.Distance(nota.transform.position, hueco.position) > radioColocacion) continue;

                    // La nota se queda FIJA en su hueco, que toma su imagen
                    // y su color.
                    var ventana = nota.GetComponentInChildren<SpriteRenderer>();
                    var anim = _puzzle.cristales[i].GetComponentInChildren<AnimacionCristal>();
                    if (ventana != null && anim != null)
                    {
                        // The slot animation is replaced with a single frame so it keeps showing
                        // the note's sprite instead of cycling its own frames.
                        anim.fotogramas = new Sprite[] { ventana.sprite };
                        _visuales[i].sprite = ventana.sprite;
                        var c = _visuales[i].color;
                        // The slot's current alpha is kept so the fade below can bring it from
                        // ghost to full.
                        _visuales[i].color = new Color(ventana.color.r, ventana.color.g, ventana.color.b, c.a);
                    }
                    nota.Fijar(hueco.position);
                    // The note is hidden once fixed; from then on the slot shows its image.
                    nota.gameObject.SetActive(false);
                    _lleno[i] = true;
                    GestorAudio.Chispa();
                    GestorVibracion.Cristal();
                }
            }

            bool todas = true;
            // With no slots this stays true, so an empty constellation counts as fully placed on
            // the first frame.
            for (int i = 0; i < _lleno.Length; i++) if (!_lleno[i]) todas = false;
            if (todas)
            {
                TodoColocado = true;
                // The track is only enabled, never disabled here; once all are placed the check
                // above stops running.
                if (pista != null) pista.enabled = true;
            }
        }

        // Alfa del hueco: fantasma hasta recibir su nota, pleno después.
        for (int i = 0; i < _visuales.Length; i++)
        {
            if (_visuales[i] == null) continue;
            float objetivo = _lleno[i] ? 1f : alfaFantasma;
            var c = _visuales[i].color;
            // At 2.5 per second, going from 0.22 to 1 takes about 0.31 s.
            c.a = Mathf.MoveTowards(c.a, objetivo, 2.5f * Time.deltaTime);
            _visuales[i].color = c;
        }
    }
}
