using UnityEngine;

/// <summary>
/// Danza de celebración al llegar Lumi a la flor: suena la melodía final, vibra el mando
/// y brotan de la flor las luciérnagas rescatadas, que bailan en corro y ascienden en espiral hasta un techo.
/// Solo bailan las luciérnagas guardadas con el prefijo de esta escena
/// (SistemaGuardado.LuciernagasConPrefijo).
/// </summary>
public class CelebracionLuciernagas : MonoBehaviour
{
    [Tooltip("Fotogramas de Lumi para las luciérnagas bailarinas.")]
    public Sprite[] fotogramas;
    [Tooltip("Glow radial compartido.")]
    public Sprite spriteGlow;
    [Tooltip("Radio inicial del corro alrededor de la flor.")]
    public float radioBaile = 1.6f;
    [Tooltip("Vueltas por segundo del corro.")]
    public float velocidadGiro = 0.45f;
    [Tooltip("Velocidad de ascenso de la espiral (u/s).")]
    public float ascenso = 0.55f;
    [Tooltip("Techo del ascenso: las bailarinas se quedan danzando en corro a esta altura sobre la flor.")]
    public float alturaMaxima = 3.2f;

    static readonly Color[] Tintes = {
        new Color(1f, 0.95f, 0.7f), new Color(1f, 0.82f, 0.55f),
        new Color(0.95f, 0.9f, 1f), new Color(0.8f, 1f, 0.85f)
    };

    Transform[] _bailarinas;
    float[] _fase;
    Vector3 _centro;
    float _tiempo = -1f;

    void Start()
    {
        FlorHogar flor = FindFirstObjectByType<FlorHogar>();
        if (flor != null) flor.alLlegarLumi.AddListener(Comenzar);
    }

    void Comenzar()
    {
        // The dance starts only once; _tiempo at -1 means it has not started yet.
        if (_tiempo >= 0f) return;
        _tiempo = 0f;
        FlorHogar flor = FindFirstObjectByType<FlorHogar>();
        _centro = flor != null ? flor.transform.position : transform.position;
        // Una bailarina por cada luciérnaga guardada con el prefijo de esta escena.
        int n = SistemaGuardado.LuciernagasConPrefijo(gameObject.scene.name);
        // When n is 0, no dancer is created, but the melody and the vibration still play.
        _bailarinas = new Transform[n];
        _fase = new float[n];
        for (int i = 0; i < n; i++)
        {
            GameObject b = new GameObject("Bailarina_" + i.ToString("00"));
            b.transform.position = _centro;
            b.transform.localScale = Vector3.one * 0.55f;
            SpriteRenderer sr = b.AddComponent<SpriteRenderer>();
            sr.sortingOrder = 6; // por debajo de Lumi
            sr.color = Tintes[i % Tintes.Length];
            if (fotogramas != null && fotogramas.Length > 0)
            {
                sr.sprite = fotogramas[0];
                b.AddComponent<AnimacionLumi>().fotogramas = fotogramas;
            }
            if (spriteGlow != null)
            {
                GameObject glow = new GameObject("Glow");
                glow.transform.SetParent(b.transform, false);
                glow.transform.localScale = Vector3.one * 0.9f;
                SpriteRenderer gsr = glow.AddComponent<SpriteRenderer>();
                gsr.sprite = spriteGlow;
                gsr.color = new Color(1f, 0.9f, 0.55f, 0.4f);
                // The glow, at 5, is drawn behind its dancer, which is at 6.
                gsr.sortingOrder = 5;
            }
            // The phases are spread evenly around the ring: with n = 4 they are 0, π/2, π and
            // 3π/2.
            _fase[i] = (float)i / n * Mathf.PI * 2f;
            _bailarinas[i] = b.transform;
        }
        GestorAudio.MelodiaFinal();
        GestorVibracion.Vibracion(0.25f, 0.5f, 0.6f);
    }

    void Update()
    {
        if (_tiempo < 0f || _bailarinas == null) return;
        _tiempo += Time.deltaTime;
        for (int i = 0; i < _bailarinas.Length; i++)
        {
            // Dancers that have been destroyed are skipped.
            if (_bailarinas[i] == null) continue;
            Transform b = _bailarinas[i];
            // The radius and the climb rate ramp up from 0 to full over the first 1.2 s.
            float crece = Mathf.Clamp01(_tiempo / 1.2f);
            // radio pulsa suavemente: corro vivo, no rígido
            float radio = radioBaile * crece * (1f + 0.12f * Mathf.Sin(_tiempo * 2.3f + _fase[i] * 3f));
            float ang = _fase[i] + _tiempo * velocidadGiro * Mathf.PI * 2f;
            // ascenso limitado por el techo: las bailarinas quedan danzando arriba
            float alturaActual = Mathf.Min(_tiempo * ascenso * crece, alturaMaxima);
            b.position = _centro + new Vector3(
                Mathf.Cos(ang) * radio,
                alturaActual + Mathf.Sin(ang) * radio * 0.35f, // elipse apretada en vertical
                0f);
        }
    }
}
