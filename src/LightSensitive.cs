using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sensor de luz con TIEMPO DE ACTIVACIÓN (2D, Nivel 2).
///
/// La luz se aplica a los objetos para cargarlos y, al completarse, activarlos. Cada objeto
/// lleva su propia intensidadMinima: el haz solo le entrega luz si la intensidad en su punto
/// es ≥ ese mínimo. Los objetos cercanos usan mínimo bajo (fácil de activar); los lejanos,
/// mínimo alto (hay que concentrar el haz para alcanzarlo).
///
/// Estados:
///  - Acumula "exposición" mientras recibe luz con intensidad suficiente (a intensidad ×2
///    acumula el doble más rápido) y pierde exposición con velocidadDecaimiento cuando no
///    recibe luz.
///  - Al alcanzar exposición completa (tiempoActivacion) se ACTIVA y dispara alActivar.
///  - Si !permanente, al dejar de recibir luz se desactiva y vuelve a cargarse desde cero.
/// </summary>
public class LightSensitive : MonoBehaviour
{
    [Tooltip("Segundos de iluminación (a intensidad 1) necesarios para activarse.")]
    public float tiempoActivacion = 1f;

    [Tooltip("Exposición que se pierde por segundo cuando no llega luz.")]
    public float velocidadDecaimiento = 1.5f;

    [Range(0f, 1f)]
    [Tooltip("Intensidad mínima del haz que ESTE objeto necesita para cargarse. Los objetos 'lejanos' usan valores altos: exigen centrar bien la luz (Nivel 2).")]
    public float intensidadMinima;

    [Tooltip("Si está marcado, una vez activado no se desactiva al perder la luz.")]
    public bool permanente = true;

    public UnityEvent alActivar;
    public UnityEvent alDesactivar;

    /// <summary>Si está activado.</summary>
    public bool Activado { get; private set; }

    /// <summary>Exposición acumulada normalizada 0..1 respecto a tiempoActivacion, para
    /// indicar al jugador cuánto falta por iluminar.</summary>
    public float Exposicion01 => Mathf.Clamp01(_exposicion / Mathf.Max(0.01f, tiempoActivacion));

    /// <summary>Si le llegó luz en el último frame.</summary>
    public bool IluminadoAhora { get; private set; }

    /// <summary>Registro de sensores activos en escena (los consulta el haz).</summary>
    public static readonly List<LightSensitive> Instancias = new List<LightSensitive>();

    private float _exposicion;
    private bool _luzEsteFrame;

    private void OnEnable()
    {
        // Only enabled sensors are in the list, so disabled objects never receive light.
        Instancias.Add(this);
    }

    private void OnDisable()
    {
        Instancias.Remove(this);
        IluminadoAhora = false;
        _luzEsteFrame = false;
    }

    /// <summary>
    /// Llamado por el haz cada frame que este objeto recibe luz con intensidad suficiente.
    /// Acumula exposición proporcional a la intensidad (×2 ⇒ el doble de rápido).
    /// </summary>
    public void RecibirLuz(float intensidad)
    {
        _luzEsteFrame = true;
        if (!Activado)
        {
            // Exposure is in intensity-seconds. At intensity 0.5 with tiempoActivacion 1, charging
            // takes 2 s.
            _exposicion += intensidad * Time.deltaTime;
        }
    }

    private void LateUpdate()
    {
        // The flag was set during this frame's Update calls. Reading it in LateUpdate assumes the
        // beam runs first.
        IluminadoAhora = _luzEsteFrame;

        if (!Activado)
        {
            if (!_luzEsteFrame)
            {
                _exposicion = Mathf.Max(0f, _exposicion - velocidadDecaimiento * Time.deltaTime);
            }
            else if (_exposicion >= tiempoActivacion)
            {
                Activado = true;
                // Activado is set before the event so listeners already see the sensor as active.
                alActivar?.Invoke();
            }
        }
        else if (!permanente && !_luzEsteFrame)
        {
            Desactivar();
        }

        // Resetear la bandera cada frame: si nadie la vuelve a marcar significa que no hay luz.
        _luzEsteFrame = false;
    }

    /// <summary>Desactiva el sensor (si está activado) y dispara alDesactivar. Público
    /// para que puzzles o eventos externos puedan apagarlo sin esperar a la pérdida de luz.</summary>
    public void Desactivar()
    {
        if (!Activado) return;

        Activado = false;
        _exposicion = 0f;
        alDesactivar?.Invoke();
    }

    /// <summary>Reinicia el sensor y su exposición sin disparar eventos.</summary>
    public void Reiniciar()
    {
        Activado = false;
        // Unlike Desactivar, this resets even when the sensor is inactive and raises no event.
        _exposicion = 0f;
    }
}
