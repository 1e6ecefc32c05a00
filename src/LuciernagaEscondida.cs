using UnityEngine;

/// <summary>
/// Luciérnaga escondida de un nivel. Cuando Lumi llega hasta ella queda anotada en el guardado,
/// suelta un destello, suena y vibra, y se oculta. Si ya estaba anotada, se oculta al empezar.
/// </summary>
public class LuciernagaEscondida : MonoBehaviour
{
    [Tooltip("Identificador dentro del nivel. Vacío = nombre del objeto (debe ser único en la escena).")]
    public string id;
    [Tooltip("Distancia de Lumi a la que se recoge.")]
    public float radioRecogida = 0.6f;
    [Tooltip("Glow radial del destello de recogida (Glow.png). Vacío = sin destello.")]
    public Sprite spriteGlow;
    [Tooltip("Color del destello de recogida.")]
    public Color colorDestello = new Color(1f, 0.9f, 0.55f);

    /// <summary>
    /// Clave de guardado: empieza por el nombre de la escena, que es el prefijo con el que
    /// ContadorLuciernagas y CelebracionLuciernagas cuentan las del nivel.
    /// </summary>
    public string ClaveGuardado => gameObject.scene.name + "/" + (string.IsNullOrEmpty(id) ? name : id);

    private ComportamientoLumi _lumi;

    private void Start()
    {
        if (SistemaGuardado.LuciernagaRecogida(ClaveGuardado)) gameObject.SetActive(false);
    }

    private void Update()
    {
        if (_lumi == null)
        {
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }
        if (Vector2.Distance(_lumi.transform.position, transform.position) <= radioRecogida) Recoger();
    }

    private void Recoger()
    {
        SistemaGuardado.RegistrarLuciernaga(ClaveGuardado);
        DestelloLuciernaga.Lanzar(transform.position, colorDestello, spriteGlow);
        GestorAudio.Chispa();
        GestorVibracion.Cristal();
        // Se oculta sin destruirse, igual que la ya recogida al empezar.
        gameObject.SetActive(false);
    }
}
