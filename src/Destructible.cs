using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Algo del mundo que el viento puede romper, como una puerta pesada entre salas.
/// Lleva este componente y un BoxCollider2D sólido (isTrigger desactivado); si
/// <see cref="soloSeRompeIluminada"/> está activo, también un LightSensitive.
/// El puff RESTA un punto de vida y el sustain resta el daño recibido; en 0 se
/// ROMPE: animación de encogimiento y destrucción (Destroy) a los ~0.4 s.
/// Si está protegida por la oscuridad, el viento solo la hace temblar (con
/// vibración y golpe sordo en el puff) — feedback táctil: cero UI, cero textos.
/// </summary>
public class Destructible : MonoBehaviour
{
    /// <summary>
    /// Holds only enabled instances; PuntoBloqueado walks this list.
    /// </summary>
    public static readonly List<Destructible> Instancias = new List<Destructible>();

    [Tooltip("Mecánica del Nivel 6: el viento solo la daña mientras la linterna la ilumina. Sin luz, el golpe solo la hace temblar (feedback sin texto).")]
    public bool soloSeRompeIluminada;

    [Tooltip("Puffs que aguanta antes de romperse (1-2 según el plan).")]
    public int puntosVida = 1;

    [Tooltip("Daño por segundo que inflige el sustain mantenido encima.")]
    public float danoSustainPorSegundo = 0.6f;

    [Tooltip("Radio en el que bloquea el paso de Lumi mientras esté intacto.")]
    public float radioBloqueo = 1.5f;

    public bool Rota { get; private set; }

    private float _vida;
    private LightSensitive _sensor;
    private Vector3 _posicionBase;
    private Coroutine _temblor;

    private void Awake()
    {
        // Health is a float so sustain damage can take off fractions of a point.
        _vida = puntosVida;
        _sensor = GetComponent<LightSensitive>();
        _posicionBase = transform.localPosition;
    }

    /// <summary>
    /// With the flag on and no sensor, the object counts as always dark and never breaks.
    /// </summary>
    private bool ProtegidaPorLaOscuridad => soloSeRompeIluminada && (_sensor == null || !_sensor.IluminadoAhora);

    private void OnEnable() => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    public void RecibirPuff()
    {
        // Once broken, all wind is ignored while the shrink animation runs.
        if (Rota)
        {
            return;
        }
        if (ProtegidaPorLaOscuridad)
        {
            Temblar(conVibracion: true);
            return;
        }
        _vida--;
        ComprobarRuptura();
    }

    public void RecibirSustain(float dano)
    {
        if (Rota)
        {
            return;
        }
        if (ProtegidaPorLaOscuridad)
        {
            Temblar(conVibracion: false);
            return;
        }
        // The caller supplies the damage amount; this method does not scale by time.
        _vida -= dano;
        ComprobarRuptura();
    }

    /// <summary>Feedback del viento que no puede romper (a oscuras): un temblor apagado, con vibración y golpe sordo si se pide, sin barra ni textos.</summary>
    private void Temblar(bool conVibracion)
    {
        // A tremble already running swallows new hits, including their vibration and sound.
        if (_temblor != null)
        {
            return;
        }
        if (conVibracion)
        {
            GestorVibracion.Vibracion(0.25f, 0.08f, 0.12f);
            GestorAudio.GolpeSordo();
        }
        _temblor = StartCoroutine(AnimacionTemblor());
    }

    private System.Collections.IEnumerator AnimacionTemblor()
    {
        // Lasts about 0.22 s, with the jitter shrinking linearly from 0.05 units to 0.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.22f)
        {
            float empuje = 0.05f * (1f - t);
            transform.localPosition = _posicionBase + (Vector3)(Random.insideUnitCircle * empuje);
            yield return null;
        }
        transform.localPosition = _posicionBase;
        _temblor = null;
    }

    private void ComprobarRuptura()
    {
        // Breaks at zero or below, so one puff with 1 point of health breaks it at once.
        if (_vida > 0f)
        {
            return;
        }
        Rota = true;
        // Stops a running tremble and restores the base position so the shrink starts from the
        // resting spot.
        if (_temblor != null)
        {
            StopCoroutine(_temblor);
            transform.localPosition = _posicionBase;
            _temblor = null;
        }
        Debug.Log("[Lumi] ¡" + name + " rota!");
        GestorVibracion.Crujido();
        GestorAudio.Crujido();
        StartCoroutine(AnimacionRuptura());
    }

    private System.Collections.IEnumerator AnimacionRuptura()
    {
        Vector3 escalaInicial = transform.localScale;
        // The scale reaches zero over about 0.4 s; the object is then destroyed.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.4f)
        {
            transform.localScale = escalaInicial * (1f - t);
            yield return null;
        }
        Destroy(gameObject);
    }

    public bool Bloquea(Vector2 punto)
    {
        // Blocking ends the moment it breaks, before the shrink animation finishes.
        return !Rota && Vector2.Distance(punto, transform.position) <= radioBloqueo;
    }

    /// <summary>Si algún destructible intacto bloquea el punto.</summary>
    public static bool PuntoBloqueado(Vector2 punto)
    {
        for (int i = 0; i < Instancias.Count; i++)
        {
            if (Instancias[i].Bloquea(punto))
            {
                return true;
            }
        }
        return false;
    }
}
