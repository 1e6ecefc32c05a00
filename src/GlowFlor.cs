using UnityEngine;

/// <summary>
/// Resplandor de la Flor hogar: un orbe (Glow.png) tintado a rosa cálido, separado de
/// FlorHogar. Se coloca como hijo de la flor y se queda tenue ("dormida") hasta que el
/// resolutor de nivel se completa (o no existe); entonces pulsa suave a mayor opacidad.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GlowFlor : MonoBehaviour
{
    [Tooltip("Color del halo (rosa cálido de la flor).")]
    public Color color = new Color(1f, 0.75f, 0.9f);

    [Header("Opacidad")]
    [Tooltip("Opacidad mientras la flor duerme.")]
    public float alfaTenue = 0.10f;
    [Tooltip("Opacidad base del resplandor (pulsa alrededor de este valor).")]
    public float alfaResplandor = 0.65f;

    private SpriteRenderer _sr;
    private bool _resplandece;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        // El resolutor gobierna el momento del resplandor: mientras no se completa, el
        // orbe duerme tenue; cuando se completa (o no hay resolutor), el orbe pulsa.
        ResolutorNivel resolutorRef = ResolutorNivel.Instancia;
        // Same rule as FlorHogar: with no resolver it glows from the first frame, and once latched
        // it stays on.
        if (!_resplandece && (resolutorRef == null || resolutorRef.Completado))
        {
            _resplandece = true;
        }

        float alfa;
        if (_resplandece)
        {
            // Pulso suave de la opacidad.
            float pulso = 0.8f + 0.2f * Mathf.Sin(Time.time * 3f);
            // The pulse ranges from 0.8 to 1.0 of alfaResplandor; with 0.65 that is 0.52 to 0.65.
            alfa = alfaResplandor * pulso;
        }
        else
        {
            alfa = alfaTenue;
        }

        // Alpha is rewritten every frame from these fields, so any alpha set in the inspector's
        // color is ignored.
        _sr.color = new Color(color.r, color.g, color.b, alfa);
    }
}
