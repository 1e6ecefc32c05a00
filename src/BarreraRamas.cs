using System.Collections;
using UnityEngine;

/// <summary>
/// Pared de ramas (docs/Niveles/Nivel4.md). Mientras está cerrada, sus Obstaculo cuentan como pared; al
/// abrirse deja de ser sólida de inmediato y se deshace en hojas, desvaneciéndose poco a poco.
/// </summary>
public class BarreraRamas : MonoBehaviour
{
    [Tooltip("Sprite de mota para las bocanadas al abrirse (Glow.png).")]
    public Sprite spriteEstallido;
    [Tooltip("Color de las bocanadas de hojas al deshacerse el muro.")]
    public Color colorEstallido = new Color(0.55f, 0.72f, 0.48f, 0.85f);
    [Tooltip("Segundos que tarda el muro en desvanecerse al abrirse.")]
    public float duracionApertura = 1.2f;

    public bool Abierta { get; private set; }

    public void Abrir()
    {
        // Calling this more than once has no effect: the walls and the fade are triggered only
        // once.
        if (Abierta) return;
        Abierta = true;

        // Los Obstaculo dejan de ser sólidos de una vez (el desvanecido es puramente visual y dura un rato).
        foreach (Obstaculo o in GetComponentsInChildren<Obstaculo>(true)) o.enabled = false;
        GestorVibracion.Crujido();
        GestorAudio.Crujido();
        StartCoroutine(Deshacerse());
    }

    // Se DESHACE: unas bocanadas de hojas (EstallidoNiebla tintado) a lo alto del muro y los sprites se
    // apagan poco a poco hasta desactivar el objeto.
    IEnumerator Deshacerse()
    {
        Obstaculo self = GetComponent<Obstaculo>();
        // Only a box shape gives the height; any other shape falls back to 4. The bursts are
        // spread over the middle 80% of that height: with a height of 4, they sit at about -1.6,
        // -0.53, 0.53 and 1.6.
        float alto = self != null && self.forma == Obstaculo.Forma.Caja ? self.tamano.y : 4f;
        for (int i = 0; i < 4; i++)
            EstallidoNiebla.Lanzar(transform.position + Vector3.up * Mathf.Lerp(-alto * 0.4f, alto * 0.4f, i / 3f),
                1.1f, colorEstallido, spriteEstallido, 7);

        SpriteRenderer[] renders = GetComponentsInChildren<SpriteRenderer>();
        // The original colours are saved so that each frame scales the original alpha. Scaling the
        // current alpha again would compound the fade.
        Color[] colores = new Color[renders.Length];
        for (int i = 0; i < renders.Length; i++) colores[i] = renders[i].color;
        float t = 0f;
        while (t < duracionApertura)
        {
            // Scaled time is used, so the fade halts while the game is paused. With a duration of
            // 0 or less, the loop is skipped and the wall vanishes at once.
            t += Time.deltaTime;
            float a = 1f - Mathf.Clamp01(t / duracionApertura);
            for (int i = 0; i < renders.Length; i++)
            {
                Color c = colores[i]; c.a *= a; renders[i].color = c;
            }
            yield return null;
        }
        // Deactivating the object also ends this coroutine.
        gameObject.SetActive(false);
    }
}
