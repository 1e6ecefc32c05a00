using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hace aflorar hojitas sueltas de los círculos de niebla mientras el viento
/// los dispersa. Observa la densidad de cada CirculoNiebla bajo los CampoNiebla
/// de la escena (un CampoNiebla es padre de sus círculos; se saltan los campos
/// que apagan flores): cada vez que la densidad cae, emite hojas en proporción
/// al descenso, acumulando la parte fraccionaria y con un tope por frame.
/// </summary>
public class HojasAlSoplar : MonoBehaviour
{
    [Tooltip("Sprites de hojita suelta (variantes de color). Se elige uno al azar por hoja.")]
    public Sprite[] sprites;

    [Tooltip("Hojas emitidas por cada 1.0 de densidad dispersada (total a lo largo del soplo).")]
    public float hojasPorDensidad = 18f;

    [Tooltip("Tope de hojas emitidas en un mismo frame por círculo (evita ráfagas).")]
    public int maxPorFrame = 4;

    [Tooltip("Escala de la hojita (sprite ~0.64×0.4 u a ppu 100): mín y máx.")]
    public float escalaMin = 0.6f;
    public float escalaMax = 1f;

    private class Seguido
    {
        public CirculoNiebla circulo;
        public float densidadPrevia;
        public float acumulado;
    }

    private readonly List<Seguido> _seguidos = new List<Seguido>();

    private void Start()
    {
        // Circles are collected once here; circles spawned later are never tracked.
        CampoNiebla[] campos = FindObjectsByType<CampoNiebla>(FindObjectsSortMode.None);
        foreach (CampoNiebla campo in campos)
        {
            if (campo.apagaFlores)
            {
                continue; // los campos que apagan flores no sueltan hojas.
            }
            CirculoNiebla[] circulos = campo.GetComponentsInChildren<CirculoNiebla>();
            foreach (CirculoNiebla circulo in circulos)
            {
                // The starting density is recorded so the first frame does not count the existing
                // level as a drop.
                _seguidos.Add(new Seguido
                {
                    circulo = circulo,
                    densidadPrevia = circulo.Densidad
                });
            }
        }
        // Disabling stops Update; the leaves simply never appear.
        if (_seguidos.Count == 0 || sprites == null || sprites.Length == 0)
        {
            // Sin nada q seguir o sin sprites: desactiva el update sin romper
            // el resto del sistema (la hoja simplemente no aparece).
            enabled = false;
        }
    }

    private void Update()
    {
        for (int i = 0; i < _seguidos.Count; i++)
        {
            Seguido s = _seguidos[i];
            // Destroyed circles compare equal to null under Unity and are skipped without removing
            // their entries.
            if (s.circulo == null)
            {
                continue;
            }
            float d = s.circulo.Densidad;
            float baja = s.densidadPrevia - d;
            if (baja > 0f)
            {
                // Solo cuenta cuando DESCIENDE (puff o sustain): la remontada
                // por regeneración no emite.
                s.acumulado += baja * hojasPorDensidad;
                // Example: a 0.1 drop at 18 gives 1.8; one leaf is emitted and 0.8 carries over.
                int emitir = Mathf.FloorToInt(s.acumulado);
                if (emitir > 0)
                {
                    s.acumulado -= emitir;
                    // Anything above the cap is dropped, not carried over, because the full count
                    // was already taken off the accumulator.
                    Emitir(s.circulo, Mathf.Min(emitir, maxPorFrame));
                }
            }
            // Updated every frame, including rises, so regeneration is never counted as a later
            // drop.
            s.densidadPrevia = d;
        }
    }

    private void Emitir(CirculoNiebla circulo, int cantidad)
    {
        for (int i = 0; i < cantidad; i++)
        {
            // Nace dentro del propio sitio de niebla (borde/interior).
            Vector2 offset = Random.insideUnitCircle * circulo.radio * 0.8f;
            Vector3 pos = circulo.transform.position + (Vector3)offset;
            Sprite sprite = sprites[Random.Range(0, sprites.Length)];
            // Deriva lenta, sobre todo hacia la derecha y hacia arriba.
            Vector2 impulso = new Vector2(Random.Range(-0.7f, 1.3f), Random.Range(0.3f, 1.1f));
            float escala = Random.Range(escalaMin, escalaMax);
            HojaRevoloteo.Lanzar(pos, sprite, Color.white, escala, impulso);
        }
    }
}
