using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sonidos del juego, sintetizados por código (sin archivos de audio): notas de la pentatónica de Do
/// (Do Re Mi Sol La), acordes y melodía con esas mismas notas, y golpes de ruido breves.
/// Suenan por un AudioSource de un objeto oculto ("GestorAudio") que se crea al primer uso y sobrevive a
/// los cambios de escena; el viento continuo tiene su propio AudioSource en bucle.
/// Cada clip se genera una vez y se reutiliza; se llama como la señal ("Chispa", "NotaCristal2"...).
/// </summary>
public static class GestorAudio
{
    private const int Frecuencia = 44100;

    /// <summary>Do5 Re5 Mi5 Sol5 La5: los grados 0..4 de Cristal.gradoNota.</summary>
    private static readonly float[] Escala = { 523.25f, 587.33f, 659.25f, 783.99f, 880f };

    /// <summary>Volumen que pierde el viento por segundo (tiempo real) cuando dejan de pedirlo.</summary>
    private const float VelocidadFundidoViento = 2f;

    private static GameObject _objeto;
    private static AudioSource _fuente;
    private static AudioSource _fuenteViento;
    private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

    private static float _volumenViento;
    private static int _frameViento = -10;
    private static bool _vientoSonando;

    // ------------------------------------------------------------------ Señales

    public static void Seleccionar() =>
        Sonar(Clip("Seleccionar", 0.15f, d => Nota(d, 0f, Escala[3], 0.15f, 1f)), 0.35f);

    /// <summary>Nota de un cristal: grado pentatónico 0..4 (Do Re Mi Sol La); los mayores dan la vuelta.</summary>
    public static void NotaCristal(int grado)
    {
        int g = ((grado % Escala.Length) + Escala.Length) % Escala.Length;
        Sonar(Clip("NotaCristal" + g, 1.2f, d => Nota(d, 0f, Escala[g], 1.2f, 1f)), 0.6f);
    }

    /// <summary>Chispa de recogida: arpegio rápido y agudo (Mi Sol La una octava arriba).</summary>
    public static void Chispa() =>
        Sonar(Clip("Chispa", 0.4f, d =>
        {
            Nota(d, 0f, Escala[2] * 2f, 0.25f, 0.7f);
            Nota(d, 0.05f, Escala[3] * 2f, 0.25f, 0.7f);
            Nota(d, 0.1f, Escala[4] * 2f, 0.3f, 0.7f);
        }), 0.5f);

    /// <summary>Llamada de socorro de Lumi atrapada: La que cae a Mi, dos veces.</summary>
    public static void Socorro() =>
        Sonar(Clip("Socorro", 0.8f, d =>
        {
            Nota(d, 0f, Escala[4], 0.2f, 1f);
            Nota(d, 0.18f, Escala[2], 0.2f, 1f);
            Nota(d, 0.42f, Escala[4], 0.2f, 0.8f);
            Nota(d, 0.6f, Escala[2], 0.2f, 0.8f);
        }), 0.45f);

    /// <summary>Pinchazo de la zarza: chasquido brillante con un Mi agudo muy corto.</summary>
    public static void Pinchazo() =>
        Sonar(Clip("Pinchazo", 0.15f, d =>
        {
            Ruido(d, 0f, 0.08f, 1f, 1f);
            Nota(d, 0f, Escala[2] * 2f, 0.12f, 0.5f);
        }), 0.5f);

    /// <summary>Acorde de resolución de un puzzle: Do Mi Sol Do arpegiados.</summary>
    public static void AcordeResolucion() =>
        Sonar(Clip("AcordeResolucion", 1.8f, d =>
        {
            Nota(d, 0f, Escala[0], 1.6f, 0.5f);
            Nota(d, 0.07f, Escala[2], 1.6f, 0.5f);
            Nota(d, 0.14f, Escala[3], 1.6f, 0.5f);
            Nota(d, 0.21f, Escala[0] * 2f, 1.5f, 0.5f);
        }), 0.6f);

