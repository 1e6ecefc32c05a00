/// <summary>
/// Estado de un cristal de sincronizacion.
/// Ordinales fijos — no reordenar ni agregar entre medio.
/// </summary>
public enum EstadoCristal
{
    /// <summary>Cristal tapado con sal. Nunca sincronizado con este cuadrante.</summary>
    Dormido = 0,

    /// <summary>Cristal liberado. Luz puede depositarse y crecer el fragmento.</summary>
    Activo = 1,

    /// <summary>Fragmento completado (nivel maximo). Ya no recibe luz.</summary>
    Completado = 2
}
