using UnityEngine;

/// <summary>
/// Datos de la capa de adornos cozy de un nivel: la escena a la que pertenece, la ruta
/// de su textura horneada (transparente) y las dimensiones de esa textura.
/// </summary>
[DisallowMultipleComponent]
public class AdornoCozyNivel : MonoBehaviour
{
    /// <summary>
    /// A plain string with no checks; it is used as given.
    /// </summary>
    [Tooltip("Escena de la que es esta capa (define la semilla y el nombre de la textura).")]
    public string escena;

    [Tooltip("Ruta de la textura horneada (transparente) que muestra esta capa.")]
    public string rutaTextura;

    /// <summary>
    /// Data only; nothing here checks that it matches the texture.
    /// </summary>
    [Tooltip("Dimensiones de la textura (iguales que el FondoNivel del nivel).")]
    public Vector2Int dimensiones;
}