    /// <summary>Acorde de la flor hogar: Do grave con Do Mi Sol La a la vez.</summary>
    public static void AcordeFlor() =>
        Sonar(Clip("AcordeFlor", 2.2f, d =>
        {
            Nota(d, 0f, Escala[0] * 0.5f, 2.2f, 0.5f);
            Nota(d, 0f, Escala[0], 2f, 0.4f);
            Nota(d, 0f, Escala[2], 2f, 0.4f);
            Nota(d, 0f, Escala[3], 2f, 0.4f);
            Nota(d, 0f, Escala[4], 2f, 0.3f);
        }), 0.6f);

    /// <summary>Melodía de la celebración final, con las notas de la escala.</summary>
    public static void MelodiaFinal()
    {
        // Do Mi Sol La Sol Mi Sol Do'
        float[] frase = { Escala[0], Escala[2], Escala[3], Escala[4], Escala[3], Escala[2], Escala[3], Escala[0] * 2f };
        const float paso = 0.22f;
        Sonar(Clip("MelodiaFinal", paso * frase.Length + 1.2f, d =>
        {
            for (int i = 0; i < frase.Length; i++)
            {
                // The last note rings longer to close the phrase.
                float duracion = i == frase.Length - 1 ? 1.2f : 0.5f;
                Nota(d, i * paso, frase[i], duracion, 0.7f);
            }
        }), 0.6f);
    }

    /// <summary>Crujido de algo que se rompe: ruido áspero que se apaga.</summary>
    public static void Crujido() =>
        Sonar(Clip("Crujido", 0.35f, d =>
        {
            Ruido(d, 0f, 0.35f, 1f, 0.5f);
            Ruido(d, 0.06f, 0.2f, 0.6f, 0.9f);
        }), 0.6f);

    /// <summary>Golpe sordo: ruido muy filtrado con un latido grave.</summary>
    public static void GolpeSordo() =>
        Sonar(Clip("GolpeSordo", 0.2f, d =>
        {
            Ruido(d, 0f, 0.18f, 1f, 0.04f);
            Nota(d, 0f, 90f, 0.2f, 0.6f);
        }), 0.6f);

    /// <summary>Soplo del viento: ruido suave y filtrado.</summary>
    public static void Puff() =>
        Sonar(Clip("Puff", 0.3f, d => Ruido(d, 0f, 0.3f, 1f, 0.08f)), 0.5f);

    /// <summary>
    /// Viento mantenido: suena en bucle con este volumen mientras se llame cada frame; sin llamadas
    /// se desvanece y se para.
    /// </summary>
    public static void VientoContinuo(float volumen)
    {
        Asegurar();
        // Breeze and sustain may both call in one frame: the louder one wins.
        _volumenViento = _frameViento == Time.frameCount ? Mathf.Max(_volumenViento, volumen) : volumen;
        _frameViento = Time.frameCount;
        _fuenteViento.volume = _volumenViento;
        if (!_vientoSonando)
        {
            _fuenteViento.clip = Clip("VientoContinuo", 2f, d =>
            {
                Ruido(d, 0f, 2f, 1f, 0.06f, conCaida: false);
                // One whole swell per loop, so the seam does not jump.
                for (int i = 0; i < d.Length; i++)
                    d[i] *= 0.75f + 0.25f * Mathf.Sin(2f * Mathf.PI * i / d.Length);
            });
            _fuenteViento.Play();
            _vientoSonando = true;
        }
    }

    // ------------------------------------------------------------------ Reproducción

    private static void Asegurar()
    {
        // A destroyed object compares equal to null: it is built again.
        if (_objeto != null) return;
        _objeto = new GameObject("GestorAudio");
        _objeto.hideFlags = HideFlags.HideInHierarchy;
        Object.DontDestroyOnLoad(_objeto);
        _fuente = _objeto.AddComponent<AudioSource>();
        _fuente.playOnAwake = false;
        _fuenteViento = _objeto.AddComponent<AudioSource>();
        _fuenteViento.playOnAwake = false;
        _fuenteViento.loop = true;
        _vientoSonando = false;
        _frameViento = -10;
        _objeto.AddComponent<FundidoViento>();
    }

