using UnityEngine;
using System.Collections;

/// <summary>
/// Aplica un LevelDefinition a la escena actual: orden del resolutor, velocidad de Lumi, configuración de la
/// linterna y del viento, y la pista inicial. Engancha en la escena del nivel un GameObject con este
/// script y arrastra el .asset correspondiente.
/// </summary>
public class CargadorNivel : MonoBehaviour
{
    [Tooltip("Definición del nivel a aplicar en esta escena.")]
    public LevelDefinition definicion;

    void Start()
    {
        // Without a definition, nothing is applied and the scene keeps its own settings.
        if (definicion == null)
        {
            Debug.LogWarning("[Lumi] CargadorNivel sin LevelDefinition asignada.");
            return;
        }

        ResolutorNivel resolutor = ResolutorNivel.Instancia;
        if (resolutor != null) resolutor.requiereOrden = definicion.requiereOrden;

        ComportamientoLumi lumi = FindFirstObjectByType<ComportamientoLumi>();
        if (lumi != null) lumi.velocidadMaxima = definicion.velocidadLumi;

        // La configuración de la linterna solo se sustituye si el nivel trae una propia.
        HazDeLuz hdl = HazDeLuz.Instancia;
        if (hdl != null && definicion.configuracionLinterna != null) hdl.configuracion = definicion.configuracionLinterna;

        SistemaViento viento = SistemaViento.Instancia;
        if (viento != null)
        {
            viento.fuerzaPuff = definicion.fuerzaPuff;
            viento.drenajeSustain = definicion.drenajeSustain;
            viento.radioAccion = definicion.radioAccionViento;
        }

        if (definicion.mostrarPistaInicial) StartCoroutine(ReproducirPistaInicial());
    }

    IEnumerator ReproducirPistaInicial()
    {
        // The one-second wait runs in scaled time, so it is held back by a pause.
        yield return new WaitForSeconds(1f);
        ResolutorNivel resolutor = ResolutorNivel.Instancia;
        if (resolutor == null) yield break;
        // Crystals are lit one after another, in the solver's order, with intervaloPista seconds
        // between them.
        foreach (Cristal c in resolutor.CristalesEnOrden())
        {
            c.MostrarPista();
            yield return new WaitForSeconds(definicion.intervaloPista);
        }
    }
}
