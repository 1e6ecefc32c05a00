using UnityEngine;

/// <summary>
/// Asigna la capa visual de un objeto SIN tocar a mano cada sortingOrder: desplaza TODOS los
/// SpriteRenderer del objeto (incluidos los hijos inactivos) en la misma cantidad, de forma que el MAYOR de
/// ellos quede en <c>capa</c>. El orden relativo entre ellos se conserva como desempate interno.
/// </summary>
public class CapaVisual : MonoBehaviour
{
    [Tooltip("Orden de dibujo del objeto: mayor = más delante. Ver el mapa de capas en el código.")]
    public int capa = 6;

    void OnValidate()
    {
        // This runs in the editor whenever a value changes, so the orders update as soon as capa
        // is edited.
        Aplicar();
    }

    public void Aplicar()
    {
        SpriteRenderer[] renders = GetComponentsInChildren<SpriteRenderer>(true);
        if (renders.Length == 0) return;

        // For example, orders 2 and 5 with capa 6 give a delta of 1, so the orders become 3 and 6.
        int maximo = int.MinValue;
        for (int i = 0; i < renders.Length; i++)
            if (renders[i].sortingOrder > maximo) maximo = renders[i].sortingOrder;

        int delta = capa - maximo;
        // Once applied, running it again changes nothing, since the highest order already equals
        // capa.
        if (delta == 0) return;
        for (int i = 0; i < renders.Length; i++)
            renders[i].sortingOrder += delta;
    }
}
