using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Flor hogar: empieza tenue ("dormida esperando a Lumi") y, cuando el resolutor de
/// nivel se completa (o no existe), pulsa con un color brillante. Si Lumi llega a
/// radioLlegada mientras resplandece, el nivel se da por completado una única vez:
/// evento, vibración, acorde, guardado y carga del siguiente nivel.
/// No toca Lumi: le comunica el logro vía alLlegarLumi.
/// </summary>
public class FlorHogar : MonoBehaviour
{
    /// <summary>Se invoca cuando Lumi llega a la flor y el nivel se completa.</summary>
    public UnityEvent alLlegarLumi;

    [Tooltip("Distancia a la que Lumi se considera 'en casa'.")]
    public float radioLlegada = 0.9f;
    [Tooltip("Multiplicador HDR del color al resplandecer: >1 dispara el bloom cuando la flor llama a Lumi.")]
    public float brilloResplandor = 1.3f;

    public bool NivelCompletado { get; private set; }

    private Material _material;
    private ComportamientoLumi _lumi;
    private bool _resplandece;

    private static readonly Color ColorTenue = new Color(0.45f, 0.35f, 0.5f);
    private static readonly Color ColorResplandor = new Color(1f, 0.75f, 0.9f);

    private void Awake()
    {
        // La flor empieza tenue: dormida, esperando.
        Renderer r = GetComponentInChildren<Renderer>();
        if (r != null)
        {
            // The material is created per instance, so changing its color never affects other
            // flowers.
            _material = UtilGrayBox.CrearMaterial(ColorTenue);
            r.sharedMaterial = _material;
        }
    }

    private void Start()
    {
        _lumi = FindFirstObjectByType<ComportamientoLumi>();
    }

    private void Update()
    {
        // El resolutor gobierna el momento del resplandor.
        ResolutorNivel resolutorRef = ResolutorNivel.Instancia;
        // A missing resolver counts as completed, so a level without one can still be finished.
        if (!_resplandece && (resolutorRef == null || resolutorRef.Completado))
        {
            // Once latched it never goes back to dim, even if Completado later turns false.
            _resplandece = true;
        }

        if (!_resplandece)
        {
            return;
        }

        if (_material != null)
        {
            // Pulso suave del color.
            float p = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            // The pulse ranges from 0.6 to 1.0 of the color; times 1.3 the peak goes above 1,
            // which is what lets the HDR bloom fire.
            UtilGrayBox.CambiarColor(_material, ColorResplandor * p * brilloResplandor);
        }

        if (NivelCompletado == false && _lumi != null
            && Vector2.Distance(_lumi.transform.position, transform.position) <= radioLlegada)
        {
            // It is set before the side effects so the completion runs only once, even while Lumi
            // stays inside the radius on later frames.
            NivelCompletado = true;
            alLlegarLumi?.Invoke();
            Debug.Log("[Lumi] Lumi ha llegado a la flor hogar. Nivel completado.");
            GestorVibracion.Vibracion(0.3f, 0.45f, 0.35f);
            GestorAudio.AcordeFlor();
            // The level is saved before the transition so the progress is stored even if the next
            // scene fails to load.
            SistemaGuardado.MarcarNivelCompletado(gameObject.scene.name);
            TransicionNivel transicion = FindFirstObjectByType<TransicionNivel>();
            if (transicion != null)
            {
                transicion.CargarSiguienteNivel();
            }
        }
    }
}
