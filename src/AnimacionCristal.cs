using UnityEngine;

/// <summary>
/// Arte de los cristales: giro por ciclado de fotogramas en runtime + flote senoidal suave.
/// El SpriteRenderer es propiedad de este script mientras el cristal vive.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class AnimacionCristal : MonoBehaviour
{
    [Tooltip("Fotogramas del giro, en orden.")]
    public Sprite[] fotogramas;
    public float fotogramasPorSegundo = 10f;

    [Header("Flote")]
    public float amplitudFlote = 0.07f;
    public float frecuenciaFlote = 0.9f;

    [Tooltip("Desfase 0..1 para que los cristales de un nivel no floten ni giren sincronizados.")]
    public float fase;

    private SpriteRenderer _sr;
    private Vector3 _posBase;

    private void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        // The float works on the local position, so moving the parent is still followed.
        _posBase = transform.localPosition;
    }

    private void Update()
    {
        // The phase shifts the time by up to 10 seconds, offsetting both the spin and the float.
        float t = Time.time + fase * 10f;
        if (fotogramas != null && fotogramas.Length > 0)
        {
            int i = ((int)(t * fotogramasPorSegundo)) % fotogramas.Length;
            _sr.sprite = fotogramas[i];
        }
        float y = Mathf.Sin(t * frecuenciaFlote * Mathf.PI * 2f) * amplitudFlote;
        transform.localPosition = _posBase + new Vector3(0f, y, 0f);
    }
}