    private static void Sonar(AudioClip clip, float volumen)
    {
        Asegurar();
        _fuente.PlayOneShot(clip, volumen);
    }

    /// <summary>Devuelve el clip guardado con ese nombre o lo compone, normaliza y guarda.</summary>
    private static AudioClip Clip(string nombre, float duracion, System.Action<float[]> componer)
    {
        if (_clips.TryGetValue(nombre, out AudioClip guardado) && guardado != null) return guardado;
        float[] datos = new float[Mathf.CeilToInt(duracion * Frecuencia)];
        componer(datos);
        // Peak at 0.9: the loudness of each cue is set by its PlayOneShot volume alone.
        float pico = 0f;
        for (int i = 0; i < datos.Length; i++) pico = Mathf.Max(pico, Mathf.Abs(datos[i]));
        if (pico > 0f)
            for (int i = 0; i < datos.Length; i++) datos[i] *= 0.9f / pico;
        AudioClip clip = AudioClip.Create(nombre, datos.Length, 1, Frecuencia, false);
        clip.SetData(datos, 0);
        _clips[nombre] = clip;
        return clip;
    }

    /// <summary>Suma una nota senoidal con envolvente suave (ataque corto, caída exponencial, cierre a cero).</summary>
    private static void Nota(float[] d, float inicio, float frecuencia, float duracion, float volumen)
    {
        int desde = Mathf.RoundToInt(inicio * Frecuencia);
        int largo = Mathf.RoundToInt(duracion * Frecuencia);
        for (int i = 0; i < largo && desde + i < d.Length; i++)
        {
            float t = i / (float)Frecuencia;
            float envolvente = Mathf.Min(1f, t / 0.008f) * Mathf.Exp(-3f * t / duracion) * (1f - i / (float)largo);
            float fase = 2f * Mathf.PI * frecuencia * t;
            // A soft octave overtone gives the glassy tone.
            d[desde + i] += volumen * envolvente * (Mathf.Sin(fase) + 0.2f * Mathf.Sin(2f * fase));
        }
    }

    /// <summary>
    /// Suma un golpe de ruido. <paramref name="filtro"/> es un paso bajo de un polo: 1 = ruido blanco
    /// (chasquido), cerca de 0 = sordo.
    /// </summary>
    private static void Ruido(float[] d, float inicio, float duracion, float volumen, float filtro, bool conCaida = true)
    {
        // Fixed seed: the same knock every time the clip is built.
        System.Random azar = new System.Random(17);
        int desde = Mathf.RoundToInt(inicio * Frecuencia);
        int largo = Mathf.RoundToInt(duracion * Frecuencia);
        float suave = 0f;
        for (int i = 0; i < largo && desde + i < d.Length; i++)
        {
            float t = i / (float)Frecuencia;
            suave += filtro * ((float)(azar.NextDouble() * 2.0 - 1.0) - suave);
            float envolvente = conCaida
                ? Mathf.Min(1f, t / 0.003f) * Mathf.Exp(-5f * t / duracion) * (1f - i / (float)largo)
                : 1f;
            d[desde + i] += volumen * envolvente * suave;
        }
    }

    /// <summary>Baja el viento cuando nadie lo pidió en este frame ni en el anterior, y lo para en 0.</summary>
    private class FundidoViento : MonoBehaviour
    {
        private void Update()
        {
            if (!_vientoSonando || Time.frameCount - _frameViento <= 1) return;
            // Real time: the wind also fades out while the game is paused.
            _fuenteViento.volume = Mathf.MoveTowards(_fuenteViento.volume, 0f, VelocidadFundidoViento * Time.unscaledDeltaTime);
            if (_fuenteViento.volume <= 0f)
            {
                _fuenteViento.Stop();
                _vientoSonando = false;
            }
        }
    }
}
