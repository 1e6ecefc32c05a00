using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Singleton de resolución de nivel: reúne los Cristal de la escena que
/// cuentan para el nivel, valida el orden si requiereOrden y dispara los
/// eventos finales. Un cristal fuera de orden reinicia la secuencia.
/// </summary>
public class ResolutorNivel : MonoBehaviour
{
    public static ResolutorNivel Instancia { get; private set; }

    [Tooltip("Si está marcado, los cristales deben activarse según su indiceOrden (Nivel 7).")]
    public bool requiereOrden;
    public UnityEvent alCompletarTodas;
    public UnityEvent alFallarSecuencia;

    public bool Completado { get; private set; }

    List<Cristal> _cristales = new List<Cristal>();

    void Awake()
    {
        // The last one to run Awake wins; an earlier instance is not checked for.
        Instancia = this;
    }

    void OnDestroy()
    {
        // Only clears the reference if it still points to this object, so it does not wipe a newer
        // instance.
        if (Instancia == this) Instancia = null;
    }

    void Start()
    {
        _cristales = FindObjectsByType<Cristal>(FindObjectsSortMode.None)
            .Where(c => c.cuentaParaElNivel)
            .OrderBy(c => c.indiceOrden)
            .ToList();

        if (_cristales.Count == 0)
            Debug.LogWarning("[Lumi] ResolutorNivel sin cristales en la escena.");
    }

    /// <summary>Cristales del nivel, ordenados por indiceOrden.</summary>
    public IReadOnlyList<Cristal> CristalesEnOrden()
    {
        return _cristales;
    }

    /// <summary>Recibe el cristal pulsado. Orden no respetado ⇒ reinicia la constelación.</summary>
    public void IntentarActivar(Cristal cristal)
    {
        // Once completed, further presses are ignored.
        if (Completado) return;

        if (requiereOrden && cristal.indiceOrden != SiguienteEnOrden())
        {
            // Every crystal goes back to its start state, the good ones included.
            ReiniciarSecuencia();
            alFallarSecuencia?.Invoke();
            return;
        }

        cristal.MarcarActivo();

        // Completion counts any state other than Dormido. For an empty list All is true, so the
        // first activation completes it.
        if (_cristales.All(c => c.Estado != EstadoCristal.Dormido))
            CompletarNivel();
    }

    int SiguienteEnOrden()
    {
        for (int i = 0; i < _cristales.Count; i++)
        {
            if (_cristales[i].Estado == EstadoCristal.Dormido)
                return _cristales[i].indiceOrden;
        }
        // With nothing left inactive, no indiceOrden matches and the press fails.
        return -1;
    }

    void CompletarNivel()
    {
        Completado = true;
        foreach (var cristal in _cristales) cristal.Completar();
        alCompletarTodas?.Invoke();
        Debug.Log("[Lumi] Todos los cristales completados: la flor hogar resplandece.");
    }

    void ReiniciarSecuencia()
    {
        foreach (var cristal in _cristales) cristal.Desactivar();
    }
}
