using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Resolutor de los puzzles de cristales: cuenta los cristales de su grupo
/// (hijos) y, si requiere, comprueba el orden de activación.
/// </summary>
public class ConstelacionCristales : MonoBehaviour
{
    [Tooltip("Cristales del puzzle (hijos de este GO, cada uno con cuentaParaElNivel desmarcado).")]
    public Cristal[] cristales;

    [Tooltip("Si está marcado, deben activarse según su indiceOrden; un fallo reinicia la secuencia.")]
    public bool requiereOrden;

    [Tooltip("Barrera de hojas y ramas que se abre al completarse el puzzle.")]
    public BarreraRamas barrera;

    public UnityEvent alCompletar;
    public UnityEvent alFallarSecuencia;

    public bool Completado { get; private set; }

    /// <summary>
    /// Intento de un cristal de formarse al cargarse su sensor.
    /// Sin orden se acepta siempre; con orden hay que seguir la secuencia
    /// o se reinician todos.
    /// </summary>
    public void IntentarActivar(Cristal cristal)
    {
        // After completion every attempt is ignored, including wrong order, so a finished puzzle
        // cannot be reset.
        if (Completado) return;

        // Without a sleeping crystal the expected index is -1, which a normal indiceOrden never
        // matches.
        if (requiereOrden && cristal.indiceOrden != SiguienteEnOrden())
        {
            // Mal orden: se apagan todos los cristales del puzzle a la vez.
            foreach (var c in cristales)
                if (c != null) c.Desactivar();
            // The failed crystal is reset along with the rest; none of them is marked active.
            alFallarSecuencia?.Invoke();
            return;
        }

        cristal.MarcarActivo();
    }

    /// <summary>indiceOrden del siguiente cristal dormido en secuencia.</summary>
    private int SiguienteEnOrden()
    {
        Cristal siguiente = null;
        foreach (var c in cristales)
        {
            if (c == null || c.Estado != EstadoCristal.Dormido) continue;
            // The lowest indiceOrden among sleeping crystals wins; with equal indices the first in
            // the array is the one that counts.
            if (siguiente == null || c.indiceOrden < siguiente.indiceOrden)
                siguiente = c;
        }
        return siguiente != null ? siguiente.indiceOrden : -1;
    }

    private void Update()
    {
        if (Completado || cristales == null || cristales.Length == 0) return;

        // Completado = ningún cristal dormido.
        foreach (var c in cristales)
        {
            // A destroyed crystal stops completion for good, because the loop returns before
            // reaching the others.
            if (c == null) return; // cristal destruido
            if (c.Estado == EstadoCristal.Dormido) return;
        }

        Completado = true;
        // Completar skips the check in Desactivar, so from here a wrong order or fog no longer
        // sleeps these crystals.
        foreach (var c in cristales) c.Completar();
        GestorAudio.AcordeResolucion();
        GestorVibracion.Vibracion(0.5f, 0.35f, 0.6f);
        if (barrera != null) barrera.Abrir();
        alCompletar?.Invoke();
    }
}
