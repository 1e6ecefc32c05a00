/*
 * Toggles a recording mode with F9 that hides the on-screen HUD and takes over the main camera. On
 * entry, Alternar disables each enabled overlay canvas and records it. It also turns off
 * SeguirCamara, saves the camera's size and position, and applies zoomCine. While Activo is true,
 * Update eases the camera toward Lumi inside the level's horizontal bounds. The next toggle
 * re-enables only the recorded canvases, restores the saved size and position, and re-enables
 * SeguirCamara.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Modo cine (F9): oculta el HUD y encuadra a LUMI con zoom propio para grabar
/// sin interfaz. F9 de nuevo restaura HUD, cámara y encuadre.
/// </summary>
public class ModoCine : MonoBehaviour
{
    [Tooltip("Suavizado del seguimiento de Lumi (mayor = más pegado).")]
    public float suavizado = 2.2f;
    [Tooltip("Tamaño ortográfico en modo cine (0 = mantener el del juego).")]
    public float zoomCine = 4.5f;
    [Tooltip("La cámara también sigue a Lumi en VERTICAL (suave, limitado).")]
    public bool seguirVertical = true;

    public bool Activo { get; private set; }

    private SeguirCamara _seguir;
    private float _ortoPrevio;
    private Vector3 _posPrevia;
    private Transform _lumi;
    private readonly List<Canvas> _ocultos = new List<Canvas>();

    private void Update()
    {
        var kb = Keyboard.current;
        if (kb != null && kb.f9Key.wasPressedThisFrame) Alternar();
        if (!Activo) return;

        // En cine la cámara NO está pegada a Lumi: la sigue con un suavizado exponencial.
        var cam = Camera.main;
        if (cam == null) return;
        // Lumi is looked up lazily and cached. Until one exists, the camera stays where it is.
        if (_lumi == null)
        {
            var c = FindFirstObjectByType<ComportamientoLumi>();
            if (c == null) return;
            _lumi = c.transform;
        }
        // The camera centre is clamped so the view edge stays 0.1 inside 75.85, the same fallback
        // half width SeguirCamara uses. For example, size 4.5 at a 16:9 aspect shows a half width
        // of 8, so the limit is 67.75.
        float limite = 75.85f - cam.orthographicSize * cam.aspect - 0.1f;
        float x = Mathf.Clamp(_lumi.position.x, -limite, limite);
        // Lumi's height is damped to 45% and capped at ±1.2. For example, y = 2 gives 0.9, and y =
        // 4 gives 1.2.
        float y = seguirVertical
            ? Mathf.Clamp(_lumi.position.y * 0.45f, -1.2f, 1.2f) : 0f;
        Vector3 objetivo = new Vector3(x, y, cam.transform.position.z);
        // The blend factor 1 − e^(−k·dt) makes the easing independent of frame rate. With
        // suavizado 2.2 at 60 fps, the camera closes about 3.6% of the gap each frame.
        cam.transform.position = Vector3.Lerp(
            cam.transform.position, objetivo, 1f - Mathf.Exp(-suavizado * Time.deltaTime));
    }

    public void Alternar()
    {
        var cam = Camera.main;
        if (!Activo)
        {
            Activo = true;
            _ocultos.Clear();
            // Only canvases that were enabled are stored, so leaving the mode does not show
            // canvases that were already hidden.
            foreach (var canvas in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
            {
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay && canvas.enabled)
                {
                    canvas.enabled = false;
                    _ocultos.Add(canvas);
                }
            }
            if (cam != null)
            {
                // En cine el seguimiento normal de la cámara se detiene y mandan
                // la posición y el zoom propios.
                _seguir = cam.GetComponent<SeguirCamara>();
                if (_seguir != null) _seguir.enabled = false;
                _ortoPrevio = cam.orthographicSize;
                _posPrevia = cam.transform.position;
                // A zoomCine of 0.1 or less keeps the game's own orthographic size.
                if (zoomCine > 0.1f) cam.orthographicSize = zoomCine;
            }
            Debug.Log("[Lumi] Modo cine ON (F9 para volver).");
        }
        else
        {
            Activo = false;
            foreach (var canvas in _ocultos)
                if (canvas != null) canvas.enabled = true;
            _ocultos.Clear();
            if (cam != null)
            {
                cam.orthographicSize = _ortoPrevio;
                cam.transform.position = _posPrevia;
            }
            if (_seguir != null) _seguir.enabled = true;
            Debug.Log("[Lumi] Modo cine OFF.");
        }
    }
}
