/*
 * Plays the level-end sequence at most once, started by the resolver's alCompletarTodas event. It
 * pulses every crystal from left to right with golden bursts, then eases the main camera's size
 * and position toward the home flower while raising the global light, holds, eases back and
 * restores the starting values. The camera-follow component is switched off for the camera moves
 * and switched back on at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// La entrega escénica del cierre del nivel. Se dispara con
/// ResolutorNivel.alCompletarTodas: los cristales pulsan en cascada de izquierda a
/// derecha con un estallido de motas doradas, un zoom lento con deriva hacia la
/// flor hogar y vuelta, y un empuje de la luz global (Light2D "LuzGlobal").
/// </summary>
public class CoreografiaFinal : MonoBehaviour
{
    [Header("Cámara")]
    [Tooltip("Tamaño ortográfico del zoom de contemplación (base: 5).")]
    public float zoomObjetivo = 4.3f;
    [Tooltip("Magnitud de la deriva del centro de cámara hacia la flor madre.")]
    public float derivaHaciaFlor = 1.2f;
    public float duracionZoom = 2.5f;
    public float sosten = 2.0f;

    [Header("Cascada")]
    [Tooltip("Segundos entre el pulso de un cristal y el siguiente.")]
    public float cadenciaCascada = 0.45f;

    [Header("Luz")]
    [Tooltip("Subida relativa de la luz global en el clímax (0.15 = +15%).")]
    public float subidaLuz = 0.15f;

    [Tooltip("Sprite de mota para los brotes dorados (Glow.png).")]
    public Sprite spriteMotas;

    private bool _lanzada;

    private void Start()
    {
        ResolutorNivel resolutor = ResolutorNivel.Instancia;
        // With no resolver at Start, no listener is attached, so the sequence runs only if Lanzar
        // is called directly.
        if (resolutor != null)
        {
            resolutor.alCompletarTodas.AddListener(Lanzar);
        }
    }

    /// <summary>Lanza la coreografía una única vez.</summary>
    public void Lanzar()
    {
        // Guards against a second run, for example if the completion event fires twice.
        if (_lanzada)
        {
            return;
        }
        _lanzada = true;
        StartCoroutine(Coreografia());
    }

    private IEnumerator Coreografia()
    {
        ResolutorNivel resolutor = ResolutorNivel.Instancia;
        Camera cam = Camera.main;
        Light2D luz = null;
        GameObject luzGO = GameObject.Find("LuzGlobal");
        if (luzGO != null)
        {
            luz = luzGO.GetComponent<Light2D>();
        }

        // Cascada: de izquierda a derecha según la posición de cada cristal.
        if (resolutor != null)
        {
            // The crystals are copied into a new list so that sorting does not reorder the
            // resolver's own collection.
            List<Cristal> enOrden = new List<Cristal>(resolutor.CristalesEnOrden());
            // Sorting by world x makes the cascade run left to right whatever order the resolver
            // returns.
            enOrden.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            for (int i = 0; i < enOrden.Count; i++)
            {
                Cristal c = enOrden[i];
                if (c != null)
                {
                    c.MostrarPista();
                    if (spriteMotas != null)
                    {
                        EstallidoNiebla.Lanzar(c.transform.position, 1.2f,
                            new Color(1.00f, 0.88f, 0.50f, 0.8f), spriteMotas, 7);
                    }
                }
                // The wait also happens for null entries, so the gaps between pulses stay evenly
                // spaced.
                yield return new WaitForSeconds(cadenciaCascada);
            }
        }
        // Without a main camera, the cascade still plays but the zoom and light phases are
        // skipped.
        if (cam == null)
        {
            yield break;
        }

        SeguirCamara seguir = cam.GetComponent<SeguirCamara>();
        if (seguir != null)
        {
            // The follow component is turned off here; otherwise it would overwrite the position
            // set each frame below.
            seguir.enabled = false;
        }
        float ortoBase = cam.orthographicSize;
        Vector3 posBase = cam.transform.position;

        FlorHogar flor = FindFirstObjectByType<FlorHogar>();
        Vector3 posObjetivo = posBase;
        if (flor != null)
        {
            // Casting to Vector2 drops z, so the drift is planar and posObjetivo keeps the
            // camera's depth. If the flower is 3 units away and derivaHaciaFlor is 1.2, the camera
            // moves 1.2 units toward it. If the flower is 0.5 away, the camera moves 0.5 units and
            // ends centred on it.
            Vector2 hacia = flor.transform.position - posBase;
            // Skips normalizing a near-zero vector when the camera already sits on the flower.
            if (hacia.magnitude > 0.01f)
            {
                posObjetivo = posBase + (Vector3)(hacia.normalized * Mathf.Min(derivaHaciaFlor, hacia.magnitude));
            }
        }
        float luzBase = luz != null ? luz.intensity : 1f;

        // Zoom SmoothStep hacia el objetivo + luz al alza.
        float t = 0f;
        while (t < duracionZoom)
        {
            float p = Mathf.SmoothStep(0f, 1f, t / duracionZoom);
            cam.orthographicSize = Mathf.Lerp(ortoBase, zoomObjetivo, p);
            cam.transform.position = Vector3.Lerp(posBase, posObjetivo, p);
            if (luz != null)
            {
                // With subidaLuz 0.15, the intensity reaches 1.15 times its base value at p = 1.
                luz.intensity = luzBase * (1f + subidaLuz * p);
            }
            yield return null;
            // Time is advanced after the yield, so the first frame uses p = 0. The loop can
            // therefore end with p slightly below 1.
            t += Time.deltaTime;
        }

        // Sostén en el clímax: la cámara queda quieta.
        yield return new WaitForSeconds(sosten);

        // Vuelta con la misma curva.
        float duracionVuelta = duracionZoom * 0.8f;
        // The return lasts 0.8 times the zoom duration: 2.5 s gives 2.0 s.
        t = 0f;
        while (t < duracionVuelta)
        {
            float p = Mathf.SmoothStep(0f, 1f, t / duracionVuelta);
            cam.orthographicSize = Mathf.Lerp(zoomObjetivo, ortoBase, p);
            cam.transform.position = Vector3.Lerp(posObjetivo, posBase, p);
            if (luz != null)
            {
                luz.intensity = luzBase * (1f + subidaLuz * (1f - p));
            }
            yield return null;
            t += Time.deltaTime;
        }

        // Exact restore is needed because the return loop stops before p reaches 1.
        cam.orthographicSize = ortoBase;
        cam.transform.position = posBase;
        if (luz != null)
        {
            luz.intensity = luzBase;
        }
        if (seguir != null)
        {
            seguir.enabled = true;
        }
    }
}
