using UnityEngine;

/// <summary>
/// Patrón de movimiento: araña guardiana que persigue a Lumi sin salir nunca de su territorio.
/// El objetivo es Lumi acotada al radio del territorio, con seek suavizado y frenada al llegar.
/// El centro del territorio es <c>centroTerritorio</c>, o el padre si está vacío.
/// </summary>
public class AranaGuardiana : MonoBehaviour
{
    [Tooltip("Centro de su territorio. Vacío = el padre (la telaraña).")]
    public Transform centroTerritorio;

    [Tooltip("Velocidad máxima de la araña (menor que la de Lumi: se la despista).")]
    public float velocidad = 1.6f;

    [Tooltip("Aceleración del seek (suavidad del arranque y los giros).")]
    public float suavizado = 2.5f;

    [Tooltip("Radio del territorio: la araña nunca abandona su red.")]
    public float radioTerritorio = 5.2f;

    [Tooltip("Distancia de frenada al acercarse a Lumi.")]
    public float distanciaFrenada = 1.2f;

    private Vector2 _centro, _vel;
    private ComportamientoLumi _lumi;

    private void Start()
    {
        // The centre is fixed once at Start; moving the web afterwards does not move the
        // territory.
        _centro = centroTerritorio != null ? centroTerritorio.position
                : (transform.parent != null ? transform.parent.position : transform.position);
    }

    private void Update()
    {
        if (_lumi == null)
        {
            // The search repeats every frame until a Lumi exists, and again if the one found is
            // destroyed.
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }

        // Objetivo = Lumi acotada al propio territorio (no se sigue más lejos que su red).
        Vector2 objetivo = _lumi.transform.position;
        Vector2 offObj = objetivo - _centro;
        // Clamping the target keeps the spider waiting at the border nearest Lumi instead of
        // chasing outside it.
        if (offObj.magnitude > radioTerritorio) objetivo = _centro + offObj.normalized * radioTerritorio;

        Vector2 pos = transform.position;
        Vector2 haciaObjetivo = objetivo - pos;
        float dist = haciaObjetivo.magnitude;
        Vector2 velDeseada = dist > 0.01f ? (haciaObjetivo / dist) * velocidad : Vector2.zero;
        // Speed scales linearly down inside distanciaFrenada: half the distance gives half the
        // speed.
        if (dist < distanciaFrenada) velDeseada *= dist / distanciaFrenada;   // frenada al llegar
        _vel = Vector2.MoveTowards(_vel, velDeseada, suavizado * Time.deltaTime);
        pos += _vel * Time.deltaTime;

        // Nunca sale de su red: se reacota tras integrar.
        Vector2 off = pos - _centro;
        // A second clamp after integration, since smoothed momentum can still carry the spider
        // past the radius.
        if (off.magnitude > radioTerritorio) pos = _centro + off.normalized * radioTerritorio;

        // Keeps the original z so the draw order is unchanged.
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
    }
}
