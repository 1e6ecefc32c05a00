using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Vibración del mando (Gamepad.current). Dos fuentes que se suman por el máximo de cada motor:
/// un pulso con duración (<see cref="Vibracion"/>) y una vibración continua que dura mientras se pida
/// cada frame (<see cref="VibracionContinua"/>). Un objeto oculto ("GestorVibracion") las apaga a su
/// tiempo, en tiempo real (la pausa no deja el mando vibrando). Sin mando no hace nada.
/// </summary>
public static class GestorVibracion
{
    private static GameObject _objeto;
    private static Gamepad _mando;

    private static float _bajaPulso, _altaPulso, _finPulso;
    private static float _bajaContinua, _altaContinua;
    private static int _frameContinua = -10;
    private static bool _motoresEnMarcha;

    /// <summary>Motores grave (baja) y agudo (alta) a esa velocidad durante <paramref name="duracion"/> segundos.</summary>
    public static void Vibracion(float baja, float alta, float duracion)
    {
        if (!Asegurar()) return;
        // A pulse still running is neither cut short nor weakened: each motor keeps the stronger value.
        bool enCurso = Time.unscaledTime < _finPulso;
        _bajaPulso = enCurso ? Mathf.Max(_bajaPulso, baja) : baja;
        _altaPulso = enCurso ? Mathf.Max(_altaPulso, alta) : alta;
        _finPulso = Mathf.Max(_finPulso, Time.unscaledTime + duracion);
        Aplicar();
    }

    /// <summary>Vibración que dura mientras se llame cada frame; se para en cuanto pasa un frame entero sin llamadas.</summary>
    public static void VibracionContinua(float baja, float alta)
    {
        if (!Asegurar()) return;
        // Two callers in one frame share the motors: the stronger value wins.
        bool mismoFrame = _frameContinua == Time.frameCount;
        _bajaContinua = mismoFrame ? Mathf.Max(_bajaContinua, baja) : baja;
        _altaContinua = mismoFrame ? Mathf.Max(_altaContinua, alta) : alta;
        _frameContinua = Time.frameCount;
        Aplicar();
    }

    // Presets cortos de las señales del juego.
    public static void Crujido() => Vibracion(0.6f, 0.3f, 0.25f);
    public static void Cristal() => Vibracion(0.1f, 0.35f, 0.12f);
    public static void Pinchazo() => Vibracion(0.2f, 0.6f, 0.15f);
    public static void Puff() => Vibracion(0.35f, 0.1f, 0.1f);

    /// <summary>Busca el mando y crea el objeto que apaga los motores; false sin mando.</summary>
    private static bool Asegurar()
    {
        Gamepad mando = Gamepad.current;
        if (mando == null) return false;
        // A newly connected pad takes over; the old one is left still.
        if (_mando != null && _mando != mando) _mando.SetMotorSpeeds(0f, 0f);
        _mando = mando;
        if (_objeto == null)
        {
            // A fresh object starts with nothing pending (the clock may have been restarted).
            _finPulso = 0f;
            _frameContinua = -10;
            _objeto = new GameObject("GestorVibracion");
            _objeto.hideFlags = HideFlags.HideInHierarchy;
            Object.DontDestroyOnLoad(_objeto);
            _objeto.AddComponent<Actualizador>();
        }
        return true;
    }

    /// <summary>Pone en los motores el máximo de lo que sigue vivo.</summary>
    private static void Aplicar()
    {
        if (_mando == null) return;
        bool pulso = Time.unscaledTime < _finPulso;
        bool continua = ContinuaViva();
        float baja = Mathf.Max(pulso ? _bajaPulso : 0f, continua ? _bajaContinua : 0f);
        float alta = Mathf.Max(pulso ? _altaPulso : 0f, continua ? _altaContinua : 0f);
        _mando.SetMotorSpeeds(baja, alta);
        _motoresEnMarcha = baja > 0f || alta > 0f;
    }

    // A call in this frame or the previous one: the check does not depend on whether the caller's
    // Update ran before or after the updater.
    private static bool ContinuaViva() => Time.frameCount - _frameContinua <= 1;

    private class Actualizador : MonoBehaviour
    {
        private void Update()
        {
            bool activa = Time.unscaledTime < _finPulso || ContinuaViva();
            // Motors are written once more (to zero) when everything ends, then left alone.
            if (activa || _motoresEnMarcha) Aplicar();
        }

        private void OnDestroy()
        {
            // Never leave the pad rumbling when the object goes away (e.g. on quit).
            if (_mando != null) _mando.SetMotorSpeeds(0f, 0f);
        }
    }
}
