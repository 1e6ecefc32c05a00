using UnityEngine;

/// <summary>
/// Obelisco de ayuda: al acercarse Lumi, abre la ventana de ayuda contextual con
/// su pista; al alejarse, la cierra. Se activa por proximidad. El halo de la runa
/// late suave en reposo y arde con Lumi cerca.
/// </summary>
public class ObeliscoAyuda : MonoBehaviour
{
    [Tooltip("Clave de Localizacion de la pista de este obelisco (ctx_constelacion, ctx_grafo...).")]
    public string claveAyuda = "ctx_constelacion";
    [Tooltip("Distancia de Lumi a la que se abre la ventana de ayuda.")]
    public float radioActivacion = 2.4f;
    [Tooltip("Halo de la runa (hijo Glow): late suave e invita; arde con Lumi cerca.")]
    public SpriteRenderer glow;
    [Tooltip("Alfa del halo en reposo / con Lumi cerca.")]
    public float alfaReposo = 0.3f;
    public float alfaCerca = 0.75f;

    private bool _lumiCerca;
    private ComportamientoLumi _lumi;

    private void Update()
    {
        if (_lumi == null)
        {
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }
        bool cerca = Vector2.Distance(_lumi.transform.position, transform.position)
                     <= radioActivacion;
        // Open and close run only on change, so the window is not reopened every frame.
        if (cerca != _lumiCerca)
        {
            _lumiCerca = cerca;
            var ayuda = AyudaContextual.Instancia;
            if (ayuda != null)
            {
                if (cerca)
                {
                    // This object is passed as the owner, so Ocultar(this) only closes a window
                    // this obelisk opened.
                    ayuda.Mostrar(this, Localizacion.T(claveAyuda));
                    GestorAudio.Seleccionar();
                }
                else
                {
                    ayuda.Ocultar(this);
                }
            }
        }

        if (glow != null)
        {
            // Reposo: latido lento e invitador. Cerca: arde y late con nervio.
            float baseAlfa = _lumiCerca ? alfaCerca : alfaReposo;
            float ritmo = _lumiCerca ? 5f : 2f;
            // The pulse swings ±18%: at rest 0.3 goes between about 0.25 and 0.35, clamped to
            // 0..1.
            float pulso = 1f + 0.18f * Mathf.Sin(Time.time * ritmo);
            Color c = glow.color;
            glow.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(baseAlfa * pulso));
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.88f, 0.58f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, radioActivacion);
    }
}
