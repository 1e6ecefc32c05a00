using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rescate del banco de vapor: cuando todas las luciérnagas perdidas han
/// despertado, suena el acorde de resolución, vibra y el vapor (CampoNiebla)
/// se disuelve con bocanadas, círculo a círculo de izquierda a derecha.
/// </summary>
public class RescateLuciernagas : MonoBehaviour
{
    [Tooltip("Las luciérnagas perdidas del banco de vapor.")]
    public LuciernagaPerdida[] luciernagas;
    [Tooltip("El grupo CampoNiebla del banco de vapor (se disuelve al rescatarlas).")]
    public CampoNiebla vapor;
    [Tooltip("La flor madre: destino de las rescatadas.")]
    public Transform flor;
    [Tooltip("Segundos de drenaje del vapor al disolverse.")]
    public float duracionDisolucion = 1.6f;
    [Tooltip("Sprite de mota para las bocanadas de la disolución (Glow.png).")]
    public Sprite spriteEstallido;

    public bool Completado { get; private set; }

    void Start()
    {
        // The flower is handed only to fireflies that have none, so an assignment made in the
        // Inspector is kept.
        if (luciernagas == null) return;
        foreach (var l in luciernagas)
            if (l != null && l.flor == null) l.flor = flor;
    }

    void Update()
    {
        // An empty list never completes.
        if (Completado || luciernagas == null || luciernagas.Length == 0) return;
        foreach (var l in luciernagas)
            if (l == null || l.Fase == LuciernagaPerdida.Estado.Dormida) return;

        Completado = true;
        GestorAudio.AcordeResolucion();
        // Todas han despertado: golpe + eco que se apaga solo.
        GestorVibracion.Vibracion(0.5f, 0.35f, 0.8f);
        if (vapor != null) StartCoroutine(DisolverVapor());
    }

    /// <summary>
    /// Drena todos los círculos del vapor durante duracionDisolucion, lanzando
    /// una bocanada por círculo cada 0.12 s, y después desactiva el grupo.
    /// </summary>
    IEnumerator DisolverVapor()
    {
        var circulos = new List<CirculoNiebla>(vapor.GetComponentsInChildren<CirculoNiebla>());
        // Sorting by world x gives the left-to-right order of the puffs.
        circulos.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));

        int lanzadas = 0;
        float t = 0f;
        while (t < duracionDisolucion)
        {
            t += Time.deltaTime;
            // One more circle every 0.12 s. At t = 0.3 that is 3 circles. With a duration of 1.6,
            // at most 14 circles get a puff.
            int activarHasta = Mathf.Min(circulos.Count, Mathf.FloorToInt(t / 0.12f) + 1);
            while (lanzadas < activarHasta)
            {
                var c = circulos[lanzadas];
                EstallidoNiebla.Lanzar(c.transform.position, c.radio, vapor.colorNiebla, spriteEstallido, 9);
                lanzadas++;
            }
            foreach (var c in circulos)
                c.RecibirSustain(3f * Time.deltaTime);
            yield return null;
        }

        // Turning it off removes the group from CampoNiebla.Instancias.
        vapor.gameObject.SetActive(false);
    }
}
