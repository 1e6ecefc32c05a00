// Stand-in of the Unity engine (not the game's code): Resources read from the Resources folder
// beside the build output, JsonUtility handed on to System.Text.Json, the data path, Debug to the
// console, audio clips and sources that keep what they are handed, and scenes by build index.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Assets are built from files under the Resources folder on each load, and JSON goes through
    /// System.Text.Json. Audio calls only record state, and scene calls are handed to Motor.
    /// </summary>
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public static class Resources
    {
        static string Carpeta => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>PNG → Sprite de su tamaño (100 px por unidad); texto → TextAsset; null si no está.</summary>
        public static T Load<T>(string ruta) where T : Object
        {
            // Each call builds a new object, whereas Unity hands back the same loaded asset. A
            // sprite gets only the PNG's size, with blank pixels and a centred pivot rather than
            // its import settings.
            if (typeof(T) == typeof(Sprite))
            {
                string png = Path.Combine(Carpeta, ruta + ".png");
                if (!File.Exists(png)) return null;
                byte[] b = File.ReadAllBytes(png);
                // Ancho y alto del PNG: enteros big-endian en la cabecera IHDR.
                int w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                int h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                var sprite = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = Path.GetFileName(ruta);
                return sprite as T;
            }
            if (typeof(T) == typeof(TextAsset))
            {
                foreach (string ext in new[] { ".txt", ".json", ".csv", ".bytes" })
                {
                    string f = Path.Combine(Carpeta, ruta + ext);
                    if (File.Exists(f)) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(ruta) } as T;
                }
            }
            return null;
        }

        public static T GetBuiltinResource<T>(string ruta) where T : Object
            => typeof(T) == typeof(Font) ? new Font(Path.GetFileNameWithoutExtension(ruta)) as T : null;
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lumi");
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With fields included, public fields and public properties are both written. Unity writes
        /// public and SerializeField fields and no properties.
        /// </summary>
        static readonly JsonSerializerOptions Opciones = new JsonSerializerOptions { IncludeFields = true };
        static readonly JsonSerializerOptions OpcionesBonito = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        public static string ToJson(object obj, bool prettyPrint = false)
            => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? OpcionesBonito : Opciones);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Opciones);
    }

    public static class Debug
    {
        public static void Log(object mensaje) => Console.WriteLine(mensaje);
        public static void LogWarning(object mensaje) => Console.WriteLine("Aviso: " + mensaje);
    }

    public class AudioClip : Object
    {
        float[] _datos;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _datos = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _datos, offsetSamples * channels, Math.Min(data.Length, _datos.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_datos, offsetSamples * channels, data, 0, Math.Min(data.Length, _datos.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>Fuente de audio: no suena; guarda lo que recibe (Disparos, para el anfitrión).</summary>
    public class AudioSource : Behaviour
    {
        float _inicio;
        bool _sonando;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => _sonando && clip != null && (loop || Time.unscaledTime - _inicio < clip.length / Mathf.Max(0.01f, pitch));

        /// <summary>Clips lanzados con PlayOneShot, con su volumen (no es API de Unity).</summary>
        public readonly List<(AudioClip clip, float volumen)> Disparos = new List<(AudioClip, float)>();

        public void Play() { _sonando = true; _inicio = Time.unscaledTime; }
        public void Stop() => _sonando = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Disparos.Add((clip, volumeScale));
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Motor.Escenas.Count;
        public static Scene GetActiveScene() => Motor.EscenaActiva;
        /// <summary>Como en Unity, la escena se carga al final del frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Motor.PedirEscena(sceneBuildIndex);
        public static void LoadScene(string sceneName)
        {
            for (int i = 0; i < Motor.Escenas.Count; i++)
                if (Motor.Escenas[i] == sceneName) { Motor.PedirEscena(i); return; }
            // Unity logs an error for a scene missing from the build, but this throws.
            throw new ArgumentException("La escena " + sceneName + " no está en el build");
        }
    }
}
